using System;
using System.Collections.Generic;

namespace AlvaLio
{
    /// <summary>
    /// Acceleration resolution interval in G.
    /// </summary>
    public class AccelerationResolutionInterval : Common.ResolutionIntervalBase
    {
        #region Constructors
        /// <summary>
        /// Constructor of the class.
        /// </summary>
        public AccelerationResolutionInterval() : this(defaultResolutionInterval) { }

        /// <summary>
        /// Constructor of the class.
        /// </summary>
        /// <param name="accelerationValue">Represents the acceleration value.</param>
        public AccelerationResolutionInterval(int accelerationValue) : base(accelerationValue) { }
        #endregion

        #region Fields
        // Do not forget to change the value of defaultResolutionInterval if you do modification at available resolutions.
        private List<Tuple<int, string, string, int>> resolutionRange = new List<Tuple<int, string, string, int>>
            {    // value, description               , unit      , downSampling
                new Tuple<int, string, string, int>(  1, "\u00B11 g"   , "g"     , 1),
                new Tuple<int, string, string, int>(  3, "\u00B13 g"   , "g"     , 1),
                new Tuple<int, string, string, int>(  5, "\u00B15 g"   , "g"     , 1),
                new Tuple<int, string, string, int>( 10, "\u00B110 g"  , "g"     , 1),
                new Tuple<int, string, string, int>( 15, "\u00B115 g"  , "g"     , 1),
                new Tuple<int, string, string, int>( 20, "\u00B120 g"  , "g"     , 1)
            };

        // Default resolution interval (1 g).
        private const int defaultResolutionInterval = 1;
        #endregion

        #region Properties
        /// <summary>
        /// The acceleration resolution range.
        /// </summary>
        protected override List<Tuple<int, string, string, int>> ResolutionRange { get { return resolutionRange; } }

        /// <summary>
        /// Index of the default resolution interval.
        /// </summary>
        protected override int DefaultResolutionInterval { get { return defaultResolutionInterval; } }
        #endregion
    }
}

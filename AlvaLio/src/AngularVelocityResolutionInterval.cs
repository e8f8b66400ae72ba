using System;
using System.Collections.Generic;

namespace AlvaLio
{
    /// <summary>
    /// Angular resolution interval in °/s.
    /// </summary>
    public class AngularVelocityResolutionInterval : Common.ResolutionIntervalBase
    {
        #region Constructors
        /// <summary>
        /// Constructor of the class.
        /// </summary>
        public AngularVelocityResolutionInterval() : this(defaultResolutionInterval) { }

        /// <summary>
        /// Constructor of the class.
        /// </summary>
        /// <param name="angularVelocityValue">Represents the angular velocity value.</param>
        public AngularVelocityResolutionInterval(int angularVelocityValue) : base(angularVelocityValue) { }
        #endregion

        #region Fields
        // Do not forget to change the value of defaultResolutionInterval if you do modification at available resolutions.
        private List<Tuple<int, string, string, int>> resolutionRange = new List<Tuple<int, string, string, int>>
            {    // value, description               , unit      , downSampling
                new Tuple<int, string, string, int>(    1, "\u00B11 °/s"     , "°/s"     , 1),
                new Tuple<int, string, string, int>(    5, "\u00B15 °/s"     , "°/s"     , 1),
                new Tuple<int, string, string, int>(   10, "\u00B110 °/s"    , "°/s"     , 1),
                new Tuple<int, string, string, int>(   50, "\u00B150 °/s"    , "°/s"     , 1),
                new Tuple<int, string, string, int>(  100, "\u00B1100 °/s"   , "°/s"     , 1),
                new Tuple<int, string, string, int>(  500, "\u00B1500 °/s"   , "°/s"     , 1),
                new Tuple<int, string, string, int>( 1000, "\u00B11000 °/s"  , "°/s"     , 1),
            };

        // Index of the default resolution interval (10 °/s).
        private const int defaultResolutionInterval = 10;
        #endregion

        #region Properties
        /// <summary>
        /// The angular velocity resolution range.
        /// </summary>
        protected override List<Tuple<int, string, string, int>> ResolutionRange { get { return resolutionRange; } }

        /// <summary>
        /// Index of the default resolution interval.
        /// </summary>
        protected override int DefaultResolutionInterval { get { return defaultResolutionInterval; } }
        #endregion
    }
}

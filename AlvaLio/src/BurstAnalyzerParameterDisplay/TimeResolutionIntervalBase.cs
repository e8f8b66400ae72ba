namespace AlvaLio.BurstAnalyzerParameterDisplay
{
    using System;
    using System.Collections.Generic;

    using YAXLib;

    /// <summary>
    /// Base class of <see cref="TimeResolutionInterval"/> and <see cref="TimeIbiResolutionInterval"/> providing an object with a time value,
    /// its attributes (string description, unit name and unit factor) and convenience methods (Increment and Decrement).
    /// </summary>
    public class TimeResolutionIntervalBase
    {
        /// <summary>
        /// Value in microseconds, i.e. 1 s.
        /// </summary>
        private const int DefaultTimeResolutionInterval = 1000000; // us

        /// <summary>
        /// The actual time stored as index.
        /// </summary>
        protected int actualTime;

        /// <summary>
        /// Initialises a new instance of the <see cref="TimeResolutionIntervalBase"/> class.
        /// </summary>
        public TimeResolutionIntervalBase()
            : this( DefaultTimeResolutionInterval )
        {
        }

        /// <summary>
        /// List of all possible time values and their attributes.
        /// The time value is stored in microseconds and the attributes are combined in a <see cref="Tuple{int int string string int}" />
        /// where: Item1 := time value
        ///        Item2 := string describing the time value
        ///        Item3 := the unit name of this time value, meaning from which unit was Item1 divided in order to get the time value the the float part of the time value
        ///        Item4 := the unit factor, meaning by which number was Item1 divided in order to get the time value the the integer part of the time value.
        /// </summary>
        /// <example>
        /// For time value 20 000 (=20 ms) will Item3 := ms and Item4 := 1000. 
        /// </example>
        protected List<Tuple<int, string, string, int>> timeRange = new List<Tuple<int, string, string, int>>();


        /// <summary>
        /// Initialises a new instance of the <see cref="TimeResolutionIntervalBase"/> class.
        /// </summary>
        /// <param name="value">The value which should be set and stored in this object.</param>
        public TimeResolutionIntervalBase( int value )
        {
            // If the value is not in the list, the index falls back to 0, the first entry, instead
            // of staying at -1, so the getters below never index with -1.
            int index = this.timeRange.FindIndex( b => b.Item1 == value );
            this.actualTime = index < 0 ? 0 : index;
        }

        /// <summary>
        /// Gets or sets the time value of this instance.
        /// </summary>
        /// <value>
        /// The actual value in micro seconds.
        /// </value>
        public int ActualValueInMicroSeconds
        {
            // Every getter reads the entry at actualTime, so the list must not be empty and
            // actualTime must stay between 0 and Count - 1.
            get => this.timeRange[this.actualTime].Item1;
            set
            {
                // A value that is not in the list is ignored and the current step is kept, so
                // deserializing an unknown value leaves the default step unchanged.
                int index = this.timeRange.FindIndex( b => b.Item1 == value );
                if ( index > -1 )
                {
                    // The index is stored rather than the value, so the description, unit and
                    // factor always come from the same entry.
                    this.actualTime = index;
                }
            }
        }

        /// <summary>
        /// Gets  or sets the string description stored in this instance.
        /// </summary>
        /// <value>
        /// The actual description.
        /// </value>
        [YAXDontSerialize]
        public string ActualDescription
        {
            // Not serialized; only ActualValueInMicroSeconds is persisted, and the other
            // attributes are derived from it.
            get => this.timeRange[this.actualTime].Item2;
            set
            {
                // Matches by exact string, so "1 s" is found but "1s" or "1 S" is ignored and the
                // current step is kept.
                int index = this.timeRange.FindIndex( b => b.Item2 == value );
                if ( index > -1 )
                {
                    this.actualTime = index;
                }
            }
        }

        /// <summary>
        /// Gets the unit of the time value of this instance.
        /// </summary>
        /// <value>
        /// The actual unit; the unit from which will the actual time be displayed.
        /// </value>
        [YAXDontSerialize]
        public string ActualUnit => this.timeRange[this.actualTime].Item3;

        /// <summary>
        /// Gets the unit factor stored in this instance.
        /// </summary>
        /// <value>The actual unit factor.</value>
        /// <example>
        /// ActualTime := 20 000 -> 20 ms => ActualUnitFactor := 1000
        /// ActualTime := 1 000 000 -> 1 s => ActualUnitFactor := 1 000 000
        /// </example>
        [YAXDontSerialize]
        public int ActualUnitFactor => this.timeRange[this.actualTime].Item4;

        /// <summary>
        /// Gets a value indicating whether this instance has predecessor.
        /// </summary>
        /// <value><c>true</c> if this instance has predecessor; otherwise, <c>false</c>.</value>
        [YAXDontSerialize]
        public bool HasPredecessor => this.actualTime > 0;

        /// <summary>
        /// Gets a value indicating whether this instance has successor.
        /// </summary>
        /// <value><c>true</c> if this instance has successor; otherwise, <c>false</c>.</value>
        [YAXDontSerialize]
        public bool HasSuccessor => this.actualTime < this.timeRange.Count - 1;

        /// <summary>
        /// Decrements the time resolution of this instance by one step, meaning it moves to the time value preceding the current one. 
        /// </summary>
        public void Decrement()
        {
            // Stops at the first entry; calling this at the smallest step does nothing and raises
            // no error.
            if ( this.actualTime > 0 )
            {
                this.actualTime--;
            }
        }

        /// <summary>
        /// Increments  the time resolution of this instance by one step, meaning it moves to the time value succeeding the current one. 
        /// </summary>
        public void Increment()
        {
            // Stops at the last entry; calling this at the largest step does nothing, so callers
            // check HasSuccessor to disable the control.
            if ( this.actualTime < this.timeRange.Count - 1 )
            {
                this.actualTime++;
            }
        }

        /// <summary>
        /// Determines whether this instance contains the specified value.
        /// </summary>
        /// <param name="value">The value which is to be searched for.</param>
        /// <returns>
        /// <c>true</c> if this instance has a time value equal to the specified value; otherwise, <c>false</c>.
        /// </returns>
        public bool ContainsValue( int value )
        {
            // Unlike the setter, this only tests the value and does not change the current step.
            return this.timeRange.FindIndex( b => b.Item1 == value ) > -1;
        }

        /// <summary>
        /// Determines whether this instance contains the specified description.
        /// </summary>
        /// <param name="description">The description which is to be searched for.</param>
        /// <returns>
        /// <c>true</c> if this instance has a description equal to the specified string; otherwise, <c>false</c>.
        /// </returns>
        public bool ContainsDescription( string description )
        {
            return this.timeRange.FindIndex( b => b.Item2 == description ) > -1;
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance (according to it's actual description).
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Used as display text in the UI, e.g. "20 ms".
            return this.ActualDescription;
        }
    }
}

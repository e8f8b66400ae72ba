/*
 * Builds a fixed list of selectable display time windows and tracks which one is current by its
 * index in that list. Each entry is a DisplayTimeRangeValue that stores milliseconds and formats
 * its own label once, when it is constructed. Constructors fill the list and then select an entry
 * by matching an exact millisecond value. SelectTimeRange later does the same, so only values
 * already in the list can become current, and any other value leaves the selection unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlvaLio.ExplorerDisplay
{
    public class ExplorerTimeResolutionInterval
    {
        /// <summary>
        /// Ordered from shortest to longest window; currentTimeRangeIndex and defaultTimeRangeIndex
        /// are positions in this list.
        /// </summary>
        private List<DisplayTimeRangeValue> timeRangeList;

        /// <summary>
        /// List of all time ranges
        /// </summary>
        public List<DisplayTimeRangeValue> TimeRangeList
        {
            get { return timeRangeList; }
        }

        /// <summary>
        /// Get the description of the current time range
        /// </summary>
        public string ActualDescription
        {
            get { return timeRangeList[currentTimeRangeIndex].RangeString; }
        }

        /// <summary>
        /// Initialize time view
        /// </summary>
        public ExplorerTimeResolutionInterval()
        {
            InitializeTimeRangeValues(2, false);
        }

        /// <summary>
        /// Initialize time view
        /// </summary>
        /// <param name="testMode">For tests only</param>
        public ExplorerTimeResolutionInterval(bool testMode)
        {
            InitializeTimeRangeValues(2, testMode);
        }

        /// <summary>
        /// Initialize time view
        /// </summary>
        /// <param name="timeValueInMilliSeconds">Time Range for time window control</param>
        public ExplorerTimeResolutionInterval(int timeValueInMilliSeconds)
        {
            InitializeTimeRangeValues(timeValueInMilliSeconds, false);
        }

        /// <summary>
        /// Four windows are always present, and test mode appends 15 s, 30 s and 1 min, giving
        /// seven. The default index 2 points to the 5000 ms entry in both cases.
        /// </summary>
        private void InitializeTimeRangeValues(int timeValueInMilliSeconds, bool testMode)
        {
            timeRangeList = new List<DisplayTimeRangeValue>();
            //Initialize the time range
            timeRangeList.Add(new DisplayTimeRangeValue(1000));
            timeRangeList.Add(new DisplayTimeRangeValue(2500));
            timeRangeList.Add(new DisplayTimeRangeValue(5000));
            timeRangeList.Add(new DisplayTimeRangeValue(10000));

            if (testMode)
            {
                timeRangeList.Add(new DisplayTimeRangeValue(15000));
                timeRangeList.Add(new DisplayTimeRangeValue(30000));
                timeRangeList.Add(new DisplayTimeRangeValue(60000));
            }
            defaultTimeRangeIndex = 2;

            SetTimeRangeValue(timeValueInMilliSeconds);
        }

        /// <summary>
        /// Scans for an exact millisecond match. If nothing matches, currentTimeRangeIndex keeps
        /// its previous value, which on a new instance is 0, the 1000 ms entry. There is no
        /// rounding to the nearest window, so 4000 selects nothing.
        /// </summary>
        private void SetTimeRangeValue(int timeValueInMilliSeconds)
        {
            int i = 0;
            foreach (DisplayTimeRangeValue timeRangeValue in timeRangeList)
            {
                if (timeValueInMilliSeconds == timeRangeValue.RangeInMilliSec)
                {
                    currentTimeRangeIndex = i;
                }
                i++;
            }
        }

        private int defaultTimeRangeIndex;

        protected double DefaultTimeRangeInSeconds
        {
            // With default index 2 this is 5000 / 1000.0 = 5.0 seconds.
            get { return timeRangeList[defaultTimeRangeIndex].RangeInSeconds; }
        }

        /// <summary>
        /// Return the actual displayed value
        /// </summary>
        public DisplayTimeRangeValue ActualValue
        {
            get { return timeRangeList[currentTimeRangeIndex]; }
        }

        /// <summary>
        /// Return the actual displayed value im seconds
        /// </summary>
        public double ActualValueInSeconds
        {
            get { return timeRangeList[currentTimeRangeIndex].RangeInSeconds; }
        }

        private int currentTimeRangeIndex;

        /// <summary>
        /// Check if the value can be found at the valid values list.
        /// </summary>
        public bool ContainsDescription(DisplayTimeRangeValue value)
        {
            // Compares by milliseconds only, so a separately constructed value with the same
            // milliseconds counts as contained.
            return timeRangeList.Any(x => x.RangeInMilliSec == value.RangeInMilliSec);
        }

        /// <summary>
        /// Set the time range from the list
        /// </summary>
        /// <param name="value"></param>
        public void SelectTimeRange(DisplayTimeRangeValue value)
        {
            SetTimeRangeValue(value.RangeInMilliSec);
        }
    }

    public class DisplayTimeRangeValue
    {
        public int RangeInMilliSec { get; set; }

        public string RangeString { get; set; }

        public double RangeInSeconds
        {
            // Divides by 1000.0 so fractions survive: 2500 gives 2.5 rather than 2.
            get { return RangeInMilliSec / 1000.0; }
        }

        /// <summary>
        /// Label rules traced: 2500 is not a whole second, giving "2.5 s"; 5000 gives "5 s"; 60000
        /// gives "1 min"; 90000 is whole seconds but not whole minutes, giving "1.5 min"; 61500 is
        /// not a whole second, giving "61.5 s". The "F1" format uses the current culture's decimal
        /// separator. RangeString is set only here, so assigning RangeInMilliSec later leaves the
        /// label as it was.
        /// </summary>
        public DisplayTimeRangeValue(int v)
        {
            RangeInMilliSec = v;

            //Generate display string
            if (v % 1000 != 0)
            {
                var vSeci = v / 1000.0;
                RangeString = vSeci.ToString("F1") + " s";
            }
            else
            {
                if (v < 60000)
                {
                    var vSec = v / 1000;
                    RangeString = vSec.ToString() + " s";
                }
                else
                {
                    if (v % 60000 == 0)
                    {
                        var vMin = v / 60000;
                        RangeString = vMin.ToString() + " min";
                    }
                    else
                    {
                        var vMini = v / 60000.0;
                        RangeString = vMini.ToString("F1") + " min";
                    }
                }
            }
        }

        public override string ToString()
        {
            return RangeString;
        }
    }
}

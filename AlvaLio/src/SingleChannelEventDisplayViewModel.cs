/*
 * Feeds a SciChart chart with event timestamps and keeps its x axis on a sliding window that ends
 * at the latest timestamp. AddEventData turns each raw timestamp into an x value by dividing it by
 * TimeBase, and every y value is 0. Setting CurrentToTimeStamp drops points that have fallen out
 * of the window and raises a change on TimeResolutionInterval. That getter then recomputes the
 * axis range from the current timestamp and the selected window width. The width comes from the
 * settings' interval object and changes through TimeResolution or when new settings are passed in.
 */
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;
using System.Collections.Generic;
using System.Linq;
using WpfTools.MVVM;

namespace AlvaLio
{
    public class SingleChannelEventDisplayViewModel : ViewModelBase
    {
        private SingleChannelEventDisplay singleChannelEventDisplayView;
        private IDataSeries<double, double> eventData;
        private double[] eventTime;
        private double[] eventValue;
        private WpfHelper.ChartCustomization.TimeAxisLabelFormatter timeAxisLabelFormatter;

        /// <summary>
        /// Serialises concurrent AddEventData calls, because they reuse the shared eventTime and
        /// eventValue buffers.
        /// </summary>
        private object syncRoot = new object();

        /// <summary>
        /// Divisor that turns raw timestamps into the seconds compared with ActualValueInSecondsD;
        /// 2,500,000 becomes 2.5.
        /// </summary>
        private readonly long TimeBase = 1000000;

        private long currentToTimeStamp = 0;
        private IRange currentXAxisRange;
        private Common.LongTimeResolutionInterval timeResolutionInterval;

        public SingleChannelEventDisplay SingleChannelEventDisplayView
        {
            get { return singleChannelEventDisplayView; }
            set { singleChannelEventDisplayView = value; }
        }

        public IDataSeries<double, double> EventData
        {
            get { return eventData; }
            set
            {
                eventData = value;
                OnChanged("EventData");
            }
        }

        public ILabelProvider TimeAxisLabelFormatter
        {
            get { return timeAxisLabelFormatter; }
        }


        public SingleChannelEventDisplayViewModel(SingleChannelEventDisplaySettings singleChannelEventDisplaySettings)
        {
            singleChannelEventDisplaySettings.SetDefaultValuesIfNull();
            timeResolutionInterval = singleChannelEventDisplaySettings.TimeResolutionInterval;
            currentXAxisRange = new DoubleRange(0, 1);

            timeAxisLabelFormatter = new WpfHelper.ChartCustomization.TimeAxisLabelFormatter();
            EventData = new XyDataSeries<double, double>();
            // A null FifoCapacity lets SciChart keep every appended point, so old points leave
            // only through ClearLeftOverflow or ResetView.
            EventData.FifoCapacity = null;
        }

        /// <summary>
        /// Swaps in a new interval and raises change notifications for each bound property that
        /// depends on it, including a fresh label formatter.
        /// </summary>
        public void SetSingleChannelEventDisplaySettings(SingleChannelEventDisplaySettings singleChannelEventDisplaySettings)
        {
            singleChannelEventDisplaySettings.SetDefaultValuesIfNull();
            timeResolutionInterval = singleChannelEventDisplaySettings.TimeResolutionInterval;

            currentXAxisRange = new DoubleRange(0, 1);
            timeAxisLabelFormatter = new WpfHelper.ChartCustomization.TimeAxisLabelFormatter();
            OnChanged("TimeResolutionList");
            OnChanged("TimeResolution");
            OnChanged("TimeResolutionInterval");
            OnChanged("TimeRangeInterval");
            OnChanged("TimeAxisLabelFormatter");
        }
        /// <summary>
        /// Called only when a package's size differs from the previous one, so packages of the same
        /// size reuse both buffers.
        /// </summary>
        private void GenerateTimeAndValueArray(int arrayLength)
        {
            eventTime = new double[arrayLength];
            eventValue = new double[arrayLength];
        }
        public long CurrentToTimeStamp
        {
            get { return currentToTimeStamp; }
            set
            {
                currentToTimeStamp = value;
                // This is the left edge of the window in seconds. With a timestamp of 5,000,000
                // and a 1 s window, points before 4.0 are removed.
                ClearLeftOverflow((double)currentToTimeStamp / (double)TimeBase - timeResolutionInterval.ActualValueInSecondsD);
                OnChanged("TimeResolutionInterval");
            }
        }
        /// <summary>
        /// Scans from the start for the first point that is not older than the bound and removes
        /// everything before it. The scan stops at the first in-window point, so it relies on X
        /// values being in ascending order. With X values 1, 2 and 3 and a bound of 2.5, the index
        /// is 2 and two points are removed.
        /// </summary>
        private void ClearLeftOverflow(double currentLowerBound)
        {
            if (EventData.Count == 0)
            {
                return;
            }
            int indexLowerBound = 0;
            for (; indexLowerBound < EventData.Count; ++indexLowerBound)
            {
                double lowerBoundcomp = currentLowerBound;
                double timeStampComp = EventData.XValues[indexLowerBound];
                if (lowerBoundcomp > timeStampComp)
                {
                    continue;
                }
                else
                {
                    break;
                }
            }

            // Index 0 means no point is old. An index equal to Count removes every point.
            if (indexLowerBound > 1)
            {
                EventData.RemoveRange(0, indexLowerBound);
            }
            else if (indexLowerBound == 1)
            {
                EventData.RemoveAt(0);
            }
        }

        public IRange TimeResolutionInterval
        {
            get
            {
                double currentToTimeStampD = (double)currentToTimeStamp / (double)TimeBase;
                // Reuses and changes the same range object on every get. A timestamp of 5,000,000
                // with a 1 s window gives 4 to 5; at 500,000 the lower bound is clamped to 0,
                // giving 0 to 0.5.
                currentXAxisRange.SetMinMax(
                    currentToTimeStampD > timeResolutionInterval.ActualValueInSecondsD ? currentToTimeStampD - timeResolutionInterval.ActualValueInSecondsD : 0
                    , currentToTimeStampD);

                return currentXAxisRange;

            }
            set
            {
                if (Equals(currentXAxisRange, value))
                {
                    return;
                }
                // A range set here is kept as the object, but the next get overwrites its min and
                // max from the current timestamp.
                currentXAxisRange = value;

            }
        }

        public string TimeResolution
        {
            get { return timeResolutionInterval.ActualDescription; }
            set
            {
                // Descriptions the interval does not know are ignored and raise no notification.
                if (timeResolutionInterval.ContainsDescription(value))
                {
                    timeResolutionInterval.SelectTimeRange(value);
                    OnChanged("TimeResolution");
                    OnChanged("TimeResolutionInterval");
                }
            }
        }

        public void ResetView()
        {
            // Writes the field directly, so no trimming runs and no change is raised for the axis
            // range.
            currentToTimeStamp = 0;
            EventData.Clear();
        }

        public IRange TimeRangeInterval
        {
            get
            {

                // A fixed span from 0 to the window width that does not depend on the current
                // timestamp.
                return new DoubleRange(0, timeResolutionInterval.ActualValueInSecondsD);
            }
        }

        public List<string> TimeResolutionList
        {
            get { return timeResolutionInterval.GetAllDescriptions(); }
        }

        public void AddEventData(List<long> eventDataPackage)
        {
            lock (syncRoot)
            {
                // Null or empty packages are ignored.
                if (eventDataPackage != null)
                {
                    if (eventDataPackage.Count > 0)
                    {
                        if (eventTime == null || eventDataPackage.Count != eventTime.Length)
                        {
                            GenerateTimeAndValueArray(eventDataPackage.Count);
                        }

                        int counter = 0;
                        foreach (long eventDataPackageTimeStamp in eventDataPackage)
                        {
                            int id = counter;
                            eventTime[id] =  (double)eventDataPackageTimeStamp/(double)TimeBase;
                            // Every event is plotted at y = 0; only its time carries information.
                            eventValue[id] = 0;

                            counter = counter + 1;
                        }
                        // One Append call per package, with the reused buffers as the x and y
                        // values.
                        EventData.Append(eventTime, new double[][] { eventValue });
                    }
                }
            }
        }
    }
}

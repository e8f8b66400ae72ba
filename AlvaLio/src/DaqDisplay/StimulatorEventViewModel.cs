/*
 * Keeps stimulator event markers as scatter series appended after whatever series the shared chart
 * collection already held when this view model was built. SetStimulationToolColors must run before
 * Add, because it sets the per-headstage stimulator count that Add divides by, and it creates four
 * hidden series per stimulator along with an IdColorInfo entry. Toggling an entry's selection
 * shows or hides that stimulator's four series. Add places each event on one of those series at a
 * y row that depends on which stimulators are selected, while Clear, RemoveOldEventData and
 * ClearStimulationToolColors empty, trim or remove only the series past the offset.
 */
using Branelor.DataStream;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using WpfTools.MVVM;

namespace AlvaLio.DaqDisplay
{
    /// <summary>
    /// A class containing all the data and logic for the StimulatorEventKeyButton
    /// </summary>
    public class StimulatorEventViewModel : ViewModelBase
    {
        /// <summary>
        /// A new range is built on each read; Add uses its Min as the base for marker rows.
        /// </summary>
        public static DoubleRange DefaultVisibleRange => new DoubleRange(-24, 24);

        public DoubleRange VisibleRange
        {
            get { return visibleRange; }
            set
            {
                visibleRange = value;
                OnChanged(nameof(VisibleRange));
            }
        }
        /// <summary>
        /// Resets the axis range to the default -24..24.
        /// </summary>
        public void SetMinMax()
        {
            VisibleRange = DefaultVisibleRange;
        }

        public bool StimulatorEventsAvailable => IdColorInfoList.Count > 0;

        readonly ObservableCollection<IRenderableSeriesViewModel> renderableSeriesViewModels;
        /// <summary>
        /// Series before this index belong to other owners and are never touched here.
        /// </summary>
        readonly int stimulatorEventSeriesOffset = 0;
        DoubleRange visibleRange;
        int numberOfStimulatorsPerHeadstage;

        public StimulatorEventViewModel(ObservableCollection<IRenderableSeriesViewModel> rsVms)
        {
            renderableSeriesViewModels = rsVms;
            stimulatorEventSeriesOffset = rsVms.Count;
            IdColorInfoList = new ObservableCollection<IdColorInfo>();
            IdColorInfoList.CollectionChanged += IdColorInfoList_CollectionChanged;
            SetMinMax();
        }

        /// <summary>
        /// Subscribes to Add and unsubscribes from Remove so that selection changes reach
        /// New_PropertyChanged; other actions are ignored.
        /// </summary>
        private void IdColorInfoList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                    foreach (IdColorInfo idColorInfo in e.OldItems)
                    {
                        idColorInfo.PropertyChanged -= New_PropertyChanged;
                    }
                    break;
                case NotifyCollectionChangedAction.Add:
                    foreach (IdColorInfo idColorInfo in e.NewItems)
                    {
                        idColorInfo.PropertyChanged += New_PropertyChanged;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Any property change on an entry resets visibility from IsSelected. IDs are 1-based and
        /// each owns four consecutive series, so ID 2 with offset 0 drives indices 4..7.
        /// </summary>
        private void New_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(sender is IdColorInfo idColorInfo)
            {
                for(int i = 0; i < 4; i++)
                {
                    int index = stimulatorEventSeriesOffset + (4 * (idColorInfo.ID - 1)) + i;
                    renderableSeriesViewModels[index].IsVisible = idColorInfo.IsSelected;
                }
            }
        }

        /// <summary>
        /// Only events belonging to the given headstage are plotted, and only when their stimulator
        /// is selected. With 2 stimulators per headstage and EventID 11, the headstage is (10/4)/2
        /// = 1, the previous series count is 8, the stimulator is (10-8)/4+1 = 1 and the series is
        /// 2.
        /// </summary>
        public void Add(int consecutiveHeadstageIndex, DataEvent<int> evt)
        {
            int headStageConsecutiveIndexForEvent = ((evt.EventID - 1) / 4) / numberOfStimulatorsPerHeadstage;
            if (headStageConsecutiveIndexForEvent == consecutiveHeadstageIndex)
            {
                int firstSeriesIndexForPreviousHeadStages = headStageConsecutiveIndexForEvent * 4 * numberOfStimulatorsPerHeadstage; //series count to ignore for events belonging to displayed channels of the previous headstages
                int indexOffset = (evt.EventID - 1 - firstSeriesIndexForPreviousHeadStages) / 4 + 1;
                var displayedChannels = IdColorInfoList.Where(x => x.IsSelected).Select(x => x.ID).ToList();
                displayedChannels.Sort();

                // The row is the stimulator's position among the selected IDs in sorted order, so
                // hidden stimulators leave no gaps; -1 means it is not selected.
                int yOffsetIndex = displayedChannels.IndexOf(indexOffset); //we need to know the y index in the final display, taking into account that some stimulators of the same headstage may not be displayed.
                if (yOffsetIndex >= 0)
                {
                    int seriesIndex = evt.EventID - 1 - firstSeriesIndexForPreviousHeadStages;
                    // The series index is relative to the headstage because only one headstage's
                    // worth of series (4 per stimulator) exists.
                    IDataSeries<double, double> stimulationMarkerData = (IDataSeries<double, double>)renderableSeriesViewModels[stimulatorEventSeriesOffset + seriesIndex].DataSeries;
                    // The timestamp is divided by 1e6 for the x axis. Each stimulator gets four
                    // rows spaced 2 apart starting at Min+1; for EventID 11 as first selected
                    // stimulator, y = -24+1+2*(2+0) = -19.
                    stimulationMarkerData.Append(evt.TimeStamp / 1e6, DefaultVisibleRange.Min + 1.0 + 2 * ((evt.EventID - 1) % 4 + yOffsetIndex * 4));
                }
            }
        }

        /// <summary>
        /// Replaces the stored stimulator count, then for keys 1..n, which must all be in the
        /// dictionary, appends four hidden series per key in the order New_PropertyChanged and Add
        /// index by. Those are filled triangle, filled inverted, hollow triangle and hollow
        /// inverted.
        /// </summary>
        public void SetStimulationToolColors(int numStimulatorsPerHeadstage, Dictionary<int, Color> stimulationToolColors)
        {
            numberOfStimulatorsPerHeadstage = numStimulatorsPerHeadstage;

            bool visible = false;

            for (int key = 1; key <= numStimulatorsPerHeadstage; key++)
            {
                IdColorInfoList.Add(new IdColorInfo(key, stimulationToolColors[key], visible));
                TrianglePointMarker pointMarker1 = new TrianglePointMarker() { Height = 8, Width = 8, Stroke = stimulationToolColors[key], Fill = stimulationToolColors[key] };
                AppendPointMarkerSeries(stimulationToolColors, pointMarker1, key, visible);
                InvertedTrianglePointMarker pointMarker2 = new InvertedTrianglePointMarker() { Height = 10, Width = 10, Stroke = stimulationToolColors[key], Fill = stimulationToolColors[key] };
                AppendPointMarkerSeries(stimulationToolColors, pointMarker2, key, visible);
                TrianglePointMarker pointMarker3 = new TrianglePointMarker() { Height = 8, Width = 8, Stroke = stimulationToolColors[key], Fill = Colors.Transparent };
                AppendPointMarkerSeries(stimulationToolColors, pointMarker3, key, visible);
                InvertedTrianglePointMarker pointMarker4 = new InvertedTrianglePointMarker() { Height = 10, Width = 10, Stroke = stimulationToolColors[key], Fill = Colors.Transparent };
                AppendPointMarkerSeries(stimulationToolColors, pointMarker4, key, visible);
            }

            // Bindings are notified because entries were added.
            OnChanged(nameof(StimulatorEventsAvailable));
        }

        public ObservableCollection<IdColorInfo> IdColorInfoList { get; }

        /// <summary>
        /// Removes series from the end back down to the offset, so earlier series keep their
        /// positions, then empties the entry list.
        /// </summary>
        public void ClearStimulationToolColors()
        {
            while (renderableSeriesViewModels.Count > stimulatorEventSeriesOffset)
            {
                renderableSeriesViewModels.RemoveAt(renderableSeriesViewModels.Count - 1);
            }
            IdColorInfoList.Clear();
            OnChanged(nameof(StimulatorEventsAvailable));
        }

        /// <summary>
        /// Every marker series shares the same x axis and the stimulation marker y axis, with
        /// resampling off so each event point is drawn.
        /// </summary>
        private void AppendPointMarkerSeries(Dictionary<int, Color> stimulationToolColors, IPointMarker pointMarker1, int key, bool visible)
        {
            XyScatterRenderableSeriesViewModel eventSeries = new XyScatterRenderableSeriesViewModel
            {
                DataSeries = new XyDataSeries<double, double>(),
                StyleKey = "ScatterStyle",
                PointMarker = pointMarker1,
                Stroke = stimulationToolColors[key],
                XAxisId = "XAxis1",
                YAxisId = "StimulationMarkerAxisId",
                ResamplingMode = SciChart.Data.Numerics.ResamplingMode.None,
                IsVisible = visible
            };
            renderableSeriesViewModels.Add(eventSeries);
        }

        /// <summary>
        /// Empties point data but keeps the series and entries.
        /// </summary>
        public void Clear()
        {
            for (int i = stimulatorEventSeriesOffset; i < renderableSeriesViewModels.Count; i++)
            {
                IDataSeries<double, double> dataSeries = (IDataSeries<double, double>)renderableSeriesViewModels[i].DataSeries;
                dataSeries.Clear();
            }
        }

        /// <summary>
        /// Drops points whose x is below signalMinTime, scanning from the start, which assumes x
        /// values ascend. For x = [1,2,5] and a minimum of 3 the scan stops at index 2 and removes
        /// two points.
        /// </summary>
        public void RemoveOldEventData(double signalMinTime)
        {
            for (int i = stimulatorEventSeriesOffset; i < renderableSeriesViewModels.Count; i++)
            {
                IDataSeries<double, double> dataSeries = (IDataSeries<double, double>)renderableSeriesViewModels[i].DataSeries;

                // Series with a FIFO capacity are skipped.
                if (dataSeries.FifoCapacity != null)
                {
                    continue;
                }

                if (dataSeries.Count == 0)
                {
                    continue;
                }

                int oldestEventIndex = 0;
                for (oldestEventIndex = 0; oldestEventIndex < dataSeries.Count; oldestEventIndex++)
                {
                    if (signalMinTime <= dataSeries.XValues[oldestEventIndex])
                    {
                        break;
                    }
                }

                // A range removal handles several points and a single removal handles one; at zero
                // nothing is removed.
                if (oldestEventIndex > 1)
                {
                    dataSeries.RemoveRange(0, oldestEventIndex);
                }
                else if (oldestEventIndex == 1)
                {
                    dataSeries.RemoveAt(0);
                }

            }
        }

    }

}

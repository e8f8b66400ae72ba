/*
 * A trace view model that overlays spike markers on the raw signal as a scatter series on a second
 * y axis. Timestamps are divided by 1,000,000 to get seconds, and each marker is drawn at a fixed
 * height of 0.1. RemoveOldEventsFromView trims points that fall before a given time, which keeps
 * the series from growing without limit as new timestamps are appended. Threshold values and their
 * hide flags are bindable properties, and both hide flags start true.
 */
using Branelor.MeaConfigurations;
using AlvaLio.Common;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Data.Numerics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace AlvaLio.SpikeDetectorOnlineDisplay.SpikeTsDisplay
{
    public class RawDataSpikeTsTraceDisplayViewModel : DaqTraceDisplayViewModel
    {
        private double[] spikeTime;
        private double[] spikeValue;
        private double fallingThreshold;
        private double risingThreshold;
        /// <summary>
        /// This is the number of timestamp units per second. 2,500,000 becomes 2.5 s.
        /// </summary>
        private readonly long timeBase = 1000000;
        private bool hideFallingThreshold;
        private bool hideRisingThreshold;

        public RawDataSpikeTsTraceDisplayViewModel(bool enableAccelerator, bool enableImpossibleMode, bool enableHighQuality) :
            base(enableAccelerator, enableImpossibleMode, enableHighQuality)
        {
            // The application resources must hold a Color under this key, because the unboxing
            // cast fails otherwise.
            Color selectedColor = (Color)Application.Current.TryFindResource("SpikeEventColor");
            var pointMarker = new SquarePointMarker { Width = 2, Height = 10, Stroke = selectedColor, Fill = selectedColor };

            var spikeMarkerData = new XyScatterRenderableSeriesViewModel
            {
                DataSeries = new XyDataSeries<double, double>(),

                StyleKey = "ScatterStyle",
                PointMarker = pointMarker,
                Stroke = selectedColor,
                XAxisId = "DefaultAxisId",
                YAxisId = "YAxis2",
                ResamplingMode = ResamplingMode.None
            };

            // AddSpikeTimestamps reaches this series by index 1. Any change to the series order
            // must keep it at that position.
            this.RenderableSeriesViewModels.Add(spikeMarkerData);
            this.hideFallingThreshold = true;
            this.hideRisingThreshold = true;
        }



        public double FallingThreshold
        {
            get { return fallingThreshold; }
            set
            {
                this.fallingThreshold = value;
                this.OnChanged("FallingThreshold");
            }
        }

        public double RisingThreshold
        {
            get { return risingThreshold; }
            set
            {
                this.risingThreshold = value;
                this.OnChanged("RisingThreshold");
            }
        }

        public bool HideRisingThreshold
        {
            get { return hideRisingThreshold; }
            set
            {
                this.hideRisingThreshold = value;
                this.OnChanged("HideRisingThreshold");
            }
        }

        public bool HideFallingThreshold
        {
            get { return hideFallingThreshold; }
            set
            {
                this.hideFallingThreshold = value;
                this.OnChanged("HideFallingThreshold");
            }
        }

        private void AllocateBuffersSpikeTs(int bufferSize)
        {
            this.spikeTime = new double[bufferSize];
            this.spikeValue = new double[bufferSize];
        }
        /// <summary>
        /// A null or empty list does nothing. The buffers are reallocated only when the count
        /// differs from the last call and are reused otherwise. Append adds to the points already
        /// in the series rather than replacing them.
        /// </summary>
        public void AddSpikeTimestamps(List<long> spikeTimestamps)
        {

            var spikeTimeIdx = 1;
            if (spikeTimestamps != null && spikeTimestamps.Count > 0)
            {
                if (this.spikeTime == null || this.spikeTime.Length != spikeTimestamps.Count)
                {
                    AllocateBuffersSpikeTs(spikeTimestamps.Count);
                }

                for (int i = 0; i < spikeTimestamps.Count; i++)
                {
                    this.spikeTime[i] = (double)spikeTimestamps[i] / (double)timeBase;

                    this.spikeValue[i] = 0.1;      
                }

                ((XyDataSeries<double, double>)this.RenderableSeriesViewModels[spikeTimeIdx].DataSeries).Append(this.spikeTime, this.spikeValue);
            }
        }

        /// <summary>
        /// The scan stops at the first point whose x is at or after signalMinTime, so i counts the
        /// leading points older than it, and the series x values are expected to be ascending. For
        /// example, x = 1, 2, 3 with a minimum of 2.5 gives i = 2, which removes two points. If
        /// every point is older, all of them are removed.
        /// </summary>
        public void RemoveOldEventsFromView(int index, double signalMinTime)
        {
            XyDataSeries<double, double> dataSeries = (XyDataSeries<double, double>)this.RenderableSeriesViewModels[index].DataSeries;

            if (dataSeries.Count == 0)
            {
                return;
            };

            int i;
            for (i = 0; i < dataSeries.Count; i++)
            {
                if (signalMinTime <= dataSeries.XValues[i])
                {
                    break;
                };
            };

            if (i > 1)
            {
                dataSeries.RemoveRange(0, i);
            }
            else if (i == 1)
            {
                dataSeries.RemoveAt(0);
            };
        }
    }
}

namespace AlvaLio.BurstAnalyzerDisplay
{
    using System.Collections.Generic;
    using System.Windows;

    using AlvaLio.Common;

    using WpfTools.MVVM;

    using AlvaLio.WpfHelper.ChartCustomization;

    /// <summary>
    /// Burst Analyzer Zoom view model class.
    /// </summary>
    public class BurstAnalyzerZoomDisplayViewModel : BurstTraceDisplayViewModel
    {
        /// <summary>
        /// Maximum timestamp value.
        /// </summary>
        private long maxTimestamp;

        /// <summary>
        /// Selected time resolution.
        /// </summary>
        private LongTimeResolutionInterval timeResolutionInterval;

        /// <summary>
        /// X axis property indicating whether axis label may be manipulated.
        /// </summary>
        private bool allowXAxisManipulations;

        /// <summary>
        /// Flag indicating whether the zoom chart is offline or shows live data
        /// </summary>
        private bool zoomOffline;

        /// <summary>
        /// Burst Analyzer Zoom Display view model class constructor.
        /// </summary>
        /// <param name="zoomDisplayTimeResolutionInterval">Initial selected zoom time resolution.</param>
        public BurstAnalyzerZoomDisplayViewModel(LongTimeResolutionInterval zoomDisplayTimeResolutionInterval)
        {
            this.TimeAxisLabelFormatter = new TimeAxisLabelFormatter();
            // Assigning through the setter computes the initial X axis range right away; the
            // interval must not be null.
            this.TimeResolutionInterval = zoomDisplayTimeResolutionInterval;
            // The setter below already computes the axis range; the border flag is set only after
            // that.
            this.networkBurstBorderVisible = true;
        }

        #region Public Properties

        /// <summary>
        /// X axis property indicating whether axis label may be manipulated.
        /// </summary>
        public bool AllowXAxisManipulations
        {
            get
            {
                return this.allowXAxisManipulations;
            }

            set
            {
                this.allowXAxisManipulations = value;
                this.OnChanged(nameof (this.AllowXAxisManipulations));
            }
        }
        #endregion

        public bool ZoomOffline
        {
            get { return this.zoomOffline; }
            set
            {
                this.zoomOffline = value;
                this.OnChanged(nameof(this.ZoomOffline));
            }
        }

        /// <summary>
        /// Set selected zoom time resolution property setter.
        /// </summary>
        private LongTimeResolutionInterval TimeResolutionInterval
        {
            set
            {
                this.timeResolutionInterval = value;
                this.applyZoomTimeAxisChanges();
            }
        }

        /// <summary>
        /// Get access to time axis label formatter.
        /// </summary>
        public TimeAxisLabelFormatter TimeAxisLabelFormatter { get; }

        /// <summary>
        /// Gets or sets selected interval for overview time axis visible range
        /// </summary>
        public string TimeResolution
        {
            get
            {
                return this.timeResolutionInterval.ActualDescription;
            }

            set
            {
                // Update current time only if the value exists. Combo box doesn't provide locking mechanism.
                if (this.timeResolutionInterval.ContainsDescription(value))
                {
                    this.timeResolutionInterval.SelectTimeRange(value);
                    this.OnChanged(nameof(this.TimeResolution));
                    this.applyZoomTimeAxisChanges();
                }
            }
        }

        /// <summary>
        /// Gets time resolution list.
        /// </summary>
        public List<string> TimeResolutionList => this.timeResolutionInterval.GetAllDescriptions();

        /// <summary>
        ///  Maximum timestamp caption property used to compute x axis horizontal window range.
        /// </summary>
        internal long MaxTimestamp
        {
            get
            {
                return this.maxTimestamp;
            }

            set
            {
                // Zero resets the value, otherwise the value may only grow.
                if (value == 0 || this.maxTimestamp < value)
                {
                    this.maxTimestamp = value;
                    this.applyZoomTimeAxisChanges();
                }
            }
        }

        /// <summary>
        ///  Sets the X axis range of inner charts after the time resolution and <see cref="maxTimestamp"/> properties 
        ///  were changed.
        /// </summary>
        private void applyZoomTimeAxisChanges()
        {
            // Enforce the selected time resolution as minimal size for the zoom display.
            double internalMaxTimestamp = System.Math.Max(this.MaxTimestamp / 1e6, this.timeResolutionInterval.ActualValueInSecondsD);

            // Same window as the overview: the last interval length ending at the maximum, clamped
            // at 0. Example: 3 s max with a 5 s window gives 0 to 5.
            double from = internalMaxTimestamp > this.timeResolutionInterval.ActualValueInSecondsD ? internalMaxTimestamp - this.timeResolutionInterval.ActualValueInSecondsD : 0;

            this.ReactOnZoomExtentChanged(from, internalMaxTimestamp, this.MaxTimestamp);
        }

        /// <summary>
        /// Set the XAxisRange property of the display view models
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        public void SetXAxisRange(double from, double to)
        {
            this.XAxisRange = new SciChart.Data.Model.DoubleRange(from, to);
        }
    }

}

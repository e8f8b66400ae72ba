using SciChart.Data.Model;

namespace AlvaLio.Common
{
    /// <summary>
    /// View model base class for trace displays.
    /// </summary>
    public abstract class TraceDisplayViewModelBase : DisplayViewModelBase
    {
        /// <summary>
        /// Kept protected so derived view models can set the range without raising a change
        /// notification.
        /// </summary>
        protected IRange<double> xAxisRange;

        /// <summary>
        /// Gets or sets the range of the displayed time.
        /// </summary>
        public IRange<double> XAxisRange
        {
            // The setter raises the change notification every time, even when the same range is
            // assigned again.
            get { return this.xAxisRange; }
            set
            {
                this.xAxisRange = value;
                this.OnChanged(nameof(XAxisRange));
            }
        }

        protected IRange voltageRange;

        /// <summary>
        /// Gets or sets the range of the displayed voltage (or current).
        /// </summary>
        public IRange VoltageRange
        {
            get { return this.voltageRange; }
            set
            {
                this.voltageRange = value;
                this.OnChanged(nameof(VoltageRange));
            }
        }
    }
}

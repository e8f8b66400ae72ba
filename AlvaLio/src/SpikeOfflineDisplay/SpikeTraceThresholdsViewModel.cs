using System;
using System.Diagnostics.CodeAnalysis;
using AlvaLio.Common;
using AlvaLio.WpfHelper;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;

namespace AlvaLio.SpikeOfflineDisplay
{
    /// <summary> A spike trace view model with thresholds.</summary>
    public class SpikeTraceThresholdsViewModel : SpikeTraceViewModel
    {
        /// <summary>
        /// Occurs when the rising threshold has changed.
        /// </summary>
        public event Action<DisplayIdent> EvtRisingThresholdChanged;

        /// <summary>
        /// Occurs when the falling threshold has changed.
        /// </summary>
        public event Action<DisplayIdent> EvtFallingThresholdChanged;
        
        /// <summary>
        /// The falling spike threshold
        /// </summary>
        private double fallingSpikeThreshold;

        /// <summary>
        /// The rising spike threshold.
        /// </summary>
        private double risingSpikeThreshold;

        /// <summary>
        /// if set to <c>true</c> [hide falling threshold].
        /// </summary>
        private bool hideFallingThreshold;

        /// <summary>
        /// if set to <c>true</c> [hide rising threshold].
        /// </summary>
        private bool hideRisingThreshold;       

        /// <summary>
        /// Gets or sets the falling spike threshold.
        /// </summary>
        /// <value>The falling spike threshold.</value>
        public double FallingSpikeThreshold
        {
            // Setting a threshold raises both the general property change and the
            // threshold-specific event, so listeners for a given display can react to the new
            // value.
            get { return this.fallingSpikeThreshold; }
            set
            {
                this.fallingSpikeThreshold = value;
                this.OnChanged();
                this.OnFallingThresholdChanged();
            }
        }

        /// <summary>
        /// Gets or sets the rising spike threshold.
        /// </summary>
        /// <value>The rising spike threshold.</value>
        public double RisingSpikeThreshold
        {
            get { return this.risingSpikeThreshold; }
            set
            {
                this.risingSpikeThreshold = value;
                this.OnChanged();
                this.OnRisingThresholdChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [hide falling threshold].
        /// </summary>
        /// <value><c>true</c> if [hide falling threshold]; otherwise, <c>false</c>.</value>
        public bool HideFallingThreshold
        {
            get { return this.hideFallingThreshold; }
            set
            {
                this.hideFallingThreshold = value;
                this.OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [hide rising threshold].
        /// </summary>
        /// <value><c>true</c> if [hide rising threshold]; otherwise, <c>false</c>.</value>
        public bool HideRisingThreshold
        {
            get { return this.hideRisingThreshold; }
            set
            {
                this.hideRisingThreshold = value;
                this.OnChanged();
            }
        }

        /// <summary>
        /// Raised on every assignment, including when the value is unchanged and during
        /// construction.
        /// </summary>
        private void OnFallingThresholdChanged()
        {
            // The event carries only the display ident; handlers read the new value from the
            // property.
            this.EvtFallingThresholdChanged?.Invoke(this.DisplayIdent);
        }

        private void OnRisingThresholdChanged()
        {
            this.EvtRisingThresholdChanged?.Invoke(this.DisplayIdent);
        }
    }
}

/*
 * Extends the spike trace view model with a rising and a falling threshold, plus a hide flag for
 * each. Setting a threshold raises a property change for binding and then the matching event
 * carrying this display's DisplayIdent, so a listener can tell which display changed. The hide
 * flags only raise property changes.
 */
using System;
using SciChart.Charting.Model.DataSeries;
using AlvaLio.Common;

namespace AlvaLio.SpikeOfflineDisplay.TimestampDisplay
{
    public class SpikeTraceThresholdsViewModel : SpikeTraceViewModel
    {
        /// <summary>
        /// Subscribers receive the DisplayIdent of the display whose threshold changed, not the new
        /// value, and read the value from the property.
        /// </summary>
        public event Action<DisplayIdent> EvtRisingThresholdChanged;
        public event Action<DisplayIdent> EvtFallingThresholdChanged;

        private void OnFallingSpikeThresholdChanged()
        {
            EvtFallingThresholdChanged?.Invoke(DisplayIdent);
        }

        private void OnRisingSpikeThresholdChanged()
        {
            EvtRisingThresholdChanged?.Invoke(DisplayIdent);
        }

        private double fallingSpikeThreshold;
        public double FallingSpikeThreshold
        {
            get { return fallingSpikeThreshold; }
            set
            {
                // There is no equality check, so assigning the same value still raises the
                // property change and the event.
                fallingSpikeThreshold = value;
                // The property change goes out before the event, and both happen after the new
                // value is stored, so handlers of either see it.
                OnChanged("FallingSpikeThreshold");
                OnFallingSpikeThresholdChanged();
            }
        }

        private double risingSpikeThreshold;
        public double RisingSpikeThreshold
        {
            get { return risingSpikeThreshold; }
            set
            {
                risingSpikeThreshold = value;
                OnChanged("RisingSpikeThreshold");
                OnRisingSpikeThresholdChanged();
            }
        }


        private bool hideFallingThreshold;
        public bool HideFallingThreshold
        {
            get { return hideFallingThreshold; }
            set
            {
                hideFallingThreshold = value;
                OnChanged("HideFallingThreshold");
            }
        }

        private bool hideRisingThreshold;
        public bool HideRisingThreshold
        {
            get { return hideRisingThreshold; }
            set
            {
                hideRisingThreshold = value;
                OnChanged("HideRisingThreshold");
            }
        }
        
    }
}

/*
 * Shows the filter of the selected array in the window and lets it be edited. Each parameter
 * setter goes through Change: it edits the FilterParameter object that
 * filterInstrument.GetFilterParameter returns for SelectedArray in place, then has the instrument
 * rebuild its filter and tell the connected instruments, then refreshes the window. Getters read
 * that same object fresh each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BranelorUserControls;
using LorreNia.BranelorFilterInstrument;

namespace CommonInstruments.CommonFilterInstrument
{
    /// <summary>
    /// Base of the filter view models: the filter of the selected array as the window shows and
    /// edits it; every change filters the shown data again and is passed on to the connected
    /// instruments.
    /// </summary>
    public abstract class FilterInstrumentViewModelBase : InstrumentViewModelBase
    {
        protected readonly FilterInstrumentBase filterInstrument;
        private int selectedArray;

        protected FilterInstrumentViewModelBase(FilterInstrumentBase filterInstrument) : base("Filter")
        {
            this.filterInstrument = filterInstrument;
            MultiwellLayoutViewModel = new MultiwellLayoutViewModel(filterInstrument.FilterSettings.MultiwellLayoutSettings);
        }

        public MultiwellLayoutViewModel MultiwellLayoutViewModel { get; }

        /// <summary>
        /// Every EnFilterType value, listed once when the view model is made.
        /// </summary>
        public List<EnFilterType> AvailableFilterTypes { get; } = Enum.GetValues(typeof(EnFilterType)).Cast<EnFilterType>().ToList();

        public int SelectedArray
        {
            get => selectedArray;
            // The new index is not range-checked; GetFilterParameter gives the first entry for an
            // array without its own.
            set
            {
                selectedArray = value;
                RefreshGui();
            }
        }

        public EnFilterType FilterType
        {
            get => Parameter.FilterType;
            set => Change(p => p.FilterType = value);
        }

        public int Order
        {
            get => Parameter.Order;
            // Clamped to 1..8: 0 becomes 1, 12 becomes 8.
            set => Change(p => p.Order = Math.Max(1, Math.Min(8, value)));
        }

        public double LowerCutoffFrequency
        {
            get => Parameter.LowerCutoffFrequency;
            // Each cutoff is clamped on its own to at least 0.001: -5 becomes 0.001.
            set => Change(p => p.LowerCutoffFrequency = Math.Max(0.001, value));
        }

        public double UpperCutoffFrequency
        {
            get => Parameter.UpperCutoffFrequency;
            set => Change(p => p.UpperCutoffFrequency = Math.Max(0.001, value));
        }

        public int DownsamplingFactor
        {
            get => Parameter.DownsamplingFactor;
            set => Change(p => p.DownsamplingFactor = Math.Max(1, value));
        }

        /// <summary>
        /// For an array without its own entry, this is the first entry's object, so edits change
        /// that one.
        /// </summary>
        private FilterParameter Parameter => filterInstrument.GetFilterParameter(SelectedArray);

        public virtual void RefreshGui()
        {
            // One edit can alter several shown values (a clamped entry, a new array), so no single
            // name is passed.
            OnChanged(string.Empty);
        }

        private void Change(Action<FilterParameter> change)
        {
            // The edit must come first: FilterParameterChanged builds the new filter and sample
            // rate from it, and RefreshGui then shows the clamped value.
            change(Parameter);
            filterInstrument.FilterParameterChanged();
            RefreshGui();
        }
    }
}

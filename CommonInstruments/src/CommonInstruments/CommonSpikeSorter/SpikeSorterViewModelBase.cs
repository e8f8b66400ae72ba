/*
 * Serves as the base for spike-sorter view models, holding the sorter reference, a display name
 * with a truncated form and the overlay-count choice. Overlay changes and layout are handed to
 * subclasses through abstract members.
 */
using System.Collections.Generic;
using System.Linq;
using Branelor.MeaConfigurations;
using CaldaNor;
using WpfTools.MVVM;

namespace CommonInstruments.CommonSpikeSorter
{
    /// <summary>
    /// Class containing properties and methods mappable to WorkingInstrumentViewModel and graphical mapping to SpikeSorter
    /// </summary>
    public abstract class SpikeSorterViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Shared choices for how many overlays to show; the first entry, 5, is the initial
        /// selection.
        /// </summary>
        public static readonly int[] Overlays = { 5, 10, 20, 50, 100 };

        /// <summary>
        /// Reference to instance of Spike Sorter
        /// </summary>
        protected readonly SpikeSorterBase SpikeSorter;

        private string userDefinedInstrumentName;
        private int selectedOverlayNumber;

        public abstract void SetLayout(DisplayElectrodeArrayLayout displayLayout, string arrayName);

        protected abstract void SetOverlayNumber(int overlays);

        public string UserDefinedInstrumentName
        {
            get { return userDefinedInstrumentName ?? "Spike Sorter"; }
            set
            {
                userDefinedInstrumentName = value;
                OnChanged("UserDefinedInstrumentName");
                OnChanged("ShortenedUserDefinedInstrumentName");
            }
        }

        public string ShortenedUserDefinedInstrumentName => UserDefinedInstrumentName.Truncate(16);

        public List<int> OverlayNumbers { get; private set; }

        public int SelectedOverlayNumber
        {
            get { return selectedOverlayNumber; }
            set
            {
                // Only a real change calls SetOverlayNumber and notifies, and the subclass hook
                // runs before the notification.
                if (selectedOverlayNumber != value)
                {
                    selectedOverlayNumber = value;
                    SetOverlayNumber(value);
                    OnChanged("SelectedOverlayNumber");
                }
            }
        }

        /// <summary>
        /// Passes null, which leaves SpikeSorter unset.
        /// </summary>
        public SpikeSorterViewModelBase()
            : this(null)
        {
        }

        public SpikeSorterViewModelBase(SpikeSorterBase spikeSorter)
        {
            // Copies the shared array into a per-instance list and sets the field directly, so
            // SetOverlayNumber is not called during construction.
            OverlayNumbers = Overlays.ToList();
            selectedOverlayNumber = Overlays[0];
            SpikeSorter = spikeSorter;
        }
    }
}

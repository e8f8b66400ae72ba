using System.Collections.ObjectModel;
using System.Linq;
using AlvaLio.Common;
using WelraTra;
using WelraTra.Helper;
using CaldaNor;

namespace AlvaLio.DataDisplay
{
    /// <summary>
    /// ViewModel responsible for the Electrode Data Display.
    /// </summary>
    public class DataDisplayViewModel : OverviewZoomDisplayViewModel
    {

        /// <summary>
        /// Holds all the displayed items.
        /// </summary>
        public ObservableCollection<DaqTraceDisplayViewModel> DisplayItems
        {
            get
            {
                // Returns a new collection on every read, so changes to it never reach
                // displayItems; the property change notification is what refreshes bindings.
                return displayItems == null ? new ObservableCollection<DaqTraceDisplayViewModel>() : 
                    new ObservableCollection<DaqTraceDisplayViewModel>(displayItems.Cast<DaqTraceDisplayViewModel>());
            }
        }

        /// <summary>
        /// UI representation.
        /// </summary>
        public DataDisplay DataDisplayView { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="dataDisplaySettings"></param>
        public DataDisplayViewModel(DataDisplaySettings dataDisplaySettings)
            : base(dataDisplaySettings, 60, false)
        {
        }

        /// <param name="dataDisplaySettings"></param>
        public void SetDataDisplaySettings(DataDisplaySettings dataDisplaySettings)
        {
            // Defaults are filled according to TestMode before the base applies the settings.
            dataDisplaySettings.SetDefaultValuesIfNull(TestMode);
            SetOverviewZoomDisplaySettings(dataDisplaySettings);
        }


        /// Hides the base method, as OnChanged needs to be triggered on `DisplayItems`.
        public new void SetChannelLayout(IChannelLayoutDescription channelLayoutDescription, bool enableAccelerator, bool enableImpossibleMode, bool enableHighQuality)
        {
            // The base builds the layout; DisplayItems is raised afterwards because its getter
            // builds a copy that cannot notify by itself.
            base.SetChannelLayout(channelLayoutDescription, enableAccelerator, enableImpossibleMode, enableHighQuality);
            OnChanged("DisplayItems");
        }

    }
}

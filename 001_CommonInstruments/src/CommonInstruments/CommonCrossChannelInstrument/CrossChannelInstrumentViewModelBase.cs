using Branelor.MeaConfigurations;
using BranelorSDK.Core.Instruments.Accessories.VisualAppearance;
using WelraTra.Helper;
using WpfTools.MVVM;

namespace CommonInstruments.CommonCrossChannelInstrument
{
    /// <summary>
    /// Base of the cross-channel view models: the instrument, its name, and the layouts of the
    /// input electrodes and of the output channels as they change.
    /// </summary>
    public abstract class CrossChannelInstrumentViewModelBase : ViewModelBase
    {
        private string userDefinedInstrumentName;

        protected CrossChannelInstrumentViewModelBase(CrossChannelInstrumentBase crossChannelInstrument)
        {
            CrossChannelInstrument = crossChannelInstrument;
        }

        public CrossChannelInstrumentBase CrossChannelInstrument { get; }

        public string UserDefinedInstrumentName
        {
            get => userDefinedInstrumentName ?? "Cross-Channel";
            set
            {
                userDefinedInstrumentName = value;
                OnChanged(nameof(UserDefinedInstrumentName));
            }
        }

        /// <summary>
        /// Forgets both layouts (no input connected).
        /// </summary>
        public virtual void ResetLayout()
        {
        }

        /// <summary>
        /// The electrodes of the input array (null for none) and the array's name.
        /// </summary>
        public abstract void InputChannelLayoutChangedTo(DisplayElectrodeArrayLayout displayLayout, string arrayName);

        /// <summary>
        /// The output channels (null for none).
        /// </summary>
        public abstract void OutputChannelLayoutChangeTo(IChannelLayoutDescription outputLayout);

        public virtual void ThemeChanged(Theme oldTheme, Theme newTheme)
        {
        }
    }
}

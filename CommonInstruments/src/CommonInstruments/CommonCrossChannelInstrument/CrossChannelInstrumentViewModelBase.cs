using Branelor.MeaConfigurations;
using BranelorSDK.Core.Instruments.Accessories.VisualAppearance;
using WelraTra.Helper;

namespace CommonInstruments.CommonCrossChannelInstrument
{
    /// <summary>
    /// Base of the cross-channel view models: the instrument, its name, and the layouts of the
    /// input electrodes and of the output channels as they change.
    /// </summary>
    public abstract class CrossChannelInstrumentViewModelBase : InstrumentViewModelBase
    {

        protected CrossChannelInstrumentViewModelBase(CrossChannelInstrumentBase crossChannelInstrument) : base("Cross-Channel")
        {
            CrossChannelInstrument = crossChannelInstrument;
        }

        public CrossChannelInstrumentBase CrossChannelInstrument { get; }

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

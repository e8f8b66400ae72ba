using WpfTools.MVVM;

namespace CommonInstruments
{
    /// <summary>
    /// What the instrument view models share: the name the user gave the instrument, else its
    /// default name.
    /// </summary>
    public abstract class InstrumentViewModelBase : ViewModelBase
    {
        private readonly string defaultInstrumentName;
        private string userDefinedInstrumentName;

        protected InstrumentViewModelBase(string defaultInstrumentName)
        {
            this.defaultInstrumentName = defaultInstrumentName;
        }

        public string UserDefinedInstrumentName
        {
            get => userDefinedInstrumentName ?? defaultInstrumentName;
            set
            {
                userDefinedInstrumentName = value;
                OnChanged(nameof(UserDefinedInstrumentName));
            }
        }
    }
}

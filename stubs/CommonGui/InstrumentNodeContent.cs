// Stand-in for the missing CommonGui library: only the members this program calls.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using BranelorSDK.Core.ExtensionDefinitions;
using BranelorSDK.Core.Instruments.Contracts;

namespace CommonGui
{
    /// <summary>
    /// What a diagram node stands for: one instrument of the experiment with its metadata, window
    /// (InstrumentUI), icon and the name the user gave it. The main window's data template shows
    /// Image and Label.
    /// </summary>
    public abstract class InstrumentNodeContentBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Longest name the docking header shows in full.
        /// </summary>
        private const int MaxShortenedNameLength = 30;

        private string userDefinedInstrumentName;

        protected InstrumentNodeContentBase(IBranelorExtensionMetadata metadata, IMultichannelSuiteInstrument instrument, ImageSource image)
        {
            Metadata = metadata ?? throw new ArgumentNullException(nameof(metadata));
            Instrument = instrument ?? throw new ArgumentNullException(nameof(instrument));
            Image = image;
            userDefinedInstrumentName = (instrument as InstrumentBase)?.UserDefinedInstrumentName;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IBranelorExtensionMetadata Metadata { get; }

        public IMultichannelSuiteInstrument Instrument { get; }

        public InstrumentID InstrumentIdentifier
        {
            get { return Instrument.ID; }
        }

        /// <summary>
        /// The instrument's window, shown in the docking manager.
        /// </summary>
        public FrameworkElement InstrumentUI
        {
            get { return (Instrument as InstrumentBase)?.UI; }
        }

        public string UniqueName
        {
            get { return Metadata.UniqueName; }
        }

        public string DisplayName
        {
            get { return Metadata.DisplayName; }
        }

        /// <summary>
        /// The device category the metadata names ("DataSource" is Explorer).
        /// </summary>
        public ExtensionEnumerations.DeviceCategory DeviceCategory
        {
            get { return ExtensionEnumerations.GetDeviceCategoryFromString(Metadata.DeviceCategory); }
        }

        /// <summary>
        /// The palette category the metadata names ("Data Sources" is Explorer).
        /// </summary>
        public ExtensionEnumerations.PaletteCategory PaletteCategory
        {
            get { return ExtensionEnumerations.GetPaletteCategoryFromDisplayString(Metadata.PaletteCategory); }
        }

        public ImageSource Image { get; }

        public string UserDefinedInstrumentName
        {
            get { return userDefinedInstrumentName; }
            set
            {
                userDefinedInstrumentName = value;
                OnChanged(nameof(UserDefinedInstrumentName));
                OnChanged(nameof(ShortenedUserDefinedInstrumentName));
                OnChanged(nameof(Label));
            }
        }

        /// <summary>
        /// The node's caption: the user's name for the instrument, else its display name and instance.
        /// </summary>
        public string Label
        {
            get { return string.IsNullOrWhiteSpace(userDefinedInstrumentName) ? $"{DisplayName} ({Instrument.ID.Instance})" : userDefinedInstrumentName; }
        }

        /// <summary>
        /// The caption cut to 30 characters ("..." marks a cut), for the docking header.
        /// </summary>
        public string ShortenedUserDefinedInstrumentName
        {
            get
            {
                string name = Label;
                return name.Length <= MaxShortenedNameLength ? name : name.Substring(0, MaxShortenedNameLength - 3) + "...";
            }
        }

        protected void OnChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// The content of an instrument node.
    /// </summary>
    public class InstrumentNodeContent : InstrumentNodeContentBase
    {
        public InstrumentNodeContent(IBranelorExtensionMetadata metadata, IMultichannelSuiteInstrument instrument, ImageSource image)
            : base(metadata, instrument, image)
        {
        }
    }
}

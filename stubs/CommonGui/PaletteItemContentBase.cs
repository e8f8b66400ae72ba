// Stand-in for the missing CommonGui library: only the members this program calls.
using System;
using System.ComponentModel;
using System.Windows.Media;
using BranelorSDK.Core.ExtensionDefinitions;

namespace CommonGui
{
    /// <summary>
    /// What a symbol palette item stands for: the plug-in's metadata, its name and icon. The main
    /// window's data template shows Image and DisplayName.
    /// </summary>
    public class PaletteItemContentBase : INotifyPropertyChanged
    {
        private ImageSource image;

        public PaletteItemContentBase()
        {
        }

        public PaletteItemContentBase(IBranelorExtensionMetadata metadata)
        {
            Metadata = metadata ?? throw new ArgumentNullException(nameof(metadata));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IBranelorExtensionMetadata Metadata { get; }

        public string UniqueName
        {
            get { return Metadata?.UniqueName ?? string.Empty; }
        }

        public string DisplayName
        {
            get { return Metadata?.DisplayName ?? string.Empty; }
        }

        public string Description
        {
            get { return Metadata?.Description ?? string.Empty; }
        }

        /// <summary>
        /// The Guid of the plug-in (Guid.Empty if its metadata has none or a malformed one).
        /// </summary>
        public Guid Guid
        {
            get { return System.Guid.TryParse(Metadata?.Guid, out Guid guid) ? guid : System.Guid.Empty; }
        }

        public ImageSource Image
        {
            get { return image; }
            set
            {
                image = value;
                OnChanged(nameof(Image));
            }
        }

        protected void OnChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

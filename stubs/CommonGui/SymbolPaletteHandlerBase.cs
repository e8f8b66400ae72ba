// Stand-in for the missing CommonGui library: only the members this program calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using BranelorSDK.Core.ExtensionDefinitions;
using Syncfusion.Windows.Diagram;

namespace CommonGui
{
    /// <summary>
    /// Fills the symbol palette of a diagram control with the plug-ins, one item per plug-in in a
    /// group per palette category, and enables or disables groups and single items.
    /// </summary>
    public abstract class SymbolPaletteHandlerBase
    {
        protected readonly DiagramControl diagramControl;

        /// <summary>
        /// The group of the recorder; the derived palette decides where it is shown.
        /// </summary>
        protected readonly SymbolPaletteGroup recorderGroup = new SymbolPaletteGroup();

        private readonly string defaultInstrumentImagePath;
        private readonly string defaultInstrumentImagePathNotFound;

        /// <param name="diagramControl">The diagram whose palette is filled.</param>
        /// <param name="defaultInstrumentImagePath">URI of the icon of plug-ins without an icon of their own.</param>
        /// <param name="defaultInstrumentImagePathNotFound">File name of the icon (among this library's pictures) shown when an icon cannot be loaded.</param>
        /// <param name="pluginPath">Folder of the plug-in assemblies (the instrument factory searches the program folder itself).</param>
        protected SymbolPaletteHandlerBase(DiagramControl diagramControl, string defaultInstrumentImagePath, string defaultInstrumentImagePathNotFound, string pluginPath)
        {
            this.diagramControl = diagramControl ?? throw new ArgumentNullException(nameof(diagramControl));
            this.defaultInstrumentImagePath = defaultInstrumentImagePath;
            this.defaultInstrumentImagePathNotFound = defaultInstrumentImagePathNotFound;
        }

        /// <summary>
        /// The content object of a new palette item for the plug-in.
        /// </summary>
        protected abstract PaletteItemContentBase CreateNewPaletteItemContent(IBranelorExtensionMetadata metaData);

        /// <summary>
        /// The icon of the plug-in; by default the common default icon.
        /// </summary>
        public virtual Uri GetInstrumentImageUri(IBranelorExtensionMetadata metaData)
        {
            return GetDefaultInstrumentImageUri(metaData);
        }

        protected Uri GetDefaultInstrumentImageUri(IBranelorExtensionMetadata metaData)
        {
            return new Uri(defaultInstrumentImagePath, UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// Titles the group and appends it to the palette.
        /// </summary>
        protected void AddSymbolPaletteGroup(SymbolPaletteGroup group, string label)
        {
            group.Label = label;
            group.Background = diagramControl.SymbolPalette.SymbolPaletteGroupBackground;
            SymbolPalette.SetFilterIndexes(group, new Int32Collection(new[] { 0 }));
            diagramControl.SymbolPalette.SymbolGroups.Add(group);
        }

        /// <summary>
        /// A palette item for the plug-in, showing its icon and name.
        /// </summary>
        protected SymbolPaletteItem CreateStandardPaletteItem(IBranelorExtensionMetadata metaData)
        {
            PaletteItemContentBase content = CreateNewPaletteItemContent(metaData);
            content.Image = BitmapResourceTools.GetImageSourceFromUri(GetInstrumentImageUri(metaData), defaultInstrumentImagePathNotFound);
            return new SymbolPaletteItem { Content = content, ToolTip = metaData.Description };
        }

        /// <summary>
        /// Adds the plug-ins to groups titled with their key (the palette category), making the
        /// groups that are missing.
        /// </summary>
        public void AddInstrumentsToPalette(SortedDictionary<string, List<IBranelorExtensionMetadata>> instrumentsByCategory)
        {
            foreach (var pair in instrumentsByCategory)
            {
                SymbolPaletteGroup group = diagramControl.SymbolPalette.SymbolGroups.FirstOrDefault(g => g.Label == pair.Key);
                if (group == null)
                {
                    group = new SymbolPaletteGroup();
                    AddSymbolPaletteGroup(group, pair.Key);
                }
                foreach (IBranelorExtensionMetadata metaData in pair.Value)
                {
                    group.Items.Add(CreateStandardPaletteItem(metaData));
                }
            }
        }

        /// <summary>
        /// Adds the recorder plug-ins to the recorder group.
        /// </summary>
        public void AddRecordersToPalette(IEnumerable<IBranelorExtensionMetadata> recorders)
        {
            foreach (IBranelorExtensionMetadata metaData in recorders)
            {
                recorderGroup.Items.Add(CreateStandardPaletteItem(metaData));
            }
        }

        /// <summary>
        /// The palette item of the plug-in with this unique name (the name of an item without a
        /// device), searched in every group; null if there is none.
        /// </summary>
        public SymbolPaletteItem FindPaletteItem(string uniqueName)
        {
            return GetAllItems().FirstOrDefault(i => (i.Content as PaletteItemContentBase)?.UniqueName == uniqueName);
        }

        public void EnableEntirePalette(bool enable)
        {
            diagramControl.SymbolPalette.IsEnabled = enable;
        }

        public void EnableRecorderPalette(bool enable)
        {
            recorderGroup.IsEnabled = enable;
        }

        /// <summary>
        /// Enables or disables the item of one plug-in (nothing happens if it is not in the palette).
        /// </summary>
        public void EnableSingleInstrument(string uniqueName, bool enable)
        {
            SymbolPaletteItem item = FindPaletteItem(uniqueName);
            if (item != null)
            {
                item.IsEnabled = enable;
            }
        }

        private IEnumerable<SymbolPaletteItem> GetAllItems()
        {
            var groups = diagramControl.SymbolPalette.SymbolGroups.ToList();
            if (!groups.Contains(recorderGroup))
            {
                groups.Add(recorderGroup);
            }
            return groups.SelectMany(g => g.Items.OfType<SymbolPaletteItem>());
        }
    }
}

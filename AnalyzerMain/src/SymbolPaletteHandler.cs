using GalteLio.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


using Syncfusion.Windows.Diagram;

namespace AnalyzerMain
{
    using CommonGui;
    using BranelorSDK.Core.ExtensionDefinitions;
    /// <summary>
    /// A SymbolPaletteHandler manages all interactions with the diagram that are assisted by the symbol palette
    /// like drag and drop of new items or mapping of stream displays and stream converters to the corresponding
    /// devices.
    /// </summary>
    public class SymbolPaletteHandler : SymbolPaletteHandlerBase
    {
        /// <summary>
        /// A palette group that is used by only the Analyzer.
        /// </summary>
        private SymbolPaletteGroup dataSourcesGroup;

        private SymbolPaletteGroup videoGroup;

        /// <summary>
        /// Gets the flag if datasources group is enabled
        /// </summary>
        public bool IsDatasourcesGroupEnabled
        {
            get
            {
                return dataSourcesGroup.IsEnabled;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="diagramControl">The diagram control that is handled</param>
        /// <param name="defaultInstrumentImagePath">Default path to instrument icon images</param>
        /// <param name="defaultInstrumentImagePathNotFound">Default path to instrument icon images if original images has not been loaded</param>
        /// <param name="pluginPath">Path to the plugins</param>
        /// <param name="edition">The edition of the application</param>
        public SymbolPaletteHandler(DiagramControl diagramControl, string defaultInstrumentImagePath, string defaultInstrumentImagePathNotFound, string pluginPath, GeneralTools.EnEdition edition)
          : base(diagramControl, defaultInstrumentImagePath, defaultInstrumentImagePathNotFound, pluginPath)
        {
            // The groups are built here, so dataSourcesGroup and videoGroup are never null once
            // construction ends. The Add and Enable methods and IsDatasourcesGroupEnabled rely on
            // that.
            CreateSymbolPalette(edition);
        }

        /// <summary>
        /// Items are appended in the key order of the sorted dictionary, then in list order within
        /// each key. Calling this twice adds the items a second time.
        /// </summary>
        public void AddExplorerToPalette(SortedDictionary<string, List<IBranelorExtensionMetadata>> branelorExtensionMetadata)
        {
            foreach (List<IBranelorExtensionMetadata> list in branelorExtensionMetadata.Values)
            {
                foreach (IBranelorExtensionMetadata item in list)
                {
                    SymbolPaletteItem paletteItem = CreateStandardPaletteItem(item);
                    this.dataSourcesGroup.Items.Add(paletteItem);
                }
            }
        }

        public void AddVideosToPalette(SortedDictionary<string, List<IBranelorExtensionMetadata>> branelorExtensionMetadata)
        {
            foreach (List<IBranelorExtensionMetadata> list in branelorExtensionMetadata.Values)
            {
                foreach (IBranelorExtensionMetadata item in list)
                {
                    SymbolPaletteItem paletteItem = CreateStandardPaletteItem(item);
                    this.videoGroup.Items.Add(paletteItem);
                }
            }
        }

        /// <summary>
        /// Creates a new instance of the palette item content type that builds the visual representation in the palette
        /// of the Analyzer.
        /// </summary>
        /// <param name="metaData">The meta data of the instrument or explorer</param>
        /// <returns>The new palette item content</returns>
        protected override PaletteItemContentBase CreateNewPaletteItemContent(IBranelorExtensionMetadata metaData)
        {
            return new PaletteItemContent(metaData);
        }

        /// <summary>
        /// Creates a symbol palette for Multi Channel Analyzer
        /// </summary>
        /// <param name="edition">The edition of the application</param>
        private void CreateSymbolPalette(GeneralTools.EnEdition edition)
        {
            // Groups and filters are cleared first, so the palette holds only what is built below.
            this.diagramControl.SymbolPalette.SymbolGroups.Clear();
            var symbolFilters = this.diagramControl.SymbolPalette.SymbolFilters;
            symbolFilters.Clear();

            // Create Palette Item markers
            // Explorer
            this.dataSourcesGroup = new SymbolPaletteGroup();
            AddSymbolPaletteGroup(dataSourcesGroup, ExtensionEnumerations.GetPaletteCategoryDisplayString(ExtensionEnumerations.PaletteCategory.Explorer));

            // The video group is created in every edition, so AddVideosToPalette and
            // EnableVideoPalette still work in the Light edition. There it is simply never added
            // to the palette.
            this.videoGroup = new SymbolPaletteGroup();
            if (edition != GeneralTools.EnEdition.Light)
            {
                AddSymbolPaletteGroup(videoGroup, ExtensionEnumerations.GetPaletteCategoryDisplayString(ExtensionEnumerations.PaletteCategory.Video));
            }

            // new int[2] yields two zero indexes. The only filter added below is "All", at index
            // 0.
            SymbolPalette.SetFilterIndexes(this.recorderGroup, new System.Windows.Media.Int32Collection(new int[2]));

            this.recorderGroup.Background = this.diagramControl.SymbolPalette.SymbolPaletteGroupBackground;
            this.recorderGroup.Label = ExtensionEnumerations.GetPaletteCategoryDisplayString(ExtensionEnumerations.PaletteCategory.AmplifierInstrument);

            this.recorderGroup.PanelVisibility = Visibility.Visible;
            // The recorder group is configured in every edition but shown only outside the Light
            // edition.
            if (edition != GeneralTools.EnEdition.Light)
            {
                this.diagramControl.SymbolPalette.SymbolGroups.Add(this.recorderGroup);
            }

            // Create palette filters
            SymbolPaletteFilter filter = new SymbolPaletteFilter
            {
                Label = "All"
            };
            this.diagramControl.SymbolPalette.SymbolFilters.Add(filter);
        }

        /// <summary>
        /// Explorer names resolve to icons in the ExplorerPlugins assembly and offline analysis
        /// names to MellaNo. Any other name gets the base default image. For
        /// "SpikeExplorer" the path is BranelorSpikeExplorer/Resources/Images/BranelorSpikeExplorerIcon.png
        /// inside ExplorerPlugins.
        /// </summary>
        public override System.Uri GetInstrumentImageUri(IBranelorExtensionMetadata metaData)
        {
            switch (metaData.UniqueName)
            {
                case "RawDataExplorer":
                case "SpikeExplorer":
                case "SweepExplorer":
                    return GetDataExplorerImageUri(metaData);
                case "OfflineRecorder":
                case "OfflineSweeps":
                case "OfflineFilterInstrument":
                case "OfflineCrossChannelInstrument":
                case "OfflineSpikeSorter":
                case "OfflinePSTH":
                case "OfflineSpikeDetector":
                case "OfflineSpikeAnalyzer":
                case "OfflineBurstAnalyzer":
                case "OfflineSweepAnalyzer":
                    return GetAnalyzerImageUri(metaData);
            }
            return GetDefaultInstrumentImageUri(metaData);
        }

        private Uri GetDataExplorerImageUri(IBranelorExtensionMetadata metaData)
        {
            return new Uri($"pack://application:,,,/ExplorerPlugins;component/Branelor{metaData.UniqueName}/Resources/Images/Branelor{metaData.UniqueName}Icon.png");
        }
        private Uri GetAnalyzerImageUri(IBranelorExtensionMetadata metaData)
        {
            return new Uri($"pack://application:,,,/MellaNo;component/Branelor{metaData.UniqueName}/Resources/Images/Branelor{metaData.UniqueName}Icon.png");
        }

        /// <summary>
        /// Expects a palette item for this name whose content is a PaletteItemContent. It only sets
        /// the used flag and leaves IsEnabled as it is.
        /// </summary>
        public void HandleExplorerNodeAddition(string instrumentNameWithDeviceID)
        {
            PaletteItemContent outputDevicePaletteItem = FindPaletteItem(instrumentNameWithDeviceID).Content as PaletteItemContent;
            outputDevicePaletteItem.IsDataSourceUsedAsNode = true;
        }

        /// <summary>
        /// Resets all three explorer items at once, re-enabling them and clearing the used flag.
        /// Other items in the group are left untouched. Every item in this group is expected to
        /// hold PaletteItemContent.
        /// </summary>
        public void HandleExplorerNodeRemoval()
        {
            foreach (SymbolPaletteItem palletItem in dataSourcesGroup.Items)
            {
                PaletteItemContent explorerNode = palletItem.Content as PaletteItemContent;
                if (explorerNode.UniqueName == "RawDataExplorer" || explorerNode.UniqueName == "SpikeExplorer" || explorerNode.UniqueName == "SweepExplorer")
                {
                    palletItem.IsEnabled = true;
                    explorerNode.IsDataSourceUsedAsNode = false;
                }
            }
        }

        /// <summary>
        /// Enables or disables the data source group.
        /// </summary>
        /// <param name="enable">True to enable and false to disable</param>
        public void EnableDataSourcesPalette(bool enable)
        {
            this.dataSourcesGroup.IsEnabled = enable;
        }

        /// <summary>
        /// Enables or disables the video group.
        /// </summary>
        /// <param name="enable">True to enable and false to disable</param>
        public void EnableVideoPalette(bool enable)
        {
            this.videoGroup.IsEnabled = enable;
        }
    }
}

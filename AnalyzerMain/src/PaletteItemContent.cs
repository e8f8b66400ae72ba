/*
 * Palette entry content that adds four change-notifying flags to PaletteItemContentBase: whether
 * Dacq and the headstage are connected, and whether the data source is used by another instance or
 * as a node. Each setter stores its value and calls OnChanged so that bound views update.
 */
using CommonGui;
using BranelorSDK.Core.ExtensionDefinitions;
using System.Windows.Controls;

namespace AnalyzerMain
{
    public class PaletteItemContent : PaletteItemContentBase
    {
        private bool isHeadstageConnected;
        private bool isDacqConnected;
        private bool isDataSourceUsedByOtherInstance;
        private bool isDataSourceUsedAsNode;

        public bool IsDacqConnected
        {
            get => isDacqConnected;
            set 
            { 
                isDacqConnected = value;
                OnChanged(nameof(IsDacqConnected));
            }
        }
        public bool IsHeadstageConnected { get => isHeadstageConnected;
            set
            { 
                isHeadstageConnected = value;
                OnChanged(nameof(IsHeadstageConnected));
            }
        }
        public bool IsDataSourceUsedByOtherInstance { get => isDataSourceUsedByOtherInstance;
            set 
            { 
                isDataSourceUsedByOtherInstance = value;
                OnChanged(nameof(IsDataSourceUsedByOtherInstance));
            } }

        public bool IsDataSourceUsedAsNode { get => isDataSourceUsedAsNode; 
            set
            {
                isDataSourceUsedAsNode = value;
                OnChanged(nameof(IsDataSourceUsedAsNode));
            } 
        }

        /// <summary>
        /// Without metadata, both connection flags start true. The metadata constructor leaves all
        /// four flags false, and the two data-source flags start false in both constructors.
        /// </summary>
        public PaletteItemContent()
        {
            IsDacqConnected = true;
            IsHeadstageConnected = true;
        }

        public PaletteItemContent(IBranelorExtensionMetadata metadata) : base(metadata)
        {

        }
    }
}

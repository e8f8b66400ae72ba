/*
 * Code-behind for the XAML view of the offline cross-channel instrument; its constructor only
 * loads the markup.
 */
using System.Windows;
using System.Windows.Controls;
using CommonInstruments.CommonCrossChannelInstrument;
using AlvaLio.DataDisplayAnalyzer;
using BranelorSDK.Core.Instruments.Contracts;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using AlvaLio.Common;
using GalteLio;
using BranelorSDK.Core.Instruments.Accessories.VisualAppearance;
using BranelorSDK.Core.Ports;
using BranelorSDK.Core.Streams;
using static BranelorSDK.Core.Streams.ChannelStateMap;
using WelraTra.Helper;

namespace MellaNo.SolneRia
{
    public partial class OfflineCrossChannelInstrumentUI : UserControl
    {
        public OfflineCrossChannelInstrumentUI()
        {
            // InitializeComponent builds the controls declared in the XAML, so they do not exist
            // before this call.
            this.InitializeComponent();
        }
    }
}

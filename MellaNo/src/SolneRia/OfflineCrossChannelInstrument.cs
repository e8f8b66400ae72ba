using System.Windows;
using BranelorSDK.Core.ExtensionDefinitions;
using BranelorSDK.Core.Instruments.Accessories.VisualAppearance;
using BranelorSDK.Core.Ports;
using BranelorSDK.Core.Streams;
using CaldaNor;
using CommonInstruments.CommonCrossChannelInstrument;
using WelraTra.Helper;

namespace MellaNo.SolneRia
{
    /// <summary>
    /// Offline cross-channel instrument: the channels of the connected explorer's (or instrument's)
    /// electrode data are combined across channels (by default the common average reference) and
    /// sent on; the window shows the input and the output channels of what is explored.
    /// </summary>
    [BranelorExtensionMetadata(UniqueName = "OfflineCrossChannelInstrument",
        Description = "Channels computed across the input channels",
        DisplayName = "Cross-Channel",
        DeviceCategory = "None",
        PaletteCategory = "General",
        Guid = "5E0C2E4B-7A6D-4F51-9B2C-2D8F1C7A9E34",
        OperationMode = "Analyzer",
        VersionMajor = 1,
        VersionMinor = 0,
        VersionPatchLevel = 0,
        VersionBuild = "0",
        ReleaseTag = "Public",
        StatusTag = "Standard",
        Cardinality = "Multiple",
        BundleName = "MellaNo",
        Author = "Example Instruments Ltd.",
        Copyright = "(c) 2023 Example Instruments Ltd. All rights reserved.",
        Url = "http://www.instruments.example",
        IconImagePath = "Resources/BranelorOfflineCrossChannelInstrumentIcon.png")]
    public class OfflineCrossChannelInstrument : CrossChannelInstrumentBase
    {
        public OfflineCrossChannelInstrument()
        {
            // This is set before the settings and streams are created in this constructor.
            isOfflineInstrument = true;
            Settings = new CrossChannelSettings();
            InitializeStreams();
            crossChannelInstrumentViewModel = new OfflineCrossChannelInstrumentViewModel(this);
        }

        /// <summary>
        /// The constructor sets this field to an OfflineCrossChannelInstrumentViewModel, so the
        /// cast holds unless the field is reassigned elsewhere.
        /// </summary>
        private OfflineCrossChannelInstrumentViewModel ViewModel => (OfflineCrossChannelInstrumentViewModel)crossChannelInstrumentViewModel;

        protected override FrameworkElement LoadUI()
        {
            var ui = new OfflineCrossChannelInstrumentUI { DataContext = crossChannelInstrumentViewModel };
            SetLayout(false);
            return ui;
        }

        public override void ThemeChanged(Theme oldTheme, Theme newTheme)
        {
            crossChannelInstrumentViewModel.ThemeChanged(oldTheme, newTheme);
        }

        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            // With no input stream settings, nothing is registered for progress, yet the start
            // still reports success.
            if (GetInPortStreamSettings() != null)
            {
                ViewModel.IsDataAcquisitionRunning = true;
                progressHandler.AddStream(GetInPortStreamSettings());
            }
            return ResultTuple.CreateOkTuple();
        }

        protected override ResultTuple DoStopDataProcessing(bool fromRecordingFinished)
        {
            ViewModel.IsDataAcquisitionRunning = false;
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Sends the output channels of every packet (first data, data, progress, each with the
        /// packet's end) and passes the stop packet on under the own stream.
        /// </summary>
        protected override void DoContinuousWork(DataEventArgs dataEventArgs)
        {
            // When canceled or without input, every packet is dropped, the stop packet included.
            // The input stream is then never marked finished in the progress handler.
            if (IsDataAcquisitionCanceled || GetInPortStreamSettings() == null)
            {
                return;
            }
            DataOutPort outPort = Ports.GetDataOutPort(EnStreamType.Analog);
            if (dataEventArgs is StopPacketEventsArgs)
            {
                // The stop packet is sent under the output's own stream ID, not the input's; only
                // afterwards is the input stream marked finished.
                outPort.SendEvtStopPacket(new StopPacketEventsArgs(crossChannelStreamSettings.StreamID));
                progressHandler.SetStreamFinished(GetInPortStreamSettings().StreamID);
                return;
            }
            if (dataEventArgs is DataPacketEventArgs dataPacket)
            {
                DataPacketEventArgs output = GetCrossChannelData(dataPacket.DataPacket);
                // First-data is sent for every packet, not only the first. First-data and progress
                // both carry the end time of the output packet.
                outPort.SendEvtFirstData(new ProgressEventArgs(output.DataPacket.To, output.StreamID));
                outPort.SendEvtNewData(output);
                outPort.SendEvtProgress(new ProgressEventArgs(output.DataPacket.To, output.StreamID));
            }
        }

        protected override void HandleExplorerStarted(long startTime)
        {
            Ports.GetDataOutPort(EnStreamType.Analog).SendEvtExplorerStarted(startTime);
        }

        /// <summary>
        /// Shows the explored input and its output channels (while the window is open) and sends
        /// the output on.
        /// </summary>
        protected override void HandleExplorerDataPacket(DataEventArgs dataEventArgs)
        {
            // Only data packets are handled here; other explorer packets are not passed on.
            if (!(dataEventArgs is DataPacketEventArgs dataPacket))
            {
                return;
            }
            // The output is computed even with the window closed, because it is always sent on
            // below.
            DataPacketEventArgs output = GetCrossChannelData(dataPacket.DataPacket);
            if (Settings.IsInstrumentWindowOpen)
            {
                // BeginInvoke only queues the display update, so the packet can be sent on below
                // before the displays show it.
                UIAction.BeginInvoke(() =>
                {
                    foreach (var display in new[] { ViewModel.InputOfflineDataDisplayVM, ViewModel.OutputOfflineDataDisplayVM })
                    {
                        // Both displays get the packet's span as their x range, its times divided
                        // by 1e6. For example, From 2 500 000 gives 2.5.
                        display.OfflineDataOverviewDisplayViewModel.SetXAxisRange(dataPacket.DataPacket.From / 1e6, dataPacket.DataPacket.To / 1e6);
                        // The zoom views are cleared so they hold nothing from the previous
                        // packet.
                        display.OfflineDataZoomDisplayViewModel.ClearData();
                    }
                    ViewModel.InputOfflineDataDisplayVM.AddElectrodeData(dataPacket.DataPacket);
                    ViewModel.OutputOfflineDataDisplayVM.AddElectrodeData(output.DataPacket);
                });
            }
            Ports.GetDataOutPort(EnStreamType.Analog).SendEvtExplorerDatapacket(output);
        }

        protected override void HandleExplorerFinished()
        {
            Ports.GetDataOutPort(EnStreamType.Analog).SendEvtExplorerFinished();
        }

        protected override void HandleEvtExplorerXAxisPosition(ExplorerXAxisPositionEventArgs evtExplorerXAxisPosition)
        {
            Ports.GetDataOutPort(EnStreamType.Analog).SendEvtExplorerXAxisPosition(evtExplorerXAxisPosition);
        }

        /// <summary>
        /// Takes the layout, channels and sample rate of the input, makes the output channels for
        /// them and passes the change on.
        /// </summary>
        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction,
            out bool notifyOutPort, bool isFromDeserialize, Branelor.DeviceTools.DeviceID deviceID)
        {
            // The out port is notified for every listed action, and also when StreamSettings is
            // null. Only unlisted actions clear the flag.
            notifyOutPort = true;
            if (args.StreamSettings == null)
            {
                return;
            }
            switch (changedAction)
            {
                case EnStreamSettingsChangedAction.StreamRemoved:
                    // Removing the input clears the output's channels and layout. The view is
                    // reset synchronously on the UI thread, since Invoke waits for it.
                    progressHandler.RemoveStream(args.StreamSettings.StreamID);
                    crossChannelStreamSettings.ChannelStateMap = null;
                    crossChannelStreamSettings.MeaLayout = null;
                    UIAction.Invoke(() => crossChannelInstrumentViewModel.ResetLayout());
                    break;

                // Only the progress flag changes, so the channels and layout stay as they are.
                case EnStreamSettingsChangedAction.DoesNotSendProgressChanged:
                    progressHandler.UpdateDoesNotSendProgress(args.StreamSettings.StreamID, args.StreamSettings.DoesNotSendProgress);
                    break;

                case EnStreamSettingsChangedAction.StreamAdded:
                case EnStreamSettingsChangedAction.SelectedArrayChanged:
                case EnStreamSettingsChangedAction.ChannelSelectionChanged:
                case EnStreamSettingsChangedAction.SettingsChanged:
                case EnStreamSettingsChangedAction.StreamChanged:
                case EnStreamSettingsChangedAction.PhysicalUnitInfoHandlerChanged:
                case EnStreamSettingsChangedAction.SampleRateChanged:
                    TakeInPortStreamSettings(args, changedAction, isFromDeserialize);
                    break;

                default:
                    notifyOutPort = false;
                    break;
            }
        }
    }
}

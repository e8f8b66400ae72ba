using System.Collections.Generic;
using System.Linq;
using System.Windows;
using AlvaLio.SpikeSorterDisplay;
using Branelor.DataStream;
using Branelor.NeuroTools;
using BranelorSDK.Core.ExtensionDefinitions;
using BranelorSDK.Core.Ports;
using BranelorSDK.Core.Streams;
using CaldaNor;
using CommonInstruments.CommonSpikeSorter;
using WelraTra.Helper;

namespace MellaNo.BranelorOfflineSpikeSorter
{
    /// <summary>
    /// Offline spike sorter: sorts the spike cutouts of the connected explorer or spike detector
    /// into units per channel. While exploring, the cutouts of the explored window are sorted when
    /// the window has been sent; during an analysis a channel is sorted once it has enough spikes,
    /// and the rest at its end. The sorted spikes go on as timestamps and cutouts tagged with their
    /// unit.
    /// </summary>
    [BranelorExtensionMetadata(UniqueName = "OfflineSpikeSorter",
        Description = "Sorts spikes into units",
        DisplayName = "Spike Sorter",
        DeviceCategory = "None",
        PaletteCategory = "General",
        Guid = "B3A61F0E-4C2D-4E7B-8F95-6A1D2C3E4F50",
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
        IconImagePath = "Resources/BranelorOfflineSpikeSorterIcon.png")]
    public class OfflineSpikeSorter : SpikeSorterBase
    {
        private long explorerWindowEnd;

        /// <summary>
        /// True between the end of an explored window and the first packet of the next one (some
        /// explorers send no start for their cutouts).
        /// </summary>
        private bool explorerWindowFinished = true;

        public OfflineSpikeSorter()
        {
            isOfflineInstrument = true;
            // The sorted spikes of a window or an analysis are all shown, not only the newest.
            SpikeSorterTraceDisplayViewModel.showOnlySpikesOfClustering = true;
            spikeSorterViewModel = new OfflineSpikeSorterViewModel(this);
        }

        private OfflineSpikeSorterViewModel ViewModel => (OfflineSpikeSorterViewModel)spikeSorterViewModel;

        protected override FrameworkElement LoadUI()
        {
            return new OfflineSpikeSorterUI { DataContext = spikeSorterViewModel };
        }

        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            UIAction.Invoke(ViewModel.ClearData);
            return base.DoStartDataProcessing(args);
        }

        protected override void HandleExplorerStarted(long startTime)
        {
            StartExplorerWindow(startTime);
            foreach (DataOutPort port in Ports.GetDataOutPorts())
            {
                port.SendEvtExplorerStarted(startTime);
            }
        }

        protected override void HandleEvtExplorerXAxisPosition(ExplorerXAxisPositionEventArgs evtExplorerXAxisPosition)
        {
            explorerWindowEnd = evtExplorerXAxisPosition.Offset + evtExplorerXAxisPosition.Range;
            foreach (DataOutPort port in Ports.GetDataOutPorts())
            {
                port.SendEvtExplorerXAxisPosition(evtExplorerXAxisPosition);
            }
        }

        /// <summary>
        /// Shows the explored cutouts and collects them for sorting.
        /// </summary>
        protected override void HandleExplorerDataPacket(DataEventArgs dataEventArgs)
        {
            if (!(dataEventArgs is DataSweepsEventArgs cutouts))
            {
                return;
            }
            if (explorerWindowFinished)
            {
                StartExplorerWindow(cutouts.From);
            }
            explorerWindowEnd = System.Math.Max(explorerWindowEnd, cutouts.To);
            List<DataSegment<int>> segments = cutouts.Segments.Values.SelectMany(s => s).ToList();
            UIAction.BeginInvoke(() =>
            {
                foreach (DataSegment<int> segment in segments)
                {
                    ViewModel.SpikeSorterOfflineDisplayViewModel.AddSegmentData(segment);
                }
            });
            foreach (KeyValuePair<int, List<Spike>> released in AddCutouts(cutouts))
            {
                HandleSortedSpikes(released.Key, released.Value, explorerWindowEnd, true);
            }
        }

        /// <summary>
        /// Sorts what the window brought and sends it on.
        /// </summary>
        protected override void HandleExplorerFinished()
        {
            FinishSorting(explorerWindowEnd, true);
            explorerWindowFinished = true;
            foreach (DataOutPort port in Ports.GetDataOutPorts())
            {
                port.SendEvtExplorerFinished();
            }
        }

        /// <summary>
        /// A new explored window: its spikes are sorted anew.
        /// </summary>
        private void StartExplorerWindow(long startTime)
        {
            ResetSorting();
            explorerWindowEnd = startTime;
            explorerWindowFinished = false;
            UIAction.Invoke(ViewModel.ClearData);
        }

        /// <summary>
        /// Shows the sorted spikes of a channel: their waveforms by unit and their positions in the
        /// channel's feature space.
        /// </summary>
        protected override void ShowSortedSpikes(int hwid, List<Spike> spikes, long to)
        {
            int entityID = channelEntities.TryGetValue(hwid, out var entity) ? entity.ID : hwid;
            List<DataSegment<int>> segments = MakeSegments(hwid, entityID, spikes);
            List<ClusterData> clusters = spikes.Select(s =>
            {
                double[] features = spikeSorterComputation.GetFeatureCoordinates(hwid, s);
                return new ClusterData(features[0], features[1], features[2], s);
            }).ToList();
            UIAction.BeginInvoke(() =>
            {
                if (ViewModel.SpikeSorterDisplayViewModel.GainValues?.CalibrationData.ContainsKey(hwid) == true)
                {
                    ViewModel.SpikeSorterDisplayViewModel.AddSegmentData(hwid, segments, to);
                }
                ViewModel.SpikeSorterDisplayViewModel.AddClusterData(hwid, clusters, to);
            });
        }
    }
}

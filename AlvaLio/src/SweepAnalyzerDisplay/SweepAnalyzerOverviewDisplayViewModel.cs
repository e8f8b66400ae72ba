/*
 * Arranges a grid of per-channel trace view models from an electrode array layout and pushes sweep
 * data, axis ranges and regions of interest into them. SetLayout has to run first: it rebuilds the
 * display collection cell by cell and the index from hardware ID to trace view models, which
 * AddSweeps, GetTraceViewModelForDisplay and SetRois read. The pre-trigger value from
 * SetPreTrigger is kept and handed to the traces on each later AddSweeps call. Range setters and
 * ClearAllData reach every cell, hidden placeholders included.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AlvaLio.Common;
using Branelor.DataStream;
using SciChart.Data.Model;
using WpfTools.MVVM;

namespace AlvaLio.SweepAnalyzerDisplay
{
    public class SweepAnalyzerOverviewDisplayViewModel : ViewModelBase
    {
        private int columns;
        /// <summary>
        /// Maps a hardware ID to every trace view model showing it; it holds a list because the
        /// layout may place the same ID in more than one cell.
        /// </summary>
        private readonly Dictionary<int, List<SweepAnalyzerTraceDisplayViewModel>> idxChannelIdToDisplayVm;
        private int rows;
        private double preTrigger;
        /// <summary>
        /// Raised by OnEvtChannelDisplaySelected, which passes the identity through unchanged.
        /// </summary>
        public event Action<DisplayIdent> EvtChannelDisplaySelected;
        public ObservableCollection<SweepAnalyzerTraceDisplayViewModel> SweepAnalyzerDisplayItems { get; }

        public int Rows
        {
            get => rows;
            set
            {
                rows = value;
                OnChanged(nameof(Rows));
            }
        }

        public int Columns
        {
            get => columns;
            set
            {
                columns = value;
                OnChanged(nameof(Columns));
            }
        }

        public SweepAnalyzerOverviewDisplayViewModel()
        {
            SweepAnalyzerDisplayItems = new ObservableCollection<SweepAnalyzerTraceDisplayViewModel>();
            idxChannelIdToDisplayVm = new Dictionary<int, List<SweepAnalyzerTraceDisplayViewModel>>();
            Rows = 1;
            Columns = 1;
            preTrigger = 0;
        }

        public void OnEvtChannelDisplaySelected(DisplayIdent obj)
        {
            EvtChannelDisplaySelected?.Invoke(obj);
        }

        public void ClearAllData()
        {
            foreach (SweepAnalyzerTraceDisplayViewModel vm in SweepAnalyzerDisplayItems)
            {
                vm.ClearAllData();
            }
        }

        public void AddSweeps(Dictionary<int, List<DataSegment<int>>> sweeps, GalteLio.ElectrodeGains gainValues, double electrodeSampleRate)
        {
            foreach (var sweep in sweeps)
            {
                var data = sweep.Value.Last(); //only display last trigger
                foreach (var electrode in data.Segments)
                {
                    // Electrodes with no cell in the current layout are skipped, so their data is
                    // dropped rather than stored.
                    if (!idxChannelIdToDisplayVm.ContainsKey(electrode.Key))
                        continue;
                    foreach (var tracevm in idxChannelIdToDisplayVm[electrode.Key])
                    {
                        // The calibration entry is looked up with the same electrode key, and the
                        // stored pre-trigger goes with each segment, so SetPreTrigger must come
                        // before AddSweeps to take effect.
                        tracevm.AddSegmentData(preTrigger, data.TimeStamp, electrode.Value, gainValues.CalibrationData[electrode.Key], 
                            gainValues.Ge2100OffsetCorrection, electrodeSampleRate);
                    }
                }  
            }
        }

        public void SetVoltageRange(double min, double max)
        {
            foreach (var display in SweepAnalyzerDisplayItems)
            {
                display.VoltageRange = new DoubleRange(min, max);
            }
        }

        public void SetXAxisRange(double from, double to)
        {
            foreach (var display in SweepAnalyzerDisplayItems)
            {
                display.XAxisRange = new DoubleRange(from, to);
            }
        }

        public void SetPreTrigger(double pre)
        {
            preTrigger = pre;
        }

        public SweepAnalyzerTraceDisplayViewModel GetTraceViewModelForDisplay(DisplayIdent displayIdent)
        {
            // When several cells show the same hardware ID, only the first one added, in row-major
            // order, is returned.
            if (idxChannelIdToDisplayVm.ContainsKey(displayIdent.HardwareID))
                return idxChannelIdToDisplayVm[displayIdent.HardwareID].FirstOrDefault();
            return null;
        }

        public void SetLayout(Branelor.MeaConfigurations.DisplayElectrodeArrayLayout displayLayout)
        {
            Rows = displayLayout.DisplayLayoutRows;
            Columns = displayLayout.DisplayLayoutColumns;
            // Clearing both the collection and the index keeps view models from an earlier layout
            // from receiving further sweep data.
            SweepAnalyzerDisplayItems.Clear();
            idxChannelIdToDisplayVm.Clear();
            Dictionary<int, string> names = displayLayout.GetChannelDisplayNames(false);
            for (int r = 0; r < displayLayout.DisplayLayoutRows; ++r)
            {
                for (int c = 0; c < displayLayout.DisplayLayoutColumns; ++c)
                {
                    // A result of -1 marks a grid position without a channel; such a cell still
                    // gets a hidden placeholder, so the collection holds exactly one item per cell
                    // in row-major order, e.g. a 2 by 3 layout always gives 6 items.
                    int idx = displayLayout.GetHwIDFromRowColumn(r, c);
                    var newViewModel = new SweepAnalyzerTraceDisplayViewModel();

                    if (idx != -1)  // valid hw id
                    {
                        DisplayIdent displayIdent = new DisplayIdent(r, c, idx);
                        newViewModel.DisplayIdent = displayIdent;
                        newViewModel.Visibility = System.Windows.Visibility.Visible;
                        // Channels missing from the name table get an empty display name.
                        newViewModel.DisplayName = names.ContainsKey(idx) ? names[idx] : string.Empty;
                        SweepAnalyzerDisplayItems.Add(newViewModel);
                        if (idxChannelIdToDisplayVm.ContainsKey(idx))   // key already contained
                            idxChannelIdToDisplayVm[idx].Add(newViewModel);
                        else    // key is not yet contained
                            idxChannelIdToDisplayVm[idx] = new List<SweepAnalyzerTraceDisplayViewModel>() { newViewModel };
                    }
                    else
                    {
                        newViewModel.DisplayIdent = null;
                        SweepAnalyzerDisplayItems.Add(newViewModel);
                        newViewModel.Visibility = System.Windows.Visibility.Hidden;
                    }
                }
            }
        }

        public void SetRois(Dictionary<int, List<GalteLio.Parameter.Roi>> rois)
        {
            foreach (var display in SweepAnalyzerDisplayItems)
            {
                // Placeholder cells get a single zero-width ROI so their ROI list is never empty.
                if (display.DisplayIdent == null)
                {
                    display.Rois = new List<GalteLio.Parameter.Roi> { new GalteLio.Parameter.Roi(0, 0) };
                    display.Visibility = System.Windows.Visibility.Collapsed;  // hide rois on electrodes that are not part of the recording
                    continue;
                }
                if (rois.ContainsKey(display.DisplayIdent.HardwareID))
                {
                    // The caller's list is assigned as is, so ApplyRoiToAll later changes those
                    // same Roi objects.
                    display.Rois = rois[display.DisplayIdent.HardwareID];
                    continue;
                }
                // Channels with no ROI entry get the same treatment as placeholders, which turns a
                // Visible cell from SetLayout into a collapsed one.
                display.Rois = new List<GalteLio.Parameter.Roi>() { new GalteLio.Parameter.Roi(0, 0) };
                display.Visibility = System.Windows.Visibility.Collapsed;  // hide rois on electrodes that are not part of the recording
            }
        }

        /// <summary>
        /// Copies From and To by position into each display's existing ROIs; each display's own
        /// count sets how many are copied, so the given list needs at least as many entries as the
        /// longest ROI list.
        /// </summary>
        public void ApplyRoiToAll(List<GalteLio.Parameter.Roi> rois)
        {
            foreach (var display in SweepAnalyzerDisplayItems)
                for (int i = 0; i < display.Rois.Count; ++i)
                {
                    display.Rois[i].From = rois[i].From;
                    display.Rois[i].To = rois[i].To;
                }
        }

        public SweepAnalyzerTraceDisplayViewModel GetTraceViewModelForDisplay(int row, int col)
        {
            // Skips placeholders and returns null when no channel cell sits at that row and
            // column.
            return SweepAnalyzerDisplayItems.FirstOrDefault(b => b.DisplayIdent != null && b.DisplayIdent.DisplayRow == row && b.DisplayIdent.DisplayColumn == col);
        }

        public IRange<double> GetVoltageRange()
        {
            // Reads the range of the first channel cell; SetVoltageRange gives all cells the same
            // range, so it stands for the grid. First throws when no channel cell exists, e.g.
            // before SetLayout.
            return (IRange<double>)SweepAnalyzerDisplayItems.Where(
                    (b) => (b.DisplayIdent != null && b.DisplayIdent.HardwareID >= 0))
                .First().VoltageRange;
        }
    }
}

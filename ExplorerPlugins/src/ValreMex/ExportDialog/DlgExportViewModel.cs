/*
 * Backs the export dialog. Every setting property reads and writes straight through to the shared
 * DlgExportSettings, so the choices outlive this view model, and each setter raises change
 * notifications for the bindings. Setting EventPlotItems reselects events by their saved display
 * names. CmdExport is enabled only when no export is running, ReaderIsNull returns false and the
 * chosen method has the events it needs. Running it converts the times and rows into
 * ExplorerExportEventArgs and calls RawDataExplorer.Export, with the busy flag, spinner and wait
 * cursor set around the call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using AlvaLio.EventExplorerDisplay;
using ExplorerPlugins.Common.ExplorerEvents;
using WpfTools.MVVM;

namespace ExplorerPlugins.ValreMex.ExportDialog
{
    /// <summary>
    /// View model of the raw data explorer's event related export: the export method, the event(s)
    /// and the times around them; Export hands them to RawDataExplorer.Export.
    /// </summary>
    public class DlgExportViewModel : ViewModelBase
    {
        /// <summary>
        /// Owned by the caller; every edit made here changes that object directly.
        /// </summary>
        private readonly DlgExportSettings settings;
        private readonly RawDataExplorer rawDataExplorer;
        private ObservableCollection<EventPlotData> eventPlotItems = new ObservableCollection<EventPlotData>();
        private EventPlotData selectedEvent1;
        private EventPlotData selectedEvent2;
        private bool isExportActionEnabled = true;
        private int branelorSpinnerState;

        public DlgExportViewModel(DlgExportSettings settings, RawDataExplorer rawDataExplorer)
        {
            this.settings = settings;
            this.rawDataExplorer = rawDataExplorer;
            CmdExport = new ActionCommand(OnExport, CanExport);
        }

        public ICommand CmdExport { get; }

        /// <summary>
        /// Enum.GetValues lists every member in order of its underlying value; these fill the
        /// method choice.
        /// </summary>
        public IEnumerable<EnExportMethod> ExportMethods => (EnExportMethod[])Enum.GetValues(typeof(EnExportMethod));

        public EnExportMethod ExportMethod
        {
            get => settings.ExportMethod;
            set
            {
                // The two computed properties depend on ExportMethod, so their bindings are
                // notified as well.
                settings.ExportMethod = value;
                OnChanged(nameof(ExportMethod));
                OnChanged(nameof(IsEventSelectionEnabled));
                OnChanged(nameof(IsPairedEvents));
            }
        }

        /// <summary>
        /// The event rows of the explorer's events panel.
        /// </summary>
        public ObservableCollection<EventPlotData> EventPlotItems
        {
            get => eventPlotItems;
            set
            {
                // A null collection is replaced by an empty one so that the lookups below and
                // CanExport's Count need no null checks.
                eventPlotItems = value ?? new ObservableCollection<EventPlotData>();
                OnChanged(nameof(EventPlotItems));
                // The events chosen last time are chosen again when they are still there.
                SelectedEvent1 = eventPlotItems.FirstOrDefault(e => e.EventDisplayName == settings.EventName1) ?? eventPlotItems.FirstOrDefault();
                // Both selections fall back to the first row. Example: with saved names "A" and
                // "B" and rows [C, B], event 1 becomes C and event 2 becomes B, and
                // settings.EventName1 is then rewritten to "C".
                SelectedEvent2 = eventPlotItems.FirstOrDefault(e => e.EventDisplayName == settings.EventName2) ?? eventPlotItems.FirstOrDefault();
            }
        }

        public EventPlotData SelectedEvent1
        {
            get => selectedEvent1;
            set
            {
                selectedEvent1 = value;
                settings.EventName1 = value?.EventDisplayName ?? string.Empty;
                OnChanged(nameof(SelectedEvent1));
            }
        }

        public EventPlotData SelectedEvent2
        {
            get => selectedEvent2;
            set
            {
                selectedEvent2 = value;
                settings.EventName2 = value?.EventDisplayName ?? string.Empty;
                OnChanged(nameof(SelectedEvent2));
            }
        }

        /// <summary>
        /// The event timestamps export writes all event rows and needs no choice.
        /// </summary>
        public bool IsEventSelectionEnabled => ExportMethod != EnExportMethod.EventTimestamps;

        public bool IsPairedEvents => ExportMethod == EnExportMethod.BetweenPairedEvents;

        public double PreTimeInMs
        {
            get => settings.PreTimeInMs;
            set
            {
                // Negative input is clamped to zero, e.g. -50 is stored as 0.
                settings.PreTimeInMs = Math.Max(0, value);
                OnChanged(nameof(PreTimeInMs));
            }
        }

        public double PostTimeInMs
        {
            get => settings.PostTimeInMs;
            set
            {
                settings.PostTimeInMs = Math.Max(0, value);
                OnChanged(nameof(PostTimeInMs));
            }
        }

        public double TimeoutInMs
        {
            get => settings.TimeoutInMs;
            set
            {
                settings.TimeoutInMs = Math.Max(0, value);
                OnChanged(nameof(TimeoutInMs));
            }
        }

        /// <summary>
        /// False while an export runs; the dialog cannot be closed then.
        /// </summary>
        public bool IsExportActionEnabled
        {
            get => isExportActionEnabled;
            set
            {
                isExportActionEnabled = value;
                OnChanged(nameof(IsExportActionEnabled));
            }
        }

        /// <summary>
        /// Bound by the dialog's spinner: 0 hidden, 1 turning.
        /// </summary>
        public int BranelorSpinnerState
        {
            get => branelorSpinnerState;
            set
            {
                branelorSpinnerState = value;
                OnChanged(nameof(BranelorSpinnerState));
            }
        }

        private bool CanExport(object _)
        {
            // The busy flag comes first, so the command stays disabled for the whole export.
            if (!IsExportActionEnabled || rawDataExplorer == null || rawDataExplorer.ReaderIsNull())
            {
                return false;
            }

            if (ExportMethod == EnExportMethod.EventTimestamps)
            {
                // The timestamp export ignores both selections and needs only at least one row.
                return EventPlotItems.Count > 0;
            }

            // Paired export needs both events; every other method needs only the first.
            return SelectedEvent1 != null && (!IsPairedEvents || SelectedEvent2 != null);
        }

        /// <summary>
        /// Example: the default 100 ms becomes 100,000,000 ns. The long cast truncates, so
        /// 0.0000005 ms becomes 0. The second event is passed only for paired export.
        /// </summary>
        private void OnExport(object _)
        {
            // The export takes its times in ns (it divides them by 1000 to get µs); the events are
            // in µs.
            var args = new ExplorerExportEventArgs(ExportMethod,
                (long)(PreTimeInMs * 1000000), (long)(PostTimeInMs * 1000000), (long)(TimeoutInMs * 1000000),
                ToExportEventData(SelectedEvent1), IsPairedEvents ? ToExportEventData(SelectedEvent2) : null);

            // While this is false, CanExport returns false and DlgExport.OnClosing cancels closing
            // the window.
            IsExportActionEnabled = false;
            BranelorSpinnerState = 1;
            // The previous override is kept so that it can be restored, rather than being cleared.
            var cursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                rawDataExplorer.Export(args);
            }
            finally
            {
                // Runs even when Export throws, so the dialog never stays locked; the exception
                // still propagates.
                Mouse.OverrideCursor = cursor;
                BranelorSpinnerState = 0;
                IsExportActionEnabled = true;
            }
        }

        /// <summary>
        /// A null row gives null, which OnExport passes as the second event when the method is not
        /// paired.
        /// </summary>
        private static ExportEventData ToExportEventData(EventPlotData eventPlotData)
        {
            if (eventPlotData == null)
            {
                return null;
            }

            // A null coordinate list gives an empty event list. Start and end are truncated to
            // whole µs, e.g. 1234.9 becomes 1234.
            var events = (eventPlotData.EventCoordinatesList ?? new List<EventCoordinate>())
                .Select(c => new ExportEvent((long)c.X1, (long)c.X2)).ToList();
            return new ExportEventData(eventPlotData.EventDisplayName, events);
        }
    }
}

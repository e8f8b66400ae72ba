/*
 * Backs a spike-analysis panel by building three offline display models and keeping bin time in a
 * unit converter. Edits through BinTime and BinTimeUnit are copied into the analyzer's settings as
 * nanoseconds. Without an analyzer, the constructor builds only parameterless display models and
 * leaves the converter, export command and analyzer unset. With one, the spike and bin displays
 * get their own parameter lists and display settings. SetLayout forwards one layout to all three
 * displays, and export is raised as an event for listeners to handle.
 */
using System.Collections.Generic;
using AlvaLio.SpikeAnalyzerOfflineDisplay;
using System.Windows.Input;
using GalteLio.Parameter;
using GalteLio.UserInteraction;
using Branelor.MeaConfigurations;
using WpfTools.MVVM;
using CaldaNor;

namespace CommonInstruments.CommonSpikeAnalyzer
{
    public class SpikeAnalyzerViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Created only in the analyzer-backed constructor, so AvailableBinTimeUnits, BinTime,
        /// BinTimeUnit and SetBinTime depend on that path.
        /// </summary>
        private readonly Units binTimeUnits;

        public event System.Action EvtExportResults;

        protected readonly SpikeAnalyzerBase spikeAnalyzer;

        private string userDefinedInstrumentName;
        private bool isEnabled;
        private int selectedSpikeAnalyzerTabIndex;

        public SpikeAnalyzerViewModelBase() : this(null) { }

        protected SpikeAnalyzerViewModelBase(SpikeAnalyzerBase spikeAnalyzer)
        {
            if (spikeAnalyzer == null)
            {
                SpikeAnalyzerOfflineDisplayViewModel = new SpikeAnalyzerOfflineDisplayViewModel(true);
                userDefinedInstrumentName = "BRANELOR Spike Analyzer";


                SpikeAnalyzerOfflineBinDisplayViewModel = new SpikeAnalyzerOfflineDisplayViewModel(false);


                SpikeAnalyzerOfflineHistoDisplayViewModel = new SpikeAnalyzerOfflineHistoDisplayViewModel();
            }
            else
            {
                // The export command exists only on this path, and CanExportResults ties its
                // availability to IsEnabled.
                CmdExportResults = new ActionCommand(OnExportResults, CanExportResults);

                var spikeParameters = new List<EnAllSpikeAnalyzerParameter>()
                {
                    EnAllSpikeAnalyzerParameter.SpikeCount,
                    EnAllSpikeAnalyzerParameter.FiringRate,
                };

                SpikeAnalyzerOfflineDisplayViewModel = new SpikeAnalyzerOfflineDisplayViewModel(spikeParameters, spikeAnalyzer.SpikeAnalyzerSettings.SpikeAnalyzerDisplaySettings, true);


                var binParameters = new List<EnAllSpikeAnalyzerParameter>()
                {
                    EnAllSpikeAnalyzerParameter.FiringRate, //Firing rate
                    EnAllSpikeAnalyzerParameter.RoiNumber,
                };

                SpikeAnalyzerOfflineBinDisplayViewModel = new SpikeAnalyzerOfflineDisplayViewModel(binParameters, spikeAnalyzer.SpikeAnalyzerSettings.SpikeAnalyzerBinDisplaySettings, false);


                SpikeAnalyzerOfflineHistoDisplayViewModel = new SpikeAnalyzerOfflineHistoDisplayViewModel();

                this.spikeAnalyzer = spikeAnalyzer;
                binTimeUnits = new Units();

                // Factors are nanoseconds per unit, e.g. 1 min = 60 × 1000000000 = 60000000000;
                // the analyzer's stored BinTime then seeds the converter.
                binTimeUnits.Add(new Unit("h", 3600000000000L));
                binTimeUnits.Add(new Unit("min", 60000000000L));
                binTimeUnits.Add(new Unit("s", 1000000000L));
                binTimeUnits.Add(new Unit("ms", 1000000L));
                binTimeUnits.TimeInNanoSeconds = spikeAnalyzer.SpikeAnalyzerSettings.BinTime;
            }

            IsEnabled = true;
        }


        public SpikeAnalyzerOfflineDisplayViewModel SpikeAnalyzerOfflineDisplayViewModel { get; set; }

        public SpikeAnalyzerOfflineDisplayViewModel SpikeAnalyzerOfflineBinDisplayViewModel { get; set; }

        public SpikeAnalyzerOfflineHistoDisplayViewModel SpikeAnalyzerOfflineHistoDisplayViewModel { get; set; }

        public List<string> AvailableBinTimeUnits => binTimeUnits.UnitNames;
        public int SelectedSpikeAnalyzerTabIndex
        {
            get { return selectedSpikeAnalyzerTabIndex; }
            // Also notifies both visibility properties, because they are derived from this index:
            // 1 shows the bin tab and 2 the histogram tab.
            set
            {
                selectedSpikeAnalyzerTabIndex = value;

                OnChanged("SelectedSpikeAnalyzerTabIndex");
                OnChanged("IsHistogramTabVisible");
                OnChanged("IsBinTabVisible");
            }
        }
        public bool IsHistogramTabVisible => selectedSpikeAnalyzerTabIndex == 2;
        public bool IsBinTabVisible => selectedSpikeAnalyzerTabIndex == 1;

        public string BinTimeUnit
        {
            get { return binTimeUnits.Unit; }
            // Time is captured before the unit changes and written back afterwards, and
            // TimeInNanoSeconds is recomputed under the new unit before it is pushed into the
            // settings.
            set
            {
                //Keep time value constant when changing unit
                long timeInNanoSeconds = binTimeUnits.Time;

                //Only changes unit
                binTimeUnits.SelectedUnit = value;

                //Restore old time
                binTimeUnits.Time = timeInNanoSeconds;
                spikeAnalyzer.SpikeAnalyzerSettings.BinTime = binTimeUnits.TimeInNanoSeconds;
            }
        }

        public long BinTime
        {
            get { return binTimeUnits.Time; }
            // Stores the value through the converter and then copies the converter's
            // TimeInNanoSeconds into the analyzer settings, which keeps the two in step.
            set
            {
                binTimeUnits.Time = value;
                spikeAnalyzer.SpikeAnalyzerSettings.BinTime = binTimeUnits.TimeInNanoSeconds;
            }
        }

        public ICommand CmdExportResults { get; set; }

        public string UserDefinedInstrumentName
        {
            // Falls back to a default name while the field is null; the setter also notifies the
            // shortened form, which is derived from this value.
            get { return userDefinedInstrumentName ?? "Spike Analyzer"; }
            set
            {
                userDefinedInstrumentName = value;
                OnChanged("UserDefinedInstrumentName");
                OnChanged("ShortenedUserDefinedInstrumentName");
            }
        }

        public string ShortenedUserDefinedInstrumentName => UserDefinedInstrumentName.TruncateWithEllipses(16);

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                isEnabled = value;
                OnChanged("IsEnabled");
            }
        }

        /// <summary>
        /// Each display gets the same reinitialize flag, array index and layout, in the order
        /// spike, bin, then histogram.
        /// </summary>
        public void SetLayout(bool reinitialize, int arrayIndex, MeaLayout meaLayout)
        {
            SpikeAnalyzerOfflineDisplayViewModel.SetLayout(reinitialize, arrayIndex, meaLayout);
            SpikeAnalyzerOfflineBinDisplayViewModel.SetLayout(reinitialize, arrayIndex, meaLayout);
            SpikeAnalyzerOfflineHistoDisplayViewModel.SetLayout(reinitialize, arrayIndex, meaLayout);
        }

        private bool CanExportResults(object o)
        {
            return IsEnabled;
        }

        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        private void OnExportResults(object o)
        {
            EvtExportResults?.Invoke();
        }

        /// <summary>
        /// Updates only the converter: unlike the BinTime setters, it neither writes the analyzer
        /// settings nor raises a change notification.
        /// </summary>
        public void SetBinTime(long timeInNanoSeconds)
        {
            binTimeUnits.TimeInNanoSeconds = timeInNanoSeconds;
        }
    }
}

/*
 * One row of a SMART event file selection. The user picks a CSV report through a file dialog, and
 * the file is validated and parsed with SmartEvents. The row records a validity code, an
 * explanatory message and the trials found. TrialInfo items fill the trial list with an "All"
 * entry placed first, and SelectTrial or SelectedTrialInfo chooses among them. Validate re-runs
 * the same check on the stored file name and path.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Microsoft.Win32;
using WpfTools.MVVM;
using System.Diagnostics;
using System.IO;
using SmartBRANELORInterface;

namespace ExplorerPlugins.Common.Panlab.PanlabUI
{
    public class SmartEventFileRecord : ViewModelBase
    {
        private string fileName;
        /// <summary>
        /// Stays 0 until a check has run. After that it is 1 for a matching report type, 2 for a
        /// wrong type or an error while reading, and 3 when the file fails validation.
        /// </summary>
        private int validity;
        private bool selected;
        private TrialInfo selectedTrialInfo;
        private string validityInfo;

        public bool Selected
        {
            get { return this.selected; }
            set
            {
                this.selected = value;
                this.OnChanged("Selected");
            }
        }

        /// <summary>
        /// The report type the chosen file must declare in its header to count as valid.
        /// </summary>
        public string EventType { get; set; }

        public string FileName
        {
            get { return this.fileName; }
            set
            {
                this.fileName = value;
                this.OnChanged("FileName");
            }
        }

        public string FilePath { get; set; }

        public int Validity
        {
            get
            {
                return this.validity;
            }
            set
            {
                // ValidityInfo is announced too, so bindings that depend on the code and on the
                // message refresh together.
                this.validity = value;
                this.OnChanged("Validity");
                this.OnChanged("ValidityInfo");
            }
        }

        public string ValidityInfo
        {
            get { return this.validityInfo; }
            set
            {
                this.validityInfo = value;
                this.OnChanged("ValidityInfo");
            }
        }

        public bool IsActive { get; set; }

        public ObservableCollection<TrialInfo> TrialInfos { get; set; }

        public TrialInfo SelectedTrialInfo
        {
            get { return this.selectedTrialInfo; }
            set
            {
                this.selectedTrialInfo = value;
                this.OnChanged("SelectedTrialInfo");
            }
        }

        public ICommand CmdOpenFileSelectionDialog { get; set; }


        public SmartEventFileRecord()
        {
            this.CmdOpenFileSelectionDialog = new ActionCommand(this.OnOpenFileSelectDialog, this.CanOpenFileSelectionDialog);
            this.TrialInfos = new ObservableCollection<TrialInfo>();
        }

        private bool CanOpenFileSelectionDialog(object arg)
        {
            return true;
        }

        private void OnOpenFileSelectDialog(object arg)
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = "SMART Report Files (.csv)|*.csv|All files (*.*)|*.*"
            };
           
            // Show open file dialog box
            if (!String.IsNullOrEmpty((string) arg)) openFileDialog.InitialDirectory = (string) arg;
            // A cancelled dialog leaves the row as it was.
            if (openFileDialog.ShowDialog() != true) return;

            // Process open file dialog box results
            this.FileName = Path.GetFileName(openFileDialog.FileName);
            this.FilePath = Path.GetDirectoryName(openFileDialog.FileName);
            // The full path is passed here. Path.Combine returns a rooted second argument
            // unchanged, so the combine in ValidateSMARTFile yields the same path. Validate
            // instead passes the bare file name, which is combined with FilePath.
            this.ValidateSMARTFile(openFileDialog.FileName);
        }

        private void ValidateSMARTFile(string filename)
        {
            var smartEvents = new SmartEvents();
            try
            {
                var fullname = Path.Combine(this.FilePath, filename);
                
                var isOk = smartEvents.ValidateFile(fullname);

                if (isOk)
                {
                    smartEvents.BRANELORGuid = Guid.NewGuid();
                    smartEvents.GetSmartEventsFromFile(fullname);
                    var fileheader = smartEvents.GetFileHeader(fullname, "#");
                    var reportType = fileheader.ReportType;
                    if (reportType == EventType)
                    {
                        this.Validity = 1;
                    }
                    else
                    {
                        this.Validity = 2;
                        this.ValidityInfo = "Wrong Report Type: Expected: " + EventType + ", Report type in file: " + reportType;
                    }
                    // A file that passes validation is selected even when its report type is
                    // wrong.
                    this.Selected = true;
                    var numberOfTrials = smartEvents.GetNumberOfTrials();
                    this.TrialInfos.Clear();
                    // Trial IDs are 1-based, and the "All" entry uses -1, which
                    // TrialInfo.AllTrials checks. Example: a file with 3 trials gives entries -1,
                    // 1, 2 and 3.
                    this.TrialInfos.Add(new TrialInfo(-1,"All"));
                    for (var i = 0; i < numberOfTrials; i++)
                    {
                        var trialname = smartEvents.GetTrialName(i+1);
                        var trialInfo = new TrialInfo(i+1, trialname);
                        this.TrialInfos.Add(trialInfo);
                    }
                    // With zero trials the list holds only the "All" entry, and SelectedTrialInfo
                    // is not assigned.
                    if (numberOfTrials > 0)
                    {
                        this.SelectedTrialInfo = this.TrialInfos[0];
                    }
                }
                else
                {
                    this.Validity = 3;
                    this.ValidityInfo = "Invalid file";
                }
            }
            catch (Exception exception)
            {
                // Any exception while validating or reading becomes code 2 with the exception
                // message, and the SmartEvents object is disposed in every case.
                this.Validity = 2;
                this.ValidityInfo = exception.Message;
            }
            finally
            {
                smartEvents.Dispose();
            }
        }

        public void Validate()
        {
            this.ValidateSMARTFile(this.fileName);
        }

        /// <summary>
        /// Selects the first trial with the given ID; an unknown ID leaves the selection unchanged.
        /// </summary>
        public void SelectTrial(int trialID)
        {
            foreach (var ti in TrialInfos)
            {
                if (ti.TrialID != trialID) continue;
                this.SelectedTrialInfo = ti;
                return;
            }
        }
    }

    /// <summary>
    /// Display item for one trial. ToString returns the name, which is what a list without an item
    /// template shows.
    /// </summary>
    public class TrialInfo : ViewModelBase
    {
        public string TrialName { get; }

        public int TrialID { get; }

        public bool AllTrials => this.TrialID == -1;

        public TrialInfo(int trialID, string trialName)
        {
            this.TrialID = trialID;
            this.TrialName = trialName;
        }

        public override string ToString()
        {
            return this.TrialName;
        }
    }
}

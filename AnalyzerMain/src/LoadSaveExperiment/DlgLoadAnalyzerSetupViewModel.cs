using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using CommonGui;
using WpfTools.MVVM;

namespace AnalyzerMain.LoadSaveExperiment {

    /// <summary>
    /// Properties are set only in the constructor and raise no change notification, so the dialog
    /// must be bound after construction.
    /// </summary>
    public class DlgLoadAnalyzerSetupViewModel {
        readonly DlgLoadAnalyzerSetup dlgLoadAnalyzerSetup;

        #region Public Properties
        /// <summary>
        /// Gets or sets the available experiment infos.
        /// </summary>
        /// <value>The available experiment infos.</value>
        public ObservableCollection<ExperimentFileInfo> AvailableExperimentInfos { get; set; }
        /// <summary>
        /// Gets or sets the selected file info.
        /// </summary>
        /// <value>The selected file info.</value>
        public ExperimentFileInfo SelectedFileInfo { get; set; }
        /// <summary>
        /// Gets the rack file directory.
        /// </summary>
        /// <value>The rack file directory.</value>
        public string RackFileDirectory { get; private set; }

        /// <summary>
        /// Gets the error text.
        /// </summary>
        /// <value>The error text.</value>
        public string ErrorText { get; private set; }
        public ICommand CmdSortColumn { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DlgLoadAnalyzerSetupViewModel"/> class.
        /// </summary>
        /// <param name="rackFileDirectory">The rack file directory.</param>
        /// <param name="availableExperimentFiles">The available experiment files.</param>
        /// <param name="dlg">The dialog whose columns are sorted.</param>
        public DlgLoadAnalyzerSetupViewModel(string rackFileDirectory, List<ExperimentFileInfo> availableExperimentFiles, DlgLoadAnalyzerSetup dlg) {
            dlgLoadAnalyzerSetup = dlg;
            // The list is copied, so later changes to availableExperimentFiles do not appear in
            // the dialog.
            AvailableExperimentInfos = new ObservableCollection<ExperimentFileInfo>(availableExperimentFiles);

            if (AvailableExperimentInfos.Count > 0) {
                // The first entry is preselected so that OK returns a file without an explicit
                // choice.
                SelectedFileInfo = AvailableExperimentInfos[0];
            } else {
                ErrorText = "No Experiment Setup files found";
            }
            RackFileDirectory = rackFileDirectory;
            // Checked after the file count, so a missing directory's message replaces "No
            // Experiment Setup files found".
            if (!Directory.Exists(rackFileDirectory)) {
                ErrorText = "Directory does not exist. Change in the Options dialog";
            }
            CmdSortColumn = new ActionCommand(SortColumnDoWork, SortColumnCanWork);
        }

        private bool SortColumnCanWork(object arg) {
            return true;
        }

        private void SortColumnDoWork(object obj) {
            // CommandParameter comes from the column headers as a string tag such as "DateColumn".
            dlgLoadAnalyzerSetup.SortColumn(((string)obj));
        }
        #endregion
        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        public string GetFileName() {
            // Returns an empty string when nothing is selected, for example with an empty list.
            return SelectedFileInfo == null ? string.Empty : SelectedFileInfo.FileName;
        }
        /// <summary>
        /// Gets the description.
        /// </summary>
        public string GetDescription() {
            return SelectedFileInfo == null ? string.Empty : SelectedFileInfo.Description;
        }
    }
}

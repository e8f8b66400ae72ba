/*
 * Backs the export dialog. The export command opens a save-file dialog in the data-file folder. If
 * a file name is chosen, it raises EvtExport with that name and the shared ExportSettings object.
 * The column layout and duration properties read and write that settings object directly, so the
 * event receiver sees the dialog's current choices. ShowMessageExporting and HideMessageExporting
 * switch between the busy and idle states together: IsExportActionEnabled, the spinner state, the
 * wait cursor and the visibility of the exporting UI.
 */
using System;
using System.Windows;
using System.Windows.Input;

using Microsoft.Win32;

using WpfTools.MVVM;

namespace ExplorerPlugins.EvraNo.Export
{
	internal class DlgExportViewModel : ViewModelBase
    {
		#region Member variables

		/// <summary>
		/// The instance passed to the constructor; the layout and duration setters change it in
		/// place, and the same object goes out with every export event.
		/// </summary>
		private readonly ExportSettings exportSettings;

		private readonly string pathToDataFiles;

		/// <summary>
		/// True while idle and false during an export; the dialog's closing handler cancels the
		/// close while this is false.
		/// </summary>
		private bool isExportActionEnabled;

		private int branelorSpinnerState;

		#endregion

		#region Events / Delegates

		public class ExportEventArgs : EventArgs
        {
			public ExportEventArgs(string filename, ExportSettings exportSettings)
			{
				this.FileName = filename;
                this.ExportSettings = exportSettings;
			}


			public string FileName {get;}

            public ExportSettings ExportSettings { get; }

        }

        public event EventHandler<ExportEventArgs> EvtExport;

		#endregion
		#region Properties

		public bool IsExportActionEnabled
        {
            get
            {
                return this.isExportActionEnabled;
            }
			set
            {
                // The field is written first, then the notifications are raised, so bindings read
                // the new value.
                this.isExportActionEnabled = value;
                this.OnChanged(nameof(this.IsExportActionEnabled));
				// ExportingUiVisibility is computed from this flag and has no setter, so its
				// change must be announced here or the view would not refresh it.
				this.OnChanged(nameof(this.ExportingUiVisibility));
			}
        }

        public ICommand /*Property*/ CmdAsciiExport { get; set; }

        /// <summary>
        /// The inverse of IsExportActionEnabled: this UI is visible only while an export is
        /// running.
        /// </summary>
        public Visibility ExportingUiVisibility => this.IsExportActionEnabled ? Visibility.Collapsed : Visibility.Visible;

		/// <summary>
		/// Set to 1 by ShowMessageExporting and 0 by HideMessageExporting.
		/// </summary>
		public int /*Property*/ BranelorSpinnerState
        {
			get
            {
				return this.branelorSpinnerState;
            }
			set
            {
				this.branelorSpinnerState = value;
				this.OnChanged(nameof(this.BranelorSpinnerState));
            }
        }

        public enExportColumnLayout ExportColumnLayout
        {
            get
            {
                return exportSettings.ExportColumnLayout;
            }
            set
            {
                this.exportSettings.ExportColumnLayout = value;
            }
        }
        public enExportEventDuration ExportDuration
        {
            get
            {
                return exportSettings.ExportDuration;
            }
            set
            {
                this.exportSettings.ExportDuration= value;
            }
        }

		#endregion

		public DlgExportViewModel(ExportSettings settings, string pathToDataFiles)
		{
			this.exportSettings = settings;
			this.pathToDataFiles = pathToDataFiles;
			this.CmdAsciiExport = new ActionCommand(this.OnExport, this.CanExport);

			// Starts idle; the field is set directly, so no change notification is raised during
			// construction.
			this.isExportActionEnabled = true;
		}

		#region Methods

		private void OnExport(object comand)
        {
			// A cancelled dialog yields null, and the command then ends without raising the event.
			string filename = GetExportFileName(pathToDataFiles);

            if(string.IsNullOrEmpty (filename))
            {
				return;
            }
            this.EvtExport?.Invoke(this, new ExportEventArgs(filename, this.exportSettings));
        }

        /// <summary>
        /// Enters the busy state and sets the application-wide wait cursor; HideMessageExporting
        /// undoes all three changes.
        /// </summary>
        public void ShowMessageExporting()
		{
			this.IsExportActionEnabled = false;
			this.BranelorSpinnerState = 1;
			Mouse.OverrideCursor = Cursors.Wait;
		}

		public void HideMessageExporting()
		{
			this.IsExportActionEnabled = true;
			this.BranelorSpinnerState = 0;
			Mouse.OverrideCursor = null;
		}

		private static string GetExportFileName(string folder)
        {
			var saveFileDlg = new SaveFileDialog()
			{
				DefaultExt = ".txt",
				Filter = "Spike Explorer ASCII Export (*.txt)|*.txt",
				InitialDirectory = folder,
				OverwritePrompt = true
			};
			// ShowDialog returns a nullable bool, so only an explicit true counts as confirmation;
			// false and null both mean the dialog was cancelled.
			if ( saveFileDlg.ShowDialog() == true)
            {
                return saveFileDlg.FileName;
            }
            return null;
        }

        /// <summary>
        /// Always returns true, so this check never disables the export command.
        /// </summary>
        private bool CanExport(object command)
        {
            return true;
        }

		#endregion
	}
}

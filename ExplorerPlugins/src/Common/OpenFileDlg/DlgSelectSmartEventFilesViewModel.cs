using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using ExplorerPlugins.Common.Panlab;
using ExplorerPlugins.Common.Panlab.PanlabUI;
using Microsoft.Win32;
using SmartBRANELORInterface;
using WpfTools.MVVM;

namespace ExplorerPlugins.Common.OpenFileDlg
{
    /// <summary>
    /// The SMART report files (and trials) and the video chosen for one headstage.
    /// </summary>
    public class SmartEventHeadstageViewModel : ViewModelBase
    {
        private readonly DlgSelectSmartEventFilesViewModel owner;
        private string videoFilename;

        public SmartEventHeadstageViewModel(DlgSelectSmartEventFilesViewModel owner, string name, PanlabSmartEventFile eventFile)
        {
            this.owner = owner;
            Name = name;
            videoFilename = eventFile.VideoFilename ?? string.Empty;
            Records = new ObservableCollection<SmartEventFileRecord>(eventFile.FileInfos.Select(owner.CreateRecord));
            CmdAddFile = new ActionCommand(_ => AddFile(), _ => true);
            CmdRemoveFile = new ActionCommand(r => Records.Remove(r as SmartEventFileRecord), r => r is SmartEventFileRecord);
            CmdSelectVideo = new ActionCommand(_ => SelectVideo(), _ => true);
        }

        /// <summary>
        /// Serial number of the headstage or name of the array.
        /// </summary>
        public string Name { get; }

        public ObservableCollection<SmartEventFileRecord> Records { get; }

        /// <summary>
        /// Relative to the video folder, or a full path when the video lies elsewhere.
        /// </summary>
        public string VideoFilename
        {
            get => videoFilename;
            set
            {
                videoFilename = value ?? string.Empty;
                OnChanged(nameof(VideoFilename));
            }
        }

        public ICommand CmdAddFile { get; }

        public ICommand CmdRemoveFile { get; }

        public ICommand CmdSelectVideo { get; }

        private void AddFile()
        {
            var dialog = new OpenFileDialog { Filter = "SMART Report Files (.csv)|*.csv|All files (*.*)|*.*" };
            if (Directory.Exists(owner.EventDataFilePath))
            {
                dialog.InitialDirectory = owner.EventDataFilePath;
            }

            if (dialog.ShowDialog() == true)
            {
                Records.Add(owner.CreateRecord(new PanlabSmartEventFileInfo
                {
                    Filename = Path.GetFileName(dialog.FileName),
                    FilePath = Path.GetDirectoryName(dialog.FileName),
                    AllTrials = true
                }));
            }
        }

        private void SelectVideo()
        {
            var dialog = new OpenFileDialog { Filter = "Video Files (*.avi;*.mp4;*.wmv)|*.avi;*.mp4;*.wmv|All files (*.*)|*.*" };
            if (Directory.Exists(owner.VideoFilePath))
            {
                dialog.InitialDirectory = owner.VideoFilePath;
            }

            if (dialog.ShowDialog() == true)
            {
                VideoFilename = owner.ToVideoFilename(dialog.FileName);
            }
        }

        /// <summary>
        /// Writes the selection back: the chosen report files with their trial and validity.
        /// </summary>
        internal PanlabSmartEventFile ToSmartEventFile()
        {
            return new PanlabSmartEventFile
            {
                VideoFilename = VideoFilename,
                FileInfos = Records.Where(r => r.Selected && !string.IsNullOrEmpty(r.FileName)).Select(r => new PanlabSmartEventFileInfo
                {
                    Filename = r.FileName,
                    FilePath = r.FilePath,
                    AllTrials = r.SelectedTrialInfo == null || r.SelectedTrialInfo.AllTrials,
                    TrialID = r.SelectedTrialInfo == null || r.SelectedTrialInfo.AllTrials ? 0 : r.SelectedTrialInfo.TrialID,
                    IsValid = r.Validity == 1
                }).ToList()
            };
        }
    }

    /// <summary>
    /// View model of the dialog that chooses the Panlab SMART report files and videos of a
    /// recording, per headstage. OK writes the choice into the PanlabSmartEventFiles it was given.
    /// </summary>
    public class DlgSelectSmartEventFilesViewModel : ViewModelBase
    {
        private readonly PanlabSmartEventFiles smartEventFiles;

        public DlgSelectSmartEventFilesViewModel(PanlabSmartEventFiles smartEventFiles)
        {
            this.smartEventFiles = smartEventFiles;
            Headstages = new ObservableCollection<SmartEventHeadstageViewModel>(
                smartEventFiles.SmartEventFiles.Select(kvp => new SmartEventHeadstageViewModel(this, kvp.Key, kvp.Value)));
        }

        public ObservableCollection<SmartEventHeadstageViewModel> Headstages { get; }

        public string EventDataFilePath => smartEventFiles.EventDataFilePath ?? string.Empty;

        public string VideoFilePath => smartEventFiles.VideoFilePath ?? string.Empty;

        /// <summary>
        /// Puts the headstages' choices into the PanlabSmartEventFiles.
        /// </summary>
        public void Apply()
        {
            foreach (SmartEventHeadstageViewModel headstage in Headstages)
            {
                smartEventFiles.SmartEventFiles[headstage.Name] = headstage.ToSmartEventFile();
            }
        }

        /// <summary>
        /// A row for a report file: the report type it stands for is the one the file names, so a
        /// file picked later for this row must be a report of the same type.
        /// </summary>
        internal SmartEventFileRecord CreateRecord(PanlabSmartEventFileInfo info)
        {
            var record = new SmartEventFileRecord
            {
                FileName = info.Filename,
                FilePath = info.FilePath,
                EventType = ReadReportType(Path.Combine(info.FilePath ?? string.Empty, info.Filename ?? string.Empty))
            };
            record.Validate();
            record.SelectTrial(info.AllTrials ? -1 : info.TrialID);
            return record;
        }

        internal string ToVideoFilename(string fullPath)
        {
            string folder = VideoFilePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (folder.Length > 0 && string.Equals(Path.GetDirectoryName(fullPath), folder, StringComparison.OrdinalIgnoreCase))
            {
                return Path.GetFileName(fullPath);
            }

            return fullPath;
        }

        /// <summary>
        /// The report type the file's header names; empty when the file is no readable SMART report.
        /// </summary>
        private static string ReadReportType(string path)
        {
            var smartEvents = new SmartEvents { BRANELORGuid = Guid.NewGuid() };
            try
            {
                if (!smartEvents.ValidateFile(path))
                {
                    return string.Empty;
                }

                smartEvents.GetSmartEventsFromFile(path);
                return smartEvents.GetFileHeader(path, "#").ReportType ?? string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
            finally
            {
                smartEvents.Dispose();
            }
        }
    }
}

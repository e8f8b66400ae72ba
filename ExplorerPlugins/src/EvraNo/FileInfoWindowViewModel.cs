using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using WpfTools.MVVM;
using CaldaNor;
using FileInfoIO;

namespace ExplorerPlugins.EvraNo
{
    /// <summary>
    /// Collects the chosen metadata of one recording's settings file as name and value rows, with a
    /// header row first.
    /// </summary>
    public class FileInfoWindowViewModel : ViewModelBase
    {

        /// <summary>
        /// List of all Infos names (with string format, so can be usual for frame)
        /// </summary>
        public List<string> AllInfosName { get; set; }

        /// <summary>
        /// List of all Infos values
        /// </summary>
        public List<string> AllInfosValue { get; set; }

        /// <summary>
        /// Lis of all Infos together
        /// </summary>
        public List<InfoItem> AllInfos { get; set; }

        /// <summary>
        /// Property for closing the View
        /// </summary>
        public bool ShouldBeClosed { get; set; }

        /// <summary>
        /// Command to close the window
        /// </summary>
        public ICommand CmdCloseDialog { get; private set; }

        /// <summary>
        /// The Window associated with the View.
        /// </summary>
        private FileInfoWindowUI Window { get; }

        /// <summary>
        /// String with the file path
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Initialize the new ViewModel for the new window.
        /// </summary>
        /// <param name="window">The window</param>
        /// <param name="pFileName">The main file</param>
        public FileInfoWindowViewModel(FileInfoWindowUI window, string pFileName)
        {
            ShouldBeClosed = false;
            FileName = pFileName;
            // With no file chosen, the window is flagged for closing and nothing is read, so
            // Window and CmdCloseDialog stay null.
            if (FileName == null)
            {
                MessageBox.Show("Please open a File first.");
                ShouldBeClosed = true;
                return;
            }
            Window = window;
            Window.Title = FileName;
            CmdCloseDialog = new ActionCommand(CmdCancel, CanExecuteCmdCancel);
            var tupleGetInfos = GetInfoName(FileName);
            // After a failed read the list is still set, with AllInfos left null, so the window
            // shows empty if the caller does not close it.
            if (!tupleGetInfos.IsOK())
            {
                MessageBox.Show(tupleGetInfos.Message);
                ShouldBeClosed = true;
            }
            UpdateViewComponents(null);
        }

        /// <summary>
        /// If a command can be excecuted in any case.
        /// </summary>
        /// <param name="parameter">The parameter for the command</param>
        /// <returns>If the command can be excecuted</returns>
        private bool CanExecuteCmdCancel(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Close the File.
        /// </summary>
        /// <param name="parameter">The parameter for the Command.</param>
        private void CmdCancel(object parameter)
        {
            ShouldBeClosed = true;
            Window.Close();
        }

        /// <summary>
        /// If a Properties Tab can be created, will be checked with this function.
        /// </summary>
        /// <param name="parameter">The parameter for the command</param>
        /// <returns>If a Properties Tab can be created.</returns>
        private bool CanExecuteCmdProperties(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Update the View Elements.
        /// </summary>
        /// <param name="obj">void obj</param>
        private void UpdateViewComponents(object obj)
        {
            ListBox listbox = Window.ListBoxFileInfoData;
            listbox.ItemsSource = AllInfos;
            // Each call flips the button text between "Close" and "Close..."; the constructor
            // calls it once, so the window opens showing "Close...".
            if ((string)Window.ButtonClose.Content == "Close")
            {
                Window.ButtonClose.Content = "Close...";
            }
            else
            {
                Window.ButtonClose.Content = "Close";
            }
            Window.InitializeComponent();
        }



        /// <summary>
        /// Read the infos of the file
        /// </summary>
        /// <param name="filePath">path of the file</param>
        private ResultTuple GetInfoName(string filePath)
        {
            FileInfoIO.InfoOpener infoOpener = new FileInfoIO.InfoOpener();
            FileInfoIO.FileInfoReaderOptions options = new FileInfoIO.FileInfoReaderOptions();

            var parent = System.IO.Directory.GetParent(filePath);
            // The loop body always returns, so it runs at most once; only a path with no parent
            // directory reaches the failure message below.
            while (parent != null)
            {
                options.DataPath = parent.FullName;
                // The options object handed back replaces the local one, so every field set below
                // is written after this call.
                options = infoOpener.GetDataPath(options);
                options.Information = 4;
                options.Debug = false;
                options.Directory = false;
                options.FileExtension = ".msrs";
                options.Help = false;
                options.Help2 = false;
                options.PrintAll = false;

                (ResultTuple tupleOpenMsrs, System.ValueTuple<Branelor.DataInterface.StreamSettingsPersistent, Branelor.DataInterface.SettingsFileInfo> valueTupleOpenMsrs) = infoOpener.OpenMsrsFile(FileName, options);
                if (!tupleOpenMsrs.IsOK())
                {
                    return ResultTuple.CreateFailTuple(tupleOpenMsrs.Message);
                }
                FileInfoIO.InfoReader infoReader = new FileInfoIO.InfoReader(valueTupleOpenMsrs.Item2, valueTupleOpenMsrs.Item1);

                (ResultTuple tupleReadAllMsrsInfo, (List<string>, List<List<string>>) valueTupleReadAllMsrsInfo) = infoReader.ReadAllMsrsInfo(options);
                if (!tupleReadAllMsrsInfo.IsOK())
                {
                    return ResultTuple.CreateFailTuple(tupleReadAllMsrsInfo.Message);
                }

                List<(string, string)> allInfos = new List<(string, string)>();
                foreach (List<string> information in valueTupleReadAllMsrsInfo.Item2)
                {
                    allInfos.AddRange(SplitNAdd(information, InfoReader.sep));
                }

                // Top-level entries come first, then every group's entries, so matches keep that
                // order in the list.
                List<(string, string)> formattedListInfos = SplitNAdd(valueTupleReadAllMsrsInfo.Item1, InfoReader.sep);
                formattedListInfos.AddRange(allInfos);
                List<string> filterList = new List<string>()
                {
                    "SoftwareVersion","DataSource","MeaName","Duration",
                    "SelectedElectrodeChannels","TotalElectrodeChannels","FileDate",
                    "DeviceId.DeviceName","DeviceId.SerialNumber","InstrumentName",
                    "InfoStream Label"
                };
                // Names from SplitNAdd still carry ": " after the separator split, so each key
                // gets the same suffix, e.g. "Duration" becomes "Duration: ". A match must be
                // exact, so a name with different spacing is dropped.
                List<string> filterListFormatted = filterList.Select(s => s + ": ").ToList();
                var filteredFormattedListInfos = formattedListInfos.Where(x => filterListFormatted.Contains(x.Item1));

                // This header row has to keep the exact texts "Info Name:" and "Info Value:",
                // because the row template styles a row by those texts.
                AllInfos = new List<InfoItem>()
                {
                    new InfoItem() {Name = "Info Name:", Value = "Info Value:"},
                };
                foreach ((string name, string value) in filteredFormattedListInfos)
                {
                    AllInfos.Add(new InfoItem() { Name = name, Value = value });
                }
                return ResultTuple.CreateOkTuple();
            }
            return ResultTuple.CreateFailTuple("Couldn't read the Path.");
        }

        /// <summary>
        /// Split the string and add both parts to the list
        /// </summary>
        /// <param name="snA">string to split and add</param>
        /// <param name="splitHere">char to split the string</param>
        public static List<(string, string)> SplitNAdd(List<string> snA, char splitHere)
        {
            List<(string, string)> o = new List<(string, string)>();
            foreach (string s in snA)
            {
                // Only the text before the first separator and the text up to the second are kept;
                // for "a:b:c" split at ':' the pair is ("a", "b"). A string with no separator
                // gives (s, "").
                List<string> s2 = s.Split(splitHere).ToList();
                if (s2.Count == 1)
                {
                    o.Add((s2[0], ""));
                }
                else
                {
                    o.Add((s2[0], s2[1]));
                }
            }
            return o;
        }
    }
}

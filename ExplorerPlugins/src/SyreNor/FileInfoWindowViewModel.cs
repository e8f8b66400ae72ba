/*
 * Reads an .msrs file's info through the FileInfoIO reader and turns it into name/value rows for
 * the dialog's list box. The constructor is the entry point: it rejects a null file name, wires
 * the close command, runs extractBasisFileInfo and then binds the rows with ShowFileInfos.
 * Extraction splits each info line at InfoReader.sep and keeps only a fixed set of names. It
 * stores the result in AllInfos, with a header row first. On any failure it shows a message box
 * and sets ShouldBeClosed, which the window copies into ShouldClose.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Deployment.Internal;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using FileInfoIO;
using WpfTools.MVVM;

using System.Diagnostics;


namespace ExplorerPlugins.SyreNor
{
    public class FileInfoWindowViewModel : ViewModelBase
    {

        public List<string> AllInfosName { get; set; }
        public List<string> AllInfosValue { get; set; }
        public List<InfoItem> AllInfos { get; set; }
        public bool ShouldBeClosed { get; set; }
        public ICommand CmdCloseDialog { get; private set; }

        /// <summary>
        /// Set only in the constructor, and only when a file name was given. ShowFileInfos and
        /// CloseDialog read it.
        /// </summary>
        private FileInfoWindowUI Window { get; }

        public string FileName { get; set; }


        public FileInfoWindowViewModel(FileInfoWindowUI window, string pFileName)
        {
            this.ShouldBeClosed = false;
            this.FileName = pFileName;

            // Returning here leaves Window, the title and CmdCloseDialog unassigned. Only
            // ShouldBeClosed reports the outcome.
            if (FileName == null){
                MessageBox.Show("Please open a File first.");
                this.ShouldBeClosed = true;
                return;
            }

            this.Window = window;
            this.Window.Title = this.FileName;

            CmdCloseDialog = new ActionCommand(CloseDialog, CanCloseDialog);
            var res = extractBasisFileInfo(this.FileName);

            // Both branches bind the list. A failure also shows the reader's message and flags the
            // dialog for closing.
            if (res.IsOK()){
                ShowFileInfos(null);
            }
            else{
                MessageBox.Show(res.Message);
                this.ShouldBeClosed = true;
                ShowFileInfos(null);
            }
        }

        private bool CanCloseDialog(object parameter)
        {
            return true;
        }
        private void CloseDialog(object parameter)
        {
            // The flag is set before Close so that it already reads true when the window closes.
            ShouldBeClosed = true;
            Window.Close();
        }

        private bool CanShowFileInfos(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Binds AllInfos as the list box's ItemsSource. Each call also flips the close button's
        /// label between "Close" and "Close...".
        /// </summary>
        private void ShowFileInfos(object parameter)
        {
            var listBox = this.Window.ListBoxFileInfoData;
            var list = this.AllInfos;
            listBox.ItemsSource = list;

            if ((string)this.Window.ButtonClose.Content == "Close")
            {
                this.Window.ButtonClose.Content = "Close...";
            }
            else
            {
                this.Window.ButtonClose.Content = "Close";
            }
            this.Window.InitializeComponent();
        }



        /// <summary>
        /// Steps run in order: locate the parent folder, resolve the data path, open the .msrs
        /// file, read its info, split, filter. The first step that fails returns a fail tuple
        /// carrying its message.
        /// </summary>
        private CaldaNor.ResultTuple extractBasisFileInfo(string fileName){

            var od = new InfoOpener();
            FileInfoReaderOptions readerOptions = new FileInfoReaderOptions();
            DirectoryInfo parentDir = Directory.GetParent(fileName);
            // A path with no parent, such as a drive root, stops the extraction here.
            if (parentDir == null)
            {
                return CaldaNor.ResultTuple.CreateFailTuple("Couldn't read the Path.");
            }

            readerOptions.DataPath = parentDir.FullName;
            // The options object returned by GetDataPath replaces the local one, and all later
            // settings go onto it.
            readerOptions = od.GetDataPath(readerOptions);

            readerOptions.Information = 4;
            readerOptions.Debug = false;
            readerOptions.Directory = false;
            readerOptions.FileExtension = ".msrs";
            readerOptions.Help = false;
            readerOptions.Help2 = false;
            readerOptions.PrintAll = false;

            // Uses the FileName property, which the constructor set to the same string as
            // fileName.
            var (rt, (streamsSettings, settingsFileInfo)) = od.OpenMsrsFile(FileName, readerOptions);

            if (!rt.IsOK())
            {
                return CaldaNor.ResultTuple.CreateFailTuple(rt.Message);
            }

            var infoReader = new InfoReader(settingsFileInfo, streamsSettings);
            var (rt2, (measureInfo, allFileInfoData)) = infoReader.ReadAllMsrsInfo(readerOptions);

            if (!rt2.IsOK())
            {
                return CaldaNor.ResultTuple.CreateFailTuple(rt2.Message);
            }


            //Split all infoLines at the Seperator

            List<(string, string)> allInfos = new List<(string, string)>();
            foreach (var infoLine in allFileInfoData){

                allInfos.AddRange(SplitNAdd(infoLine, InfoReader.sep));
            }


            List<(string, string)> splitMeasureInfo = SplitNAdd(measureInfo, InfoReader.sep);

            // Measure-info pairs come first, followed by the pairs from every file-info line, and
            // the displayed order follows this.
            splitMeasureInfo.AddRange(allInfos);

            //Filtering

            List<string> filterList = new List<string>() {
                "SoftwareVersion",
                "DataSource",
                "MeaName",
                "Duration",
                "SelectedElectrodeChannels",
                "TotalElectrodeChannels",
                "FileDate",
                "DeviceId.DeviceName",
                "DeviceId.SerialNumber",
                "InstrumentName",
                "InfoStream Label"
            };

            // A pair matches only when Item1 is exactly a listed name plus ": ", e.g. "Duration:
            // ". Every matching pair is kept, so a repeated name gives repeated rows.
            var filterListFormatted = filterList.Select(s => s + ": ").ToList();

            var filteredInfos = splitMeasureInfo.Where(x => filterListFormatted.Contains(x.Item1));

            // The header row must stay first because FileInfoWindowUI.GridMain_Loaded recognises
            // it by these two texts.
            AllInfos = new List<InfoItem>() { new InfoItem { Name = "Info Name:", Value = "Info Value:" } };


            foreach (var info in filteredInfos)
            {
                AllInfos.Add(new InfoItem { Name = info.Item1, Value = info.Item2 });
            }

            return CaldaNor.ResultTuple.CreateOkTuple();
        }


        /// <summary>
        /// Returns one pair per input string, in input order. Only the first two pieces of each
        /// split are used: with '|' as separator, "a|b|c" gives ("a","b") and "a" gives ("a","").
        /// An empty string gives ("","").
        /// </summary>
        public static List<(string, string)> SplitNAdd(List<string> snA, char splitHere){


            List<(string, string)> list = new List<(string, string)>();
            foreach(var sn in snA)
            {

                List<string> splitList = sn.Split(splitHere).ToList();

                if (splitList.Count == 1)
                {
                    list.Add((splitList[0], ""));
                }
                else
                {
                    list.Add((splitList[0], splitList[1]));
                }

            }

            return list;
        }
    }



    /// <summary>
    /// One displayed row. The header row uses this same type, with the column labels as its Name
    /// and Value.
    /// </summary>
    public class InfoItem{

        public string Name { get; set; }
        public string Value { get; set; }


        
    }
}

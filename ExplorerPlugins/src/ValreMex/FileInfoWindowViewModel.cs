/*
 * Builds the rows of a file information window from a recording file. The constructor checks the
 * file name, sets the window title and close command, reads and filters the file's entries in
 * ShowFileInfo, then gives AllInfos to the window's list box. ShouldBeClosed is the flag the
 * window copies into its own ShouldClose after construction. It turns true when no name is given,
 * when reading fails, or when the close command runs.
 */
using CaldaNor;
using System.Linq;

namespace ExplorerPlugins.ValreMex
{
    public class FileInfoWindowViewModel : WpfTools.MVVM.ViewModelBase
    {
        // Properties..............

        public System.Collections.Generic.List<string> AllInfosName { get; set; }
        public System.Collections.Generic.List<string> AllInfosValue { get; set; }
        public System.Collections.Generic.List<InfoItem> AllInfos { get; set; }

        public bool ShouldBeClosed { get; set; }
        public System.Windows.Input.ICommand CmdCloseDialog { get; private set; }

        private FileInfoWindowUI Window { get; }
        public string FileName { get; set; }

        // Constructors + event handlers + other methods .........................

        /// <summary>
        /// Reads the information of the given .msrs file and shows it in the window.
        /// </summary>
        /// <param name="window"></param>
        /// <param name="pFileName"></param>
        public FileInfoWindowViewModel(FileInfoWindowUI window, string pFileName)
        {
            this.ShouldBeClosed = false;

            FileName = pFileName;
            // On a null name the constructor returns before Window and CmdCloseDialog are
            // assigned, so both stay null and nothing is read.
            if (FileName == null)
            {
                System.Windows.MessageBox.Show("Please open a File first.");
                this.ShouldBeClosed = true;
                return;
            }

            Window = window;
            Window.Title = FileName;

            // The command can always run, and running it sets ShouldBeClosed before the window
            // closes.
            CmdCloseDialog = new WpfTools.MVVM.ActionCommand(CmdCloseDialogEvent, CmdCloseDialogEventCanExecute);

            // Start data displaying
            ResultTuple res = ShowFileInfo(FileName);
            // A failed read still falls through to UpdateViewComponents, so AllInfos may be null and
            // the list then shows no rows.
            if (!res.IsOK())
            {
                System.Windows.MessageBox.Show(res.Message);
                this.ShouldBeClosed = true;
            }
            UpdateViewComponents(null);
        }

        private bool CmdCloseDialogEventCanExecute(object b)
        {
            return true;
        }
        private void CmdCloseDialogEvent(object b)
        {
            this.ShouldBeClosed = true;
            this.Window.Close();
        }

        /// <summary>
        /// Shows the collected infos in the list box and toggles the caption of the close button.
        /// </summary>
        /// <param name="b"></param>
        private void UpdateViewComponents(object? b)
        {
            var inform = Window.ListBoxFileInfoData;
            inform.ItemsSource = AllInfos;
            // Each call flips the caption between "Close" and "Close...", so the text depends on
            // how often this has run; the constructor runs it once.
            if((string)Window.ButtonClose.Content == "Close")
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
        /// Show the File's information
        /// </summary>
        /// <param name="path"></param>
        private ResultTuple ShowFileInfo(string path)
        {
            FileInfoIO.InfoOpener od = new();
            FileInfoIO.FileInfoReaderOptions fiOpt = new();
            // Directory.GetParent returns null for a root path, which ends the read with a failure
            // before any file is opened.
            System.IO.DirectoryInfo? directory1 = System.IO.Directory.GetParent(path);

            if (directory1 == null)
            {
                return ResultTuple.CreateFailTuple("Couldn't read the Path.");
            }

            fiOpt.DataPath = directory1.FullName;
            // GetDataPath returns the options object used from here on, so its result replaces
            // fiOpt before the remaining fields are set.
            fiOpt = od.GetDataPath(fiOpt);

            fiOpt.Information = 4;
            fiOpt.Debug = false;
            fiOpt.Directory = false;
            fiOpt.FileExtension = ".msrs";
            fiOpt.Help = false;
            fiOpt.Help2 = false;
            fiOpt.PrintAll = false;

            // The second item of the result supplies both InfoReader constructor arguments, its
            // Item2 first and its Item1 second.
            var ret = od.OpenMsrsFile(FileName, fiOpt);
            if (!ret.Item1.IsOK())
                return ResultTuple.CreateFailTuple(ret.Item1.Message);

            var ret2 = new FileInfoIO.InfoReader(ret.Item2.Item2, ret.Item2.Item1).ReadAllMsrsInfo(fiOpt);
            if (!ret2.Item1.IsOK())
                return ResultTuple.CreateFailTuple(ret2.Item1.Message);

            System.Collections.Generic.List<System.ValueTuple<string, string>> listAllInfo = new();
            // Every inner list is split and collected, then placed after the file-level entries
            // from Item2.Item1, so file-level entries come first.
            foreach (var experimentInfo in ret2.Item2.Item2)
            {
                listAllInfo.AddRange(SplitNAdd(experimentInfo, FileInfoIO.InfoReader.sep));
            }
            var listTmp = SplitNAdd(ret2.Item2.Item1, FileInfoIO.InfoReader.sep);
            listTmp.AddRange(listAllInfo);

            // Only entries with these keys reach the window, in read order; a key found in several
            // inner lists yields several rows.
            var filterList = new System.Collections.Generic.List<string>() {"SoftwareVersion",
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

            var filterListFormatted = filterList.Select(x => x + ": ").ToList();
            // A name matches only when it equals a key plus ": ", for example "Duration: ";
            // "Duration" or "Duration:" is dropped.
            var filtered = listTmp.Where(l => filterListFormatted.Contains(l.Item1)).ToList();

            // The first row holds the captions "Info Name:" and "Info Value:", which the window's
            // Grid_Loaded handler recognises and colours as a header.
            AllInfos = new System.Collections.Generic.List<InfoItem>() { new InfoItem() { Name = "Info Name:", Value = "Info Value:" } };
            foreach (var item in filtered)
            {
                AllInfos.Add(new InfoItem() { Name = item.Item1, Value = item.Item2 });
            }

            return CaldaNor.ResultTuple.CreateOkTuple();
        }
        /// <summary>
        /// Splits each entry at the separator into a name and a value.
        /// </summary>
        /// <param name="snA"></param>
        /// <param name="splitHere"></param>
        /// <returns></returns>
        public static System.Collections.Generic.List<System.ValueTuple<string, string>> SplitNAdd(System.Collections.Generic.List<string> snA, char splitHere)
        {
            var returning = new System.Collections.Generic.List<System.ValueTuple<string, string>>();
            foreach (string el in snA)
            {
                // Only the first two parts are kept: with separator '=' the entry "a=b=c" gives
                // ("a", "b"), "a" gives ("a", ""), and an empty string gives ("", "").
                var split = el.Split(splitHere).ToList();
                if (split.Count == 1)
                {
                    returning.Add((split[0], ""));
                    continue;
                }
                returning.Add((split[0], split[1]));
            }
            return returning;
        }
    }
}

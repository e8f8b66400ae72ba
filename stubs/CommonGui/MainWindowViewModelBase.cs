// Stand-in for the missing CommonGui library: only the members this program calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using BranelorSDK.Core.Instruments.Contracts;
using CaldaNor;
using GalteLio.InstrumentManagement;
using GalteLio.Persistence;
using Syncfusion.Windows.Diagram;
using Syncfusion.Windows.Tools.Controls;
using WpfTools;
using WpfTools.MVVM;

namespace CommonGui
{
    /// <summary>
    /// What the main window of a program of the suite does with its diagram, docking manager and
    /// instrument control: opening instrument windows, the ports of the nodes, saving experiment
    /// setups (with the save dialog, the persistence and the docking layout). The derived view model
    /// sets the protected fields before any of it is used.
    /// </summary>
    public abstract class MainWindowViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Appended to the setup's name (without extension) for the file of the docking layout.
        /// </summary>
        private const string DockingLayoutSuffix = ".layout.xml";

        protected InstrumentControl instrumentControl;
        protected DiagramView diagramView;
        protected DiagramNodeHandler diagramNodeHandler;
        protected DockingManager dockingManager;
        protected DiagramModel diagramModel;
        protected ExperimentSetupPersistance experimentSetupPersistence;

        /// <summary>
        /// Folder of the experiment setups.
        /// </summary>
        protected string rackFilePath = string.Empty;

        /// <summary>
        /// Name (without folder and extension) of the current setup; empty while it has none.
        /// </summary>
        protected string currentRackFileName = string.Empty;

        protected string currentRackFileDescription = string.Empty;

        /// <summary>
        /// True once the main window has shown its diagram; connectors are drawn only then.
        /// </summary>
        protected volatile bool loaded;

        /// <summary>
        /// The instruments whose windows were opened, by window.
        /// </summary>
        private readonly Dictionary<UIElement, InstrumentNodeContentBase> openedContents = new Dictionary<UIElement, InstrumentNodeContentBase>();

        /// <summary>
        /// Set by the main window once its diagram is shown.
        /// </summary>
        public bool IsDiagramLoaded
        {
            get { return loaded; }
            set { loaded = value; }
        }

        /// <summary>
        /// Size of the video windows of the Campden version.
        /// </summary>
        public int CampdenVideoWidth { get; set; }

        public int CampdenVideoHeight { get; set; }

        public abstract bool IsDataAcquisitionRunning { get; set; }

        /// <summary>
        /// Shows the setup's name in the title and makes it the current setup.
        /// </summary>
        public abstract void SetTitle(string fileName, string fileDescription);

        /// <summary>
        /// The title of an instrument's window in the docking manager.
        /// </summary>
        protected virtual string GetDockingManagerHeaderString(InstrumentNodeContentBase cnt, string displayName, string uniqueInstrumentName, InstrumentBase instrument)
        {
            return displayName;
        }

        /// <summary>
        /// Shows the window of the node's instrument in the docking manager (Item2: floating) and
        /// marks it open in the instrument's settings. While a setup is restored the shown window
        /// is not brought to the front.
        /// </summary>
        public void OpenInstrumentGui(Tuple<InstrumentNodeContentBase, bool> contentToOpen, bool restoringSetup)
        {
            InstrumentNodeContentBase content = contentToOpen?.Item1;
            FrameworkElement ui = content?.InstrumentUI;
            if (ui == null || dockingManager == null)
            {
                return;
            }

            var instrument = content.Instrument as InstrumentBase;
            DockingManager.SetHeader(ui, GetDockingManagerHeaderString(content, content.DisplayName, content.UniqueName, instrument));
            DockingManager.SetState(ui, contentToOpen.Item2 ? DockState.Float : DockState.Dock);
            foreach (UIElement closed in openedContents.Keys.Where(k => !dockingManager.Children.Contains(k)).ToList())
            {
                openedContents.Remove(closed);
            }
            openedContents[ui] = content;
            if (!dockingManager.Children.Contains(ui))
            {
                dockingManager.Children.Add(ui);
            }
            if (!restoringSetup)
            {
                dockingManager.SelectedIndex = dockingManager.Children.IndexOf(ui);
            }
            if (instrument?.Settings != null)
            {
                instrument.Settings.IsInstrumentWindowOpen = true;
            }
        }

        protected void CreateDataPorts(Node node, IMultichannelSuiteInstrument instrument)
        {
            diagramNodeHandler.CreateDataPorts(node, instrument);
        }

        protected void CreateSyncPorts(Node node, IMultichannelSuiteInstrument instrument)
        {
            diagramNodeHandler.CreateSyncPorts(node, instrument);
        }

        protected void ClearDataPorts(Node node)
        {
            diagramNodeHandler.ClearDataPorts(node);
        }

        /// <summary>
        /// Asks for the name and description of the setup in the save dialog. Returns the name, the
        /// full file name in <paramref name="directory"/> and the description; the name is empty if
        /// the user cancelled or entered none, the full file name if the name is no valid file name.
        /// </summary>
        protected (string BaseFileName, string FullFileName, string Description) GetFilenameFromSaveDialog(string directory, string currentFileName,
            string currentDescription, string extension, ISaveSetupDialog dialog)
        {
            if (dialog.ShowSaveDialog(directory, currentFileName, currentDescription, extension) != true)
            {
                return (string.Empty, string.Empty, string.Empty);
            }

            string baseFileName = (dialog.BaseFileName ?? string.Empty).Trim();
            if (baseFileName.EndsWith("." + extension, StringComparison.OrdinalIgnoreCase))
            {
                baseFileName = baseFileName.Substring(0, baseFileName.Length - extension.Length - 1);
            }
            string fullFileName = IsValidFileName(baseFileName) ? Path.Combine(directory, baseFileName + "." + extension) : string.Empty;
            return (baseFileName, fullFileName, dialog.Description ?? string.Empty);
        }

        /// <summary>
        /// Makes the name from the save dialog the current setup's, after checking that it is a
        /// valid file name and, for another existing file, that the user wants it overwritten.
        /// </summary>
        protected bool SetNewFilename((string BaseFileName, string FullFileName, string Description) fileName, string extension)
        {
            if (!IsValidFileName(fileName.BaseFileName) || string.IsNullOrEmpty(fileName.FullFileName))
            {
                StandardMessageBoxes.DisplayStandardErrorMessage($"\"{fileName.BaseFileName}\" is not a valid name for an experiment setup.");
                return false;
            }
            if (File.Exists(fileName.FullFileName) && !string.Equals(fileName.BaseFileName, currentRackFileName, StringComparison.OrdinalIgnoreCase))
            {
                MessageBoxResult answer = MessageBox.Show($"{fileName.FullFileName} exists already. Overwrite it?", "Save experiment setup",
                    MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (answer != MessageBoxResult.Yes)
                {
                    return false;
                }
            }
            SetTitle(fileName.BaseFileName, fileName.Description);
            return true;
        }

        /// <summary>
        /// Shows the save dialog for the current setup, where the user may change its description.
        /// Returns whether to save and the setup's file; never a file in the program's
        /// configuration folder.
        /// </summary>
        protected (bool doSave, string fileName) CheckDoSaveExperiment(ISaveSetupDialog dialog, string configurationFilePath, string extension)
        {
            if (dialog.ShowSaveDialog(rackFilePath, currentRackFileName, currentRackFileDescription, extension) != true
                || string.IsNullOrEmpty(currentRackFileName))
            {
                return (false, string.Empty);
            }

            string fileName = Path.Combine(rackFilePath, currentRackFileName + "." + extension);
            if (IsSameFolder(Path.GetDirectoryName(fileName), configurationFilePath))
            {
                StandardMessageBoxes.DisplayStandardErrorMessage("Experiment setups are not saved into the program's configuration folder. Choose another folder in the options.");
                return (false, string.Empty);
            }
            currentRackFileDescription = dialog.Description ?? string.Empty;
            return (true, fileName);
        }

        /// <summary>
        /// Writes the setup (instruments, connections, diagram) through the persistence and a
        /// picture of the diagram beside it. Tells the user and returns false if writing fails.
        /// </summary>
        protected bool WriteSetupXmlFile(string fileName, string extension)
        {
            if (!string.Equals(Path.GetExtension(fileName), "." + extension, StringComparison.OrdinalIgnoreCase))
            {
                fileName += "." + extension;
            }

            ResultTuple result = experimentSetupPersistence.SaveToXmlFile(fileName, currentRackFileDescription, instrumentControl,
                diagramNodeHandler.GetCurrentDiagramSettings());
            if (!result.IsOK())
            {
                StandardMessageBoxes.DisplayStandardErrorMessage(result.Message);
                return false;
            }
            SaveDiagramPicture(Path.ChangeExtension(fileName, "png"));
            return true;
        }

        /// <summary>
        /// Writes the states of the instrument windows and the window in front to the layout file of
        /// the setup named <paramref name="setupFileName"/> (full name without extension).
        /// </summary>
        protected void SaveDockingManager(string setupFileName)
        {
            var windows = new XElement("DockingLayout");
            foreach (UIElement child in dockingManager.Children)
            {
                if (openedContents.TryGetValue(child, out InstrumentNodeContentBase content))
                {
                    var window = new XElement("Window",
                        new XAttribute("Key", content.InstrumentIdentifier.ToString()),
                        new XAttribute("State", DockingManager.GetState(child)));
                    if (dockingManager.Children.IndexOf(child) == dockingManager.SelectedIndex)
                    {
                        window.Add(new XAttribute("Selected", true));
                    }
                    windows.Add(window);
                }
            }
            new XDocument(windows).Save(setupFileName + DockingLayoutSuffix);
        }

        /// <summary>
        /// Restores the window states from the layout file of the setup (if there is one).
        /// </summary>
        /// <param name="setupFileName">The setup's file name.</param>
        /// <param name="hasExtension">True if <paramref name="setupFileName"/> ends with the setup's extension.</param>
        protected void LoadDockingManager(string setupFileName, bool hasExtension)
        {
            string layoutFile = (hasExtension ? Path.ChangeExtension(setupFileName, null) : setupFileName) + DockingLayoutSuffix;
            if (!File.Exists(layoutFile))
            {
                return;
            }

            XDocument layout = XDocument.Load(layoutFile);
            foreach (XElement window in layout.Root.Elements("Window"))
            {
                var entry = openedContents.FirstOrDefault(pair => dockingManager.Children.Contains(pair.Key)
                    && pair.Value.InstrumentIdentifier.ToString() == (string)window.Attribute("Key"));
                if (entry.Key == null)
                {
                    continue;
                }
                if (Enum.TryParse((string)window.Attribute("State"), out DockState state))
                {
                    DockingManager.SetState(entry.Key, state);
                }
                if ((bool?)window.Attribute("Selected") == true)
                {
                    dockingManager.SelectedIndex = dockingManager.Children.IndexOf(entry.Key);
                }
            }
        }

        private void SaveDiagramPicture(string fileName)
        {
            if (diagramView == null || diagramView.ActualWidth < 1 || diagramView.ActualHeight < 1)
            {
                return;
            }
            try
            {
                var bitmap = new RenderTargetBitmap((int)diagramView.ActualWidth, (int)diagramView.ActualHeight, 96, 96, PixelFormats.Pbgra32);
                bitmap.Render(diagramView);
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                using (var stream = File.Create(fileName))
                {
                    encoder.Save(stream);
                }
            }
            catch (IOException)
            {
                // The picture is only a preview for the load dialog; the setup itself is written.
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        private static bool IsValidFileName(string name)
        {
            return !string.IsNullOrWhiteSpace(name) && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        private static bool IsSameFolder(string first, string second)
        {
            if (string.IsNullOrEmpty(first) || string.IsNullOrEmpty(second))
            {
                return false;
            }
            return string.Equals(Path.GetFullPath(first).TrimEnd(Path.DirectorySeparatorChar), Path.GetFullPath(second).TrimEnd(Path.DirectorySeparatorChar),
                StringComparison.OrdinalIgnoreCase);
        }
    }
}

/*
 * Keeps the open-file window size in an Explorer.ini file inside a given directory. The
 * constructor makes sure the directory exists, binds an IniFileHandler to the file and reads the
 * GUI section at once. SaveGuiToIni writes the current sizes back.
 */
using System.Diagnostics;
using System.IO;
using CaldaNor;

namespace ExplorerPlugins.Common.IniFileHandling
{
    public class ExplorerIniFile
    {
        private readonly IniFileHandler iniFileHandler;

        const string GuiSection = "GUI";

        public int FileOpenWindowWidth { get; set; }
        public int FileOpenWindowHeight { get; set; }

        /// <summary>
        /// The argument is a directory, not a file path. If creating the directory fails, the
        /// failure is only traced and construction continues.
        /// </summary>
        public ExplorerIniFile(string iniFilePath)
        {
            var iniFile = Path.Combine(iniFilePath, "Explorer.ini");

            // Check if the directory for the ini-file exists
            if (!Directory.Exists(iniFilePath))
            {
                // Create if it doesn't exist
                try
                {
                    Directory.CreateDirectory(iniFilePath);
                }
                catch (System.Exception e)
                {
                    Trace.TraceWarning("Could not create directory " + iniFilePath + " " + e.Message);
                }
            }

            this.iniFileHandler = new IniFileHandler(iniFile, false);
            this.LoadGuiFromIni();
        }

        private void LoadGuiFromIni()
        {
            // Missing keys yield 0, so a caller sees 0 for any size that was never saved.
            this.FileOpenWindowWidth = this.iniFileHandler[GuiSection].GetInt("FileOpenWindowWidth", 0);
            this.FileOpenWindowHeight = this.iniFileHandler[GuiSection].GetInt("FileOpenWindowHeight", 0);
        }

        public void SaveGuiToIni()
        {
            this.iniFileHandler[GuiSection].SetInt("FileOpenWindowHeight", this.FileOpenWindowHeight);
            this.iniFileHandler[GuiSection].SetInt("FileOpenWindowWidth", this.FileOpenWindowWidth);
            this.iniFileHandler.Save();
        }
    }
}

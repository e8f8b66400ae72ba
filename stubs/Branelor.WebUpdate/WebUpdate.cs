// Stand-in for the missing Branelor.WebUpdate library: only the members this program calls.
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Branelor.WebUpdate.Dialog;

namespace Branelor.WebUpdate
{
    /// <summary>
    /// Checks the feed of the settings for a version of the product newer than the running one and,
    /// if there is one, offers it in a dialog; "Download" copies the listed file into the user's
    /// Downloads folder. The feed looks like
    /// &lt;WebUpdateFeed&gt;&lt;Product Name="SomeProduct" Version="2.1.0.0" File="updates/setup.exe" /&gt;&lt;/WebUpdateFeed&gt;,
    /// Name being the product name of the settings.
    /// </summary>
    public class WebUpdate
    {
        private readonly WebUpdateSettings settings;
        private readonly Version currentVersion;
        private readonly bool reportNoUpdate;

        /// <param name="settings">Product and feed.</param>
        /// <param name="currentVersion">Version of the running program, e.g. "1.2.0.0".</param>
        /// <param name="reportNoUpdate">True: also say so when there is no newer version.</param>
        public WebUpdate(WebUpdateSettings settings, string currentVersion, bool reportNoUpdate)
        {
            this.settings = settings ?? throw new ArgumentNullException(nameof(settings));
            this.currentVersion = Version.Parse(currentVersion);
            this.reportNoUpdate = reportNoUpdate;
        }

        /// <summary>
        /// Raised when the offered file has been copied to the Downloads folder.
        /// </summary>
        public event EventHandler<FileDownloadFinishedEventArgs> EvtDownloadFinished;

        /// <summary>
        /// Reads the feed and shows the dialog for a newer version, or (when asked for) a message
        /// that the program is up to date. A feed that cannot be read throws.
        /// </summary>
        public void ShowDialogAndCheck()
        {
            XElement newest = FindNewerVersion();
            if (newest == null)
            {
                if (reportNoUpdate)
                {
                    MessageBox.Show($"{settings.ProductName} {currentVersion} is the newest version.", "Check for updates", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                return;
            }

            string file = (string)newest.Attribute("File") ?? string.Empty;
            var dialog = new NewVersionDialog(settings.DialogStyle, settings.ProductName, currentVersion.ToString(), (string)newest.Attribute("Version"), file);
            if (Application.Current?.MainWindow != null && Application.Current.MainWindow.IsVisible)
            {
                dialog.Owner = Application.Current.MainWindow;
            }
            if (dialog.ShowDialog() == true && file.Length > 0)
            {
                string target = Download(file);
                EvtDownloadFinished?.Invoke(this, new FileDownloadFinishedEventArgs(target));
            }
        }

        /// <summary>
        /// The feed entry of the product with the highest version above the running one, or null.
        /// </summary>
        private XElement FindNewerVersion()
        {
            if (string.IsNullOrWhiteSpace(settings.FeedFile) || !File.Exists(settings.FeedFile))
            {
                return null;
            }

            XDocument feed = XDocument.Load(settings.FeedFile);
            return feed.Root.Elements("Product")
                .Where(p => string.Equals((string)p.Attribute("Name"), settings.ProductName, StringComparison.OrdinalIgnoreCase))
                .Select(p => new { Element = p, Version = Version.TryParse((string)p.Attribute("Version"), out Version v) ? v : null })
                .Where(p => p.Version != null && p.Version > currentVersion)
                .OrderByDescending(p => p.Version)
                .Select(p => p.Element)
                .FirstOrDefault();
        }

        private static string Download(string file)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            Directory.CreateDirectory(folder);
            string target = Path.Combine(folder, Path.GetFileName(file));
            File.Copy(file, target, true);
            return target;
        }
    }

    /// <summary>
    /// Names the downloaded file.
    /// </summary>
    public class FileDownloadFinishedEventArgs : EventArgs
    {
        public FileDownloadFinishedEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }
    }
}

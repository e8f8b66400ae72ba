// Stand-in for the missing Branelor.WebUpdate library: only the members this program calls.
using System.Configuration;

namespace Branelor.WebUpdate
{
    /// <summary>
    /// What to check for: the product name and the feed that lists the newest versions. The feed is
    /// a local XML file named by the application setting "WebUpdateFeed" (appSettings of the
    /// program's .config file); without it no newer version is ever found.
    /// </summary>
    public class WebUpdateSettings
    {
        public const string FeedSettingName = "WebUpdateFeed";

        public enum enDialogStyle
        {
            BranelorNewVersionFound
        }

        public WebUpdateSettings(string productName)
        {
            ProductName = productName ?? string.Empty;
            FeedFile = ConfigurationManager.AppSettings[FeedSettingName] ?? string.Empty;
        }

        public string ProductName { get; }

        /// <summary>
        /// Path of the feed file; empty when the setting is missing.
        /// </summary>
        public string FeedFile { get; set; }

        public enDialogStyle DialogStyle { get; set; }
    }
}

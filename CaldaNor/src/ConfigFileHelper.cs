using System;
using System.IO;

namespace CaldaNor
{
    /// <summary>
    /// Finds the per-user folders of the company's programs and their INI files.
    /// </summary>
    public class ConfigFileHelper
    {
        public const string CompanyName = "Example Instruments Ltd";

        private readonly string iniFileName;
        private readonly string productName;

        public ConfigFileHelper(string iniFileName, string productName)
        {
            this.iniFileName = iniFileName;
            this.productName = productName;
        }

        /// <summary>
        /// Path of the INI file in the user's application data folder of the product; the folder
        /// (and, if asked, an empty file) is created when missing.
        /// </summary>
        public string GetUserAppDataIniFileName(bool createIfMissing)
        {
            string folder = GetSpecialFolderCompanyProductPath(Environment.SpecialFolder.ApplicationData, productName);
            string fileName = Path.Combine(folder, iniFileName);

            if (createIfMissing && !File.Exists(fileName))
                File.WriteAllText(fileName, string.Empty);

            return fileName;
        }

        /// <summary>
        /// The folder &lt;special folder&gt;\&lt;company&gt;\&lt;product&gt;, created when missing.
        /// </summary>
        public static string GetSpecialFolderCompanyProductPath(Environment.SpecialFolder specialFolder, string productName)
        {
            string path = Path.Combine(Environment.GetFolderPath(specialFolder), CompanyName, productName);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}

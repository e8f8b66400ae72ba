// Stand-in for the missing Syncfusion library: only the members this program calls.
using System.Collections.Generic;

namespace Syncfusion.Licensing
{
    /// <summary>
    /// Keeps the licence keys the program registers. The stand-in has nothing to unlock: the keys
    /// are only kept.
    /// </summary>
    public static class SyncfusionLicenseProvider
    {
        private static readonly List<string> registeredKeys = new List<string>();

        /// <summary>
        /// Keeps the key (empty keys are ignored).
        /// </summary>
        public static void RegisterLicense(string licenseKey)
        {
            if (string.IsNullOrEmpty(licenseKey))
            {
                return;
            }
            lock (registeredKeys)
            {
                registeredKeys.Add(licenseKey);
            }
        }
    }
}

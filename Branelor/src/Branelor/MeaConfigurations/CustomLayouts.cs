/*
 * Loads layout XML files from a directory set beforehand and keeps those that fit a given device.
 * SetCustomFileDirectory must be called before LoadFilesForDevice; without a directory the load
 * returns a fail tuple and an empty list. Each file is read twice: first only its custom info, to
 * check compatibility with the device, then as a full layout. Accepted layouts are tagged with
 * their adapter type, connector name and channel count, and always with Release usage. A file that
 * throws or fails either step is skipped without a message.
 */
using Branelor.DeviceTools;
using System;
using System.Collections.Generic;
using System.IO;
using Tools = CaldaNor;

namespace Branelor.MeaConfigurations
{
    public class CustomLayouts
    {
        #region Methods
        /// <summary>
        /// Null until SetCustomFileDirectory runs; LoadFilesForDevice then finds no files.
        /// </summary>
        private string customLayoutDir;

        public void SetCustomFileDirectory(string dir)
        {
            customLayoutDir = dir;
        }

        public (Tools.ResultTuple, List<(MeaLayout, (DeviceID.EnAdapterType, string, int, DataSourceMeaConfiguration.EnLayoutUsage))>) LoadFilesForDevice(DeviceID deviceID)
        {
            var lst = new List<(MeaLayout, (DeviceID.EnAdapterType, string, int, DataSourceMeaConfiguration.EnLayoutUsage))>();
            // get files from directory
            if (customLayoutDir != null)
            {
                var di = new DirectoryInfo(customLayoutDir);
                if (di.Exists)
                {
                    FileInfo[] finfos = null;
                    try
                    {
                        // Only the top level of the directory is searched. A denied listing leaves
                        // finfos null, and the method ends with the fail tuple.
                        finfos = di.GetFiles("*.xml");
                    }
                    catch (UnauthorizedAccessException)
                    {

                    }
                    if (finfos != null)
                    {
                        foreach (var finfo in finfos)
                        {
                            var layout = new MeaLayout();
                            try
                            {
                                var (cust, result) = layout.LoadCustomInfo(finfo.FullName);
                                // The full load runs only after the custom info has loaded and
                                // matched the device.
                                if (result.IsOK() && cust.IsCompatible(deviceID))
                                {
                                    if (layout.Load(finfo.FullName).IsOK())
                                        lst.Add((layout, (cust.AdapterType, cust.ConnectorName, cust.ConnectorNumberOfChannels, DataSourceMeaConfiguration.EnLayoutUsage.Release)));
                                }
                            }
                            catch (Exception)
                            {

                            }
                        }
                        // The call counts as OK only when at least one layout was accepted.
                        if (lst.Count > 0)
                            return (Tools.ResultTuple.CreateOkTuple(), lst);
                    }
                }
            }
            // Also reached when the directory is missing, so callers get the same failure for no
            // directory and no matching files.
            return (Tools.ResultTuple.CreateFailTuple("no custom layouts"), lst);
        }
        #endregion

    }
}

#region namespaces

using System.IO;
using System.Runtime.InteropServices;

#endregion

namespace CaldaNor
{
    /// <summary>
    /// Encapsulatates support for getting disk free space
    /// </summary>
    public static class DiskFreeSpace
    {
        /// <summary>
        /// <para>some function from Win32</para>
        /// <para><a href="http://support.microsoft.com/kb/177339/en-us">link</a></para>
        /// </summary>
        /// <returns>non-zero if function works</returns>
        [DllImport("kernel32", EntryPoint = "GetDiskFreeSpaceEx")]
        public static extern int GetDiskFreeSpaceEx(
            string directoryName,
            ref long freeBytesAvailable,
            ref long totalNumberOfBytes,
            ref long totalNumberOfFreeBytes
        );

        /// <summary>
        /// Info about free space on disk
        /// </summary>
        /// <param name="dir">directory, with which working</param>
        /// <returns>available free space, or -1</returns>
        public static long GetAvailableFreeBytes(string dir)
        {
            // Initialising the out values to -1 does not affect the result: a failed call returns
            // -1 anyway.
            long freeBytesAvailable = -1;
            long totalNumberOfBytes = -1;
            long totalNumberOfFreeBytes = -1;

            // A zero return means the call failed, for instance for a path that does not exist.
            // freeBytesAvailable counts only what the calling user may use, which can be less than
            // the drive's free total when quotas apply.
            if (GetDiskFreeSpaceEx(dir, ref freeBytesAvailable, ref totalNumberOfBytes, ref totalNumberOfFreeBytes) != 0)
            {
                return freeBytesAvailable;
            }

            return -1;
        }

        /// <summary>
        /// Availabel free space
        /// </summary>
        /// <param name="dir">directory, with wich working</param>
        /// <returns>available free space, or -1 if the drive is not found</returns>
        public static long GetAvailableFreeSpace(string dir)
        {
            // The root, such as "C:\", is matched against drive names. A relative path or a UNC
            // share root matches no listed drive, so -1 results.
            var drive = Path.GetPathRoot(dir);

            var drives = DriveInfo.GetDrives();

            for (int i = 0; i < drives.Length; i++)
            {
                if (string.Equals(drives[i].Name, drive, System.StringComparison.OrdinalIgnoreCase))
                {
                    return drives[i].AvailableFreeSpace;
                }
            }

            return -1;
        }
    }
}

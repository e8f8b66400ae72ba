/*
 * Keeps the library's identity and version metadata as compile-time string constants in one
 * internal static class.
 */
using System.Reflection;
using System.Runtime.InteropServices;

using YAXLib;


namespace System
{
    /// <summary>
    /// The class cannot be instantiated and is visible only inside its own assembly.
    /// </summary>
    internal static class AssemblyVersionInformation
    {
        internal const string AssemblyTitle = "MeaConfigurations";
        internal const string AssemblyDescription = "Library that handles the different MEA configurations.";
        internal const string Guid = "cdae0bfb-366f-403d-8c17-50c92d1d8ba0";
        internal const string AssemblyProduct = "MeaConfigurations";
        internal const string AssemblyCompany = "Example Instruments Ltd";
        internal const string AssemblyCopyright = "Copyright 2015-2019";
        internal const string AssemblyMetadata_GitHash = "ad6e91b";
        /// <summary>
        /// Version and file version hold the same four-part value.
        /// </summary>
        internal const string AssemblyVersion = "1.1.8.76";
        internal const string AssemblyFileVersion = "1.1.8.76";
    }
}

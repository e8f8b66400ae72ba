// Stand-in for the missing GalteLio plug-in management library: only the members this program calls.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using BranelorSDK.Core.ExtensionDefinitions;
using BranelorSDK.Core.Instruments.Contracts;

namespace GalteLio.PluginManagement
{
    /// <summary>
    /// Finds the plug-ins (explorers, instruments, players) by their [BranelorExtensionMetadata]
    /// attribute in the assemblies that reference BranelorSDK, among the loaded ones and the ones in
    /// the program folder, and creates instances of them. Internal classes count too. The search runs
    /// once, on first use.
    /// </summary>
    public static class InstrumentFactory
    {
        private const string SdkAssemblyName = "BranelorSDK";

        private static readonly object SyncRoot = new object();
        private static List<(BranelorExtensionMetadataAttribute Metadata, Type Type)> extensions;
        private static List<(string Message, string Source, IBranelorExtensionMetadata Metadata)> errors;

        /// <summary>
        /// The metadata of every valid extension the predicate accepts (Item2) and the problems met on
        /// the way (Item1: message and the assembly or class it concerns). Problems of an extension
        /// are listed only if the predicate accepts its metadata; problems of an assembly always.
        /// With <paramref name="latestVersionOnly"/> only the highest version of each unique name is
        /// listed.
        /// </summary>
        public static Tuple<List<Tuple<string, string>>, List<IBranelorExtensionMetadata>> GetAllInstrumentDescriptionsWhere(
            Func<IBranelorExtensionMetadata, bool> predicate, bool latestVersionOnly)
        {
            EnsureScanned();
            var accepted = extensions.Where(e => predicate == null || predicate(e.Metadata)).Select(e => e.Metadata).ToList();
            if (latestVersionOnly)
            {
                accepted = accepted.GroupBy(m => m.UniqueName).Select(g => g.OrderByDescending(GetVersion).First()).ToList();
            }
            var problems = errors
                .Where(e => e.Metadata == null || predicate == null || predicate(e.Metadata))
                .Select(e => Tuple.Create(e.Message, e.Source))
                .ToList();
            return Tuple.Create(problems, accepted.OrderBy(m => m.UniqueName, StringComparer.Ordinal).Cast<IBranelorExtensionMetadata>().ToList());
        }

        /// <summary>
        /// Creates a new instance of the extension with this unique name and Guid (the highest
        /// version if there are several). Returns null if there is none or its constructor fails.
        /// </summary>
        public static Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> GetInstrumentInstanceOf(string uniqueName, Guid guid)
        {
            EnsureScanned();
            var found = extensions
                .Where(e => e.Metadata.UniqueName == uniqueName && ParseGuid(e.Metadata.Guid) == guid)
                .OrderByDescending(e => GetVersion(e.Metadata))
                .FirstOrDefault();
            if (found.Type == null)
            {
                Trace.TraceWarning("No extension {0} with Guid {1} found", uniqueName, guid);
                return null;
            }
            try
            {
                var instrument = (IMultichannelSuiteInstrument)Activator.CreateInstance(found.Type, true);
                return Tuple.Create((IBranelorExtensionMetadata)found.Metadata, instrument);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Creating {0} failed: {1}", uniqueName, (ex.InnerException ?? ex).Message);
                return null;
            }
        }

        private static Version GetVersion(IBranelorExtensionMetadata metadata)
        {
            int.TryParse(metadata.VersionBuild, out int build);
            return new Version(Math.Max(0, metadata.VersionMajor), Math.Max(0, metadata.VersionMinor), Math.Max(0, metadata.VersionPatchLevel), Math.Max(0, build));
        }

        private static Guid ParseGuid(string text)
        {
            return Guid.TryParse(text, out Guid guid) ? guid : Guid.Empty;
        }

        private static void EnsureScanned()
        {
            lock (SyncRoot)
            {
                if (extensions != null)
                {
                    return;
                }
                var found = new List<(BranelorExtensionMetadataAttribute, Type)>();
                var problems = new List<(string, string, IBranelorExtensionMetadata)>();
                foreach (Assembly assembly in GetCandidateAssemblies(problems))
                {
                    foreach (Type type in GetTypes(assembly, problems))
                    {
                        var metadata = BranelorExtensionMetadataAttribute.GetFrom(type);
                        if (metadata == null)
                        {
                            continue;
                        }
                        string problem = CheckExtension(type, metadata, found);
                        if (problem == null)
                        {
                            found.Add((metadata, type));
                        }
                        else
                        {
                            // Kept with the metadata, so that the predicate can select it.
                            problems.Add((problem, type.FullName, metadata));
                        }
                    }
                }
                extensions = found;
                errors = problems;
            }
        }

        private static string CheckExtension(Type type, BranelorExtensionMetadataAttribute metadata, List<(BranelorExtensionMetadataAttribute Metadata, Type Type)> found)
        {
            if (string.IsNullOrWhiteSpace(metadata.UniqueName))
            {
                return $"Extension {type.FullName} has no unique name";
            }
            if (ParseGuid(metadata.Guid) == Guid.Empty)
            {
                return $"Extension {metadata.UniqueName} has no valid Guid";
            }
            if (type.IsAbstract || !typeof(IMultichannelSuiteInstrument).IsAssignableFrom(type))
            {
                return $"Extension {metadata.UniqueName} is no instrument that can be created";
            }
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
            {
                return $"Extension {metadata.UniqueName} has no constructor without arguments";
            }
            if (found.Any(e => ParseGuid(e.Metadata.Guid) == ParseGuid(metadata.Guid) && GetVersion(e.Metadata) == GetVersion(metadata)))
            {
                return $"Extension {metadata.UniqueName} {GetVersion(metadata)} is there twice ({type.Assembly.GetName().Name})";
            }
            return null;
        }

        /// <summary>
        /// The loaded assemblies and the assemblies of the program folder that reference BranelorSDK
        /// (and BranelorSDK itself). Files that are no .NET assemblies are passed over.
        /// </summary>
        private static List<Assembly> GetCandidateAssemblies(List<(string, string, IBranelorExtensionMetadata)> problems)
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies().ToList();
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            if (Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder, "*.dll"))
                {
                    AssemblyName name;
                    try
                    {
                        name = AssemblyName.GetAssemblyName(file);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    if (assemblies.Any(a => AssemblyName.ReferenceMatchesDefinition(a.GetName(), name)))
                    {
                        continue;
                    }
                    try
                    {
                        assemblies.Add(Assembly.Load(name));
                    }
                    catch (Exception ex)
                    {
                        problems.Add(($"Could not load {Path.GetFileName(file)}: {ex.Message}", file, null));
                    }
                }
            }
            return assemblies
                .Where(a => !a.IsDynamic && (a.GetName().Name == SdkAssemblyName || a.GetReferencedAssemblies().Any(r => r.Name == SdkAssemblyName)))
                .Distinct()
                .ToList();
        }

        private static IEnumerable<Type> GetTypes(Assembly assembly, List<(string, string, IBranelorExtensionMetadata)> problems)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                problems.Add(($"Some classes of {assembly.GetName().Name} could not be loaded: {ex.LoaderExceptions.FirstOrDefault()?.Message}", assembly.GetName().Name, null));
                return ex.Types.Where(t => t != null);
            }
        }
    }
}

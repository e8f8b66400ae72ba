// Stand-in for the missing GalteLio persistence library: only the members this program calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BranelorSDK.Core.ExtensionDefinitions;
using BranelorSDK.Core.Instruments.Contracts;
using BranelorSDK.Core.Ports;
using BranelorSDK.Core.Ports.PortTypes;
using BranelorSDK.Core.Streams;
using CaldaNor;
using GalteLio.InstrumentManagement;
using GalteLio.PluginManagement;

namespace GalteLio.Persistence
{
    /// <summary>
    /// Writes and reads an experiment setup (.msa), an XML file:
    /// <code>
    /// &lt;ExperimentSetupFile&gt;
    ///   &lt;Experiment Version="1"&gt;&lt;Description/&gt;&lt;OriginalFileName/&gt;&lt;/Experiment&gt;
    ///   &lt;ExperimentSetup Program=".." ProgramVersion=".."&gt;
    ///     &lt;FileDate/&gt;
    ///     &lt;Instruments&gt;&lt;Instrument UniqueName Guid Instance DisplayName UserDefinedName&gt;&lt;Settings&gt;..&lt;/Settings&gt;&lt;/Instrument&gt;&lt;/Instruments&gt;
    ///     &lt;Connections&gt;&lt;Connection OutGuid OutInstance OutStreamType OutSpecificType InGuid InInstance InStreamType InSpecificType IsHidden/&gt;&lt;/Connections&gt;
    ///     &lt;SyncConnections&gt;&lt;SyncConnection OutGuid OutInstance OutChannelType OutPortType InGuid InInstance InChannelType InPortType IsHidden/&gt;&lt;/SyncConnections&gt;
    ///     &lt;Diagram&gt;&lt;Node Guid Instance OffsetX OffsetY Width Height/&gt;&lt;/Diagram&gt;
    ///   &lt;/ExperimentSetup&gt;
    /// &lt;/ExperimentSetupFile&gt;
    /// </code>
    /// Instruments are created again through the instrument factory from their unique name and Guid;
    /// those that cannot be created, or whose settings cannot be read, are reported as failed.
    /// </summary>
    public class ExperimentSetupPersistance
    {
        /// <summary>
        /// Version of the file layout this class writes and reads.
        /// </summary>
        public const int FileFormatVersion = 1;

        private readonly string programName;
        private readonly string programVersion;

        /// <param name="programName">Name of the program the setups are written by.</param>
        /// <param name="programVersion">Its version.</param>
        public ExperimentSetupPersistance(string programName, string programVersion)
        {
            this.programName = programName ?? string.Empty;
            this.programVersion = programVersion ?? string.Empty;
        }

        /// <summary>
        /// Writes the instruments, connections and sync connections of the instrument control and the
        /// diagram settings to <paramref name="fileName"/>. The original file name is that of the
        /// explorer's open recording. A file that is there already is kept as "name.msabak".
        /// </summary>
        public ResultTuple SaveToXmlFile(string fileName, string description, InstrumentControl instrumentControl, ExperimentDiagramSettings diagramSettings)
        {
            if (string.IsNullOrEmpty(fileName) || instrumentControl == null)
            {
                return ResultTuple.CreateFailTuple("No file name or no instruments to save");
            }
            try
            {
                var instrumentsElement = new XElement("Instruments");
                foreach (var instrument in instrumentControl.GetInstruments())
                {
                    var element = new XElement("Instrument",
                        new XAttribute("UniqueName", instrument.Item1.UniqueName ?? string.Empty),
                        new XAttribute("Guid", instrument.Item2.ID.Guid.ToString("D")),
                        new XAttribute("Instance", instrument.Item2.ID.Instance),
                        new XAttribute("DisplayName", instrument.Item1.DisplayName ?? string.Empty));
                    if (instrument.Item2 is InstrumentBase instrumentBase)
                    {
                        element.Add(new XAttribute("UserDefinedName", instrumentBase.UserDefinedInstrumentName ?? string.Empty));
                        element.Add(XElement.Parse(instrumentBase.GetSettingsXmlString()));
                    }
                    instrumentsElement.Add(element);
                }

                var connectionsElement = new XElement("Connections",
                    instrumentControl.GetConnections().Select(c => new XElement("Connection",
                        InstrumentAttributes("Out", c.OutInstrument),
                        new XAttribute("OutStreamType", c.OutPortID.StreamType),
                        new XAttribute("OutSpecificType", c.OutPortID.StreamSpecificType),
                        InstrumentAttributes("In", c.InInstrument),
                        new XAttribute("InStreamType", c.InPortID.StreamType),
                        new XAttribute("InSpecificType", c.InPortID.StreamSpecificType),
                        new XAttribute("IsHidden", c.IsHidden))));

                var syncConnectionsElement = new XElement("SyncConnections",
                    instrumentControl.GetSyncConnections().Select(c => new XElement("SyncConnection",
                        InstrumentAttributes("Out", c.OutInstrument),
                        new XAttribute("OutChannelType", c.OutSyncPortID.SyncChannelType),
                        new XAttribute("OutPortType", c.OutSyncPortID.SyncPortType),
                        InstrumentAttributes("In", c.InInstrument),
                        new XAttribute("InChannelType", c.InSyncPortID.SyncChannelType),
                        new XAttribute("InPortType", c.InSyncPortID.SyncPortType),
                        new XAttribute("IsHidden", c.IsHidden))));

                var diagramElement = new XElement("Diagram",
                    (diagramSettings?.Nodes ?? new List<DiagramNodeSettings>()).Select(n => new XElement("Node",
                        new XAttribute("Guid", n.InstrumentGuid.ToString("D")),
                        new XAttribute("Instance", n.InstrumentInstance),
                        new XAttribute("OffsetX", n.OffsetX.ToString("R", CultureInfo.InvariantCulture)),
                        new XAttribute("OffsetY", n.OffsetY.ToString("R", CultureInfo.InvariantCulture)),
                        new XAttribute("Width", n.Width.ToString("R", CultureInfo.InvariantCulture)),
                        new XAttribute("Height", n.Height.ToString("R", CultureInfo.InvariantCulture)))));

                var document = new XDocument(new XElement("ExperimentSetupFile",
                    new XElement("Experiment",
                        new XAttribute("Version", FileFormatVersion),
                        new XElement("Description", description ?? string.Empty),
                        new XElement("OriginalFileName", instrumentControl.GetExplorer()?.GetOriginalFileName() ?? string.Empty)),
                    new XElement("ExperimentSetup",
                        new XAttribute("Program", programName),
                        new XAttribute("ProgramVersion", programVersion),
                        new XElement("FileDate", DateTime.Now.ToString("o", CultureInfo.InvariantCulture)),
                        instrumentsElement,
                        connectionsElement,
                        syncConnectionsElement,
                        diagramElement)));

                if (File.Exists(fileName))
                {
                    File.Copy(fileName, fileName + "bak", true);
                }
                document.Save(fileName);
                return ResultTuple.CreateOkTuple();
            }
            catch (Exception ex)
            {
                return ResultTuple.CreateFailTuple($"Saving the experiment setup {fileName} failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Reads an experiment setup: creates its instruments with their saved instance numbers and
        /// settings, and returns them with the data and sync connections between them (bound to the
        /// new instruments; a connection to a failed instrument has no instrument on that side) and
        /// the diagram settings.
        /// </summary>
        public ExperimentSetupLoadResult LoadFromXmlFile(string fileName, string pathToConfigFiles, string pathToCustomLayouts)
        {
            var result = new ExperimentSetupLoadResult();
            XElement setup;
            try
            {
                XElement root = XDocument.Load(fileName).Root;
                if (!int.TryParse(root?.Element("Experiment")?.Attribute("Version")?.Value, out int version) || version < 1)
                {
                    return ExperimentSetupLoadResult.Failed($"{fileName} is no experiment setup");
                }
                if (version > FileFormatVersion)
                {
                    return ExperimentSetupLoadResult.Failed($"{fileName} was written by a newer program (setup version {version})");
                }
                setup = root.Element("ExperimentSetup");
                if (setup == null)
                {
                    return ExperimentSetupLoadResult.Failed($"{fileName} holds no experiment setup");
                }
            }
            catch (Exception ex)
            {
                return ExperimentSetupLoadResult.Failed(ex.Message);
            }

            // Every instrument of the file by Guid and instance: the created one, or null if it failed.
            var savedInstruments = new Dictionary<(Guid, int), (InstrumentID ID, IMultichannelSuiteInstrument Instrument)>();
            foreach (XElement element in setup.Element("Instruments")?.Elements("Instrument") ?? Enumerable.Empty<XElement>())
            {
                LoadInstrument(element, pathToConfigFiles, pathToCustomLayouts, result, savedInstruments);
            }

            foreach (XElement element in setup.Element("Connections")?.Elements("Connection") ?? Enumerable.Empty<XElement>())
            {
                if (!savedInstruments.TryGetValue(ReadKey(element, "Out"), out var outInstrument)
                    || !savedInstruments.TryGetValue(ReadKey(element, "In"), out var inInstrument))
                {
                    continue;
                }
                var connection = new Connection();
                connection.InitializeFromSerialization(
                    outInstrument.ID,
                    new PortID(outInstrument.Instrument, ReadEnum<EnStreamType>(element, "OutStreamType"), ReadEnum<EnStreamSpecificType>(element, "OutSpecificType"), EnPortType.DataOut),
                    inInstrument.ID,
                    new PortID(inInstrument.Instrument, ReadEnum<EnStreamType>(element, "InStreamType"), ReadEnum<EnStreamSpecificType>(element, "InSpecificType"), EnPortType.DataIn),
                    (bool?)element.Attribute("IsHidden") ?? false);
                result.LoadedConnections.Add(connection);
            }

            foreach (XElement element in setup.Element("SyncConnections")?.Elements("SyncConnection") ?? Enumerable.Empty<XElement>())
            {
                if (!savedInstruments.TryGetValue(ReadKey(element, "Out"), out var outInstrument)
                    || !savedInstruments.TryGetValue(ReadKey(element, "In"), out var inInstrument))
                {
                    continue;
                }
                var syncConnection = new SyncConnection(
                    outInstrument.ID,
                    new SyncPortID(outInstrument.Instrument, ReadEnum<SyncPort.EnSyncChannelType>(element, "OutChannelType"), ReadEnum<SyncPort.EnSyncPortType>(element, "OutPortType")),
                    inInstrument.ID,
                    new SyncPortID(inInstrument.Instrument, ReadEnum<SyncPort.EnSyncChannelType>(element, "InChannelType"), ReadEnum<SyncPort.EnSyncPortType>(element, "InPortType")),
                    (bool?)element.Attribute("IsHidden") ?? false);
                result.LoadedSyncConnections.Add(syncConnection);
            }

            foreach (XElement element in setup.Element("Diagram")?.Elements("Node") ?? Enumerable.Empty<XElement>())
            {
                (Guid guid, int instance) = ReadKey(element, string.Empty);
                result.ExperimentDiagramSettings.Nodes.Add(new DiagramNodeSettings
                {
                    InstrumentGuid = guid,
                    InstrumentInstance = instance,
                    OffsetX = ReadDouble(element, "OffsetX"),
                    OffsetY = ReadDouble(element, "OffsetY"),
                    Width = ReadDouble(element, "Width"),
                    Height = ReadDouble(element, "Height")
                });
            }
            return result;
        }

        private static void LoadInstrument(XElement element, string pathToConfigFiles, string pathToCustomLayouts, ExperimentSetupLoadResult result,
            Dictionary<(Guid, int), (InstrumentID, IMultichannelSuiteInstrument)> savedInstruments)
        {
            string uniqueName = (string)element.Attribute("UniqueName") ?? string.Empty;
            (Guid guid, int instance) = ReadKey(element, string.Empty);
            IBranelorExtensionMetadata metadata = InstrumentFactory
                .GetAllInstrumentDescriptionsWhere(m => m.UniqueName == uniqueName && Guid.TryParse(m.Guid, out Guid g) && g == guid, true)
                .Item2.FirstOrDefault();
            var savedMetadata = new BranelorExtensionMetadataAttribute
            {
                Guid = guid.ToString("D"),
                UniqueName = uniqueName,
                DisplayName = (string)element.Attribute("DisplayName") ?? uniqueName
            };
            var id = new InstrumentID(metadata ?? savedMetadata, instance);

            string reason = null;
            var created = guid == Guid.Empty ? null : InstrumentFactory.GetInstrumentInstanceOf(uniqueName, guid);
            if (created == null)
            {
                reason = metadata == null ? "no such plug-in" : "the plug-in could not be created";
            }
            else if (created.Item2 is InstrumentBase instrument)
            {
                instrument.SetInstrumentID(new InstrumentID(created.Item1, instance));
                XElement settings = element.Element("Settings");
                if (settings != null && settings.HasElements)
                {
                    try
                    {
                        ResultTuple read = instrument.SetSettingsFromXmlString(settings.ToString(), pathToConfigFiles, pathToCustomLayouts);
                        reason = read.IsOK() ? null : read.Message;
                    }
                    catch (Exception ex)
                    {
                        reason = ex.Message;
                    }
                }
                string userDefinedName = (string)element.Attribute("UserDefinedName");
                if (reason == null && string.IsNullOrEmpty(instrument.UserDefinedInstrumentName) && !string.IsNullOrEmpty(userDefinedName))
                {
                    // Only the name, as the instruments' own settings readers do: the program adds and
                    // initializes the instrument later, and the node reads the name when it is made.
                    instrument.UserDefinedInstrumentName = userDefinedName;
                }
            }

            if (reason != null)
            {
                result.FailedInstruments.Add(Tuple.Create(uniqueName, metadata, new FailedInstrument(id, reason)));
                savedInstruments[(guid, instance)] = (id, null);
            }
            else
            {
                result.LoadedInstruments.Add(created);
                savedInstruments[(guid, instance)] = (created.Item2.ID, created.Item2);
            }
        }

        private static XAttribute[] InstrumentAttributes(string prefix, InstrumentID id)
        {
            return new[]
            {
                new XAttribute(prefix + "Guid", (id?.Guid ?? Guid.Empty).ToString("D")),
                new XAttribute(prefix + "Instance", id?.Instance ?? 0)
            };
        }

        private static (Guid, int) ReadKey(XElement element, string prefix)
        {
            Guid.TryParse((string)element.Attribute(prefix + "Guid"), out Guid guid);
            int.TryParse((string)element.Attribute(prefix + "Instance"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int instance);
            return (guid, instance);
        }

        private static T ReadEnum<T>(XElement element, string name) where T : struct
        {
            return Enum.TryParse((string)element.Attribute(name), out T value) ? value : default(T);
        }

        private static double ReadDouble(XElement element, string name)
        {
            return double.TryParse((string)element.Attribute(name), NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : 0;
        }
    }

    /// <summary>
    /// What LoadFromXmlFile read.
    /// </summary>
    public class ExperimentSetupLoadResult
    {
        public bool LoadFailed { get; private set; }

        public string FailReason { get; private set; } = string.Empty;

        public List<Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument>> LoadedInstruments { get; } = new List<Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument>>();

        /// <summary>
        /// The instruments that could not be loaded: unique name, metadata (null if no plug-in has
        /// it) and the saved identity with the reason.
        /// </summary>
        public List<Tuple<string, IBranelorExtensionMetadata, FailedInstrument>> FailedInstruments { get; } = new List<Tuple<string, IBranelorExtensionMetadata, FailedInstrument>>();

        public List<Connection> LoadedConnections { get; } = new List<Connection>();

        public List<SyncConnection> LoadedSyncConnections { get; } = new List<SyncConnection>();

        public ExperimentDiagramSettings ExperimentDiagramSettings { get; } = new ExperimentDiagramSettings();

        public bool HasFailedInstruments()
        {
            return FailedInstruments.Count > 0;
        }

        internal static ExperimentSetupLoadResult Failed(string reason)
        {
            return new ExperimentSetupLoadResult { LoadFailed = true, FailReason = reason };
        }
    }

    /// <summary>
    /// An instrument of a setup that could not be loaded: its saved identity and why.
    /// </summary>
    public class FailedInstrument
    {
        public FailedInstrument(InstrumentID id, string reason)
        {
            ID = id;
            Reason = reason;
        }

        public InstrumentID ID { get; }

        public string Reason { get; }
    }
}

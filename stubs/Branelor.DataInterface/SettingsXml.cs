// Stand-in for the missing Branelor.DataInterface library: only the members this program calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using BranelorSDK.Core.ExtensionDefinitions;
using BranelorSDK.Core.Instruments.Contracts;
using BranelorSDK.Core.Ports;
using BranelorSDK.Core.Ports.PortTypes;
using BranelorSDK.Core.Streams;

namespace Branelor.DataInterface
{
    /// <summary>
    /// The stand-in's own settings file format (.msrs), plain XML:
    /// <code>
    /// &lt;RecordingSettings Version="1"&gt;
    ///   &lt;DataFile FileGuid=".." DateTimeRecorderStart=".." ... MultiwellType="0" AllInOneFile="true"&gt;
    ///     &lt;DeviceID .../&gt; &lt;ReRecordingInfos&gt;&lt;ReRecordingInfo .../&gt;&lt;/ReRecordingInfos&gt;
    ///   &lt;/DataFile&gt;
    ///   &lt;Experiment Description=".."&gt;&lt;Instrument Name=".." Instance="1"/&gt;&lt;/Experiment&gt;
    ///   &lt;Streams&gt;
    ///     &lt;Stream Class="Sampled" Guid=".." Name=".." StreamType="Analog" SpecificType="ElectrodeData" ...&gt;
    ///       &lt;SourceInstrument .../&gt; &lt;OriginPort .../&gt; &lt;PhysicalUnit .../&gt; &lt;DeviceID .../&gt;
    ///       &lt;ChannelStates&gt;&lt;Channel ID="12" State="Selected"/&gt;&lt;/ChannelStates&gt;
    ///       &lt;MeaLayout&gt;..&lt;/MeaLayout&gt; &lt;CascadedMeaLayout&gt;..&lt;/CascadedMeaLayout&gt;
    ///       &lt;InfoStream Kind="Analog" Stream=".." Label=".." DataSubType="Signal"&gt;
    ///         &lt;Entity ID="12" GroupID="0" Label="E12" Tick="50" ConversionFactor="59605" Offset="0"/&gt;
    ///       &lt;/InfoStream&gt;
    ///     &lt;/Stream&gt;
    ///   &lt;/Streams&gt;
    /// &lt;/RecordingSettings&gt;
    /// </code>
    /// Times are ISO 8601 round-trip strings, numbers use the invariant culture. The InfoStream
    /// element is also the stream description inside the binary data file.
    /// </summary>
    internal static class SettingsXml
    {
        internal const string RootName = "RecordingSettings";

        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        #region document

        internal static XDocument ToDocument(StreamSettingsPersistent settings, ExperimentSettingsInfo experiment)
        {
            var root = new XElement(RootName, new XAttribute("Version", 1));
            root.Add(DataFileToXml(settings.RecorderDataFileSettings ?? new DataFileInfo()));

            var experimentElement = new XElement("Experiment", new XAttribute("Description", experiment?.Description ?? string.Empty));
            if (experiment != null)
            {
                foreach (Tuple<string, int> instrument in experiment.Instruments)
                {
                    experimentElement.Add(new XElement("Instrument", new XAttribute("Name", instrument.Item1 ?? string.Empty), Attr("Instance", instrument.Item2)));
                }
            }
            root.Add(experimentElement);

            var streams = new XElement("Streams");
            foreach (StreamSettings stream in settings.AllSettings)
            {
                streams.Add(StreamToXml(stream));
            }
            root.Add(streams);
            return new XDocument(root);
        }

        internal static StreamSettingsPersistent FromDocument(XDocument document, out ExperimentSettingsInfo experiment)
        {
            XElement root = document.Root;
            if (root == null || root.Name.LocalName != RootName)
            {
                throw new FormatException("Not a recording settings file");
            }

            DataFileInfo dataFile = DataFileFromXml(Required(root, "DataFile"));

            experiment = new ExperimentSettingsInfo();
            XElement experimentElement = root.Element("Experiment");
            if (experimentElement != null)
            {
                experiment.Description = (string)experimentElement.Attribute("Description") ?? string.Empty;
                foreach (XElement instrument in experimentElement.Elements("Instrument"))
                {
                    experiment.Instruments.Add(Tuple.Create((string)instrument.Attribute("Name") ?? string.Empty, Int(instrument, "Instance")));
                }
            }

            var streams = new List<StreamSettings>();
            XElement streamsElement = root.Element("Streams");
            if (streamsElement != null)
            {
                foreach (XElement stream in streamsElement.Elements("Stream"))
                {
                    streams.Add(StreamFromXml(stream));
                }
            }
            return new StreamSettingsPersistent(streams, dataFile);
        }

        #endregion

        #region data file

        private static XElement DataFileToXml(DataFileInfo info)
        {
            var element = new XElement("DataFile",
                new XAttribute("FileGuid", info.FileGuid),
                Attr("DateTimeRecorderStart", info.DateTimeRecorderStart),
                Attr("DateTimeRecorderStop", info.DateTimeRecorderStop),
                Attr("DateTimeFirstRecordedData", info.DateTimeFirstRecordedData),
                Attr("DateTimeLastRecordedData", info.DateTimeLastRecordedData),
                Attr("TimeOffsetFirstRecordedData", info.TimeOffsetFirstRecordedData),
                Attr("TimeOffsetLastRecordedData", info.TimeOffsetLastRecordedData),
                new XAttribute("SoftwareVersion", info.SoftwareVersion ?? string.Empty),
                new XAttribute("DataSource", info.DataSource ?? string.Empty),
                new XAttribute("Description", info.Description ?? string.Empty),
                new XAttribute("CultureName", info.CultureName ?? string.Empty),
                Attr("MultiwellType", info.MultiwellType),
                Attr("MultiLinearType", info.MultiLinearType),
                Attr("W2100MultiWell", info.W2100MultiWell),
                Attr("AllInOneFile", info.AllInOneFile),
                new XAttribute("StartTriggerStreamGuid", info.StartTriggerStreamGuid),
                new XAttribute("StopTriggerStreamGuid", info.StopTriggerStreamGuid));

            if (info.DeviceID != null)
            {
                element.Add(ObjectToXml("DeviceID", info.DeviceID));
            }

            var history = new XElement("ReRecordingInfos");
            foreach (ReRecordingInfo step in info.ReRecordingInfos ?? new List<ReRecordingInfo>())
            {
                history.Add(ObjectToXml("ReRecordingInfo", step));
            }
            element.Add(history);
            return element;
        }

        private static DataFileInfo DataFileFromXml(XElement element)
        {
            var info = new DataFileInfo
            {
                FileGuid = Guid.Parse(element.Attribute("FileGuid").Value),
                DateTimeRecorderStart = Date(element, "DateTimeRecorderStart"),
                DateTimeRecorderStop = Date(element, "DateTimeRecorderStop"),
                DateTimeFirstRecordedData = Date(element, "DateTimeFirstRecordedData"),
                DateTimeLastRecordedData = Date(element, "DateTimeLastRecordedData"),
                TimeOffsetFirstRecordedData = Long(element, "TimeOffsetFirstRecordedData"),
                TimeOffsetLastRecordedData = Long(element, "TimeOffsetLastRecordedData"),
                SoftwareVersion = (string)element.Attribute("SoftwareVersion") ?? string.Empty,
                DataSource = (string)element.Attribute("DataSource") ?? string.Empty,
                Description = (string)element.Attribute("Description") ?? string.Empty,
                CultureName = (string)element.Attribute("CultureName") ?? string.Empty,
                MultiwellType = Int(element, "MultiwellType"),
                MultiLinearType = Int(element, "MultiLinearType"),
                W2100MultiWell = Bool(element, "W2100MultiWell", false),
                AllInOneFile = Bool(element, "AllInOneFile", true),
                StartTriggerStreamGuid = GuidOf(element, "StartTriggerStreamGuid"),
                StopTriggerStreamGuid = GuidOf(element, "StopTriggerStreamGuid")
            };

            XElement device = element.Element("DeviceID");
            if (device != null)
            {
                info.DeviceID = (DeviceID)ObjectFromXml(device, typeof(DeviceID));
            }

            XElement history = element.Element("ReRecordingInfos");
            if (history != null)
            {
                foreach (XElement step in history.Elements("ReRecordingInfo"))
                {
                    info.ReRecordingInfos.Add((ReRecordingInfo)ObjectFromXml(step, typeof(ReRecordingInfo)));
                }
            }
            return info;
        }

        #endregion

        #region streams

        private static XElement StreamToXml(StreamSettings stream)
        {
            var sampled = stream as SampledDataStreamSettings;
            StreamID id = stream.StreamID;
            var element = new XElement("Stream",
                new XAttribute("Class", sampled != null ? "Sampled" : "Stream"),
                new XAttribute("Guid", id.Guid),
                new XAttribute("Name", id.Name ?? string.Empty),
                new XAttribute("StreamType", id.StreamType),
                new XAttribute("SpecificType", id.SpecificType),
                Attr("IsFullyIntegrated", stream.IsFullyIntegrated),
                Attr("SelectedArrayIndex", stream.SelectedArrayIndex),
                Attr("DoesNotSendProgress", stream.DoesNotSendProgress),
                Attr("HasDisplayMeaLayout", stream.DisplayMeaLayout != null));

            InstrumentID source = id.SourceInstrumentID;
            if (source != null)
            {
                element.Add(new XElement("SourceInstrument",
                    new XAttribute("Guid", source.Guid),
                    new XAttribute("UniqueName", source.UniqueName ?? string.Empty),
                    new XAttribute("DisplayName", source.DisplayName ?? string.Empty),
                    new XAttribute("DeviceCategory", source.DeviceCategory ?? string.Empty),
                    new XAttribute("PaletteCategory", source.PaletteCategory ?? string.Empty),
                    Attr("Instance", source.Instance),
                    Attr("VersionMajor", source.VersionMajor),
                    Attr("VersionMinor", source.VersionMinor),
                    Attr("VersionPatchLevel", source.VersionPatchLevel),
                    new XAttribute("VersionBuild", source.VersionBuild ?? "0")));
            }

            if (stream.OriginPortID != null)
            {
                element.Add(new XElement("OriginPort",
                    new XAttribute("StreamType", stream.OriginPortID.StreamType),
                    new XAttribute("SpecificType", stream.OriginPortID.StreamSpecificType),
                    new XAttribute("PortType", stream.OriginPortID.PortType)));
            }

            if (sampled?.PhysicalUnitInfoHandler != null)
            {
                element.Add(new XElement("PhysicalUnit",
                    new XAttribute("SampleRate", sampled.PhysicalUnitInfoHandler.SampleRate.ToString(Inv)),
                    new XAttribute("ConversionFactor", sampled.PhysicalUnitInfoHandler.ConversionFactor.ToString(Inv))));
            }

            if (stream.DeviceID != null)
            {
                element.Add(ObjectToXml("DeviceID", stream.DeviceID));
            }

            if (stream.ChannelStateMap != null)
            {
                var states = new XElement("ChannelStates");
                foreach (KeyValuePair<int, ChannelStateMap.EnChannelState> channel in stream.ChannelStateMap.ChannelIDs.OrderBy(c => c.Key))
                {
                    states.Add(new XElement("Channel", Attr("ID", channel.Key),
                        new XAttribute("State", channel.Value == ChannelStateMap.EnChannelState.Selected ? "Selected" : "Available")));
                }
                element.Add(states);
            }

            if (stream.MeaLayout != null)
            {
                element.Add(MeaLayoutToXml("MeaLayout", stream.MeaLayout));
            }

            if (stream.CascadedMeaLayout != null)
            {
                element.Add(MeaLayoutToXml("CascadedMeaLayout", stream.CascadedMeaLayout));
            }

            if (stream.InfoStream != null)
            {
                element.Add(InfoStreamToXml(stream.InfoStream));
            }
            return element;
        }

        private static StreamSettings StreamFromXml(XElement element)
        {
            var streamType = Parse<EnStreamType>(element, "StreamType");
            var specificType = Parse<EnStreamSpecificType>(element, "SpecificType");
            string name = (string)element.Attribute("Name") ?? string.Empty;
            bool fullyIntegrated = Bool(element, "IsFullyIntegrated", false);

            StreamSettings stream;
            if ((string)element.Attribute("Class") == "Sampled")
            {
                var sampled = new SampledDataStreamSettings(streamType, specificType, name, fullyIntegrated);
                XElement unit = element.Element("PhysicalUnit");
                if (unit != null)
                {
                    sampled.PhysicalUnitInfoHandler = new PhysicalUnitInfoHandler
                    {
                        SampleRate = decimal.Parse(unit.Attribute("SampleRate").Value, Inv),
                        ConversionFactor = decimal.Parse(unit.Attribute("ConversionFactor").Value, Inv)
                    };
                }
                stream = sampled;
            }
            else
            {
                stream = new StreamSettings(streamType, specificType, name, fullyIntegrated);
            }

            stream.StreamID.Guid = Guid.Parse(element.Attribute("Guid").Value);
            stream.SelectedArrayIndex = Int(element, "SelectedArrayIndex");
            stream.DoesNotSendProgress = Bool(element, "DoesNotSendProgress", false);

            XElement source = element.Element("SourceInstrument");
            if (source != null)
            {
                var metadata = new BranelorExtensionMetadataAttribute
                {
                    Guid = (string)source.Attribute("Guid"),
                    UniqueName = (string)source.Attribute("UniqueName"),
                    DisplayName = (string)source.Attribute("DisplayName"),
                    DeviceCategory = (string)source.Attribute("DeviceCategory"),
                    PaletteCategory = (string)source.Attribute("PaletteCategory"),
                    VersionMajor = Int(source, "VersionMajor"),
                    VersionMinor = Int(source, "VersionMinor"),
                    VersionPatchLevel = Int(source, "VersionPatchLevel"),
                    VersionBuild = (string)source.Attribute("VersionBuild")
                };
                stream.StreamID.SetSourceInstrument(new InstrumentID(metadata, Int(source, "Instance")));
            }

            XElement origin = element.Element("OriginPort");
            if (origin != null)
            {
                var portID = new PortID(null, Parse<EnStreamType>(origin, "StreamType"), Parse<EnStreamSpecificType>(origin, "SpecificType"), Parse<EnPortType>(origin, "PortType"));
                stream.SetOriginPort(new RecordedPort(portID));
            }

            XElement device = element.Element("DeviceID");
            if (device != null)
            {
                stream.DeviceID = (DeviceID)ObjectFromXml(device, typeof(DeviceID));
            }

            XElement states = element.Element("ChannelStates");
            if (states != null)
            {
                var map = new ChannelStateMap();
                foreach (XElement channel in states.Elements("Channel"))
                {
                    map.ChannelIDs[Int(channel, "ID")] = (string)channel.Attribute("State") == "Selected"
                        ? ChannelStateMap.EnChannelState.Selected
                        : ChannelStateMap.EnChannelState.Available;
                }
                stream.ChannelStateMap = map;
            }

            XElement layout = element.Element("MeaLayout");
            if (layout != null)
            {
                stream.MeaLayout = MeaLayoutFromXml(layout);
                if (Bool(element, "HasDisplayMeaLayout", false) && stream.MeaLayout.GetNumberOfArrays() > stream.SelectedArrayIndex)
                {
                    stream.DisplayMeaLayout = stream.MeaLayout.GetDisplayElectrodeArrayLayout(stream.SelectedArrayIndex);
                }
            }

            XElement cascaded = element.Element("CascadedMeaLayout");
            if (cascaded != null)
            {
                stream.CascadedMeaLayout = MeaLayoutFromXml(cascaded);
            }

            XElement info = element.Element("InfoStream");
            if (info != null)
            {
                stream.InfoStream = InfoStreamFromXml(info);
            }
            return stream;
        }

        /// <summary>
        /// The port a stream of a recording came out of when it was recorded. The instrument that owned
        /// it is gone, so the port has no parent.
        /// </summary>
        private class RecordedPort : Port
        {
            public RecordedPort(PortID portID) : base(portID, EnPortMultiplicity.Infinite)
            {
            }
        }

        #endregion

        #region info streams

        internal static XElement InfoStreamToXml(InfoStreamBase info)
        {
            string kind;
            object subType;
            switch (info)
            {
                case InfoStreamAnalog analog:
                    kind = "Analog";
                    subType = analog.DataSubType;
                    break;
                case InfoStreamSegment segment:
                    kind = "Segment";
                    subType = segment.DataSubType;
                    break;
                case InfoStreamTimeStamp timeStamp:
                    kind = "TimeStamp";
                    subType = timeStamp.DataSubType;
                    break;
                case InfoStreamEvent dataEvent:
                    kind = "Event";
                    subType = dataEvent.DataSubType;
                    break;
                default:
                    throw new ArgumentException("Unknown stream description " + info.GetType().Name);
            }

            var element = new XElement("InfoStream",
                new XAttribute("Kind", kind),
                new XAttribute("Stream", info.Stream),
                new XAttribute("SourceStream", info.SourceStream),
                new XAttribute("Label", info.Label ?? string.Empty),
                new XAttribute("Name", info.Name ?? string.Empty),
                Attr("Version", info.Version),
                new XAttribute("StreamType", info.StreamType),
                new XAttribute("DataSubType", subType));

            foreach (InfoBase entity in info.Entities)
            {
                element.Add(EntityToXml("Entity", entity));
            }
            return element;
        }

        internal static InfoStreamBase InfoStreamFromXml(XElement element)
        {
            InfoStreamBase info;
            string kind = (string)element.Attribute("Kind");
            IEnumerable<XElement> entities = element.Elements("Entity");
            switch (kind)
            {
                case "Analog":
                    var analog = new InfoStreamAnalog { DataSubType = Parse<enAnalogSubType>(element, "DataSubType") };
                    foreach (XElement entity in entities)
                    {
                        analog.Entities.Add(ChannelFromXml(entity));
                    }
                    info = analog;
                    break;
                case "Segment":
                    var segment = new InfoStreamSegment { DataSubType = Parse<enSegmentSubType>(element, "DataSubType") };
                    foreach (XElement entity in entities)
                    {
                        var item = new InfoSegment { PreInterval = Long(entity, "PreInterval"), PostInterval = Long(entity, "PostInterval") };
                        ReadBase(entity, item);
                        item.SourceChannels = SourceChannelsFromXml(entity);
                        segment.Entities.Add(item);
                    }
                    info = segment;
                    break;
                case "TimeStamp":
                    var timeStamp = new InfoStreamTimeStamp { DataSubType = Parse<enTimeStampSubType>(element, "DataSubType") };
                    foreach (XElement entity in entities)
                    {
                        var item = new InfoTimeStamp();
                        ReadBase(entity, item);
                        item.SourceChannels = SourceChannelsFromXml(entity);
                        if (entity.Attribute("Unit") != null)
                        {
                            item.Unit = new Unit(Parse<enUnit>(entity, "Unit"), Int(entity, "UnitExponent"));
                        }
                        timeStamp.Entities.Add(item);
                    }
                    info = timeStamp;
                    break;
                case "Event":
                    var dataEvent = new InfoStreamEvent { DataSubType = Parse<enEventSubType>(element, "DataSubType") };
                    foreach (XElement entity in entities)
                    {
                        var item = new InfoEvent();
                        ReadBase(entity, item);
                        dataEvent.Entities.Add(item);
                    }
                    info = dataEvent;
                    break;
                default:
                    throw new FormatException("Unknown stream kind '" + kind + "'");
            }

            info.Stream = Guid.Parse(element.Attribute("Stream").Value);
            info.SourceStream = GuidOf(element, "SourceStream");
            info.Label = (string)element.Attribute("Label") ?? string.Empty;
            info.Name = (string)element.Attribute("Name") ?? string.Empty;
            info.Version = Int(element, "Version");
            info.StreamType = Parse<enStreamType>(element, "StreamType");
            return info;
        }

        private static XElement EntityToXml(string name, InfoBase entity)
        {
            var element = new XElement(name, Attr("ID", entity.ID), Attr("GroupID", entity.GroupID), new XAttribute("Label", entity.Label ?? string.Empty));
            switch (entity)
            {
                case InfoChannel channel:
                    element.Add(Attr("Tick", channel.Tick), Attr("ConversionFactor", channel.ConversionFactor), Attr("Offset", channel.Offset));
                    break;
                case InfoSegment segment:
                    element.Add(Attr("PreInterval", segment.PreInterval), Attr("PostInterval", segment.PostInterval));
                    AddSourceChannels(element, segment.SourceChannels);
                    break;
                case InfoTimeStamp timeStamp:
                    if (timeStamp.Unit != null)
                    {
                        element.Add(new XAttribute("Unit", timeStamp.Unit.PhysicalUnit), Attr("UnitExponent", timeStamp.Unit.Exponent));
                    }
                    AddSourceChannels(element, timeStamp.SourceChannels);
                    break;
            }
            return element;
        }

        private static void AddSourceChannels(XElement element, Dictionary<int, InfoChannel> channels)
        {
            foreach (KeyValuePair<int, InfoChannel> channel in channels ?? new Dictionary<int, InfoChannel>())
            {
                XElement source = EntityToXml("SourceChannel", channel.Value);
                source.Add(Attr("Key", channel.Key));
                element.Add(source);
            }
        }

        private static Dictionary<int, InfoChannel> SourceChannelsFromXml(XElement element)
        {
            var channels = new Dictionary<int, InfoChannel>();
            foreach (XElement source in element.Elements("SourceChannel"))
            {
                channels[Int(source, "Key")] = ChannelFromXml(source);
            }
            return channels;
        }

        private static InfoChannel ChannelFromXml(XElement element)
        {
            var channel = new InfoChannel
            {
                Tick = Long(element, "Tick"),
                ConversionFactor = Long(element, "ConversionFactor"),
                Offset = Int(element, "Offset")
            };
            ReadBase(element, channel);
            return channel;
        }

        private static void ReadBase(XElement element, InfoBase entity)
        {
            entity.ID = Int(element, "ID");
            entity.GroupID = Int(element, "GroupID");
            entity.Label = (string)element.Attribute("Label") ?? string.Empty;
        }

        #endregion

        #region MEA layout

        /// <summary>
        /// A layout in the element names of an MEA layout file (Header, Arrays, Electrodes), plus the
        /// multi-linear headstages it was built from.
        /// </summary>
        private static XElement MeaLayoutToXml(string name, MeaLayout layout)
        {
            MeaLayoutHeader header = layout.Header ?? new MeaLayoutHeader();
            var element = new XElement(name,
                Attr("IsW2100Multiwell", layout.IsW2100Multiwell),
                Attr("IsSingleWellFromMultiWell", layout.IsSingleWellFromMultiWell),
                new XAttribute("SerialNumber", header.SerialNumber ?? string.Empty),
                new XElement("Header",
                    new XElement("Version", header.Version.ToString(Inv)),
                    new XElement("FileDate", header.FileDate ?? string.Empty),
                    new XElement("MeaID", header.MeaID ?? string.Empty),
                    new XElement("MeaName", header.MeaName ?? string.Empty),
                    new XElement("ArrayTypeName", header.ArrayTypeName ?? string.Empty),
                    new XElement("IsCustom", header.IsCustom.ToString())));

            var arrays = new XElement("Arrays");
            foreach (var array in layout.MultiWellInfo?.MultiwellArrayInfo?.ElectrodeArrayInfos ?? new List<Branelor.DataStream.ElectrodeArrayInfo>())
            {
                arrays.Add(new XElement("Array", Attr("Index", array.ArrayIndex), new XAttribute("Name", array.ArrayName ?? string.Empty),
                    new XAttribute("MultiwellName", array.MultiwellArrayName ?? string.Empty), Attr("Rows", array.Rows), Attr("Columns", array.Columns)));
            }
            element.Add(arrays);

            var electrodes = new XElement("Electrodes");
            foreach (MeaElectrode electrode in layout.electrodes ?? new List<MeaElectrode>())
            {
                electrodes.Add(new XElement("Electrode", Attr("ID", electrode.ID), Attr("HardwareID", electrode.HardwareID),
                    new XAttribute("Name", electrode.Name ?? string.Empty), Attr("Array", electrode.ArrayIndex), Attr("Row", electrode.Row),
                    Attr("Column", electrode.Column), new XAttribute("Type", electrode.ElectrodeType)));
            }
            element.Add(electrodes);

            MultiLinearLayoutInfo multiLinear = layout.MultiWellInfo?.MultiLinearLayoutInfo;
            if (multiLinear != null)
            {
                var headstages = new XElement("MultiLinear");
                foreach (KeyValuePair<string, List<MultiLinearLayoutInfo.MultiLinearChannel>> headstage in multiLinear.MultiLinear)
                {
                    var headstageElement = new XElement("Headstage", new XAttribute("SerialNumber", headstage.Key));
                    foreach (MultiLinearLayoutInfo.MultiLinearChannel channel in headstage.Value)
                    {
                        headstageElement.Add(new XElement("Channel", Attr("HwID", channel.HwID), Attr("Offset", channel.Offset),
                            new XAttribute("ChannelName", channel.ChannelName ?? string.Empty), new XAttribute("Type", channel.EnElectrodeType)));
                    }
                    headstages.Add(headstageElement);
                }
                element.Add(headstages);
            }
            return element;
        }

        private static MeaLayout MeaLayoutFromXml(XElement element)
        {
            var header = new MeaLayoutHeader();
            header.ReadXml(new XDocument(new XElement("MeaLayout", new XElement(Required(element, "Header")))));
            header.SerialNumber = (string)element.Attribute("SerialNumber") ?? string.Empty;

            var layout = new MeaLayout
            {
                Header = header,
                IsW2100Multiwell = Bool(element, "IsW2100Multiwell", false),
                IsSingleWellFromMultiWell = Bool(element, "IsSingleWellFromMultiWell", false)
            };

            XElement arrays = element.Element("Arrays");
            if (arrays != null)
            {
                foreach (XElement array in arrays.Elements("Array"))
                {
                    layout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Add(new Branelor.DataStream.ElectrodeArrayInfo(
                        Int(array, "Index"), (string)array.Attribute("Name"), (string)array.Attribute("MultiwellName"), Int(array, "Rows"), Int(array, "Columns")));
                }
            }

            XElement electrodes = element.Element("Electrodes");
            if (electrodes != null)
            {
                foreach (XElement electrode in electrodes.Elements("Electrode"))
                {
                    layout.electrodes.Add(new MeaElectrode(Int(electrode, "ID"), Int(electrode, "HardwareID"), (string)electrode.Attribute("Name") ?? string.Empty,
                        Int(electrode, "Array"), Int(electrode, "Row"), Int(electrode, "Column"), Parse<MeaElectrode.EnElectrodeType>(electrode, "Type")));
                }
            }

            XElement multiLinear = element.Element("MultiLinear");
            if (multiLinear != null)
            {
                var info = new MultiLinearLayoutInfo();
                foreach (XElement headstage in multiLinear.Elements("Headstage"))
                {
                    var channels = headstage.Elements("Channel").Select(c => new MultiLinearLayoutInfo.MultiLinearChannel(Int(c, "HwID"), Int(c, "Offset"),
                        (string)c.Attribute("ChannelName") ?? string.Empty, Parse<MeaElectrode.EnElectrodeType>(c, "Type"))).ToList();
                    info.Add((string)headstage.Attribute("SerialNumber") ?? string.Empty, channels);
                }
                layout.MultiWellInfo.MultiLinearLayoutInfo = info;
            }
            return layout;
        }

        #endregion

        #region plain objects (device IDs, re-recording steps)

        /// <summary>
        /// Writes the public read-write properties of an object: simple values as attributes, objects
        /// as child elements, string-keyed dictionaries as Item elements with a Key.
        /// </summary>
        private static XElement ObjectToXml(string name, object value)
        {
            var element = new XElement(name);
            foreach (PropertyInfo property in value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanRead || !property.CanWrite || property.GetSetMethod() == null || property.GetIndexParameters().Length > 0)
                {
                    continue;
                }

                object propertyValue = property.GetValue(value, null);
                if (propertyValue == null)
                {
                    continue;
                }

                Type type = property.PropertyType;
                if (IsSimple(type))
                {
                    element.Add(new XAttribute(property.Name, SimpleToString(propertyValue)));
                }
                else if (propertyValue is IDictionary dictionary && type.IsGenericType && type.GetGenericArguments()[0] == typeof(string))
                {
                    var items = new XElement(property.Name);
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        XElement item = ObjectToXml("Item", entry.Value);
                        item.Add(new XAttribute("Key", entry.Key));
                        items.Add(item);
                    }
                    element.Add(items);
                }
                else if (!(propertyValue is IEnumerable))
                {
                    element.Add(ObjectToXml(property.Name, propertyValue));
                }
            }
            return element;
        }

        private static object ObjectFromXml(XElement element, Type type)
        {
            object value = Activator.CreateInstance(type);
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanWrite || property.GetSetMethod() == null || property.GetIndexParameters().Length > 0)
                {
                    continue;
                }

                Type propertyType = property.PropertyType;
                if (IsSimple(propertyType))
                {
                    XAttribute attribute = element.Attribute(property.Name);
                    if (attribute != null)
                    {
                        property.SetValue(value, SimpleFromString(attribute.Value, propertyType), null);
                    }
                    continue;
                }

                XElement child = element.Element(property.Name);
                if (child == null)
                {
                    continue;
                }

                if (typeof(IDictionary).IsAssignableFrom(propertyType) && propertyType.IsGenericType && propertyType.GetGenericArguments()[0] == typeof(string))
                {
                    var dictionary = (IDictionary)Activator.CreateInstance(propertyType);
                    Type itemType = propertyType.GetGenericArguments()[1];
                    foreach (XElement item in child.Elements("Item"))
                    {
                        dictionary[(string)item.Attribute("Key") ?? string.Empty] = ObjectFromXml(item, itemType);
                    }
                    property.SetValue(value, dictionary, null);
                }
                else if (!typeof(IEnumerable).IsAssignableFrom(propertyType))
                {
                    property.SetValue(value, ObjectFromXml(child, propertyType), null);
                }
            }
            return value;
        }

        private static bool IsSimple(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid);
        }

        private static string SimpleToString(object value)
        {
            switch (value)
            {
                case DateTime date:
                    return date.ToString("o", Inv);
                case IFormattable formattable:
                    return value.GetType().IsEnum ? value.ToString() : formattable.ToString(null, Inv);
                default:
                    return value.ToString();
            }
        }

        private static object SimpleFromString(string text, Type type)
        {
            if (type == typeof(string))
            {
                return text;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }
            if (type == typeof(DateTime))
            {
                return DateTime.Parse(text, Inv, DateTimeStyles.RoundtripKind);
            }
            if (type == typeof(Guid))
            {
                return Guid.Parse(text);
            }
            return Convert.ChangeType(text, type, Inv);
        }

        #endregion

        #region attribute helpers

        private static XElement Required(XElement parent, string name)
        {
            return parent.Element(name) ?? throw new FormatException("Element " + name + " is missing in " + parent.Name.LocalName);
        }

        private static XAttribute Attr(string name, long value)
        {
            return new XAttribute(name, value.ToString(Inv));
        }

        private static XAttribute Attr(string name, bool value)
        {
            return new XAttribute(name, value ? "true" : "false");
        }

        private static XAttribute Attr(string name, DateTime value)
        {
            return new XAttribute(name, value.ToString("o", Inv));
        }

        private static int Int(XElement element, string name)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute == null ? 0 : int.Parse(attribute.Value, Inv);
        }

        private static long Long(XElement element, string name)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute == null ? 0 : long.Parse(attribute.Value, Inv);
        }

        private static bool Bool(XElement element, string name, bool defaultValue)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute == null ? defaultValue : bool.Parse(attribute.Value);
        }

        private static DateTime Date(XElement element, string name)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute == null ? DateTime.MinValue : DateTime.Parse(attribute.Value, Inv, DateTimeStyles.RoundtripKind);
        }

        private static Guid GuidOf(XElement element, string name)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute == null ? Guid.Empty : Guid.Parse(attribute.Value);
        }

        /// <summary>
        /// Enum.Parse of an attribute; an unknown name fails with "Requested value 'X' was not found.".
        /// </summary>
        private static T Parse<T>(XElement element, string name) where T : struct
        {
            XAttribute attribute = element.Attribute(name) ?? throw new FormatException("Attribute " + name + " is missing in " + element.Name.LocalName);
            return (T)Enum.Parse(typeof(T), attribute.Value);
        }

        #endregion
    }
}

// Stand-in for the missing BranelorSDK library: only the members this program calls.
using System;
using System.Windows;
using System.Xml.Linq;
using Branelor.DeviceTools;
using BranelorSDK.Core.ExtensionDefinitions;
using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Core.Instruments.Accessories.VisualAppearance;
using BranelorSDK.Core.Ports;
using BranelorSDK.Core.Streams;
using CaldaNor;

namespace BranelorSDK.Core.Instruments.Contracts
{
    /// <summary>
    /// Identifies one instance of an extension: the extension's metadata and the instance number.
    /// Two IDs are equal when Guid and instance are.
    /// </summary>
    public class InstrumentID
    {
        public InstrumentID(IBranelorExtensionMetadata metadata, int instance)
        {
            if (metadata != null)
            {
                Guid = System.Guid.TryParse(metadata.Guid, out Guid guid) ? guid : System.Guid.Empty;
                UniqueName = metadata.UniqueName ?? string.Empty;
                DisplayName = metadata.DisplayName ?? string.Empty;
                DeviceCategory = metadata.DeviceCategory ?? string.Empty;
                PaletteCategory = metadata.PaletteCategory ?? string.Empty;
                VersionMajor = metadata.VersionMajor;
                VersionMinor = metadata.VersionMinor;
                VersionPatchLevel = metadata.VersionPatchLevel;
                VersionBuild = metadata.VersionBuild ?? "0";
            }
            else
            {
                UniqueName = DisplayName = DeviceCategory = PaletteCategory = string.Empty;
                VersionBuild = "0";
            }
            Instance = instance;
        }

        public Guid Guid { get; }

        public string UniqueName { get; }

        public string DisplayName { get; }

        public string DeviceCategory { get; }

        public string PaletteCategory { get; }

        public int Instance { get; }

        public int VersionMajor { get; }

        public int VersionMinor { get; }

        public int VersionPatchLevel { get; }

        public string VersionBuild { get; }

        /// <summary>
        /// Major.Minor.PatchLevel.Build (a build that is no number counts as 0).
        /// </summary>
        public Version Version => new Version(VersionMajor, VersionMinor, VersionPatchLevel, int.TryParse(VersionBuild, out int build) ? build : 0);

        public override bool Equals(object obj)
        {
            return obj is InstrumentID other && other.Guid == Guid && other.Instance == Instance;
        }

        public override int GetHashCode()
        {
            return Guid.GetHashCode() * 31 + Instance;
        }

        public override string ToString()
        {
            return $"{UniqueName} {Instance}";
        }
    }

    /// <summary>
    /// What the shell and the instrument control use of every instrument.
    /// </summary>
    public interface IMultichannelSuiteInstrument
    {
        InstrumentID ID { get; }

        PortCollection Ports { get; }

        SyncPortCollection SyncPorts { get; }

        InstrumentSettings Settings { get; set; }

        void SetGlobalEnvironment(GlobalEnvironment globalEnvironment);
    }

    /// <summary>
    /// Base of every instrument and explorer: identity, ports, settings, UI and the handlers the ports
    /// and the shell call.
    /// </summary>
    public abstract class InstrumentBase : IMultichannelSuiteInstrument
    {
        private FrameworkElement ui;

        protected InstrumentBase()
        {
            ID = new InstrumentID(BranelorExtensionMetadataAttribute.GetFrom(GetType()), 1);
            Ports = new PortCollection();
            SyncPorts = new SyncPortCollection();
        }

        public InstrumentID ID { get; private set; }

        public PortCollection Ports { get; }

        public SyncPortCollection SyncPorts { get; }

        public InstrumentSettings Settings { get; set; }

        public GlobalEnvironment GlobalEnvironment { get; private set; }

        public Theme Theme { get; private set; }

        /// <summary>
        /// The instrument's window content, made by LoadUI on first use.
        /// </summary>
        public FrameworkElement UI => ui ?? (ui = LoadUI());

        public string UserDefinedInstrumentName { get; set; }

        /// <summary>
        /// Gives the instrument its instance identity (the factory numbers the instances of one
        /// extension from 1).
        /// </summary>
        public void SetInstrumentID(InstrumentID id)
        {
            ID = id ?? throw new ArgumentNullException(nameof(id));
        }

        public void SetGlobalEnvironment(GlobalEnvironment globalEnvironment)
        {
            GlobalEnvironment = globalEnvironment;
        }

        /// <summary>
        /// Sets the user-defined name in the instrument and its settings, then lets the instrument
        /// update its view.
        /// </summary>
        public void SetUserDefinedName(string name)
        {
            UserDefinedInstrumentName = name;
            if (Settings != null)
            {
                Settings.UserDefinedName = name;
            }
            HandleUserDefinedInstrumentNameChanged();
        }

        /// <summary>
        /// Names the info stream of a stream after this instrument and the stream,
        /// e.g. "Spike Explorer 1: Spike Timestamps".
        /// </summary>
        public void SetInfoStreamLabel(StreamSettings streamSettings)
        {
            if (streamSettings?.InfoStream == null)
            {
                return;
            }
            string instrumentName = string.IsNullOrEmpty(UserDefinedInstrumentName) ? $"{ID.DisplayName} {ID.Instance}" : UserDefinedInstrumentName;
            streamSettings.InfoStream.Label = $"{instrumentName}: {streamSettings.StreamID.Name}";
            streamSettings.InfoStream.Name = streamSettings.StreamID.Name;
        }

        /// <summary>
        /// Switches the theme and tells the instrument.
        /// </summary>
        public void SetTheme(Theme theme)
        {
            Theme oldTheme = Theme;
            Theme = theme;
            ThemeChanged(oldTheme, theme);
        }

        public virtual void ThemeChanged(Theme oldTheme, Theme newTheme)
        {
        }

        /// <summary>
        /// Loads the settings from the settings node of an experiment (the settings element is its
        /// first child). The base keeps the settings it has.
        /// </summary>
        public virtual ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles, string pathToCustomLayouts)
        {
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// The settings node for an experiment: a "Settings" element holding the settings' XML,
        /// the form SetSettingsFromXmlString reads.
        /// </summary>
        public string GetSettingsXmlString()
        {
            var node = new XElement("Settings");
            if (Settings != null)
            {
                node.Add(XElement.Parse(Settings.GetXmlString()));
            }
            return node.ToString();
        }

        /// <summary>
        /// Handles a message sent back to one of this instrument's sync out-ports by a connected
        /// in-port.
        /// </summary>
        public virtual void HandleSyncInportMessage(SyncMessageEventArgs args)
        {
        }

        /// <summary>
        /// Handles a message sent by a sync out-port connected to one of this instrument's sync
        /// in-ports.
        /// </summary>
        public virtual void HandleSyncOutportMessage(SyncMessageEventArgs args)
        {
        }

        /// <summary>
        /// Handles a settings change of a stream connected to an in-port. When notifyOutPort comes
        /// back true, the change is passed on through every out-port with the out-port's settings.
        /// </summary>
        public virtual void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction,
            out bool notifyOutPort, bool isFromDeserialize, DeviceID deviceID)
        {
            notifyOutPort = false;
        }

        protected virtual FrameworkElement LoadUI()
        {
            return null;
        }

        protected virtual void HandleUserDefinedInstrumentNameChanged()
        {
        }

        internal void ReceiveStreamSettingsChanged(DataInPort inPort, StreamSettingsChangedEventArgs args)
        {
            HandleInPortStreamSettingsChanged(args, args.ChangedAction, out bool notifyOutPort, false, args.StreamSettings?.DeviceID);
            if (!notifyOutPort)
            {
                return;
            }
            foreach (DataOutPort outPort in Ports.GetDataOutPorts())
            {
                outPort.SendEvtStreamSettingsChanged(new StreamSettingsChangedEventArgs(outPort.OutPortStreamSettings, outPort, args.ChangedAction));
            }
        }

        internal virtual void ReceiveData(DataInPort inPort, DataEventArgs args)
        {
        }

        internal virtual void ReceiveExplorerStarted(long startTime)
        {
        }

        internal virtual void ReceiveExplorerDataPacket(DataEventArgs args)
        {
        }

        internal virtual void ReceiveExplorerFinished()
        {
        }

        internal virtual void ReceiveExplorerXAxisPosition(ExplorerXAxisPositionEventArgs args)
        {
        }

        internal virtual void ReceiveExplorerEventDataFromFile(object args)
        {
        }
    }
}

namespace BranelorSDK.Core.Instruments
{
    using BranelorSDK.Core.Instruments.Contracts;

    /// <summary>
    /// Base of the data processing instruments: the start/stop/suspend/resume lifecycle and the
    /// handlers for what arrives at the in-ports. While processing runs (started, not suspended),
    /// data of a trigger in-port goes to DoTriggeredWork with the port's trigger index and all other
    /// data to DoContinuousWork. Explorer packets are handled whether processing runs or not.
    /// </summary>
    public abstract class DataProcessingInstrumentBase : InstrumentBase
    {
        public bool IsDataProcessingRunning { get; private set; }

        public bool IsDataProcessingSuspended { get; private set; }

        /// <summary>
        /// Set by CancelDataProcessing until the next start; instruments drop data while it is set.
        /// </summary>
        public bool IsDataAcquisitionCanceled { get; private set; }

        public ResultTuple StartDataProcessing(StartDataProcessingEventArgs args)
        {
            IsDataAcquisitionCanceled = false;
            IsDataProcessingSuspended = false;
            IsDataProcessingRunning = true;
            ResultTuple result = DoStartDataProcessing(args);
            if (!result.IsOK())
            {
                IsDataProcessingRunning = false;
            }
            return result;
        }

        public ResultTuple StopDataProcessing(bool fromRecordingFinished)
        {
            ResultTuple result = DoStopDataProcessing(fromRecordingFinished);
            IsDataProcessingRunning = false;
            IsDataProcessingSuspended = false;
            return result;
        }

        public ResultTuple SuspendDataProcessing()
        {
            ResultTuple result = DoSuspendDataProcessing();
            if (result.IsOK())
            {
                IsDataProcessingSuspended = true;
            }
            return result;
        }

        public ResultTuple ResumeDataProcessing(long currentTimeStampInNanoSeconds)
        {
            ResultTuple result = DoResumeDataProcessing(currentTimeStampInNanoSeconds);
            if (result.IsOK())
            {
                IsDataProcessingSuspended = false;
            }
            return result;
        }

        public void CancelDataProcessing()
        {
            IsDataAcquisitionCanceled = true;
        }

        protected virtual ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            return ResultTuple.CreateOkTuple();
        }

        protected virtual ResultTuple DoStopDataProcessing(bool fromRecordingFinished)
        {
            return ResultTuple.CreateOkTuple();
        }

        protected virtual ResultTuple DoSuspendDataProcessing()
        {
            return ResultTuple.CreateOkTuple();
        }

        protected virtual ResultTuple DoResumeDataProcessing(long currentTimeStampInNanoSeconds)
        {
            return ResultTuple.CreateOkTuple();
        }

        protected virtual void DoContinuousWork(DataEventArgs dataEventArgs)
        {
        }

        protected virtual void DoTriggeredWork(int triggerIndex, DataEventArgs dataEventArgs)
        {
        }

        protected virtual void HandleExplorerStarted(long startTime)
        {
        }

        protected virtual void HandleExplorerDataPacket(DataEventArgs dataEventArgs)
        {
        }

        protected virtual void HandleExplorerFinished()
        {
        }

        protected virtual void HandleEvtExplorerXAxisPosition(ExplorerXAxisPositionEventArgs evtExplorerXAxisPosition)
        {
        }

        protected virtual void HandleExplorerEventDataFromFile(object eventDataFromFile)
        {
        }

        internal override void ReceiveData(DataInPort inPort, DataEventArgs args)
        {
            if (!IsDataProcessingRunning || IsDataProcessingSuspended)
            {
                return;
            }
            if (inPort.IsTriggerPort)
            {
                DoTriggeredWork(inPort.TriggerIndex, args);
            }
            else
            {
                DoContinuousWork(args);
            }
        }

        internal override void ReceiveExplorerStarted(long startTime) => HandleExplorerStarted(startTime);

        internal override void ReceiveExplorerDataPacket(DataEventArgs args) => HandleExplorerDataPacket(args);

        internal override void ReceiveExplorerFinished() => HandleExplorerFinished();

        internal override void ReceiveExplorerXAxisPosition(ExplorerXAxisPositionEventArgs args) => HandleEvtExplorerXAxisPosition(args);

        internal override void ReceiveExplorerEventDataFromFile(object args) => HandleExplorerEventDataFromFile(args);
    }
}

namespace BranelorSDK.Core.Instruments.Accessories
{
    /// <summary>
    /// Base of the settings of an instrument; written to and read from the experiment with YAX.
    /// </summary>
    public abstract class InstrumentSettings
    {
        /// <summary>
        /// Format version of the settings.
        /// </summary>
        public int Version { get; set; }

        public string UserDefinedName { get; set; }

        /// <summary>
        /// Whether the instrument's window is open; an experiment reopens the windows that were open.
        /// </summary>
        public bool IsInstrumentWindowOpen { get; set; }

        /// <summary>
        /// The settings as XML, laid out by their own type.
        /// </summary>
        public virtual string GetXmlString()
        {
            return BranelorSDK.Utilities.YaxSerialization.ToXmlString((object)this);
        }
    }

    /// <summary>
    /// Base of the settings of a display; written with YAX like instrument settings.
    /// </summary>
    public abstract class ViewSettings
    {
        public int Version { get; set; }

        public virtual string GetXmlString()
        {
            return BranelorSDK.Utilities.YaxSerialization.ToXmlString((object)this);
        }
    }

    /// <summary>
    /// An instrument that acquires data (the explorers): it starts and stops its acquisition and
    /// announces the start of data processing.
    /// </summary>
    public interface IDataAcquisition
    {
        event Action<StartDataProcessingEventArgs> EvtStartDataProcessing;

        event Action EvtDispatcherFinished;

        ResultTuple StartDataAcquisition();

        void StopDataAcquisition();

        void HandleShutdown();
    }
}

namespace BranelorSDK.Core.Instruments.Accessories.VisualAppearance
{
    /// <summary>
    /// Colour theme of the program.
    /// </summary>
    public enum Theme
    {
        Light,
        Dark
    }
}

namespace BranelorSDK.Core.Instruments.TriggerHandling
{
    /// <summary>
    /// One trigger: the event entity that starts it and the time window around it.
    /// </summary>
    public class TriggerConfig
    {
        public int EventEntityIDStart { get; set; }

        public long PreTriggerTimeMilliSec { get; set; }

        public long PostTriggerTimeMilliSec { get; set; } = 100;
    }

    /// <summary>
    /// The trigger setup of one array.
    /// </summary>
    public class TriggerSetup
    {
        public TriggerSetup()
        {
            TriggerConfig1 = new TriggerConfig();
        }

        public TriggerConfig TriggerConfig1 { get; set; }
    }
}

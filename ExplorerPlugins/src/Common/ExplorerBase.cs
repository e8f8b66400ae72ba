/*
 * Abstract base for offline explorer instruments: it holds the file reader, dispatcher and
 * persisted stream settings that subclasses fill in, plus an explore window stored in scaled
 * integer units. Callers set the window with SetExploreInterval and later run ExploreDataInterval,
 * which hands the stored values to the subclass's ExploreInMuSec. Subclasses register and remove
 * data out ports per stream type and report file opening, video file names and instrument
 * reconnect or disconnect through the protected raise helpers.
 */
using System.Collections.Generic;

namespace ExplorerPlugins.Common
{
  public abstract class ExplorerBase : BranelorSDK.Core.Instruments.Contracts.InstrumentBase, GalteLio.InstrumentManagement.IOfflineExplorer
  {
    public List<Branelor.DataInterface.ReRecordingInfo> ReRecordingInfos { get; protected set; }
    /// <summary>
    /// Only SetExploreInterval assigns these two fields, so ExploreDataInterval called before it
    /// passes 0 and 0.
    /// </summary>
    private long exploreAxisOffset;
    private long exploreAxisInterval;
    protected Branelor.Dispatcher.Dispatcher dispatcher;
    protected Branelor.DataInterface.StreamSettingsPersistent streamSettingsPersistent;
    protected Branelor.RawDataFileIO.Reader reader;
    public event System.Action<ExplorerPlugins.Common.ExplorerEvents.ExplorerFileOpenedEventArgs> EvtExplorerFileOpened;
    public event System.Action<ExplorerPlugins.Common.ExplorerEvents.ExplorerVideoFilenamesEventArgs> EvtSendVideoFilenames;
    public event System.Action<System.EventArgs> EvtReconnectInstrumentsToExplorer;
    public event System.Action<System.EventArgs> EvtDisconnectInstrumentsFromExplorer;
    public abstract bool DispatcherIsNull();
    public abstract bool ReaderIsNull();
    /// <summary>
    /// Depends only on the base reader field being non-null, separate from the abstract
    /// ReaderIsNull that subclasses define.
    /// </summary>
    public bool IsFileOpen => this.reader != null;
    public abstract (BranelorSDK.Core.Streams.EnStreamType, BranelorSDK.Core.Streams.EnStreamSpecificType) GetSelectedStreamType();
    public abstract (BranelorSDK.Core.Streams.EnStreamType, BranelorSDK.Core.Streams.EnStreamSpecificType) GetSelectedTriggerStreamType();
    /// <summary>
    /// Dereferences the dispatcher directly, so it throws if no dispatcher is set; DispatcherIsNull
    /// lets callers check first.
    /// </summary>
    public void StopDispatcher() => this.dispatcher.Stop();
    public void SetExploreInterval(double axisOffset, double axisInterval)
    {
      // Scales by one million and truncates toward zero: 1.5 becomes 1500000, while 0.00000025
      // becomes 0.
      long num1 = (long)(axisOffset * 1000000.0);
      long num2 = (long)(axisInterval * 1000000.0);
      this.exploreAxisOffset = num1;
      this.exploreAxisInterval = num2;
    }
    public abstract void SetDataPath(
      GalteLio.InstrumentManagement.OfflineEplorerDataPaths dataPaths,
      GalteLio.InstrumentManagement.OfflineExplorerOptions options);
    public abstract string GetOriginalFileName();
    /// <summary>
    /// Returns null when either the persisted settings or their RecorderDataFileSettings are null.
    /// </summary>
    public Branelor.DeviceTools.DeviceID GetOriginalDeviceID()
    {
      Branelor.DataInterface.StreamSettingsPersistent settingsPersistent = this.streamSettingsPersistent;
      return (settingsPersistent != null ? settingsPersistent.RecorderDataFileSettings : (Branelor.DataInterface.DataFileInfo) null)?.DeviceID;
    }
    /// <summary>
    /// Forwards the stored offset and interval unchanged as the min and max arguments.
    /// </summary>
    public void ExploreDataInterval() => this.ExploreInMuSec(this.exploreAxisOffset, this.exploreAxisInterval);
    protected abstract void ExploreInMuSec(long min, long max);
    /// <summary>
    /// Does nothing by default; subclasses override it to act on a window given in the unscaled
    /// units.
    /// </summary>
    public virtual void Explore(double min, double max)
    {
    }
    /// <summary>
    /// Registers an out port that accepts any number of connections, then fetches it back by stream
    /// type and sets it as both the stream's own and origin port.
    /// </summary>
    protected void AddDataOutPort(BranelorSDK.Core.Streams.StreamSettings streamSettings)
    {
      this.Ports.AddDataOutPort((BranelorSDK.Core.Instruments.Contracts.IMultichannelSuiteInstrument) this, BranelorSDK.Core.Ports.EnPortMultiplicity.Infinite, streamSettings);
      streamSettings.SetOwnPort((BranelorSDK.Core.Ports.Port) this.Ports.GetDataOutPort(streamSettings.StreamID.StreamType));
      streamSettings.SetOriginPort((BranelorSDK.Core.Ports.Port) this.Ports.GetDataOutPort(streamSettings.StreamID.StreamType));
    }
    protected void RemoveOutPort(BranelorSDK.Core.Streams.EnStreamType streamType)
    {
      // The port is looked up by stream type, so whichever data out port has that type is removed.
      BranelorSDK.Core.Ports.DataOutPort dataOutPort = this.Ports.GetDataOutPort(streamType);
      this.Ports.RemoveDataOutPort((BranelorSDK.Core.Ports.Port) dataOutPort);
    }
    protected void OnEvtExplorerFileOpened(
      ExplorerPlugins.Common.ExplorerEvents.ExplorerFileOpenedEventArgs obj)
    {
      // Copying the delegate to a local first means an unsubscribe between the null check and the
      // call cannot leave a null to invoke.
      System.Action<ExplorerPlugins.Common.ExplorerEvents.ExplorerFileOpenedEventArgs> fileOpened = this.EvtExplorerFileOpened;
      if (fileOpened == null)
        return;
      fileOpened(obj);
    }
    protected void OnEvtSendVideoFilenames(
      ExplorerPlugins.Common.ExplorerEvents.ExplorerVideoFilenamesEventArgs obj)
    {
      System.Action<ExplorerPlugins.Common.ExplorerEvents.ExplorerVideoFilenamesEventArgs> videoFilenames = this.EvtSendVideoFilenames;
      if (videoFilenames == null)
        return;
      videoFilenames(obj);
    }
    protected void OnEvtReconnectInstrumentsToExplorer()
    {
      System.Action<System.EventArgs> toExplorer = this.EvtReconnectInstrumentsToExplorer;
      if (toExplorer == null)
        return;
      // Reconnect and disconnect carry no data, so subscribers always receive EventArgs.Empty.
      toExplorer(System.EventArgs.Empty);
    }
    protected void OnEvtDisconnectInstrumentsFromExplorer()
    {
      System.Action<System.EventArgs> explorer = this.EvtDisconnectInstrumentsFromExplorer;
      if (explorer == null)
        return;
      explorer(System.EventArgs.Empty);
    }
  }
}

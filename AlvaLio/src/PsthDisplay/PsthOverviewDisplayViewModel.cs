using GalteLio.Parameter;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using AlvaLio.Common;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using WpfTools.MVVM;

namespace AlvaLio.PsthDisplay
{
  /// <summary>
  /// ViewModel for multiple spikeTimestamp displays.
  /// </summary>
  public class PsthOverviewDisplayViewModel : ViewModelBase
  {
    /// <summary>
    /// Dictionary, which maps a hw-ID of a channel to the corresponding SingleSpikeTsDisplayViewModel.
    /// </summary>
    private readonly Dictionary<int, List<MultiRowSpikeTsDisplayViewModel>> idxChannelIdToDisplayVM;

    private int rows;
    private int columns;

    /// <summary>
    /// This delegate is used to send a changed DisplayLayout element (Display selected by UI) to the VM
    /// </summary>
    public event Action<DisplayIdent> EvtChannelDisplaySelected;

    /// <summary>
    /// This method is used to send a changed DisplayLayout element (Display selected by UI) to the VM
    /// </summary>
    /// <param name="obj"></param>
    public void OnEvtChannelDisplaySelected(DisplayIdent obj)
    {
      this.EvtChannelDisplaySelected?.Invoke(obj);
    }

    /// <summary>
    /// Lock object used in OnChannelDataReceived and in SetLayout to ensure no data is processed while updating the displays
    /// </summary>
    private readonly object lockDrawing;

    #region Properties

    /// <summary>
    /// Collection of spikeTimestamp display view models.
    /// </summary>
    public ObservableCollection<MultiRowSpikeTsDisplayViewModel> SpikeDisplayItems { get; set; }
    private bool withAnalyzer;

    /// <summary>
    /// Numbers of layout rows.
    /// </summary>
    public int Rows
    {
      get { return rows; }
      set
      {
        rows = value;
        OnChanged("Rows");
      }
    }

    /// <summary>
    /// Numbers of layout columns.
    /// </summary>
    public int Columns
    {
      get { return columns; }
      set
      {
        columns = value;
        OnChanged("Columns");
      }
    }

    /// <summary>
    /// This property is write-only. Its value is read only when SetLayout builds the displays.
    /// </summary>
    public bool WithAnalyzer
    {
      set => withAnalyzer = value;
    }

    #endregion

    /// <summary>
    /// Constructor. Called by framework.
    /// </summary>
    public PsthOverviewDisplayViewModel()
    {
      this.lockDrawing = new object();
      SpikeDisplayItems = new ObservableCollection<MultiRowSpikeTsDisplayViewModel>();
      this.idxChannelIdToDisplayVM = new Dictionary<int, List<MultiRowSpikeTsDisplayViewModel>>();
      Rows = 1;
      Columns = 1;
    }

    public void ClearData()
    {
      foreach (var trace in SpikeDisplayItems)
      {
        trace.ClearTimestampData();
      }

    }

    /// <summary>
    /// Adds one event's spikes to the displays. Grid cells without an electrode (null DisplayIdent)
    /// and channels missing from the packet are skipped. It holds lockDrawing so a history-depth
    /// change cannot interleave with an append.
    /// </summary>
    public void AddSpikeDataPerEvent(long ts, Dictionary<int, TimeStamp[]> spikeDataPacket, Dictionary<int, int> mapChannelIdToTsId)
    {
      lock (this.lockDrawing)
      {
        foreach (var trace in SpikeDisplayItems)
        {
          // The lookup takes two steps: the display's hardware ID gives a timestamp ID through
          // mapChannelIdToTsId, and that ID is the key into the packet.
          if (trace.DisplayIdent != null && mapChannelIdToTsId.ContainsKey(trace.DisplayIdent.HardwareID) && spikeDataPacket.ContainsKey(mapChannelIdToTsId[trace.DisplayIdent.HardwareID]))
          {
            trace.AddTimestampsPerEvent(ts, spikeDataPacket[mapChannelIdToTsId[trace.DisplayIdent.HardwareID]].Select(b => b.Timestamp).ToList());
          }
        }
      }
    }

    /// <summary>
    /// Sets the time axis range.
    /// </summary>
    /// <param name="min">Minimum range value.</param>
    /// <param name="max">Maximum range value.</param>
    public void SetXAxisRange(double min, double max)
    {
      foreach (var spikeDisplayVm in SpikeDisplayItems)
      {
        // Each display gets its own DoubleRange instance, so no two displays hold the same range
        // object.
        IRange<double> range = new DoubleRange(min, max);
        spikeDisplayVm.XAxisRange = range;
      }
    }

    /// <summary>
    /// Sets the voltage axis range in µV.
    /// </summary>
    /// <param name="min">Minimum range value.</param>
    /// <param name="max">Maximum range value.</param>
    public void SetYAxisRange(double min, double max)
    {
      foreach (var spikeDisplayVm in SpikeDisplayItems)
      {
        IRange<double> range = new DoubleRange(min, max);
        spikeDisplayVm.YAxisRange = range;
      }
    }

    /// <summary>
    /// Sets the history depth of all displays.
    /// </summary>
    /// <param name="depth">History depth.</param>
    public void SetHistoryDepth(int depth)
    {
      // Takes the same lock as AddSpikeDataPerEvent, so the depth never changes while an event is
      // being appended.
      lock (this.lockDrawing)
      {
        foreach (var spikeDisplayVm in SpikeDisplayItems)
        {
          spikeDisplayVm.HistoryDepth = depth;
        }
      }
    }


    #region Set Layout

    /// <summary>
    /// Only HardwareID is used, so row and column are ignored. When a channel appears in several
    /// cells, the first display created for it is returned. Returns null when no display shows the
    /// channel.
    /// </summary>
    public MultiRowSpikeTsDisplayViewModel GetTraceViewModelForDisplay(DisplayIdent displayIdent)
    {
      if (this.idxChannelIdToDisplayVM.ContainsKey(displayIdent.HardwareID))
      {
        return this.idxChannelIdToDisplayVM[displayIdent.HardwareID].FirstOrDefault();
      }
      return null;
    }

    /// <summary>
    /// Sets the display layout.
    /// </summary>
    /// <param name="displayLayout">MEA display layout.</param>
    public void SetLayout(DisplayElectrodeArrayLayout displayLayout)
    {
      Rows = displayLayout.DisplayLayoutRows;
      Columns = displayLayout.DisplayLayoutColumns;
      lock (this.lockDrawing)
      {
        // The collection and the hardware-ID map are both emptied before the rebuild, so neither
        // keeps displays from the previous layout.
        SpikeDisplayItems.Clear();
        this.idxChannelIdToDisplayVM.Clear();

        var names = displayLayout.GetChannelDisplayNames(false);
        for (int i = 0; i < displayLayout.DisplayLayoutRows; i++)
        {
          for (int j = 0; j < displayLayout.DisplayLayoutColumns; j++)
          {
            // -1 marks a cell with no electrode. It still gets a display, so SpikeDisplayItems
            // always holds Rows × Columns items in row-major order; for example, 3 × 4 gives 12.
            var hw = displayLayout.GetHwIDFromRowColumn(i, j);

            var traceVm = new MultiRowSpikeTsDisplayViewModel();
            if (hw != -1)
            {
              DisplayIdent displayIdent = new DisplayIdent(i, j, hw);
              traceVm.DisplayIdent = displayIdent;
              traceVm.Visibility = hw == -1 ? Visibility.Hidden : Visibility.Visible;
              traceVm.DisplayName = names.ContainsKey(hw) ? names[hw] : string.Empty;
              SpikeDisplayItems.Add(traceVm);
              // The same hardware ID may occupy several cells, so each map entry is a list.
              if (this.idxChannelIdToDisplayVM.ContainsKey(hw))
              {
                this.idxChannelIdToDisplayVM[hw].Add(traceVm);
              }
              else
              {
                this.idxChannelIdToDisplayVM[hw] = new List<MultiRowSpikeTsDisplayViewModel>() { traceVm };
              }
            }
            else
            {
              traceVm.DisplayIdent = null;
              SpikeDisplayItems.Add(traceVm);
            }
            // WithAnalyzer is copied only here. Setting it later affects only the displays built by
            // the next SetLayout.
            traceVm.WithAnalyzer = this.withAnalyzer;
          }
        }
      }
    }

    #endregion
    #region Rois

    /// <summary>
    /// Sets rois
    /// </summary>
    /// <param name="rois">dictionary of rois</param>
    public void SetRois(Dictionary<int, List<Roi>> rois)
    {
      // Displays with no ROI entry, including empty cells, get a single zero-width ROI and are
      // collapsed.
      foreach (var spikeDisplayVm in SpikeDisplayItems)
      {
        // check if this display is valid
        if (spikeDisplayVm.DisplayIdent != null && rois.ContainsKey(spikeDisplayVm.DisplayIdent.HardwareID))
        {
          //each display has other rois => set it up here
          spikeDisplayVm.Rois = rois[spikeDisplayVm.DisplayIdent.HardwareID];
        }
        else
        {
          //hide roi lines
          spikeDisplayVm.Rois = new List<Roi> { new Roi(0, 0) };

          //hide roi area, because we do not know its bounds
          spikeDisplayVm.Visibility = Visibility.Collapsed;
        }
      }
    }

    /// <summary>
    /// Updates the RoisToZoomedRoi
    /// </summary>
    /// <param name="rois">the new zoomed Rois</param>
    public void SetRoisToZoomRoi(List<Roi> rois)
    {
      // ROI bounds are copied by index into the existing Roi objects. rois must hold at least as
      // many entries as every display's Rois list, otherwise indexing throws. Displays that were
      // given the same list in SetRois share these objects.
      foreach (var spikeDisplayVm in SpikeDisplayItems)
      {
        for (int i = 0; i<spikeDisplayVm.Rois.Count; i++)
        {
            spikeDisplayVm.Rois[i].From = rois[i].From;
            spikeDisplayVm.Rois[i].To = rois[i].To;
        }
      }
    }

     #endregion
  }
}

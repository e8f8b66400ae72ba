using Branelor.DataStream;
using Branelor.MeaConfigurations;
using AlvaLio.Common;
using AlvaLio.SpikeExplorerDisplay.TimestampDisplay;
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
  public class PsTsDisplayViewModel : ViewModelBase
  {
    /// <summary>
    /// Time base to convert time units into microsecond.
    /// </summary>
    private const int TimeBase = 1000000;

    /// <summary>
    /// Dictionary, which maps a hw-ID of a channel to the corresponding SingleSpikeTsDisplayViewModel.
    /// </summary>
    private readonly Dictionary<int, List<SpikeTsDisplayViewModel>> idxChannelIdToDisplayVM;

    private int rows;
    private int columns;
    private long preTriggerInMilliSec;
    private long postTriggerInMilliSec;

    #region Properties

    /// <summary>
    /// Collection of spikeTimestamp display view models.
    /// </summary>
    public ObservableCollection<SpikeTsDisplayViewModel> SpikeDisplayItems { get; set; }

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

    #endregion

    /// <summary>
    /// Constructor. Called by framework.
    /// </summary>
    public PsTsDisplayViewModel()
    {
      SpikeDisplayItems = new ObservableCollection<SpikeTsDisplayViewModel>();
      this.idxChannelIdToDisplayVM = new Dictionary<int, List<SpikeTsDisplayViewModel>>();
      Rows = 1;
      Columns = 1;
    }

    /// <summary>
    /// Lock object used in OnChannelDataReceived and in SetLayout to ensure no data is processed while updating the displays
    /// </summary>
    private readonly object testLock = new object();

    /// <summary>
    /// Clears the display timestamp data.
    /// </summary>
    public void ClearData()
    {
      lock (this.testLock)
      {
        foreach (var trace in SpikeDisplayItems)
        {
          trace.ClearTimestampData();
        }
      }

    }

    /// <summary>
    /// Adds timestamp to display.
    /// </summary>
    /// <param name="from">From in frames</param>
    /// <param name="spikeDataPacket">Spike data from network to be handled.</param>
    /// <param name="mapChannelIdToTsId"></param>
    public void AddSpikeData(long from, Dictionary<int, TimeStamp[]> spikeDataPacket, Dictionary<int, int> mapChannelIdToTsId)
    {
      // Each packet key is a timestamp ID. It is turned back into a hardware ID by scanning the
      // map's values, and the first match wins. With no match the ID stays -1, which SetLayout
      // never adds to the map, so that packet entry is ignored.
      lock (this.testLock)
      {
        foreach (var pair in spikeDataPacket)
        {
          var idxChannelId = -1;
          foreach (var pair2 in mapChannelIdToTsId)
          {
            if (pair2.Value == pair.Key)
            {
              idxChannelId = pair2.Key;
              break;
            }
          }
          AddTimestampListToDisplay(idxChannelId, pair.Value);
        }
      }

      // from is divided by 1e6, i.e. treated as microseconds, and the window is pre plus post
      // trigger in milliseconds. For example, from = 2,000,000, pre = 100 and post = 400 give 2.0
      // to 2.5 s. This runs after the lock is released.
      SetXAxisRange(from / 1e6, (from / 1e6) + ((preTriggerInMilliSec + postTriggerInMilliSec) / 1000.0));
    }

    /// <summary>
    /// Updates the data possses in a display
    /// </summary>
    /// <param name="channelId">Data idxChannelId, which identify display to update.</param>
    /// <param name="timestampArray">timestamp list to be displayed.</param>
    private void AddTimestampListToDisplay(int channelId, TimeStamp[] timestampArray)
    {
      // Monitor locks are reentrant, so this nested lock does not block the caller AddSpikeData on
      // the same thread.
      lock (this.testLock)
      {
        // A non-empty array appends its timestamps, an empty array clears that channel's displays,
        // and a null array or an unmapped channel leaves them unchanged.
        if (timestampArray != null && this.idxChannelIdToDisplayVM.ContainsKey(channelId) && timestampArray.Length != 0)
        {
          foreach (var view in this.idxChannelIdToDisplayVM[channelId])
          {
            // Timestamps are converted from microseconds to seconds and keep their tag; for
            // example, 1,500,000 becomes 1.5.
            view.AddTimestamps(timestampArray.Select(b => new Tuple<double, int>((double)b.Timestamp / TimeBase, b.Tag)), true);
          }
        }
        else if (timestampArray != null && this.idxChannelIdToDisplayVM.ContainsKey(channelId) && timestampArray.Length == 0)
        {
          foreach (var view in this.idxChannelIdToDisplayVM[channelId])
          {
            view.ClearTimestampData();
          }
        }
      }
    }

    /// <summary>
    /// Sets the time axis range in seconds
    /// </summary>
    /// <param name="min">Minimum range value.</param>
    /// <param name="max">Maximum range value.</param>
    public void SetXAxisRange(double min, double max)
    {
      lock (this.testLock)
      {
        foreach (var spikeDisplayVm in SpikeDisplayItems)
        {
          spikeDisplayVm.XAxisRange = new DoubleRange(min, max);
        }
      }
    }

    #region Set Layout

    /// <summary>
    /// Sets the display layout.
    /// </summary>
    /// <param name="displayLayout">MEA display layout.</param>
    /// <param name="arrayIndex"></param>
    /// <param name="timeOffsetInMilliSec"></param>
    /// <param name="timeIntervalInMilliSec"></param>
    /// <param name="voltageRange"></param>
    public void SetLayout(DisplayElectrodeArrayLayout displayLayout, int arrayIndex, int timeOffsetInMilliSec, int timeIntervalInMilliSec, VoltageResolutionInterval voltageRange)
    {
      lock (this.testLock)
      {
        Rows = displayLayout.DisplayLayoutRows;
        Columns = displayLayout.DisplayLayoutColumns;
        SpikeDisplayItems.Clear();
        this.idxChannelIdToDisplayVM.Clear();

        var names = displayLayout.GetChannelDisplayNames(false);
        for (int i = 0; i < displayLayout.DisplayLayoutRows; i++)
        {
          for (int j = 0; j < displayLayout.DisplayLayoutColumns; j++)
          {
            var hw = displayLayout.GetHwIDFromRowColumn(i, j);

            var traceVm = new SpikeTsDisplayViewModel();
            if (hw != -1)
            {
              DisplayIdent displayIdent = new DisplayIdent(i, j, hw);
              traceVm.DisplayIdent = displayIdent;
              traceVm.Visibility = hw == -1 ? Visibility.Hidden : Visibility.Visible;
              // The voltage axis is symmetric about zero; for example, 100 µV gives -100 to 100.
              traceVm.VoltageRange = new DoubleRange(-voltageRange.ActualValueInMicroVolt, voltageRange.ActualValueInMicroVolt);
              // The offset and interval are converted from milliseconds to seconds; for example,
              // an offset of 50 and an interval of 200 give 0.05 to 0.25.
              traceVm.XAxisRange = new DoubleRange((double)timeOffsetInMilliSec / 1000, ((double)timeOffsetInMilliSec + (double)timeIntervalInMilliSec) / 1000);
              traceVm.DisplayName = names.ContainsKey(hw) ? names[hw] : string.Empty;
              SpikeDisplayItems.Add(traceVm);
              // A hardware ID can fill several cells, so every display for it is kept in the list.
              if (this.idxChannelIdToDisplayVM.ContainsKey(hw))
              {
                this.idxChannelIdToDisplayVM[hw].Add(traceVm);
              }
              else
              {
                this.idxChannelIdToDisplayVM[hw] = new List<SpikeTsDisplayViewModel>() { traceVm };
              }
            }
            else
            {
              traceVm.DisplayIdent = null;
              SpikeDisplayItems.Add(traceVm);
            }
          }
        }
      }
    }

    /// <summary>
    /// Sets the pre- and post-trigger times.
    /// </summary>
    /// <param name="preTriggerInMilliSeconds"></param>
    /// <param name="postTriggerInMilliSeconds"></param>
    public void SetPreAndPostTrigger(long preTriggerInMilliSeconds, long postTriggerInMilliSeconds)
    {
      // These values are only stored. The next AddSpikeData reads them to set the width of the
      // time axis.
      this.preTriggerInMilliSec = preTriggerInMilliSeconds;
      this.postTriggerInMilliSec = postTriggerInMilliSeconds;
    }

    #endregion
  }
}

/*
 * Keeps a grid of trace view models for each electrode array of a layout and fans data, ranges,
 * series and visibility settings out to them. SetLayout builds one ArrayViewModel per array, fills
 * it row by row, and indexes every cell that has a hardware ID in a dictionary keyed by that ID.
 * Cells with ID -1 stay in the grid as placeholders without a DisplayIdent. Most other methods
 * walk that dictionary, so SetLayout with reinitialize true has to run before data, ranges or
 * series are applied. MaxTimestamp and the time resolution interval together set the x-axis window
 * shared by all cells, and only the selected array is visible.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using AlvaLio.Common;
using GalteLio.Parameter;
using WpfTools.MVVM;

namespace AlvaLio.SweepAnalyzerParameterDisplay
{
  using Branelor.MeaConfigurations;
  using SciChart.Data.Model;

  public class SweepAnalyzerParameterOverviewDisplayViewModel : ViewModelBase
  {
    public ObservableCollection<ArrayViewModel> ArrayViewModels { get; }

    /// <summary>
    /// Maps a hardware ID to every trace view model showing that channel. It holds a list because
    /// SetLayout appends to it when the same ID appears in more than one cell.
    /// </summary>
    private readonly Dictionary<int, List<SweepAnalyzerParameterTraceDisplayViewModel>> idxChannelIdToDisplayVm;

    /// <summary>
    /// Latest timestamp; ScaleXAxis divides it by 1,000,000 to compare it with the interval in
    /// seconds.
    /// </summary>
    private long maxTimestamp;
    public long MaxTimestamp
    {
      get => this.maxTimestamp;
      set
      {
        // The value only grows, except that 0 resets it. A smaller nonzero value is ignored and
        // the axis is not rescaled.
        if (this.maxTimestamp < value || 0 == value)
        {
          this.maxTimestamp = value;
          ScaleXAxis();
        }
      }
    }

    public bool OverviewOffline { get => overviewOffline; set { overviewOffline = value; OnChanged("OverviewOffline"); } }

    /// <summary>
    /// The grid of one electrode array: Rows and Columns give its shape, and the items hold the
    /// cells in row-major order as SetLayout adds them.
    /// </summary>
    public class ArrayViewModel : ViewModelBase
    {
      public ObservableCollection<SweepAnalyzerParameterTraceDisplayViewModel> sweepAnalyzerParameterDisplayItems;

      private int rows;
      public int Rows { get => rows; set { rows = value; OnChanged("Rows"); } }

      private int columns;
      public int Columns { get => columns; set { columns = value; OnChanged("Columns"); } }

      public ObservableCollection<SweepAnalyzerParameterTraceDisplayViewModel> SweepAnalyzerParameterDisplayItems { get => sweepAnalyzerParameterDisplayItems; set => sweepAnalyzerParameterDisplayItems = value; }

      private Visibility visibility;
      public Visibility Visibility { get => visibility; set { visibility = value; OnChanged("Visibility"); } }


      public ArrayViewModel()
      {
        // A 1x1 grid applies until SetLayout sets the shape from the layout.
        rows = 1;
        columns = 1;
        sweepAnalyzerParameterDisplayItems = new ObservableCollection<SweepAnalyzerParameterTraceDisplayViewModel>();
      }
    }


    /// <summary>
    /// Write-only; ScaleXAxis reads the stored value each time MaxTimestamp changes.
    /// </summary>
    public LongTimeResolutionInterval TimeResolutionInterval
    {
      set { this.timeResolutionInterval = value; }
    }

    private void ScaleXAxis()
    {
      // The window is one interval long and ends at the later of the latest timestamp and the
      // interval length. With a 10 s interval, MaxTimestamp 25,000,000 gives end 25 and begin 15,
      // while 4,000,000 gives end 10 and, since 10 is not greater than 10, begin 0.
      double end = Math.Max((MaxTimestamp) / 1000000.0, this.timeResolutionInterval.ActualValueInSecondsD);
      double begin = end > this.timeResolutionInterval.ActualValueInSecondsD ? end - this.timeResolutionInterval.ActualValueInSecondsD : 0;

      foreach (var item in idxChannelIdToDisplayVm)
      {
        foreach (var displayViewModel in item.Value)
        {
          displayViewModel.UpdateXAxisRange(begin, end, MaxTimestamp);
        }
      }
    }

    public event Action<DisplayIdent> EvtChannelDisplaySelected;

    /// <summary>
    /// The view's mouse handler calls this with the tag of the clicked surface.
    /// </summary>
    public void OnEvtChannelDisplaySelected(Common.DisplayIdent obj)
    {
      this.EvtChannelDisplaySelected?.Invoke(obj);
    }


    public SweepAnalyzerParameterOverviewDisplayViewModel()
    {
      this.ArrayViewModels = new ObservableCollection<ArrayViewModel>();
      this.idxChannelIdToDisplayVm = new Dictionary<int, List<SweepAnalyzerParameterTraceDisplayViewModel>>();
    }

    /// <summary>
    /// Helper function to clear all trace vm.
    /// </summary>
    public void ClearAllData()
    {
      // Only cells with a hardware ID are in the dictionary, so placeholders are not cleared.
      foreach (var item in this.idxChannelIdToDisplayVm)
      {
        foreach (var sweepAnalyzerParameterDisplayViewModel in item.Value)
        {
          sweepAnalyzerParameterDisplayViewModel.ClearAllData();
        }
      }
    }

    public void AddParameterData(Dictionary<int, System.Collections.Generic.List<System.Collections.Generic.List<SweepAnalyzerEvent>>> sweepEvents)
    {
      foreach (var item in sweepEvents)
      {
        // Each entry's channel comes from the first event of its first list, not from the
        // dictionary key. An empty outer or inner list makes First throw, and a channel with no
        // cell is skipped.
        if (!idxChannelIdToDisplayVm.ContainsKey(item.Value.First().First().Hwid))
        {
          continue;
        }

        foreach (var sweepAnalyzerParameterDisplayViewModel in idxChannelIdToDisplayVm[item.Value.First().First().Hwid])
        {
          // Every cell showing that channel receives the same event lists.
          sweepAnalyzerParameterDisplayViewModel.AddParameterData(item.Value);
        }
      }
    }

    public void SetDimensionlessRange(double min, double max)
    {
      foreach (KeyValuePair<int, System.Collections.Generic.List<SweepAnalyzerParameterTraceDisplayViewModel>> item in idxChannelIdToDisplayVm)
      {
        foreach (SweepAnalyzerParameterTraceDisplayViewModel vm in item.Value)
        {
          // Each view model gets its own DoubleRange instance.
          IRange<double> range = new DoubleRange(min, max);
          vm.DimensionlessRange = range;
        }
      }
    }

    public void SetVoltageRange(double min, double max)
    {
      foreach (KeyValuePair<int, System.Collections.Generic.List<SweepAnalyzerParameterTraceDisplayViewModel>> item in idxChannelIdToDisplayVm)
      {
        foreach (SweepAnalyzerParameterTraceDisplayViewModel vm in item.Value)
        {
          IRange<double> range = new DoubleRange(min, max);
          vm.VoltageRange = range;
        }
      }
    }

    public void SetTimeRange(double min, double max)
    {
      foreach (KeyValuePair<int, System.Collections.Generic.List<SweepAnalyzerParameterTraceDisplayViewModel>> item in idxChannelIdToDisplayVm)
      {
        foreach (SweepAnalyzerParameterTraceDisplayViewModel vm in item.Value)
        {
          IRange<double> range = new DoubleRange(min, max);
          vm.TimeRange = range;
        }
      }
    }

    public void SetVoltagePerTimeRange(double min, double max)
    {
      foreach (KeyValuePair<int, System.Collections.Generic.List<SweepAnalyzerParameterTraceDisplayViewModel>> item in idxChannelIdToDisplayVm)
      {
        foreach (SweepAnalyzerParameterTraceDisplayViewModel vm in item.Value)
        {
          IRange<double> range = new DoubleRange(min, max);
          vm.VoltagePerTimeRange = range;
        }
      }
    }

    public void SetVoltageMultipleTimeRange(double min, double max)
    {
      foreach (KeyValuePair<int, System.Collections.Generic.List<SweepAnalyzerParameterTraceDisplayViewModel>> item in idxChannelIdToDisplayVm)
      {
        foreach (SweepAnalyzerParameterTraceDisplayViewModel vm in item.Value)
        {
          IRange<double> range = new DoubleRange(min, max);
          vm.VoltageMultipleTimeRange = range;
        }
      }
    }

    /// <summary>
    /// This sets the window directly and leaves MaxTimestamp unchanged, so the next accepted
    /// MaxTimestamp overrides it through ScaleXAxis.
    /// </summary>
    public void SetXAxisRange(double from, double to)
    {
      foreach (var item in this.idxChannelIdToDisplayVm)
      {
        foreach (var displayViewModel in item.Value)
        {
          IRange<double> range = new DoubleRange(from, to);
          displayViewModel.XAxisRange = range;
        }
      }
    }

    public void SetLayout(bool reinitialize, int selectedArrayIndex, MeaLayout meaLayout)
    {
      // With reinitialize false, only the array visibility below is updated. ArrayViewModels then
      // has to already hold at least GetNumberOfArrays entries, or the indexer throws.
      if (reinitialize)
      {
        this.idxChannelIdToDisplayVm.Clear();
        this.ArrayViewModels.Clear();

        for (int i = 0; i < meaLayout.GetNumberOfArrays(); i++)
        {
          var arrayViewModel = new ArrayViewModel
            {
              Rows = meaLayout.GetDisplayElectrodeArrayLayout(i).DisplayLayoutRows,
              Columns = meaLayout.GetDisplayElectrodeArrayLayout(i).DisplayLayoutColumns,
            };

          var electrodlayout = meaLayout.GetDisplayElectrodeArrayLayout(i);
          var names = electrodlayout.GetChannelDisplayNames(false);

          for (int row = 0; row < electrodlayout.DisplayLayoutRows; row++)
          {
            for (int column = 0; column < electrodlayout.DisplayLayoutColumns; column++)
            {
              // An ID of -1 marks a grid cell that has no channel.
              int id = electrodlayout.GetHwIDFromRowColumn(row, column);
              var sweepAnalyzerParameterTraceDisplayViewModel = new SweepAnalyzerParameterTraceDisplayViewModel();

              if (id != -1)
              {
                var displayIdent = new DisplayIdent(row, column, id);

                sweepAnalyzerParameterTraceDisplayViewModel.DisplayIdent = displayIdent;
                sweepAnalyzerParameterTraceDisplayViewModel.Visibility = id == -1 ? Visibility.Hidden : Visibility.Visible;
                // The name is empty when the layout gives none for this ID.
                sweepAnalyzerParameterTraceDisplayViewModel.DisplayName = names.ContainsKey(id) ? names[id] : string.Empty;

                arrayViewModel.sweepAnalyzerParameterDisplayItems.Add(sweepAnalyzerParameterTraceDisplayViewModel);

                // A repeated ID is appended to the existing list, so data for that channel reaches
                // every cell that shows it.
                if (idxChannelIdToDisplayVm.ContainsKey(id))
                {
                  idxChannelIdToDisplayVm[id].Add(sweepAnalyzerParameterTraceDisplayViewModel);
                }
                else
                {
                  idxChannelIdToDisplayVm[id] = new System.Collections.Generic.List<SweepAnalyzerParameterTraceDisplayViewModel> { sweepAnalyzerParameterTraceDisplayViewModel };
                }
              }
              else
              {
                // Placeholders keep their slot, so the row-major order of the items matches the
                // grid. They are not indexed, so data, range and series calls never reach them.
                sweepAnalyzerParameterTraceDisplayViewModel.DisplayIdent = null;
                arrayViewModel.sweepAnalyzerParameterDisplayItems.Add(sweepAnalyzerParameterTraceDisplayViewModel);
              }
            }
          }

          this.ArrayViewModels.Add(arrayViewModel);
        }
      }

      // The array at selectedArrayIndex is shown and the others are collapsed. An index outside
      // the range collapses all of them.
      for (int i = 0; i < meaLayout.GetNumberOfArrays(); i++)
      {
        ArrayViewModels[i].Visibility = (i == selectedArrayIndex) ? Visibility.Visible : Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Helper function to set series visibility for all trace display vm
    /// </summary>
    /// <param name="analyzerParameters"></param>
    public void SetSeriesVisibility(System.Collections.Generic.List<EnSweepAnalyzerParameter> analyzerParameters)
    {
      foreach (var item in this.idxChannelIdToDisplayVm)
      {
        foreach (var viewModel in item.Value)
        {
          viewModel.SetSeriesVisibility(analyzerParameters);
        }
      }
    }

    /// <summary>
    /// Get specific plot view model based on display identity
    ///, hardware ID is the actual key to get the plots
    /// </summary>
    /// <param name="displayIdent"></param>
    /// <returns></returns>
    public SweepAnalyzerParameterTraceDisplayViewModel GetTraceViewModelForDisplay(DisplayIdent displayIdent)
    {
      // Row and column are ignored. When an ID occupies several cells, the cell added first by
      // SetLayout is returned.
      if (this.idxChannelIdToDisplayVm.ContainsKey(displayIdent.HardwareID))
      {
        return this.idxChannelIdToDisplayVm[displayIdent.HardwareID].FirstOrDefault();
      }

      return null;
    }

    /// <summary>
    /// Get specific plot view model based on harware ID,
    /// which is the actual key to get the plots
    /// </summary>
    /// <param name="hardwareID"></param>
    /// <returns></returns>
    public SweepAnalyzerParameterTraceDisplayViewModel GetTraceViewModelForDisplay(int hardwareID)
    {
      // Returns null for an ID that no cell shows.
      if (this.idxChannelIdToDisplayVm.ContainsKey(hardwareID))
      {
        return this.idxChannelIdToDisplayVm[hardwareID].FirstOrDefault();
      }

      return null;
    }

    /// <summary>
    /// Get specific plot view model based on seleted array index and row&col into current array
    /// </summary>
    /// <param name="selectedArrayIndex"></param>
    /// <param name="row"></param>
    /// <param name="col"></param>
    /// <returns></returns>
    public SweepAnalyzerParameterTraceDisplayViewModel GetTraceViewModelForDisplay(int selectedArrayIndex, int row, int col)
    {
      // Searches only the given array and skips placeholders, whose DisplayIdent is null. It
      // returns null when no cell has that row and column.
      return this.ArrayViewModels[selectedArrayIndex].SweepAnalyzerParameterDisplayItems.FirstOrDefault(b => b.DisplayIdent != null && b.DisplayIdent.DisplayRow == row && b.DisplayIdent.DisplayColumn == col);
    }

    public void SetSeries()
    {
      foreach (KeyValuePair<int, System.Collections.Generic.List<SweepAnalyzerParameterTraceDisplayViewModel>> item in idxChannelIdToDisplayVm)
      {
        foreach (SweepAnalyzerParameterTraceDisplayViewModel vm in item.Value)
        {
          if (vm.DisplayIdent != null)
          {
            vm.SetSeries();
          }
        }
      }
    }

    /// <summary>
    /// Get current Dimensionless range
    /// </summary>
    public IRange<double> GetDimensionlessRange()
    {
      // Reads the range from the first cell that has a valid hardware ID, in array order. This
      // matches every cell after SetDimensionlessRange. With no such cell, First throws, and
      // HasAnyValidViewModel tells whether one exists.
      return (IRange<double>)this.GetTraceViewModels().First().DimensionlessRange;
    }

    /// <summary>
    /// Get current Voltage Range
    /// </summary>
    public IRange<double> GetVoltageRange()
    {
      return (IRange<double>)this.GetTraceViewModels().First().VoltageRange;
    }

    /// <summary>
    /// Get current Time range
    /// </summary>
    public IRange<double> GetTimeRange()
    {
      return (IRange<double>)this.GetTraceViewModels().First().TimeRange;
    }

    public IRange<double> GetVoltagePerTimeRange()
    {
      return (IRange<double>)this.GetTraceViewModels().First().VoltagePerTimeRange;
    }

    /// <summary>
    /// Get Trace View models
    /// </summary>
    private List<SweepAnalyzerParameterTraceDisplayViewModel> GetTraceViewModels()
    {
      var returnViewModels = new List<SweepAnalyzerParameterTraceDisplayViewModel>();
      foreach (var arrayViewModel in ArrayViewModels)
      {
        // Gathers cells from all arrays, visible or not, in array order and then row-major order.
        // Placeholders and negative IDs are left out.
        returnViewModels.AddRange(arrayViewModel.SweepAnalyzerParameterDisplayItems.Where(b => b.DisplayIdent != null && b.DisplayIdent.HardwareID >= 0));
      }

      return returnViewModels;
    }

    public bool HasAnyValidViewModel()
    {
      // True when at least one cell has a hardware ID of 0 or more, which is what the range
      // getters above need to avoid throwing.
      return GetTraceViewModels().Any();
    }

    public IRange<double> GetVoltageMultipleTimeRange()
    {
      // Unlike the other getters, this looks only at the first array. It takes the first cell
      // whose range is set, with no check on its DisplayIdent, and throws when no cell in that
      // array has one.
      return (IRange<double>)ArrayViewModels.First().sweepAnalyzerParameterDisplayItems.Where(b => b.VoltageMultipleTimeRange != null).First().VoltageMultipleTimeRange;
    }

      /// <summary>
      /// Timeline properties
      /// </summary>
      private LongTimeResolutionInterval timeResolutionInterval;

      private bool overviewOffline;
  }
}

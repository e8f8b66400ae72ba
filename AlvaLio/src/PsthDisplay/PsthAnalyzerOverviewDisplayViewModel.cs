/*
 * View model for an overview of PSTH trace displays, with one grid per electrode array. SetLayout
 * builds the grids from an MeaLayout and indexes every display that has a hardware ID under that
 * ID. Data, parameters, ranges and clears then go through that index to every display of each
 * channel. Only the selected array's grid is visible, and MaxTimestamp slides a fixed-width
 * visible x-window forward. SetLayout with reinitialize must run first: before it the index is
 * empty, so broadcasts do nothing and the Get*Range methods throw.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

using GalteLio.Parameter;

using Branelor.MeaConfigurations;

using AlvaLio.Common;

using WpfTools.MVVM;

using SciChart.Data.Model;

namespace AlvaLio.PsthDisplay
{
   public class PsthAnalyzerOverviewDisplayViewModel : ViewModelBase
   {
      /// <summary>
      /// One array's grid. Items are stored in row-major order, including placeholder items for
      /// empty cells, so each list position matches a grid cell.
      /// </summary>
      public class ArrayViewModel : ViewModelBase
      {
         #region attributes

         private int columns;
         private int rows;
         /// <summary>
         /// Public field because SetLayout adds items to it directly.
         /// </summary>
         public ObservableCollection<PsthAnalyzerTraceDisplayViewModel> psthAnalyzerDisplayItems;
         private Visibility visibility;

         #endregion

         #region constructors

         public ArrayViewModel()
         {
            // A 1x1 default gives the grid a valid size until SetLayout assigns the layout's
            // dimensions.
            rows = 1;
            columns = 1;
            psthAnalyzerDisplayItems = new ObservableCollection<PsthAnalyzerTraceDisplayViewModel>();
         }

         #endregion

         #region properties

         public int Rows
         {
            get => rows;
            set
            {
               rows = value;
               OnChanged(nameof(Rows));
            }
         }

         public int Columns
         {
            get => columns;
            set
            {
               columns = value;
               OnChanged(nameof(Columns));
            }
         }

         public ObservableCollection<PsthAnalyzerTraceDisplayViewModel> PsthAnalyzerDisplayItems
         {
            get => psthAnalyzerDisplayItems;
            set => psthAnalyzerDisplayItems = value;
         }

         public Visibility Visibility
         {
            get => visibility;
            set
            {
               visibility = value;
               OnChanged(nameof(Visibility));
            }
         }

         #endregion
      }

      #region Fields

      /// <summary>
      /// Hardware ID to every display showing that channel. It holds a list because one ID may
      /// occupy several cells or arrays; empty cells (ID -1) never become keys.
      /// </summary>
      private readonly Dictionary<int, List<PsthAnalyzerTraceDisplayViewModel>> idxChannelIdToDisplayVm;
      /// <summary>
      /// Width of the visible x-window, read in seconds through ActualValueInSecondsD.
      /// </summary>
      private LongTimeResolutionInterval timeResolutionInterval;
      /// <summary>
      /// Latest timestamp; it is turned into seconds by dividing by 1,000,000.
      /// </summary>
      private long maxTimestamp;
      private readonly bool isTraceDisplay;
      private bool overviewOffline;

      #endregion

      #region constructors

      public PsthAnalyzerOverviewDisplayViewModel(LongTimeResolutionInterval overviewDisplayTimeResolutionInterval, bool isTraceDisplay)
      {
         ArrayViewModels = new ObservableCollection<ArrayViewModel>();
         idxChannelIdToDisplayVm = new Dictionary<int, List<PsthAnalyzerTraceDisplayViewModel>>();

         timeResolutionInterval = overviewDisplayTimeResolutionInterval;
         this.isTraceDisplay = isTraceDisplay;
      }

      #endregion

      #region properties

      public ObservableCollection<ArrayViewModel> ArrayViewModels { get; }

      public event Action<DisplayIdent> EvtChannelDisplaySelected;

      public LongTimeResolutionInterval TimeResolutionInterval
      {
         set => timeResolutionInterval = value;
      }

      public long MaxTimestamp
      {
         get => maxTimestamp;
         set
         {
            // The value only grows, except that 0 is always accepted and resets it. For example,
            // with 5,000,000 stored, 3,000,000 is ignored while 0 is applied and re-ranges the
            // axes.
            if (value != 0 && maxTimestamp >= value)
            {
               return;
            }

            maxTimestamp = value;
            UpdateXAxisRangeForXAxis();
         }
      }

      public bool OverviewOffline
      {
         get => overviewOffline;
         set
         {
            overviewOffline = value;
            OnChanged(nameof(OverviewOffline));
         }
      }

      #endregion

      #region methods

      /// <summary>
      /// Called by the view on a left click on a chart; raises EvtChannelDisplaySelected for any
      /// subscribers.
      /// </summary>
      public void OnEvtChannelDisplaySelected(DisplayIdent obj)
      {
         EvtChannelDisplaySelected?.Invoke(obj);
      }

      private void UpdateXAxisRangeForXAxis()
      {
         // The right edge is never below one full window. Example with a 10 s window: MaxTimestamp
         // 25,000,000 gives a range of 15 to 25, while 4,000,000 gives 0 to 10.
         var currentMaxTimeInSeconds = Math.Max(MaxTimestamp / 1000000.0, timeResolutionInterval.ActualValueInSecondsD);
         var minOld = currentMaxTimeInSeconds > timeResolutionInterval.ActualValueInSecondsD ? currentMaxTimeInSeconds - timeResolutionInterval.ActualValueInSecondsD : 0;
         foreach (var idxDisplayVm in idxChannelIdToDisplayVm)
         {
            foreach (var traceDisplay in idxDisplayVm.Value)
            {
               traceDisplay.SetVisibleXRange(minOld, currentMaxTimeInSeconds, MaxTimestamp);
            }
         }
      }

      /// <summary>
      /// Reaches only indexed displays; placeholder cells hold no data to clear.
      /// </summary>
      public void ClearAllData()
      {
         foreach (var idxDisplayVm in idxChannelIdToDisplayVm)
         {
            foreach (var traceDisplay in idxDisplayVm.Value)
            {
               traceDisplay.ClearAllData();
            }
         }
      }

      /// <summary>
      /// Keys are hardware IDs. Channels without a display are skipped, and all displays of one
      /// channel receive the same data object.
      /// </summary>
      public void AddParameterData(Dictionary<int, PsthAnalyzerData> analyzerDataPerEvent)
      {
         foreach (var idxEventAnalyzerData in analyzerDataPerEvent)
         {
            var idxChannel = idxEventAnalyzerData.Key;
            var analyzerData = idxEventAnalyzerData.Value;

            if (!idxChannelIdToDisplayVm.ContainsKey(idxChannel))
            {
               continue;
            }

            var traceDisplayVms = idxChannelIdToDisplayVm[idxChannel];
            foreach (var traceDisplayVm in traceDisplayVms)
            {
               traceDisplayVm.AddParameterData(analyzerData);
            }
         }
      }

      public void SetTimeRange(double min, double max)
      {
         foreach (var idxDisplayVm in idxChannelIdToDisplayVm)
         {
            foreach (var traceDisplayVm in idxDisplayVm.Value)
            {
               // A new DoubleRange is created per display, so a later in-place edit such as
               // SetTimeRangeMin on one display cannot change another's range.
               IRange<double> test = new DoubleRange(min, max);
               traceDisplayVm.TimeRange = test;
            }
         }
      }

      public void SetTimeRangeMin(double min)
      {
         foreach (var idxDisplayVm in idxChannelIdToDisplayVm)
         {
            foreach (var traceDisplayVm in idxDisplayVm.Value)
            {
               // Edits each display's existing range in place, so every display's TimeRange must
               // already be non-null, for example after SetTimeRange.
               traceDisplayVm.TimeRange.Min = min;
            }
         }
      }

      public void SetFrequencyRange(double min, double max)
      {
         foreach (var idxDisplayVm in idxChannelIdToDisplayVm)
         {
            foreach (var traceDisplayVm in idxDisplayVm.Value)
            {
               IRange<double> test = new DoubleRange(min, max);
               traceDisplayVm.FrequencyRange = test;
            }
         }
      }

      public void SetNumberRange(double min, double max)
      {
         foreach (var idxDisplayVm in idxChannelIdToDisplayVm)
         {
            foreach (var traceDisplayVm in idxDisplayVm.Value)
            {
               IRange<double> test = new DoubleRange(min, max);
               traceDisplayVm.NumberRange = test;
            }
         }
      }

      public void SetXAxisRange(double from, double to)
      {
         foreach (var idxDisplayVm in idxChannelIdToDisplayVm)
         {
            foreach (var traceDisplayVm in idxDisplayVm.Value)
            {
               IRange<double> test = new DoubleRange(from, to);
               traceDisplayVm.XAxisRange = test;
            }
         }
      }

      /// <summary>
      /// With reinitialize false, only array visibility is updated. ArrayViewModels must then
      /// already hold at least as many arrays as meaLayout, or the indexer below throws.
      /// </summary>
      public void SetLayout(bool reinitialize, int selectedArrayIndex, MeaLayout meaLayout)
      {
         if (reinitialize)
         {
            // The index and the grids are rebuilt together so that no index entry points at a
            // display that is no longer shown.
            idxChannelIdToDisplayVm.Clear();
            ArrayViewModels.Clear();

            for (var idxArray = 0; idxArray < meaLayout.GetNumberOfArrays(); idxArray++)
            {
               var trendDisplayArray = new ArrayViewModel
               {
                  Rows = meaLayout.GetDisplayElectrodeArrayLayout(idxArray).DisplayLayoutRows,
                  Columns = meaLayout.GetDisplayElectrodeArrayLayout(idxArray).DisplayLayoutColumns
               };

               var layout = meaLayout.GetDisplayElectrodeArrayLayout(idxArray);
               var hwIDTochanelname = layout.GetChannelDisplayNames(false);

               for (var row = 0; row < layout.DisplayLayoutRows; row++)
               {
                  for (var column = 0; column < layout.DisplayLayoutColumns; column++)
                  {
                     // -1 marks a grid cell with no electrode.
                     var hwID = layout.GetHwIDFromRowColumn(row, column);

                     var psthAnalyzerDisplayItem = new PsthAnalyzerTraceDisplayViewModel();

                     if (hwID != -1)
                     {
                        var displayIdent = new DisplayIdent(row, column, hwID);
                        psthAnalyzerDisplayItem.DisplayIdent = displayIdent;
                        psthAnalyzerDisplayItem.Visibility = hwID == -1 ? Visibility.Hidden : Visibility.Visible;
                        // Falls back to an empty name when the layout has no display name for this
                        // ID.
                        psthAnalyzerDisplayItem.DisplayName = hwIDTochanelname.ContainsKey(hwID) ? hwIDTochanelname[hwID] : string.Empty;
                        trendDisplayArray.psthAnalyzerDisplayItems.Add(psthAnalyzerDisplayItem);

                        // A repeated hardware ID is appended to the existing list rather than
                        // replacing it.
                        if (idxChannelIdToDisplayVm.ContainsKey(hwID))
                        {
                           idxChannelIdToDisplayVm[hwID].Add(psthAnalyzerDisplayItem);
                        }
                        else
                        {
                           idxChannelIdToDisplayVm[hwID] =
                              new List<PsthAnalyzerTraceDisplayViewModel> { psthAnalyzerDisplayItem };
                        }
                     }
                     else
                     {
                        // The placeholder keeps the cell's position in the row-major list; its
                        // null DisplayIdent excludes it from lookups and from
                        // GetAllDisplayVmsWithDisplayIdents.
                        psthAnalyzerDisplayItem.DisplayIdent = null;
                        trendDisplayArray.psthAnalyzerDisplayItems.Add(psthAnalyzerDisplayItem);
                     }
                  }
               }

               ArrayViewModels.Add(trendDisplayArray);
            }
         }

         // Runs on both paths. A selectedArrayIndex outside the array range collapses every array.
         for (var idxArray = 0; idxArray < meaLayout.GetNumberOfArrays(); idxArray++)
         {
            ArrayViewModels[idxArray].Visibility = idxArray == selectedArrayIndex ? Visibility.Visible : Visibility.Collapsed;
         }
      }

      /// <summary>
      /// Broadcast like the range setters; placeholder cells are not reached.
      /// </summary>
      public void SetParameters(List<EnPsthAnalyzerParameter> analyzerParameters)
      {
         foreach (var idxDisplayVm in idxChannelIdToDisplayVm)
         {
            foreach (var traceDisplayVm in idxDisplayVm.Value)
            {
               traceDisplayVm.SetParameters(analyzerParameters);
            }
         }
      }

      /// <summary>
      /// Returns only the first display of the channel, even when several cells show it, or null
      /// for an unknown ID. displayIdent must not be null.
      /// </summary>
      public PsthAnalyzerTraceDisplayViewModel GetTraceViewModelForDisplay(DisplayIdent displayIdent)
      {
         if (idxChannelIdToDisplayVm.ContainsKey(displayIdent.HardwareID))
         {
            return idxChannelIdToDisplayVm[displayIdent.HardwareID].FirstOrDefault();
         }

         return null;
      }

      public PsthAnalyzerTraceDisplayViewModel GetTraceViewModelForDisplay(int hardwareID)
      {
         if (idxChannelIdToDisplayVm.ContainsKey(hardwareID))
         {
            return idxChannelIdToDisplayVm[hardwareID].FirstOrDefault();
         }

         return null;
      }

      /// <summary>
      /// Matches by row and column within one array only. Placeholders never match, and an invalid
      /// array index throws.
      /// </summary>
      public PsthAnalyzerTraceDisplayViewModel GetTraceViewModelForDisplay(int selectedArrayIndex, int row, int col)
      {
         return ArrayViewModels[selectedArrayIndex].PsthAnalyzerDisplayItems.FirstOrDefault(b => b.DisplayIdent?.DisplayRow == row && b.DisplayIdent?.DisplayColumn == col);
      }

      public IRange<double> GetTimeRange()
      {
         // The first valid display's range stands for all of them, since the Set*Range methods
         // give every display equal values. First() throws when no valid display exists, so check
         // HasAnyValidViewModel first.
         return (IRange<double>)GetAllDisplayVmsWithDisplayIdents().First().TimeRange;
      }

      public IRange<double> GetFrequencyRange()
      {
         return (IRange<double>)GetAllDisplayVmsWithDisplayIdents().First().FrequencyRange;
      }

      public IRange<double> GetNumberRange()
      {
         return (IRange<double>)GetAllDisplayVmsWithDisplayIdents().First().NumberRange;
      }

      /// <summary>
      /// Walks arrays and cells in order, skipping placeholders and negative IDs. Unlike the index,
      /// it yields one entry per grid cell, so duplicated channels appear more than once.
      /// </summary>
      private List<PsthAnalyzerTraceDisplayViewModel> GetAllDisplayVmsWithDisplayIdents()
      {
         var allDisplayVmsWithDisplayIdents = new List<PsthAnalyzerTraceDisplayViewModel>();
         foreach (var arrayViewModel in ArrayViewModels)
         {
            allDisplayVmsWithDisplayIdents.AddRange(
               arrayViewModel.PsthAnalyzerDisplayItems.Where(b =>
                  b.DisplayIdent != null && b.DisplayIdent.HardwareID >= 0));
         }

         return allDisplayVmsWithDisplayIdents;
      }

      /// <summary>
      /// Guard for GetTimeRange, GetFrequencyRange and GetNumberRange, which throw on an empty
      /// result.
      /// </summary>
      public bool HasAnyValidViewModel()
      {
         return GetAllDisplayVmsWithDisplayIdents().Any();
      }

      #endregion
   }
}

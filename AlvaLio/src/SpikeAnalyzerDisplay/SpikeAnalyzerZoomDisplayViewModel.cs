/*
 * Extends the trace display model into a zoom view that follows the newest data with a sliding
 * time window. Each accepted MaxTimestamp recomputes an X range one interval wide that ends at the
 * latest timestamp, unless ZoomOffline is set. Each new TimeResolutionInterval recomputes it as
 * well. The class also holds axis titles and label providers for the time, frequency and number
 * axes. It derives IsTimeGroup, IsFrequencyGroup and IsNumberGroup from the parameter list passed
 * to SetParameters. CopyData seeds its series from another display's series.
 */
using System; 
using System.Collections.Generic; 
using System.Collections.ObjectModel; 
using System.Linq; 
using SciChart.Charting.Model.ChartSeries; 
using SciChart.Charting.Visuals.Axes.LabelProviders; 
using AlvaLio.Common; 
using GalteLio.Parameter; 

namespace AlvaLio.SpikeAnalyzerDisplay
{
   public class SpikeAnalyzerZoomDisplayViewModel : SpikeAnalyzerTraceDisplayViewModel
   {
      private string numberAxisDescription;
      private ILabelProvider numberAxisLabelFormatter;
      private List<EnAllSpikeAnalyzerParameter> parameters;
      private string frequencyAxisDescription;
      private ILabelProvider frequencyAxisLabelFormatter;
      private string timeAxisDescription;
      private ILabelProvider timeAxisLabelFormatter;
      private AlvaLio.WpfHelper.ChartCustomization.TimeAxisLabelFormatter xTimeAxisLabelFormatter;
      private bool allowXAxisManipulations;
      /// <summary>
      /// Width of the sliding window; SetTimeAxisRange reads it through ActualValueInSecondsD.
      /// </summary>
      private LongTimeResolutionInterval timeResolutionInterval;
      private bool zoomOffline;
      private long maxTimestamp;

      public bool AllowXAxisManipulations
      {
         get { return allowXAxisManipulations; }
         set
         {
            allowXAxisManipulations = value;
            OnChanged(nameof(AllowXAxisManipulations));
         }
      }

      /// <summary>
      /// Write-only. Each assignment recomputes the window, even while ZoomOffline is set, because
      /// only MaxTimestamp checks that flag.
      /// </summary>
      public LongTimeResolutionInterval TimeResolutionInterval
      {
         set
         {
            timeResolutionInterval = value;
            SetTimeAxisRange();
         }
      }

      public bool ZoomOffline
      {
         get { return zoomOffline; }
         set
         {
            zoomOffline = value;
            OnChanged(nameof(ZoomOffline));
         }
      }

      /// <summary>
      /// Only moves forward: a value not larger than the stored one is ignored, except 0, which
      /// always resets it. With 5,000,000 stored, 3,000,000 is dropped and 7,000,000 is kept. While
      /// ZoomOffline is set, the value is still stored but the window stays put. Clearing
      /// ZoomOffline takes effect on the next accepted timestamp or interval change.
      /// </summary>
      internal long MaxTimestamp
      {
         get { return maxTimestamp; }
         set
         {
            if (value != 0 && maxTimestamp >= value)
               return;
            maxTimestamp = value;
            if (ZoomOffline)
               return;
            SetTimeAxisRange();
         }
      }

      /// <summary>
      /// Uses four-unit markers, and passes isTraceDisplay false, so IsTotalCountHidden is always
      /// true. The formatter is set first; assigning TimeResolutionInterval then computes the first
      /// window while MaxTimestamp is still 0, running from 0 to one interval.
      /// </summary>
      public SpikeAnalyzerZoomDisplayViewModel(LongTimeResolutionInterval zoomDisplayTimeResolutionInterval) : base(4, false)
      {
         XTimeAxisLabelFormatter = new AlvaLio.WpfHelper.ChartCustomization.TimeAxisLabelFormatter {TimeFormat = AlvaLio.WpfHelper.ChartCustomization.TimeAxisLabelFormatter.TimeFormatType.HoursMinutesSeconds};
         TimeResolutionInterval = zoomDisplayTimeResolutionInterval;
      }

      public AlvaLio.WpfHelper.ChartCustomization.TimeAxisLabelFormatter XTimeAxisLabelFormatter
      {
         get { return xTimeAxisLabelFormatter; }
         private set
         {
            // The reference check skips the change notification when the same instance is assigned
            // again.
            if (!ReferenceEquals(xTimeAxisLabelFormatter, value))
            {
               xTimeAxisLabelFormatter = value;
               OnChanged(nameof(XTimeAxisLabelFormatter));
            }
         }
      }

      public ILabelProvider TimeAxisLabelFormatter
      {
         get { return timeAxisLabelFormatter; }
         set
         {
            if (timeAxisLabelFormatter != value)
            {
               timeAxisLabelFormatter = value;
               OnChanged(nameof(TimeAxisLabelFormatter));
            }
         }
      }

      /// <summary>
      /// The getter wraps whatever text was stored, so "s" reads as "Time (s)", and it reads "Time
      /// ()" before any set.
      /// </summary>
      public string TimeAxisDescription
      {
         get
         {
            return $"Time ({timeAxisDescription})";
         }
         set
         {
            timeAxisDescription = value;
            OnChanged(nameof(TimeAxisDescription));
         }
      }

      public ILabelProvider FrequencyAxisLabelFormatter
      {
         get { return frequencyAxisLabelFormatter; }
         set
         {
            if (frequencyAxisLabelFormatter != value)
            {
               frequencyAxisLabelFormatter = value;
               OnChanged(nameof(FrequencyAxisLabelFormatter));
            }
         }
      }

      public string FrequencyAxisDescription
      {
         get { return $"Frequency ({frequencyAxisDescription})"; }
         set
         {
            frequencyAxisDescription = value;
            OnChanged(nameof(FrequencyAxisDescription));
         }
      }

      public ILabelProvider NumberAxisLabelFormatter
      {
         get { return numberAxisLabelFormatter; }
         set
         {
            if (numberAxisLabelFormatter != value)
            {
               numberAxisLabelFormatter = value;
               OnChanged(nameof(NumberAxisLabelFormatter));
            }
         }
      }

      public string NumberAxisDescription
      {
         get { return $"Number"; }
         set
         {
            numberAxisDescription = value;
            OnChanged(nameof(NumberAxisDescription));
         }
      }

      /// <summary>
      /// These are computed on each read from the parameters field, which stays null until
      /// SetParameters runs. They hold no state of their own, which is why SetParameters raises
      /// their notifications.
      /// </summary>
      public bool IsTimeGroup => SpikeAnalyzerDisplayGroupHelper.GetDisplayGroups(parameters).Contains(DisplayGroup.Time);

      public bool IsFrequencyGroup => SpikeAnalyzerDisplayGroupHelper.GetDisplayGroups(parameters).Contains(DisplayGroup.Frequency);

      public bool IsNumberGroup => SpikeAnalyzerDisplayGroupHelper.GetDisplayGroups(parameters).Contains(DisplayGroup.Number);

      /// <summary>
      /// The base call updates series visibility first; the stored list then feeds the three group
      /// properties.
      /// </summary>
      public override void SetParameters(List<EnAllSpikeAnalyzerParameter> parameters)
      {
         base.SetParameters(parameters);
         this.parameters = parameters;
         OnChanged(nameof(IsTimeGroup));
         OnChanged(nameof(IsFrequencyGroup));
         OnChanged(nameof(IsNumberGroup));
      }

      /// <summary>
      /// Appends every point of each source series to the series at the same index, without
      /// clearing first, so calling it twice duplicates the points. The source must use the same
      /// layout, with one series per parameter at index (int)parameter and at least as many Y
      /// values as X values. With a plot surface attached, the copy runs under SuspendUpdates.
      /// </summary>
      public void CopyData(ObservableCollection<IRenderableSeriesViewModel> renderableSeriesViewModels)
      {
         if (plotSurface == null)
         {
            foreach (EnAllSpikeAnalyzerParameter parameter in Enum.GetValues(typeof(EnAllSpikeAnalyzerParameter)).Cast<EnAllSpikeAnalyzerParameter>().Distinct())
            {
               for (int i = 0; i < renderableSeriesViewModels[(int) parameter].DataSeries.XValues.Count; i++)
               {
                  RenderableSeriesViewModels[(int) parameter].DataSeries.XValues.Add(renderableSeriesViewModels[(int) parameter].DataSeries.XValues[i]);
                  RenderableSeriesViewModels[(int)parameter].DataSeries.YValues.Add(renderableSeriesViewModels[(int)parameter].DataSeries.YValues[i]);
               }
            }
         }
         else
         {
            using (plotSurface.SuspendUpdates())
            {
               foreach (EnAllSpikeAnalyzerParameter parameter in Enum.GetValues(typeof(EnAllSpikeAnalyzerParameter)).Cast<EnAllSpikeAnalyzerParameter>().Distinct())
               {
                  for (int i = 0; i < renderableSeriesViewModels[(int) parameter].DataSeries.XValues.Count; i++)
                  {
                     RenderableSeriesViewModels[(int) parameter].DataSeries.XValues.Add(renderableSeriesViewModels[(int) parameter].DataSeries.XValues[i]);
                     RenderableSeriesViewModels[(int) parameter].DataSeries.YValues.Add(renderableSeriesViewModels[(int) parameter].DataSeries.YValues[i]);
                  }
               }
            }
         }
      }

      /// <summary>
      /// The window ends at the later of the latest timestamp in seconds and one interval, and
      /// starts one interval earlier but never below 0. With a 10 s interval and MaxTimestamp
      /// 25,000,000, to = max(25, 10) = 25 and from = 15. With MaxTimestamp 4,000,000, to = 10, and
      /// since 10 is not above 10, from = 0.
      /// </summary>
      private void SetTimeAxisRange()
      {
         double to = System.Math.Max(MaxTimestamp/1000000.0, timeResolutionInterval.ActualValueInSecondsD);
         double from = to > timeResolutionInterval.ActualValueInSecondsD ? to - timeResolutionInterval.ActualValueInSecondsD : 0;
         SetTimeAxisRange(from, to, MaxTimestamp);
      }
   }
}

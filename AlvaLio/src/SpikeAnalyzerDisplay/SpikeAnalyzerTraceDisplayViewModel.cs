/*
 * Builds a SciChart view model that shows spike-analysis results as scatter series, one per spike
 * analyzer parameter. All series share one X axis, and each is bound to its own Y axis id. The
 * constructor creates the series in enum order, so later code finds a parameter's series by
 * casting the parameter to int. AddParameterData appends points, ClearAllData empties the series
 * and SetParameters toggles which series show. The range properties and their setters feed axis
 * bindings through OnChanged. When a plot surface is attached, bulk changes run inside
 * SuspendUpdates so the chart redraws once per batch.
 */
using System; 
using System.Collections.ObjectModel; 
using System.Collections.Generic; 
using System.Linq; 
using System.Windows.Media; 
using AlvaLio.Common; 
using GalteLio.Parameter; 
using SciChart.Charting.Model.ChartSeries; 
using SciChart.Charting.Model.DataSeries; 
using SciChart.Charting.Visuals.PointMarkers; 
using SciChart.Data.Model; 

namespace AlvaLio.SpikeAnalyzerDisplay
{
   public class SpikeAnalyzerTraceDisplayViewModel : TraceDisplayViewModelBase
   {
      /// <summary>
      /// Fixed at construction; when false, IsTotalCountHidden reports true whatever value was set.
      /// </summary>
      private readonly bool isTraceDisplay;
      private IRange numberRange;
      private IRange frequencyRange;
      private IRange timeRange;
      private bool isTotalCountHidden;
      private int totalNumberOfSpikes;
      /// <summary>
      /// Maps each parameter to the Y axis id its series binds to: ISI on the time axis, Frequency
      /// on the frequency axis and Spikes on the number axis. The constructor looks up every enum
      /// value here and in parameterColor, so a value missing from either map throws
      /// KeyNotFoundException.
      /// </summary>
      private readonly Dictionary<EnAllSpikeAnalyzerParameter, string> parameterAxisId = new Dictionary<EnAllSpikeAnalyzerParameter, string>
                                                                        {
                                                                           {EnAllSpikeAnalyzerParameter.ISI, TimeAxisId},
                                                                           {EnAllSpikeAnalyzerParameter.Frequency, FrequencyAxisId},
                                                                           {EnAllSpikeAnalyzerParameter.Spikes, NumberAxisId}
                                                                        };

      /// <summary>
      /// One color per parameter, used for the series stroke and for the marker's stroke and fill
      /// alike.
      /// </summary>
      private readonly Dictionary<EnAllSpikeAnalyzerParameter, Color> parameterColor = new Dictionary<EnAllSpikeAnalyzerParameter, Color>
                                                                        {
                                                                           {EnAllSpikeAnalyzerParameter.ISI, Colors.Cyan},
                                                                           {EnAllSpikeAnalyzerParameter.Frequency, Colors.Red},
                                                                           {EnAllSpikeAnalyzerParameter.Spikes, Colors.DarkOrange}
                                                                        };

      /// <summary>
      /// The public constructor draws markers two units across; the zoom view passes a larger
      /// diameter through the protected one.
      /// </summary>
      public SpikeAnalyzerTraceDisplayViewModel(bool isTraceDisplay) : this(2, isTraceDisplay)
      {
      }

      protected SpikeAnalyzerTraceDisplayViewModel(double markerDiameter, bool isTraceDisplay)
      {
         RenderableSeriesViewModels = new ObservableCollection<IRenderableSeriesViewModel>();

         // Enum.GetValues returns values in ascending numeric order and Distinct drops aliased
         // values, so position i holds the i-th distinct value. Indexing by (int)parameter
         // elsewhere only lands on the matching series when the values run 0, 1, 2 without gaps.
         foreach (EnAllSpikeAnalyzerParameter parameter in Enum.GetValues(typeof(EnAllSpikeAnalyzerParameter)).Cast<EnAllSpikeAnalyzerParameter>().Distinct())
         {
            var pointMarker = new EllipsePointMarker {Height = markerDiameter, Width = markerDiameter, Stroke = parameterColor[parameter], Fill = parameterColor[parameter]};

            // Each series starts with an empty XyDataSeries and has resampling switched off, so
            // every added point is drawn rather than thinned out.
            var scatterRenderableSeriesViewModel = new XyScatterRenderableSeriesViewModel
                                                   {
                                                      DataSeries = new XyDataSeries<double, double>(), 
                                                      StyleKey = "ScatterStyle", 
                                                      PointMarker = pointMarker, 
                                                      Stroke = parameterColor[parameter], 
                                                      XAxisId = XAxisId, 
                                                      YAxisId = parameterAxisId[parameter], 
                                                      ResamplingMode = SciChart.Data.Numerics.ResamplingMode.None
                                                   };
            RenderableSeriesViewModels.Add(scatterRenderableSeriesViewModel);
         }

         this.isTraceDisplay = isTraceDisplay;
      }

      public ObservableCollection<IRenderableSeriesViewModel> RenderableSeriesViewModels { get; }

      public static string XAxisId => "XAxisId";

      public static string TimeAxisId => "TimeAxisId";

      public static string FrequencyAxisId => "FrequencyAxis";

      public static string NumberAxisId => "NumberAxis";

      public int TotalNumberOfSpikes
      {
         get { return totalNumberOfSpikes; }
         set
         {
            totalNumberOfSpikes = value;
            OnChanged(nameof(TotalNumberOfSpikes));
         }
      }

      public IRange TimeRange
      {
         get { return timeRange; }
         set
         {
            timeRange = value;
            OnChanged(nameof(TimeRange));
         }
      }

      public IRange FrequencyRange
      {
         get { return frequencyRange; }
         set
         {
            frequencyRange = value;
            OnChanged(nameof(FrequencyRange));
         }
      }

      public IRange NumberRange
      {
         get { return numberRange; }
         set
         {
            numberRange = value;
            OnChanged(nameof(NumberRange));
         }
      }

      /// <summary>
      /// Non-trace displays always read as hidden; the setter still stores the value and raises
      /// OnChanged, but the getter returns it only when isTraceDisplay is true.
      /// </summary>
      public bool IsTotalCountHidden
      {
         get
         {
            if (!isTraceDisplay)
               return true;
            return isTotalCountHidden;
         }
         set
         {
            isTotalCountHidden = value;
            OnChanged(nameof(IsTotalCountHidden));
         }
      }

      /// <summary>
      /// Each Set*Range helper builds a new DoubleRange and assigns it through the property so that
      /// the change notification fires.
      /// </summary>
      public void SetTimeRange(double min, double max)
      {
         TimeRange = new DoubleRange(min, max);
      }

      public void SetFrequencyRange(double min, double max)
      {
         FrequencyRange = new DoubleRange(min, max);
      }

      public void SetNumberRange(double min, double max)
      {
         NumberRange = new DoubleRange(min, max);
      }

      public void SetXAxisRange(double from, double to)
      {
         XAxisRange = new DoubleRange(from, to);
      }

      /// <summary>
      /// Without a plot surface the series are cleared directly. With one, the clearing runs inside
      /// SuspendUpdates, so the chart refreshes once after all series are empty rather than once
      /// per series.
      /// </summary>
      public void ClearAllData()
      {
         if (plotSurface == null)
         {
            foreach (IRenderableSeriesViewModel renderableSeriesViewModel in RenderableSeriesViewModels)
               renderableSeriesViewModel.DataSeries.Clear();
            return;
         }
         using (plotSurface.SuspendUpdates())
         {
            foreach (IRenderableSeriesViewModel renderableSeriesViewModel in RenderableSeriesViewModels)
               renderableSeriesViewModel.DataSeries.Clear();
         }
      }

      /// <summary>
      /// Follows the same branching as ClearAllData: the batch is added directly when no surface
      /// exists, and otherwise under SuspendUpdates.
      /// </summary>
      public void AddParameterData(List<SpikeAnalyzerData> analyzerData)
      {
         if (plotSurface == null)
            AddData(analyzerData);
         else
         {
            using (plotSurface.SuspendUpdates())
               AddData(analyzerData);
         }
      }

      /// <summary>
      /// Each record adds its timestamp as an X value to every series, and one Y value to each of
      /// the ISI, Frequency and Spikes series, so X and Y counts rise together. The timestamp is
      /// divided by 1,000,000, so 2,500,000 is plotted at 2.5. An empty list adds nothing.
      /// </summary>
      private void AddData(List<SpikeAnalyzerData> analyzerData)
      {
         foreach (SpikeAnalyzerData spikeAnalyzerData in analyzerData)
         {
            foreach (EnAllSpikeAnalyzerParameter parameter in Enum.GetValues(typeof(EnAllSpikeAnalyzerParameter)).Cast<EnAllSpikeAnalyzerParameter>().Distinct())
               RenderableSeriesViewModels[(int) parameter].DataSeries.XValues.Add(spikeAnalyzerData.timestamp/1000000.0);
            RenderableSeriesViewModels[(int)EnAllSpikeAnalyzerParameter.ISI].DataSeries.YValues.Add(spikeAnalyzerData.isi);
            RenderableSeriesViewModels[(int)EnAllSpikeAnalyzerParameter.Frequency].DataSeries.YValues.Add(spikeAnalyzerData.frequency);
            RenderableSeriesViewModels[(int)EnAllSpikeAnalyzerParameter.Spikes].DataSeries.YValues.Add(spikeAnalyzerData.number);
         }
      }

      /// <summary>
      /// Changes visibility only, so hidden series keep receiving data. An empty list hides every
      /// series, and a parameter listed twice counts once.
      /// </summary>
      public virtual void SetParameters(List<EnAllSpikeAnalyzerParameter> parameters)
      {
         foreach (EnAllSpikeAnalyzerParameter parameter in Enum.GetValues(typeof(EnAllSpikeAnalyzerParameter)).Cast<EnAllSpikeAnalyzerParameter>().Distinct())
            RenderableSeriesViewModels[(int) parameter].IsVisible = parameters.Contains(parameter);
      }

      /// <summary>
      /// Sets the shared X axis range to [from, to]; the zoom view calls it with the window it
      /// computes from the latest timestamp.
      /// </summary>
      internal void SetTimeAxisRange(double from, double to, long maxTimestamp)
      {
         XAxisRange = new DoubleRange(from, to);
      }
   }
}

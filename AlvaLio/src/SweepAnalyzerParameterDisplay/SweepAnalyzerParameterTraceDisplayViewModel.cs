/*
 * Shows sweep-analyzer parameter values as scatter points over time on a SciChart surface, with Y
 * axes grouped by unit. SetSeries builds the series list in three fixed blocks: triangles for each
 * parameter below StaticFDv, the same parameters again as inverted triangles, and circles for the
 * parameters from StaticFDv upward. AddParameterData and SetSeriesVisibility reach series only by
 * their position in that list, so SetSeries must run first. All three methods rebuild the
 * parameter lists the same way from parameterAxisId. Axis ranges are exposed as notifying
 * properties, with setters that take plain min and max values.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AlvaLio.Common;
using GalteLio.Parameter;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Data.Model;
using System.Windows.Media;

namespace AlvaLio.SweepAnalyzerParameterDisplay
{
	/// <summary>
	/// plotSurface, VoltageRange, XAxisRange and OnChanged are not declared here and come from
	/// TraceDisplayViewModelBase.
	/// </summary>
	public class SweepAnalyzerParameterTraceDisplayViewModel : TraceDisplayViewModelBase
	{
		/// <summary>
		/// Backing fields for the per-axis ranges; each stays null until its property or Set method
		/// is called.
		/// </summary>
		private IRange dimensionlessRange;
		private IRange timeRange;
		private IRange voltagePerTimeRange;
		private IRange voltageMultipleTimeRange;
		/// <summary>
		/// Width and height given to every point marker that SetSeries creates; fixed at
		/// construction.
		/// </summary>
		private readonly double markerDiameter;

		/// <summary>
		/// SetSeries fills this in block order, and a series' position is its only link to a
		/// parameter, so the order must not change between SetSeries and later data or visibility
		/// calls. Adding data before SetSeries throws ArgumentOutOfRangeException as soon as an
		/// event group arrives.
		/// </summary>
		public ObservableCollection<IRenderableSeriesViewModel> RenderableSeriesViewModels { get; }

		/// <summary>
		/// Uses the default marker size of 4.0.
		/// </summary>
		public SweepAnalyzerParameterTraceDisplayViewModel() : this(4.0) { }

		/// <summary>
		/// Chooses the Y axis for each parameter's series. Its key set is also the source of the
		/// parameter lists that fix the series order in SetSeries, AddEventsToSeries and
		/// SetSeriesVisibility. Every key here needs an entry in parameterColor, or SetSeries
		/// throws KeyNotFoundException.
		/// </summary>
		private readonly Dictionary<EnSweepAnalyzerParameter, string> parameterAxisId = new Dictionary<EnSweepAnalyzerParameter, string>
		{
			{EnSweepAnalyzerParameter.V_100_1, VoltageAxisId},
			{EnSweepAnalyzerParameter.V_Delta, VoltageAxisId},
			{EnSweepAnalyzerParameter.V_10_90, VoltageAxisId},
			{EnSweepAnalyzerParameter.TDelta, TimeAxisId},
			{EnSweepAnalyzerParameter.THalfAmplitude, TimeAxisId},
			{EnSweepAnalyzerParameter.DvDtMax, VoltagePerTimeAxisId},
			{EnSweepAnalyzerParameter.DvDtMin, VoltagePerTimeAxisId},
			{EnSweepAnalyzerParameter.DvDtMaxDiv100, VoltagePerTimeAxisId},
			{EnSweepAnalyzerParameter.DvDtMinDiv100, VoltagePerTimeAxisId},
			{EnSweepAnalyzerParameter.DvDtMaxDivDelta, VoltageMultipleTimeAxisId},
			{EnSweepAnalyzerParameter.StaticFDv, DimensionlessAxisId},
			{EnSweepAnalyzerParameter.VAt010TBefore07Max, DimensionlessAxisId},
			{EnSweepAnalyzerParameter.DynamicFDv, DimensionlessAxisId},
			{EnSweepAnalyzerParameter.DynamicFDvEltasSarus, DimensionlessAxisId},
			{EnSweepAnalyzerParameter.TimeToVoltageMaxInRelationToRaster, DimensionlessAxisId},
			{EnSweepAnalyzerParameter.SMinus, DimensionlessAxisId},
			{EnSweepAnalyzerParameter.SPlus, DimensionlessAxisId},
			{EnSweepAnalyzerParameter.FExp, DimensionlessAxisId},
			{EnSweepAnalyzerParameter.SDiff, DimensionlessAxisId},
			{EnSweepAnalyzerParameter.ShDiff, DimensionlessAxisId},
		};

		/// <summary>
		/// The last ten entries reuse the colors of the first ten in the same order; for example,
		/// V_100_1 and StaticFDv are both cyan. The same color can therefore appear on several
		/// series.
		/// </summary>
		private readonly Dictionary<EnSweepAnalyzerParameter, Color> parameterColor = new Dictionary<EnSweepAnalyzerParameter, Color>
		{
			{ EnSweepAnalyzerParameter.V_100_1, Colors.Cyan},
			{ EnSweepAnalyzerParameter.V_Delta, Colors.Red},
			{ EnSweepAnalyzerParameter.V_10_90, Colors.LightSlateGray},
			{ EnSweepAnalyzerParameter.TDelta, Colors.Chartreuse},
			{  EnSweepAnalyzerParameter.THalfAmplitude, Colors.Orange},
			{ EnSweepAnalyzerParameter.DvDtMax, Colors.Magenta},
			{ EnSweepAnalyzerParameter.DvDtMin, Colors.DarkOrange},
			{  EnSweepAnalyzerParameter.DvDtMaxDiv100, Colors.DarkOrchid},
			{ EnSweepAnalyzerParameter.DvDtMinDiv100, Colors.DarkRed},
			{EnSweepAnalyzerParameter.DvDtMaxDivDelta, Colors.LightSkyBlue},
			{ EnSweepAnalyzerParameter.StaticFDv, Colors.Cyan},
			{ EnSweepAnalyzerParameter.VAt010TBefore07Max, Colors.Red},
			{ EnSweepAnalyzerParameter.DynamicFDv, Colors.LightSlateGray},
			{ EnSweepAnalyzerParameter.DynamicFDvEltasSarus, Colors.Chartreuse},
			{ EnSweepAnalyzerParameter.TimeToVoltageMaxInRelationToRaster, Colors.Orange},
			{EnSweepAnalyzerParameter.SMinus, Colors.Magenta},
			{EnSweepAnalyzerParameter.SPlus, Colors.DarkOrange},
			{ EnSweepAnalyzerParameter.FExp, Colors.DarkOrchid},
			{ EnSweepAnalyzerParameter.SDiff, Colors.DarkRed},
			{ EnSweepAnalyzerParameter.ShDiff, Colors.LightSkyBlue}
		};


		/// <summary>
		/// Protected so derived view models can choose another marker size; the series list stays
		/// empty until SetSeries is called.
		/// </summary>
		protected SweepAnalyzerParameterTraceDisplayViewModel(double markerDiameter)
		{
			this.markerDiameter = markerDiameter;
			RenderableSeriesViewModels = new ObservableCollection<IRenderableSeriesViewModel>();
		}

		/// <summary>
		/// Series refer to axes by these strings through XAxisId and YAxisId, so the chart's axes
		/// must carry the same Id values.
		/// </summary>
		public static string XAxisId { get; } = "XAxisId";
		public static string DimensionlessAxisId { get; } = "DimensionlessAxis";
		public static string VoltageAxisId { get; } = "VoltageAxis";
		public static string TimeAxisId { get; } = "TimeAxis";
		public static string VoltagePerTimeAxisId { get; } = "VoltagePerTimeAxis";
		public static string VoltageMultipleTimeAxisId { get; } = "VoltageMultipleTimeAxis";

		/// <summary>
		/// Each range setter raises a change notification on every assignment, even when the new
		/// range equals the old one.
		/// </summary>
		public IRange DimensionlessRange
		{
			get => dimensionlessRange;
			set
			{
				dimensionlessRange = value;
				OnChanged(nameof(DimensionlessRange));
			}
		}

		public IRange TimeRange
		{
			get => timeRange;
			set
			{
				timeRange = value;
				OnChanged(nameof(TimeRange));
			}
		}

		public IRange VoltagePerTimeRange
		{
			get => voltagePerTimeRange;
			set
			{
				voltagePerTimeRange = value;
				OnChanged(nameof(VoltagePerTimeRange));
			}
		}

		public IRange VoltageMultipleTimeRange
		{
			get => voltageMultipleTimeRange;
			set
			{
				voltageMultipleTimeRange = value;
				OnChanged(nameof(VoltageMultipleTimeRange));
			}
		}

		/// <summary>
		/// Wraps the bounds in a new DoubleRange and passes it through the notifying property; the
		/// bounds are used as given, without reordering.
		/// </summary>
		public void SetDimensionlessRange(double min, double max)
		{
			DimensionlessRange = new DoubleRange(min, max);
		}

		/// <summary>
		/// Sets the VoltageRange property that the base class provides.
		/// </summary>
		public void SetVoltageRange(double min, double max)
		{
			VoltageRange = new DoubleRange(min, max);
		}

		public void SetTimeRange(double min, double max)
		{
			TimeRange = new DoubleRange(min, max);
		}

		public void SetVoltagePerTimeRange(double min, double max)
		{
			VoltagePerTimeRange = new DoubleRange(min, max);
		}

		public void SetVoltageMultipleTimeRange(double min, double max)
		{
			VoltageMultipleTimeRange = new DoubleRange(min, max);
		}

		/// <summary>
		/// Sets the X range that all series share.
		/// </summary>
		public void SetXAxisRange(double from, double to)
		{
			XAxisRange = new DoubleRange(from, to);
		}


		/// <summary>
		/// Empties each data series but keeps the series, their styles and their visibility, so new
		/// data can be added without calling SetSeries again. With a surface attached, the clears
		/// run inside SuspendUpdates, so the chart redraws once when the using block ends rather
		/// than once per series.
		/// </summary>
		public void ClearAllData()
		{
			if (plotSurface != null)
				using (plotSurface.SuspendUpdates())
					foreach (IRenderableSeriesViewModel renderableSeriesViewModel in RenderableSeriesViewModels)
						renderableSeriesViewModel.DataSeries.Clear(false);
			else
				foreach (IRenderableSeriesViewModel renderableSeriesViewModel in RenderableSeriesViewModels)
					renderableSeriesViewModel.DataSeries.Clear(false);
		}


		/// <summary>
		/// When a surface is attached, updates are suspended while appending, so a large batch of
		/// events causes a single redraw.
		/// </summary>
		public void AddParameterData(List<List<SweepAnalyzerEvent>> sweepAnalyzerEvents)
		{
			if (plotSurface != null)
				using (plotSurface.SuspendUpdates())
					AddEventsToSeries(sweepAnalyzerEvents);
			else
				AddEventsToSeries(sweepAnalyzerEvents);
		}

		/// <summary>
		/// Each inner list is one event group. A single event fills only the triangle block. A
		/// group of three fills the triangle, inverted-triangle and circle blocks from events 0, 1
		/// and 2. Groups of any other size are skipped without error.
		/// </summary>
		private void AddEventsToSeries(List<List<SweepAnalyzerEvent>> sweepAnalyzerEvents)
		{
			// Keys come from the same unmodified dictionary as in SetSeries, so index i here names
			// the same parameter as series i there.
			List<EnSweepAnalyzerParameter> allParameters = new List<EnSweepAnalyzerParameter>(parameterAxisId.Keys);
			// Parameters are split by enum value, not by dictionary position: a parameter counts
			// as lower when it compares below StaticFDv.
			List<EnSweepAnalyzerParameter> lowerParameters = allParameters.Where((EnSweepAnalyzerParameter parameter) => parameter < EnSweepAnalyzerParameter.StaticFDv).ToList<EnSweepAnalyzerParameter>();
			List<EnSweepAnalyzerParameter> upperParameters = allParameters.Where((EnSweepAnalyzerParameter parameter) => parameter >= EnSweepAnalyzerParameter.StaticFDv).ToList<EnSweepAnalyzerParameter>();
			foreach (List<SweepAnalyzerEvent> events in sweepAnalyzerEvents)
			{
				if (events.Count == 1)
					for (int i = 0; i < lowerParameters.Count; i++)
					{
						// The X value is the timestamp divided by one million, so a timestamp of
						// 2,500,000 plots at 2.5.
						RenderableSeriesViewModels[i].DataSeries.XValues.Add(events[0].Timestamp / (double)1000000);
						RenderableSeriesViewModels[i].DataSeries.YValues.Add(events[0].ParameterValues[lowerParameters[i]]);
					}
				else if (events.Count == 3)
				{
					for (int j = 0; j < lowerParameters.Count; j++)
					{
						RenderableSeriesViewModels[j].DataSeries.XValues.Add(events[0].Timestamp / (double)1000000);
						RenderableSeriesViewModels[j].DataSeries.YValues.Add(events[0].ParameterValues[lowerParameters[j]]);
						// The second event goes to the inverted-triangle block, which starts at L
						// = lowerParameters.Count, so lower parameter j lands in series j + L.
						RenderableSeriesViewModels[j + lowerParameters.Count].DataSeries.XValues.Add(events[1].Timestamp / (double)1000000);
						RenderableSeriesViewModels[j + lowerParameters.Count].DataSeries.YValues.Add(events[1].ParameterValues[lowerParameters[j]]);
					}
					for (int k = 0; k < upperParameters.Count; k++)
					{
						// The third event supplies only the upper parameters, placed after both
						// lower blocks; with 10 lower parameters, upper parameter k goes to series
						// 20 + k.
						RenderableSeriesViewModels[k + 2 * lowerParameters.Count].DataSeries.XValues.Add(events[2].Timestamp / (double)1000000);
						RenderableSeriesViewModels[k + 2 * lowerParameters.Count].DataSeries.YValues.Add(events[2].ParameterValues[upperParameters[k]]);
					}
				}
			}
		}

		/// <summary>
		/// Because both lower blocks follow the same lower parameter, a parameter's triangle and
		/// inverted-triangle points are shown or hidden together.
		/// </summary>
		public virtual void SetSeriesVisibility(List<EnSweepAnalyzerParameter> visibleParameters)
		{
			// Does nothing before SetSeries has built the list. Afterwards every series is set, so
			// any parameter missing from visibleParameters is hidden.
			if (RenderableSeriesViewModels.Any())
			{
				List<EnSweepAnalyzerParameter> allParameters = new List<EnSweepAnalyzerParameter>(parameterAxisId.Keys);
				List<EnSweepAnalyzerParameter> lowerParameters = allParameters.Where((EnSweepAnalyzerParameter parameter) => parameter < EnSweepAnalyzerParameter.StaticFDv).ToList<EnSweepAnalyzerParameter>();
				List<EnSweepAnalyzerParameter> upperParameters = allParameters.Where((EnSweepAnalyzerParameter parameter) => parameter >= EnSweepAnalyzerParameter.StaticFDv).ToList<EnSweepAnalyzerParameter>();
				for (int i = 0; i < lowerParameters.Count; i++)
				{
					RenderableSeriesViewModels[i].IsVisible = visibleParameters.Contains(lowerParameters[i]);
					RenderableSeriesViewModels[i + lowerParameters.Count].IsVisible = visibleParameters.Contains(lowerParameters[i]);
				}
				for (int j = 0; j < upperParameters.Count; j++)
					RenderableSeriesViewModels[j + 2 * lowerParameters.Count].IsVisible = visibleParameters.Contains(upperParameters[j]);
			}
		}

		public void SetSeries()
		{
			// Removes the existing series together with their data, so each call discards any
			// earlier points.
			RenderableSeriesViewModels.Clear();
			List<EnSweepAnalyzerParameter> allParameters = new List<EnSweepAnalyzerParameter>(parameterAxisId.Keys);
			List<EnSweepAnalyzerParameter> lowerParameters = allParameters.Where((EnSweepAnalyzerParameter parameter) => parameter < EnSweepAnalyzerParameter.StaticFDv).ToList<EnSweepAnalyzerParameter>();
			List<EnSweepAnalyzerParameter> upperParameters = allParameters.Where((EnSweepAnalyzerParameter parameter) => parameter >= EnSweepAnalyzerParameter.StaticFDv).ToList<EnSweepAnalyzerParameter>();
			foreach (EnSweepAnalyzerParameter enSweepAnalyzerParameter in lowerParameters)
			{
				// Triangle block at indices 0 to L-1, filled from the first event of each group.
				RenderableSeriesViewModels.Add(new XyScatterRenderableSeriesViewModel
				{
					DataSeries = new XyDataSeries<double, double>(),
					StyleKey = "ScatterStyle",
					PointMarker = new TrianglePointMarker
					{
						Height = markerDiameter,
						Width = markerDiameter,
						Fill = parameterColor[enSweepAnalyzerParameter],
						Stroke = parameterColor[enSweepAnalyzerParameter]
					},
					Stroke = parameterColor[enSweepAnalyzerParameter],
					YAxisId = parameterAxisId[enSweepAnalyzerParameter],
					XAxisId = XAxisId
				});
			}
			// Inverted-triangle block at indices L to 2L-1, filled from the second event of a
			// three-event group. It uses the same colors and axes as the triangle block.
			foreach (EnSweepAnalyzerParameter enSweepAnalyzerParameter2 in lowerParameters)
			{
				RenderableSeriesViewModels.Add(new XyScatterRenderableSeriesViewModel
				{
					DataSeries = new XyDataSeries<double, double>(),
					StyleKey = "ScatterStyle",
					PointMarker = new InvertedTrianglePointMarker
					{
						Height = markerDiameter,
						Width = markerDiameter,
						Fill = parameterColor[enSweepAnalyzerParameter2],
						Stroke = parameterColor[enSweepAnalyzerParameter2]
					},
					Stroke = parameterColor[enSweepAnalyzerParameter2],
					YAxisId = parameterAxisId[enSweepAnalyzerParameter2],
					XAxisId = XAxisId
				});
			}
			// Circle block starting at index 2L, holding the upper parameters taken from the third
			// event.
			foreach (EnSweepAnalyzerParameter enSweepAnalyzerParameter3 in upperParameters)
			{
				RenderableSeriesViewModels.Add(new XyScatterRenderableSeriesViewModel
				{
					DataSeries = new XyDataSeries<double, double>(),
					StyleKey = "ScatterStyle",
					PointMarker = new EllipsePointMarker
					{
						Height = markerDiameter,
						Width = markerDiameter,
						Fill = parameterColor[enSweepAnalyzerParameter3],
						Stroke = parameterColor[enSweepAnalyzerParameter3]
					},
					Stroke = parameterColor[enSweepAnalyzerParameter3],
					YAxisId = parameterAxisId[enSweepAnalyzerParameter3],
					XAxisId = XAxisId
				});
			}
		}

		/// <summary>
		/// Replaces the X range with from..to, as SetXAxisRange does.
		/// </summary>
		internal void UpdateXAxisRange(double from, double to, long timestamp) {
			XAxisRange = new DoubleRange(from, to);
		}
	}
}

/*
 * Shows a set of sweeps as line traces that share one x array and are coloured along a
 * yellow-to-red gradient. While no plot surface is attached, AddSegments only stores the latest
 * traces, replacing any earlier ones, and GetAllTraces hands that cache back; DrawCachedData
 * replays it once a surface exists. With a surface, traces become renderable series and
 * GetAllTraces reads them back from the chart.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;
using SciChart.Core.Framework;

using System.Windows.Media;

namespace AlvaLio.SweepExplorerDisplay.SweepRawDisplay
{
	public class SweepDisplayViewModel : AlvaLio.Common.TraceDisplayViewModelBase
	{
		private readonly List<Color> colorList;

		private Tuple<List<double>, List<List<double>>> cachedData;

		public SweepDisplayViewModel()
		{
			colorList = new List<Color>();
			// Ten colours with the green channel falling from 255 at i = 0 (yellow) to 0 at i = 9
			// (red).
			for (int i = 0; i < 10; i++)
			{
				var val = 0xff - (255 / 9.0) * i;
				var col = Color.FromRgb(0xff, (byte)val, 0x00);
				colorList.Add(col);
			}

			#region "xAxisRange"
			xAxisRange = new DoubleRange();
			xAxisRange.Min = 0;
			xAxisRange.Max = 100;
			#endregion

			#region "voltageRange"
			voltageRange = new DoubleRange();
			voltageRange.Min = 100;
			voltageRange.Max = -100;
			#endregion

			plotSurface = null;
			cachedData = null;
		}


		public void SetVoltageRange(double min, double max)
		{
			var v = new DoubleRange();
			v.Min = min;
			v.Max = max;
			VoltageRange = v;
		}

		public void ClearAllData()
		{
			if (plotSurface != null)
			{
				using (var suspender = plotSurface.SuspendUpdates())
				{
					plotSurface.RenderableSeries.Clear();
				}
			}
			// Dropping the cache too means GetAllTraces returns null until new traces arrive, when
			// no surface is attached.
			cachedData = null;
		}

		public override Tuple<List<double>, List<List<double>>> GetAllTraces()
		{
			if (plotSurface != null)
			{
				var renderableSeries = plotSurface.RenderableSeries;
				if (renderableSeries.Count == 0)
				{
					return new Tuple<List<double>, List<List<double>>>(new List<double>(), new List<List<double>>());
				}
				else
				{
					// X values are taken from the first series only, since every trace added by
					// AddSegments shares one x array.
					var xValues = new List<double>(renderableSeries.First().DataSeries.Count);
					var yTraces = new List<List<double>>(renderableSeries.Count);
					xValues.AddRange((IEnumerable<double>)(renderableSeries.First().DataSeries.XValues));
					foreach (var item in renderableSeries)
					{
						var yValues = new List<double>();
						yValues.AddRange((IEnumerable<double>)(item.DataSeries.YValues));
						yTraces.Add(yValues);
					}
					return new Tuple<List<double>, List<List<double>>>(xValues, yTraces);
				}
			}
			else
			{
				// Can be null when nothing was cached.
				return cachedData;
			}

		}

		public void AddSegments(List<double> xValues, List<List<double>> yTraces)
		{
			if (plotSurface != null)
			{
				var renderableSeriesList = new List<FastLineRenderableSeries>(yTraces.Count);
				for (int traceIndex = 0; traceIndex < yTraces.Count; traceIndex++)
				{
					var item = yTraces[traceIndex];
					var xyDataSeries = new XyDataSeries<double, double>();
					xyDataSeries.Append(xValues, item);
					int index = 0;
					// Spreads the traces over the ten colours by integer division: four traces
					// take colours 0, 3, 6 and 9. A single trace takes colour 0, which also avoids
					// dividing by zero.
					if (yTraces.Count != 1) index = 9 * traceIndex / (yTraces.Count - 1);
					var renderableSeries = new FastLineRenderableSeries() { Stroke = colorList[index], DataSeries = xyDataSeries };
					renderableSeriesList.Add(renderableSeries);
				}
				var seriesCollection = plotSurface.RenderableSeries;
				// Adding inside one suspension lets the chart redraw once for all traces.
				using (var suspender = plotSurface.SuspendUpdates())
				{
					foreach (var item in renderableSeriesList)
					{
						seriesCollection.Add(item);
					}
				}
			}
			else
			{
				// Keeps references to the caller's lists, so later changes to them show up in the
				// cache.
				cachedData = new Tuple<List<double>, List<List<double>>>(xValues, yTraces);
			}
		}

		public void DrawCachedData()
		{
			if (cachedData != null)
			{
				AddSegments(cachedData.Item1, cachedData.Item2);
			}
		}

		public void SetXAxisRange(double from, double to)
		{
			XAxisRange = new DoubleRange(from, to);
		}
	}
}

/*
 * Adds one more line series to the inherited DAQ trace chart, drawn in the application's
 * BranelorTrace2 colour. The same data series is also appended to the base class's dataSeries
 * list, so it can be reached through that list as well as through the renderable series.
 */
using System.Windows;
using System.Windows.Media;
using AlvaLio.Common;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;

namespace AlvaLio.FilterDisplay
{
    public class FilterTraceDisplayViewModel : DaqTraceDisplayViewModel
    {
        public FilterTraceDisplayViewModel(bool enableAccelerator, bool enableImpossibleMode, bool enableHighQuality) : base(enableAccelerator, enableImpossibleMode, enableHighQuality)
        {
            // Uniform x spacing: with XStart 0, XStep 0.0001 and a FIFO capacity of 10000 points,
            // the series spans 10000 × 0.0001 = 1 x-unit, and the oldest points drop out as new
            // ones arrive.
            RenderableSeriesViewModels.Add(new LineRenderableSeriesViewModel
            {
                DataSeries =
                    new UniformXyDataSeries<double>(0, new UniformDataDistributionArgs<double>(false))
                    {
                        XStart = 0,
                        XStep = 0.0001, 
                        FifoCapacity = 10000
                    },
                XAxisId = "DefaultAxisId",
                YAxisId = "DefaultAxisId",
                Stroke = (Color) Application.Current.TryFindResource("BranelorTrace2")
            });
            // The cast reads back the series added just above only if the collection held exactly
            // one series before that Add.
            dataSeries.Add((UniformXyDataSeries<double>)RenderableSeriesViewModels[1].DataSeries);
        }
    }
}

// Stand-in for the missing SciChart library: only the members this program calls.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using SciChart.Charting.Visuals.RenderableSeries;

namespace SciChart.Charting.Model.ChartSeries
{
    /// <summary>
    /// XAML markup extension {s:SeriesBinding Path}: binds SciChartSurface.RenderableSeries to a collection of
    /// series view models. Each view model becomes a renderable series whose properties are bound to it, and the
    /// series follow the view-model collection when it changes.
    /// </summary>
    [MarkupExtensionReturnType(typeof(object))]
    public class SeriesBinding : MarkupExtension
    {
        public SeriesBinding()
        {
        }

        public SeriesBinding(string path)
        {
            Path = path;
        }

        [ConstructorArgument("path")]
        public string Path { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var binding = new Binding(Path)
            {
                Mode = BindingMode.OneWay,
                Converter = new SeriesViewModelConverter(),
            };
            return binding.ProvideValue(serviceProvider);
        }

        private sealed class SeriesViewModelConverter : IValueConverter
        {
            private static readonly Tuple<string, DependencyProperty>[] BoundProperties =
            {
                Tuple.Create(nameof(BaseRenderableSeriesViewModel.DataSeries), BaseRenderableSeries.DataSeriesProperty),
                Tuple.Create(nameof(BaseRenderableSeriesViewModel.IsSelected), BaseRenderableSeries.IsSelectedProperty),
                Tuple.Create(nameof(BaseRenderableSeriesViewModel.Stroke), BaseRenderableSeries.StrokeProperty),
                Tuple.Create(nameof(BaseRenderableSeriesViewModel.StrokeThickness), BaseRenderableSeries.StrokeThicknessProperty),
                Tuple.Create(nameof(BaseRenderableSeriesViewModel.StrokeDashArray), BaseRenderableSeries.StrokeDashArrayProperty),
                Tuple.Create(nameof(BaseRenderableSeriesViewModel.Opacity), UIElement.OpacityProperty),
                Tuple.Create(nameof(BaseRenderableSeriesViewModel.ResamplingMode), BaseRenderableSeries.ResamplingModeProperty),
                Tuple.Create(nameof(BaseRenderableSeriesViewModel.XAxisId), BaseRenderableSeries.XAxisIdProperty),
                Tuple.Create(nameof(BaseRenderableSeriesViewModel.YAxisId), BaseRenderableSeries.YAxisIdProperty),
                Tuple.Create(nameof(BaseRenderableSeriesViewModel.PointMarker), BaseRenderableSeries.PointMarkerProperty),
            };

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                var series = new ObservableCollection<IRenderableSeries>();
                if (value is IEnumerable viewModels)
                {
                    Fill(series, viewModels);
                    if (value is INotifyCollectionChanged observable)
                    {
                        observable.CollectionChanged += (sender, e) => Fill(series, viewModels);
                    }
                }

                return series;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }

            private static void Fill(ObservableCollection<IRenderableSeries> series, IEnumerable viewModels)
            {
                series.Clear();
                foreach (var item in viewModels)
                {
                    if (item is IRenderableSeriesViewModel viewModel)
                    {
                        series.Add(Create(viewModel));
                    }
                }
            }

            private static BaseRenderableSeries Create(IRenderableSeriesViewModel viewModel)
            {
                // Only scatter view models get a scatter series here; every other view model,
                // whatever its type, becomes a FastLineRenderableSeries, and StyleKey is never
                // applied. SciChart's own SeriesBinding instead picks the renderable series type
                // from the view model's type and styles the series by its StyleKey.
                BaseRenderableSeries series = viewModel is XyScatterRenderableSeriesViewModel
                    ? new XyScatterRenderableSeries()
                    : (BaseRenderableSeries)new FastLineRenderableSeries();

                // A view model that only implements the interface has just its first two properties bound.
                int count = viewModel is BaseRenderableSeriesViewModel ? BoundProperties.Length : 2;
                for (int i = 0; i < count; i++)
                {
                    series.SetBinding(BoundProperties[i].Item2, new Binding(BoundProperties[i].Item1) { Source = viewModel });
                }

                series.SetBinding(UIElement.VisibilityProperty, new Binding(nameof(IRenderableSeriesViewModel.IsVisible))
                {
                    Source = viewModel,
                    Converter = new BooleanToVisibilityConverter(),
                });
                series.DataContext = viewModel;
                return series;
            }
        }
    }
}

// Stand-in for the missing SciChart library: only the members this program calls.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Data.Numerics;

namespace SciChart.Charting.Model.ChartSeries
{
    /// <summary>
    /// A series as a view model describes it; SeriesBinding turns these into renderable series of a surface.
    /// </summary>
    public interface IRenderableSeriesViewModel : INotifyPropertyChanged
    {
        IDataSeries DataSeries { get; set; }

        bool IsSelected { get; set; }

        bool IsVisible { get; set; }
    }

    /// <summary>
    /// The properties all series view models share; each change is announced.
    /// </summary>
    public abstract class BaseRenderableSeriesViewModel : IRenderableSeriesViewModel
    {
        private IDataSeries dataSeries;
        private bool isSelected;
        private bool isVisible = true;
        private Color stroke = Colors.Black;
        private int strokeThickness = 1;
        private double[] strokeDashArray;
        private double opacity = 1.0;
        private ResamplingMode resamplingMode = ResamplingMode.MinMax;
        private string xAxisId = "DefaultAxisId";
        private string yAxisId = "DefaultAxisId";
        private IPointMarker pointMarker;
        private string styleKey;

        public event PropertyChangedEventHandler PropertyChanged;

        public IDataSeries DataSeries
        {
            get => dataSeries;
            set => Set(ref dataSeries, value);
        }

        public bool IsSelected
        {
            get => isSelected;
            set => Set(ref isSelected, value);
        }

        public bool IsVisible
        {
            get => isVisible;
            set => Set(ref isVisible, value);
        }

        public Color Stroke
        {
            get => stroke;
            set => Set(ref stroke, value);
        }

        public int StrokeThickness
        {
            get => strokeThickness;
            set => Set(ref strokeThickness, value);
        }

        public double[] StrokeDashArray
        {
            get => strokeDashArray;
            set => Set(ref strokeDashArray, value);
        }

        public double Opacity
        {
            get => opacity;
            set => Set(ref opacity, value);
        }

        public ResamplingMode ResamplingMode
        {
            get => resamplingMode;
            set => Set(ref resamplingMode, value);
        }

        public string XAxisId
        {
            get => xAxisId;
            set => Set(ref xAxisId, value);
        }

        public string YAxisId
        {
            get => yAxisId;
            set => Set(ref yAxisId, value);
        }

        public IPointMarker PointMarker
        {
            get => pointMarker;
            set => Set(ref pointMarker, value);
        }

        /// <summary>
        /// Key of the style resource the renderable series would use.
        /// </summary>
        public string StyleKey
        {
            get => styleKey;
            set => Set(ref styleKey, value);
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// View model of a line series.
    /// </summary>
    public class LineRenderableSeriesViewModel : BaseRenderableSeriesViewModel
    {
    }

    /// <summary>
    /// View model of a scatter series (points drawn with its PointMarker).
    /// </summary>
    public class XyScatterRenderableSeriesViewModel : BaseRenderableSeriesViewModel
    {
    }
}

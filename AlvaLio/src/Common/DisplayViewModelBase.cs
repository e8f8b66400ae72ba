using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SciChart.Charting.Visuals;
using WpfTools.MVVM;

namespace AlvaLio.Common
{
    /// <summary>
    /// Base of the view models behind one chart: the chart's place in the display grid, its title,
    /// selection and visibility, and the surface it draws on (null while no view is attached).
    /// </summary>
    public abstract class DisplayViewModelBase : ViewModelBase
    {
        private string displayName;
        private bool selected;
        private Visibility visibility;

        /// <summary>
        /// The surface of the attached view; the derived models suspend its updates while they
        /// change the series.
        /// </summary>
        protected SciChartSurface plotSurface;

        /// <summary>
        /// Row, column and hardware ID of the shown channel; null for a placeholder cell.
        /// </summary>
        public DisplayIdent DisplayIdent { get; set; }

        public string DisplayName
        {
            get { return displayName; }
            set
            {
                if (displayName != value)
                {
                    displayName = value;
                    OnChanged(nameof(DisplayName));
                }
            }
        }

        public bool Selected
        {
            get { return selected; }
            set
            {
                if (selected != value)
                {
                    selected = value;
                    OnChanged(nameof(Selected));
                }
            }
        }

        public Visibility Visibility
        {
            get { return visibility; }
            set
            {
                if (visibility != value)
                {
                    visibility = value;
                    OnChanged(nameof(Visibility));
                }
            }
        }

        /// <summary>
        /// Set by the view once its chart surface exists.
        /// </summary>
        public SciChartSurface PlotSurface
        {
            get { return plotSurface; }
            set
            {
                plotSurface = value;
                OnChanged(nameof(PlotSurface));
            }
        }

        /// <summary>
        /// The traces drawn on the attached surface: the X values of the first series and the Y
        /// values of every series (all series share the X values). Empty without a surface.
        /// </summary>
        public virtual Tuple<List<double>, List<List<double>>> GetAllTraces()
        {
            var xValues = new List<double>();
            var yTraces = new List<List<double>>();
            if (plotSurface != null && plotSurface.RenderableSeries.Count > 0)
            {
                xValues.AddRange(plotSurface.RenderableSeries.First().DataSeries.XValues.Cast<double>());
                foreach (var series in plotSurface.RenderableSeries)
                    yTraces.Add(series.DataSeries.YValues.Cast<double>().ToList());
            }

            return new Tuple<List<double>, List<List<double>>>(xValues, yTraces);
        }

        /// <summary>
        /// True when the model holds no data to show.
        /// </summary>
        public virtual bool Empty
        {
            get { return false; }
        }
    }
}

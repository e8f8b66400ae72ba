/*
 * Holds the state of the range chart: a total X range, a left annotation position in label steps,
 * and an empty flag, each reported through change notifications.
 */
namespace AlvaLio.SweepExplorerDisplay
{
	using System.Windows;
	using System.Windows.Input;
	using SciChart.Charting.Visuals.Axes.LabelProviders;
	using SciChart.Data.Model;
	using AlvaLio.WpfHelper;
	using AlvaLio.WpfHelper.ChartCustomization;

	public class SweepRangeDisplayViewModel : WpfTools.MVVM.ViewModelBase
    {
		public SweepRangeDisplayViewModel()
        {
			// The annotation starts at 3.0 steps, and the total range starts empty at 0..0.
			leftAnnotationPos = 3.0;
			XAxisTotalRange = new DoubleRange(0, 0);
            timeAxisLabelFormatter = new DiscretizedTimeAxisLabelFormatter();
        }

        public ICommand PostDataPushedCommand { get; set; }

        private readonly DiscretizedTimeAxisLabelFormatter timeAxisLabelFormatter;

        private bool empty = true;
		public bool Empty
		{
			get { return empty; }
			set
			{
				empty = value;
				OnChanged(nameof(Empty));
			}
		}

		private double leftAnnotationPos;
		public double LeftAnnotationPos
		{
			get { return leftAnnotationPos; }
			set
			{
				if (leftAnnotationPos != value)
				{
					leftAnnotationPos = value;
					OnChanged(nameof(LeftAnnotationPos));
				}
			}
		}

		private IRange<double> xAxisTotalRange;
		public IRange<double> XAxisTotalRange
		{
			get
			{
				return xAxisTotalRange;
			}
			set
			{
				xAxisTotalRange = value;
				OnChanged(nameof(XAxisTotalRange));
			}
		}

		public ILabelProvider TimeAxisLabelFormatter
		{
			get { return timeAxisLabelFormatter; }
		}

	    public void SetXAxisTotalRange(double min, double max)
	    {
		    XAxisTotalRange = new DoubleRange(min, max);
			OnChanged(nameof(XAxisTotalRange));
	    }

	    public void SetXAxisRange(double from, double to)
	    {
			// Converts seconds to label steps: from = -0.05 with 0.01 seconds per step gives -5.
			// The field is written directly, so the notification fires even when the value does
			// not change.
			leftAnnotationPos = from / timeAxisLabelFormatter.SecondsPerStep;
		    
			OnChanged(nameof(LeftAnnotationPos));
	    }

    }
}

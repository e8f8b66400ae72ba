// Stand-in for the missing SciChart library: only the members this program calls.
using System;

namespace SciChart.Charting.Visuals.Axes.LabelProviders
{
    /// <summary>
    /// Turns axis values into the text of tick labels and of cursor labels.
    /// </summary>
    public interface ILabelProvider
    {
        string FormatLabel(IComparable dataValue);

        string FormatCursorLabel(IComparable dataValue);
    }

    /// <summary>
    /// What a tick label shows.
    /// </summary>
    public interface ITickLabelViewModel
    {
        string Text { get; set; }
    }

    /// <summary>
    /// A tick label with its text.
    /// </summary>
    public class DefaultTickLabelViewModel : ITickLabelViewModel
    {
        public string Text { get; set; }

        /// <summary>
        /// Whether the text has an exponent part ("1.5E+03").
        /// </summary>
        public virtual bool HasExponent => Text != null && Text.IndexOf("E", StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// Base of the label providers: derived classes format the values; tick label view models get that text.
    /// </summary>
    public abstract class LabelProviderBase : ILabelProvider
    {
        public abstract string FormatLabel(IComparable dataValue);

        /// <summary>
        /// Cursor labels read like tick labels unless a derived class formats them otherwise.
        /// </summary>
        public virtual string FormatCursorLabel(IComparable dataValue)
        {
            return FormatLabel(dataValue);
        }

        public virtual ITickLabelViewModel CreateDataContext(IComparable dataValue)
        {
            return UpdateDataContext(new DefaultTickLabelViewModel(), dataValue);
        }

        public virtual ITickLabelViewModel UpdateDataContext(ITickLabelViewModel labelDataContext, IComparable dataValue)
        {
            labelDataContext.Text = FormatLabel(dataValue);
            return labelDataContext;
        }
    }
}

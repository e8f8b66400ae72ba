/*
 * Tick label view model whose HasExponent always returns false, so labels built on it report no
 * exponent part.
 */
using SciChart.Charting.Visuals.Axes.LabelProviders;

namespace AlvaLio.WpfHelper.ChartCustomization
{
    public class BranelorNumericTickLabelViewModel : DefaultTickLabelViewModel
    {
        public override bool HasExponent => false;
    }
}

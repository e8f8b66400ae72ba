// Stand-in for the missing BranelorUserControls library: only the members this program calls.
using System.Windows.Controls;

namespace BranelorUserControls.MeaLayoutDisplay
{
    /// <summary>
    /// MEA layout display: the array selectors and the electrode buttons of a
    /// MeaLayoutDisplayCtrlViewModel.
    /// </summary>
    public partial class MeaLayoutDisplayCtrl : UserControl
    {
        public MeaLayoutDisplayCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the view model; the two selectors get its 6-well and 9-well selector view models.
        /// </summary>
        public void SetDataContext(MeaLayoutDisplayCtrlViewModel viewModel, ArraySelectorCtrl mea6WellSelector, ArraySelectorCtrl mea9WellSelector)
        {
            DataContext = viewModel;
            mea6WellSelector.DataContext = viewModel?.Mea6WellArraySelectorViewModel;
            mea9WellSelector.DataContext = viewModel?.Mea9WellArraySelectorViewModel;
        }
    }
}

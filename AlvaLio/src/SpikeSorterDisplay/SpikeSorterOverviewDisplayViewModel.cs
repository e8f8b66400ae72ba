/*
 * A concrete overview view model that adds nothing to its base.
 */
namespace AlvaLio.SpikeSorterDisplay
{
    public class SpikeSorterOverviewDisplayViewModel : SpikeSorterOverviewDisplayViewModelBase
    {
        public SpikeSorterOverviewDisplayViewModel() { }
    }
}

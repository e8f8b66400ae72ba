/*
 * Converts a DisplayElectrodeArrayLayout into a ChannelLayoutDescription that holds row and column
 * counts, the channel slot layout and the channel display names, or returns null when the layout
 * is empty.
 */
using WelraTra.Helper;
using Branelor.MeaConfigurations;

namespace AlvaLio.Common
{
    public static class ChannelDisplayLayoutDescriptionFactory
    {
        public static IChannelLayoutDescription GetFromElectrodeArrayLayout(DisplayElectrodeArrayLayout displayElectrodeArrayLayout)
        {
            if (displayElectrodeArrayLayout.Count == 0)
            {
                // Callers get null, not an empty description, when there are no entries.
                return null;
            }

            int maxColumn = -1;
            int maxRow = -1;
            var channelSlotLayout = displayElectrodeArrayLayout.GetChannelSlotLayout(false);
            var frameDescription = displayElectrodeArrayLayout.GetChannelDisplayNames(false);

            var layoutGridSize = displayElectrodeArrayLayout.GetLayoutGridSize();

            // The grid size is read as the highest row and column index, so one is added to get a
            // count: an Item1 of 7 gives 8 rows, and any negative value gives 0.
            maxRow = (layoutGridSize.Item1 >= 0) ? layoutGridSize.Item1 + 1 : 0;
            maxColumn = (layoutGridSize.Item2 >= 0) ? layoutGridSize.Item2 + 1 : 0;

            var channelDisplayLayoutDescription = new ChannelLayoutDescription();
            channelDisplayLayoutDescription.SetAllData(maxRow, maxColumn, channelSlotLayout, frameDescription);

            return channelDisplayLayoutDescription;
        }
    }
}

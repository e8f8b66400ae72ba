/*
 * Builds a ChannelLayoutDescription from a display electrode array layout, taking the slot
 * mapping, display names and grid size from it, and returns null for an empty layout.
 */
using System;
using System.Linq;
using Branelor.MeaConfigurations;
using WelraTra.Plots.Series;

namespace AlvaLio
{
    public static class ChannelDisplayLayoutDescriptionFactory
    {
        public static IChannelLayoutDescription GetFromElectrodeArrayLayout(DisplayElectrodeArrayLayout displayElectrodeArrayLayout)
        {
            if (displayElectrodeArrayLayout.Count <= 0)
                return null;
            var channelSlotsIndexFromHardwarID = displayElectrodeArrayLayout.GetChannelSlotLayout(false);
            var channelDisplayNames = displayElectrodeArrayLayout.GetChannelDisplayNames(false);
            var channelGridSize = displayElectrodeArrayLayout.GetLayoutGridSize();

            var dimensions = channelGridSize;
            // Grid size values are treated as highest zero-based indices, so a value of 7 gives 8
            // columns, and a negative value gives 0.
            int numberOfColumns = dimensions.Item1 >= 0 ? dimensions.Item1+ 1 : 0;
            int numberOfRows = dimensions.Item2 >= 0 ? dimensions.Item2 + 1 : 0;
            var channelDescription = new ChannelLayoutDescription();
            channelDescription.SetAllData(numberOfColumns, numberOfRows, channelSlotsIndexFromHardwarID, channelDisplayNames);
            return channelDescription;
        }
    }
}

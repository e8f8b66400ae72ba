/*
 * Splits spike segments by their unit tag and passes each unit's share to that unit's trace
 * displays, adding displays when a higher unit number appears. New unit displays are inserted
 * before the last display item, which stays at the end, and each copies that item's pre- and
 * post-interval.
 */
#region Using directives

using System.Collections.Generic;
using System.Linq;
using MeaConfigurations;
using Branelor.DataStream;
using AlvaLio.Common;
using GalteLio;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Model.ChartSeries;

#endregion Using directives

namespace AlvaLio.SpikeSorterDisplay
{
    public class SpikeSorterUnitsDisplayViewModel : SpikeSorterOverviewDisplayViewModelBase
    {
        internal void AddTracesOfSegment(List<DataSegment<int>> dataSegmentsOfClustering, decimal electrodeSampleRate, ChannelCalibrationData calib, bool performOffsetCorrection, long endingTime)
        {
            if (dataSegmentsOfClustering.Any())
            {
                // Find unit with higest number and extend number of units if necessary
                int maxUnit = dataSegmentsOfClustering.Max(b => b.Tag);
                AdaptDisplayItemsToUnit(maxUnit);
            }            

            // Sort data segments to unit
            foreach (var idx2DisplayItem in idxChannelIdToDisplayVm)
            {
                // Every unit receives its list even when it is empty, so its displays still drop
                // traces that have left the overlay window.
                var tracesToShow = dataSegmentsOfClustering.Where(b => b.Tag == idx2DisplayItem.Key).ToList();
                foreach (var spikeSorterDisplay in idx2DisplayItem.Value)
                {
                    spikeSorterDisplay.AddTracesFromCurrentSegment(tracesToShow, electrodeSampleRate, calib, performOffsetCorrection, endingTime);
                }
            }
        }

        internal void AdaptDisplayItemsToUnit(int maxUnit)
        {
            // Returns when maxUnit is not above the highest existing key, since that unit already
            // has a display.
            if (maxUnit < idxChannelIdToDisplayVm.Keys.Max() + 1)
            {
                return;
            }

            // The last item is taken out and re-added after the loop so it stays behind the new
            // unit displays; Columns is decremented and incremented with it to match the item
            // count.
            var spikeSorterDisplayItemLast = SpikeSorterDisplayItems.Last();
            SpikeSorterDisplayItems.Remove(spikeSorterDisplayItemLast);
            --Columns;
            var currentLength = idxChannelIdToDisplayVm.Keys.Max() + 1; // units start with 0
            // With keys 0 to 3 and maxUnit 5, displays for units 4 and 5 are added, raising
            // Columns by two in total.
            for (var channelId = currentLength; channelId <= maxUnit; channelId++)
            {
                AddSpikeSorterTraceDisplayViewModel(0, channelId - 1, channelId, $"Unit {channelId}");
                SpikeSorterDisplayItems.Last().SetPreAndPostInterval(spikeSorterDisplayItemLast.PreInterval, spikeSorterDisplayItemLast.PostInterval);
                ++Columns;
            }
            SpikeSorterDisplayItems.Add(spikeSorterDisplayItemLast);
            ++Columns;
        }
    }
}

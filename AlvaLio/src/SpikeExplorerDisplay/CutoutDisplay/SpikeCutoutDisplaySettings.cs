/*
 * Settings holder for the spike cutout display; the class declares no members.
 */
namespace AlvaLio.SpikeExplorerDisplay.CutoutDisplay
{
    public class SpikeCutoutDisplaySettings
    {
    }
}

/*
 * Delegate signature for handlers that receive a range change.
 */
namespace AlvaLio.Common.RangeSelector
{
    public delegate void RangeChangedEventHandler(object sender, RangeChangedEventArgs e);
}

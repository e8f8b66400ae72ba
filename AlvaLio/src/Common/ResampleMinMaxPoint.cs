/*
 * Holds one resampled sample: a tick with the minimum and maximum value over that span.
 */
namespace AlvaLio.Common
{
    public struct ResampleMinMaxPoint<T>
    {
        public long Tick;
        public T yMin;
        public T yMax;

        public ResampleMinMaxPoint(long tick, T ymin, T ymax)
        {
            this.Tick = tick;
            this.yMin = ymin;
            this.yMax = ymax;
        }
    }
}

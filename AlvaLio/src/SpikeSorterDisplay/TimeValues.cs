/*
 * Holds the x values and electrode sample rate of a time axis; CopyDataFrom builds a new list, so
 * later changes to the source list do not reach this instance.
 */
namespace AlvaLio.SpikeSorterDisplay
{
    using System.Collections.Generic;

    internal class TimeValues
    {
        internal decimal electrodeSampleRate;
        internal List<double> xValues;

        internal TimeValues()
        {
            this.xValues = new List<double>();
        }

        public void CopyDataFrom(TimeValues anotherInstance)
        {
            this.xValues = new List<double>(anotherInstance.xValues);
            this.electrodeSampleRate = anotherInstance.electrodeSampleRate;
        }
    }
}

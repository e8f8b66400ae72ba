// Stand-in for the missing GalteLio library: only the members this program calls.
using System.Collections.Generic;

namespace GalteLio.Parameter
{
    /// <summary>
    /// A region of interest: a time window from From to To, relative to the trigger of a sweep or event.
    /// </summary>
    public class Roi
    {
        /// <summary>
        /// Width of each window that <see cref="MakeRois"/> lays out, the same as a display's default window (0 to 10).
        /// </summary>
        private const double DefaultWidth = 10;

        public Roi(double from, double to)
        {
            From = from;
            To = to;
        }

        // For the XML serializer.
        private Roi()
        {
        }

        public double From { get; set; }

        public double To { get; set; }

        /// <summary>
        /// Gives every hardware ID its own list of numberOfRois windows, laid side by side: 0 to 10, 10 to 20, ...
        /// </summary>
        public static Dictionary<int, List<Roi>> MakeRois(int numberOfRois, List<int> hardwareIds)
        {
            var rois = new Dictionary<int, List<Roi>>();
            foreach (int hardwareId in hardwareIds)
            {
                var list = new List<Roi>();
                for (int i = 0; i < numberOfRois; i++)
                {
                    list.Add(new Roi(i * DefaultWidth, (i + 1) * DefaultWidth));
                }
                rois[hardwareId] = list;
            }
            return rois;
        }
    }
}

// Stand-in for the missing BranelorVideoAnnotationHandling library: only the members this program calls.
using AlvaLio.EventExplorerDisplay;

namespace BranelorVideoAnnotationHandling
{
    /// <summary>
    /// An event coordinate of the annotation channel of the event display: a time span (µs) with
    /// the text of its annotation.
    /// </summary>
    public class EventCoordinateAnnotation : EventCoordinate
    {
        public EventCoordinateAnnotation(long x1, long x2, string annotation)
            : base(x1, x2)
        {
            Annotation = annotation ?? string.Empty;
        }

        public string Annotation { get; }
    }
}

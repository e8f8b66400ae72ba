// Stand-in for the missing BranelorVideoAnnotationHandling library: only the members this program calls.
namespace BranelorVideoAnnotationHandling
{
    /// <summary>
    /// One annotation of a recording: a time span in microseconds and its text.
    /// </summary>
    public class VideoAnnotation
    {
        public long From { get; }

        public long To { get; }

        public string Annotation { get; }

        public VideoAnnotation(long from, long to, string annotation)
        {
            From = from;
            To = to;
            Annotation = annotation ?? string.Empty;
        }
    }
}

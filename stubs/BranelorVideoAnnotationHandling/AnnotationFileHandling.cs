// Stand-in for the missing BranelorVideoAnnotationHandling library: only the members this program calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Linq;
using CaldaNor;

namespace BranelorVideoAnnotationHandling
{
    /// <summary>
    /// Reads and writes annotation files (.msra). The stand-in format is plain XML:
    /// &lt;VideoAnnotations FileGuid="..."&gt;&lt;Annotation From="µs" To="µs"&gt;text&lt;/Annotation&gt;...&lt;/VideoAnnotations&gt;
    /// FileGuid is the GUID of the recording the annotations belong to.
    /// </summary>
    public static class AnnotationFileHandling
    {
        private const string RootName = "VideoAnnotations";

        /// <summary>
        /// True when the file exists and is an annotation file.
        /// </summary>
        public static bool IsValidAnnotationFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                return false;
            }

            try
            {
                XElement root = XDocument.Load(fileName).Root;
                return root != null && root.Name.LocalName == RootName;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static Task<Tuple<ResultTuple, List<VideoAnnotation>>> ReadAsync(string fileName)
        {
            return Task.Run(() => Read(fileName));
        }

        public static Task<ResultTuple> WriteAsync(string fileName, Guid fileGuid, List<VideoAnnotation> annotations)
        {
            return Task.Run(() => Write(fileName, fileGuid, annotations));
        }

        private static Tuple<ResultTuple, List<VideoAnnotation>> Read(string fileName)
        {
            var annotations = new List<VideoAnnotation>();
            if (!IsValidAnnotationFile(fileName))
            {
                return Tuple.Create(ResultTuple.CreateFailTuple("Not a valid annotation file: " + fileName), annotations);
            }

            try
            {
                XElement root = XDocument.Load(fileName).Root;
                foreach (XElement element in root.Elements("Annotation"))
                {
                    long from = long.Parse(element.Attribute("From").Value, CultureInfo.InvariantCulture);
                    long to = long.Parse(element.Attribute("To").Value, CultureInfo.InvariantCulture);
                    annotations.Add(new VideoAnnotation(from, to, element.Value));
                }

                return Tuple.Create(ResultTuple.CreateOkTuple(), annotations);
            }
            catch (Exception e)
            {
                return Tuple.Create(ResultTuple.CreateFailTuple(e.Message), new List<VideoAnnotation>());
            }
        }

        private static ResultTuple Write(string fileName, Guid fileGuid, List<VideoAnnotation> annotations)
        {
            try
            {
                var root = new XElement(RootName, new XAttribute("FileGuid", fileGuid));
                foreach (VideoAnnotation annotation in annotations ?? new List<VideoAnnotation>())
                {
                    root.Add(new XElement("Annotation",
                        new XAttribute("From", annotation.From.ToString(CultureInfo.InvariantCulture)),
                        new XAttribute("To", annotation.To.ToString(CultureInfo.InvariantCulture)),
                        annotation.Annotation));
                }

                new XDocument(root).Save(fileName);
                return ResultTuple.CreateOkTuple();
            }
            catch (Exception e)
            {
                return ResultTuple.CreateFailTuple(e.Message);
            }
        }
    }
}

/*
 * Saves and loads a PanlabSmartEventFiles selection as one XML document. Write builds a root
 * element holding the recording GUID and the two folders, with one Headstage child per dictionary
 * entry and one EventFile child per file info. Read parses the same shape back into an object the
 * caller owns. It checks the root name and the GUID before changing anything, so a fail tuple
 * leaves the target as it was. Missing attributes fall back to empty strings, 0 or false.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using CaldaNor;

namespace ExplorerPlugins.Common.Panlab
{
    /// <summary>
    /// Keeps the Panlab SMART selection of a recording next to it (the .msrp file), as XML:
    /// <code>
    /// &lt;PanlabSmartEventFiles DataFileGuid=".." VideoFilePath=".." EventDataFilePath=".."&gt;
    ///   &lt;Headstage Name=".." VideoFilename=".."&gt;
    ///     &lt;EventFile Filename=".." FilePath=".." TrialID="1" AllTrials="false" IsValid="true" /&gt;
    /// </code>
    /// </summary>
    public static class PanlabSmartFileHandling
    {
        /// <summary>
        /// Reads the selection into smartEventFiles. Fails, leaving it unchanged, when the file cannot
        /// be read or belongs to another recording than dataFileGuid.
        /// </summary>
        public static ResultTuple Read(string fileName, Guid dataFileGuid, PanlabSmartEventFiles smartEventFiles)
        {
            XElement root;
            try
            {
                // A missing file, a locked file and malformed XML all throw here; the catch turns
                // them into a fail tuple carrying the exception message.
                root = XDocument.Load(fileName).Root;
            }
            catch (Exception ex)
            {
                return ResultTuple.CreateFailTuple(ex.Message);
            }

            // Casting a missing attribute to string gives null, and Guid.TryParse(null) is false,
            // so a root without DataFileGuid also counts as a foreign file.
            if (root == null || root.Name != "PanlabSmartEventFiles" || !Guid.TryParse((string)root.Attribute("DataFileGuid"), out Guid guid))
            {
                return ResultTuple.CreateFailTuple("Not a Panlab SMART event file: " + fileName);
            }

            if (guid != dataFileGuid)
            {
                return ResultTuple.CreateFailTuple("The Panlab SMART event file belongs to another recording");
            }

            // Assignment starts only after every check has passed.
            smartEventFiles.DataFileGuid = guid;
            smartEventFiles.VideoFilePath = (string)root.Attribute("VideoFilePath") ?? string.Empty;
            smartEventFiles.EventDataFilePath = (string)root.Attribute("EventDataFilePath") ?? string.Empty;
            // Headstage names become dictionary keys, so a name that appears twice makes
            // ToDictionary throw ArgumentException out of Read. The nullable casts parse with
            // XmlConvert, so a TrialID such as "x" throws FormatException, while a missing one
            // gives 0.
            smartEventFiles.SmartEventFiles = root.Elements("Headstage").ToDictionary(
                h => (string)h.Attribute("Name") ?? string.Empty,
                h => new PanlabSmartEventFile
                {
                    VideoFilename = (string)h.Attribute("VideoFilename") ?? string.Empty,
                    FileInfos = h.Elements("EventFile").Select(e => new PanlabSmartEventFileInfo
                    {
                        Filename = (string)e.Attribute("Filename") ?? string.Empty,
                        FilePath = (string)e.Attribute("FilePath") ?? string.Empty,
                        TrialID = (int?)e.Attribute("TrialID") ?? 0,
                        AllTrials = (bool?)e.Attribute("AllTrials") ?? false,
                        IsValid = (bool?)e.Attribute("IsValid") ?? false
                    }).ToList()
                });
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Writes the selection; IO errors are thrown to the caller.
        /// </summary>
        public static void Write(string fileName, PanlabSmartEventFiles smartEventFiles)
        {
            // XAttribute rejects null values, hence the empty-string fallbacks. Booleans are
            // written as "true"/"false" and TrialID in invariant culture, which are the forms
            // Read's XmlConvert-based casts accept.
            var root = new XElement("PanlabSmartEventFiles",
                new XAttribute("DataFileGuid", smartEventFiles.DataFileGuid),
                new XAttribute("VideoFilePath", smartEventFiles.VideoFilePath ?? string.Empty),
                new XAttribute("EventDataFilePath", smartEventFiles.EventDataFilePath ?? string.Empty),
                smartEventFiles.SmartEventFiles.Select(kvp => new XElement("Headstage",
                    new XAttribute("Name", kvp.Key),
                    new XAttribute("VideoFilename", kvp.Value.VideoFilename ?? string.Empty),
                    kvp.Value.FileInfos.Select(f => new XElement("EventFile",
                        new XAttribute("Filename", f.Filename ?? string.Empty),
                        new XAttribute("FilePath", f.FilePath ?? string.Empty),
                        new XAttribute("TrialID", f.TrialID.ToString(CultureInfo.InvariantCulture)),
                        new XAttribute("AllTrials", f.AllTrials),
                        new XAttribute("IsValid", f.IsValid))))));
            // Save replaces an existing file with the same name.
            new XDocument(root).Save(fileName);
        }
    }
}

/*
 * Carries the descriptive header of an MEA layout: version, file date, MEA ID and name, array type
 * and serial number. YAXLib serializes these properties, while the runtime flags marked
 * YAXDontSerialize (generated, valid, hardware match, usage label, custom) are left out of its
 * output. A header comes either from CreateGenerated for layouts made in code, or from ReadXml for
 * layouts loaded from a document, and each path sets those runtime flags differently. Copy gives
 * an independent header with every property carried over.
 */
using System;
using System.Xml.Linq;
using YAXLib;

namespace Branelor.MeaConfigurations
{
    public class MeaLayoutHeader
    {
        public int Version { get; set; }

        public string FileDate { get; set; }

        public string MeaID { get; set; }

        public string MeaName { get; set; }

        public string ArrayTypeName { get; set; }

        public string SerialNumber { get; set; }

        [YAXDontSerialize]
        public bool IsGenerated { get; private set; }

        [YAXDontSerialize]
        public bool IsValid { get; private set; }

        [YAXDontSerialize]
        public bool CorrespondsToConnectedHardware { get; set; }

        [YAXDontSerialize]
        public string UsageLabel { get; private set; }

        [YAXDontSerialize]
        public bool IsCustom { get; private set; }

        /// <summary>
        /// Only Version is set; every string property starts as null until it is assigned or
        /// ReadXml runs.
        /// </summary>
        public MeaLayoutHeader()
        {
            Version = 1;
        }

        /// <summary>
        /// The file date is the current local time in invariant-culture format, and the serial
        /// number is empty rather than null.
        /// </summary>
        internal static MeaLayoutHeader CreateGenerated(string name, string usageLabel, string arrayTypeName, string meaID)
        {
            return new MeaLayoutHeader
            {
                ArrayTypeName = arrayTypeName,
                FileDate = DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture),
                MeaID = meaID,
                MeaName = name,
                SerialNumber = string.Empty,
                IsGenerated = true,
                IsValid = true,
                CorrespondsToConnectedHardware = false,
                UsageLabel = usageLabel,
                IsCustom = false,
            };
        }

        /// <summary>
        /// Same as CreateGenerated, except that IsValid takes the given value instead of true.
        /// </summary>
        internal static MeaLayoutHeader CreateGeneratedWithInvalid(bool valid, string name, string usageLabel, string arrayTypeName, string meaID)
        {
            MeaLayoutHeader result = CreateGenerated(name, usageLabel, arrayTypeName, meaID);
            result.IsValid = valid;
            return result;
        }

        public MeaLayoutHeader Copy()
        {
            return new MeaLayoutHeader
            {
                Version = Version,
                ArrayTypeName = ArrayTypeName,
                SerialNumber = SerialNumber,
                FileDate = FileDate,
                MeaID = MeaID,
                MeaName = MeaName,
                IsGenerated = IsGenerated,
                IsValid = IsValid,
                CorrespondsToConnectedHardware = CorrespondsToConnectedHardware,
                UsageLabel = UsageLabel,
                IsCustom = IsCustom,
            };
        }

        /// <summary>
        /// Version, FileDate, MeaID, MeaName and ArrayTypeName must exist under "Header"; a missing
        /// one throws, and nothing here catches it. A non-integer Version also throws from
        /// int.Parse.
        /// </summary>
        public void ReadXml(XDocument xDoc)
        {
            // read layout header                
            Version = int.Parse(xDoc.Root.Element("Header").Element("Version").Value);
            FileDate = xDoc.Root.Element("Header").Element("FileDate").Value;
            MeaID = xDoc.Root.Element("Header").Element("MeaID").Value;
            MeaName = xDoc.Root.Element("Header").Element("MeaName").Value;
            ArrayTypeName = xDoc.Root.Element("Header").Element("ArrayTypeName").Value;

            // IsCustom is optional and defaults to false when absent; a present value must parse
            // as "true" or "false" (any casing), or bool.Parse throws.
            XElement isCustomElement = xDoc.Root.Element("Header").Element("IsCustom");
            if (isCustomElement != null)
            {
                IsCustom = bool.Parse(isCustomElement.Value);
            }
            else
            {
                IsCustom = false;
            }
            // nothing is generated
            SerialNumber = string.Empty;
            IsGenerated = false;
            IsValid = true;
            // are not identical per definition
            CorrespondsToConnectedHardware = false;
            UsageLabel = string.Empty;
        }
    }
}

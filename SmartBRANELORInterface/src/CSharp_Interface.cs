/*
 * Reads a comma-separated report of timed events, maps its columns to BRANELOR column names
 * through version-keyed mappings in ReportColMappings.xml, and groups the rows into trials and
 * numbered event kinds that callers query as markers. Header parses and writes the "# Label:
 * value" lines at the top of a report, and SmartEvents keeps the loaded rows in eventsDS and the
 * event names in differentEventsList, which every query method reads. A caller sets BRANELORGuid,
 * and optionally VideoFilePath, before GetSmartEventsFromFile. That method checks the path, reads
 * any header lines, picks the mapping by the file's version or the assembly version, finds the
 * columns from the first other line and stores each later line as an event row. A file that had no
 * header gets one built from the loaded data, written at its top, and is left read-only.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Xml;
namespace SmartBRANELORInterface
{
    /// <summary>
    /// Filled by GetEventMarkersByID from the StartTime and Duration columns of one events-table
    /// row; the unit is whatever those columns hold, which is milliseconds when their mapping asks
    /// for conversion.
    /// </summary>
    public class Marker //Used to transfer info to BRANELOR
    {
        public int StartTime { get; set; }
        public int Duration { get; set; }
        
    }
    /// <summary>
    /// IsHeaderRow fills these fields one line at a time and BuildFileHeader writes them back with
    /// the same label prefixes, so a written header can be parsed again. All values except the Guid
    /// are kept as text, so counts are never checked as numbers.
    /// </summary>
    public class Header //Contains all needed header data to be retrieved or written in the csv file header
    {
        private string _FileVersion;
        private Guid _BRANELORGuid;
        private string _VideoFilePath;
        private string _ReportType;
        private string _NumberOfEvents;
        private string _EventNamesList;
        private string _NumberOfTrials;
        
        public string FileVersion
        {
            get
            {
                return _FileVersion;
            }

            set
            {
                _FileVersion = value;
            }
        }

        public Guid BRANELORGuid
        {
            get
            {
                return _BRANELORGuid;
            }

            set
            {
                _BRANELORGuid = value;
            }
        }

        public string VideoFilePath
        {
            get
            {
                return _VideoFilePath;
            }

            set
            {
                _VideoFilePath = value;
            }
        }

        public string ReportType
        {
            get
            {
                return _ReportType;
            }

            set
            {
                _ReportType = value;
            }
        }

        public string NumberOfEvents
        {
            get
            {
                return _NumberOfEvents;
            }

            set
            {
                _NumberOfEvents = value;
            }
        }

        public string EventNamesList
        {
            get
            {
                return _EventNamesList;
            }

            set
            {
                _EventNamesList = value;
            }
        }

        public string NumberOfTrials
        {
            get
            {
                return _NumberOfTrials;
            }

            set
            {
                _NumberOfTrials = value;
            }
        }

        /// <summary>
        /// Tests the line against each known label prefix in turn; prefixes are case sensitive and
        /// must start at the first character. On a match it stores the trimmed text after the first
        /// colon in that field and returns true. Any other line returns false and changes nothing,
        /// including a line that starts with '#' but carries an unknown label.
        /// </summary>
        public bool IsHeaderRow(string fileRow)
        {
            bool itsHeaderRow = true;
            if (fileRow.StartsWith("# File Version"))
            {
                // Split on the first colon only, so a value containing a colon, such as a drive
                // path, is kept whole.
                string[] value = fileRow.Split(new[] { ':' }, 2);
                _FileVersion = value[1].Trim();
            }
            else if (fileRow.StartsWith("# BRANELOR Guid"))
            {
                string[] value = fileRow.Split(new[] { ':' }, 2);
                // A value that is not a Guid leaves the field as Guid.Empty, because TryParse
                // writes Empty on failure; the line still counts as a header row.
                Guid.TryParse(value[1].Trim(), out _BRANELORGuid);
            }
            else if (fileRow.StartsWith("# Video"))
            {
                string[] value = fileRow.Split(new[] { ':' }, 2);
                _VideoFilePath = value[1].Trim();
            }
            else if (fileRow.StartsWith("# Report Type"))
            {
                string[] value = fileRow.Split(new[] { ':' }, 2);
                _ReportType = value[1].Trim();
            }
            else if (fileRow.StartsWith("# Number of Events"))
            {
                string[] value = fileRow.Split(new[] { ':' }, 2);
                _NumberOfEvents = value[1].Trim();
            }
            else if (fileRow.StartsWith("# Event Names"))
            {
                string[] value = fileRow.Split(new[] { ':' }, 2);
                _EventNamesList = value[1].Trim();
            }
            else if (fileRow.StartsWith("# Number of Trials"))
            {
                string[] value = fileRow.Split(new[] { ':' }, 2);
                _NumberOfTrials = value[1].Trim();
            }
            else
            {
                itsHeaderRow = false;
            }

            return itsHeaderRow;
        }

        /// <summary>
        /// Writes the labels in the order IsHeaderRow accepts them, followed by two empty lines
        /// that separate the header from the report rows. A null field comes out as nothing after
        /// its label, since concatenating null gives an empty string.
        /// </summary>
        public string BuildFileHeader()
        {
            StringBuilder fileHeader = new StringBuilder();
            fileHeader.AppendLine("# File Version: " + _FileVersion);
            fileHeader.AppendLine("# BRANELOR Guid: " + _BRANELORGuid.ToString());
            fileHeader.AppendLine("# Video: " + _VideoFilePath);
            fileHeader.AppendLine("# Report Type: " + _ReportType);
            fileHeader.AppendLine("# Number of Events: " + _NumberOfEvents);
            fileHeader.AppendLine("# Event Names: " + _EventNamesList);
            fileHeader.AppendLine("# Number of Trials: " + _NumberOfTrials);
            fileHeader.AppendLine();
            fileHeader.AppendLine();
            return fileHeader.ToString();
        }
    }
    /// <summary>
    /// Holds the state of one loaded report. eventsDS has a single table whose columns are the
    /// matched BRANELOR names plus ID and TrialID, and differentEventsList numbers each distinct
    /// event name from 1. The public query methods read that state, so a load through
    /// GetSmartEventsFromFile or GetEvents must run first.
    /// </summary>
    public class SmartEvents //Processes the csv file to get all events in it
    {
        #region Constants
        const char CSV_SEPARATOR_CHAR = ',';
        const string ONE_DOUBLE_QUOTE = @""""; //"
        #endregion
        #region Private Fields
        private Guid _BRANELORGuid;
        private string _VideoFilePath;
        /// <summary>
        /// Index of the last column-line field when it names the report type, or -1 when there is
        /// none; reportTypeColValue then takes that field from the first event row that has a
        /// non-empty value.
        /// </summary>
        private int reportTypeColIndex = -1;
        private string reportTypeColValue = String.Empty;
        DataSet eventsDS = new DataSet();
        private Dictionary<int, string> differentTrialsList = new Dictionary<int, string>();
        private Dictionary<int, string> differentEventsList = new Dictionary<int, string>();
        /// <summary>
        /// Used to choose the XML mapping when the report gives no File Version, and written as the
        /// File Version of a header built for such a file.
        /// </summary>
        private string DLLVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        #endregion
        #region Public Fields
        /// <summary>
        /// Write-only. GetSmartEventsFromFile refuses to run while this is still Guid.Empty, and
        /// BuildReportHeader copies it into the header it writes.
        /// </summary>
        public Guid BRANELORGuid
        {
            set
            {
                _BRANELORGuid = value;
            }
        }

        public string VideoFilePath
        {
            set
            {
                _VideoFilePath = value;
            }
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Loads ReportColMappings.xml, a relative path and so resolved against the current working
        /// directory, and picks the first Mapping element whose versionNumber attribute equals the
        /// given version as exact text. Each of its Column elements becomes one row per name under
        /// SMARTNamesList. For example, a Column named Trial that lists two report names gives two
        /// rows, both with BRANELORName Trial. Throws when no Mapping carries the version.
        /// </summary>
        private ReportColMappingsDS GetColumnMappings(string DLLVersion)
        {
            ReportColMappingsDS reportColMappingsDS = new ReportColMappingsDS();
            try
            {
                #region Load needed configurations from xml file

                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(@"ReportColMappings.xml");

                XmlNode selectedMapping = null;
                foreach (XmlNode mapping in xmlDocument.DocumentElement.SelectNodes("Mapping"))
                {
                    XmlAttribute versionNumber = mapping.Attributes == null ? null : mapping.Attributes["versionNumber"];
                    if (versionNumber != null && versionNumber.Value == DLLVersion)
                    {
                        selectedMapping = mapping;
                        break;
                    }
                }

                if (selectedMapping == null)
                {
                    throw new Exception("There is not configuration mapping for the specified DLL Version");
                }

                // Each Column element needs all five child elements, since SelectSingleNode
                // returns null for a missing one and reading its InnerText then throws.
                foreach (XmlNode eventsCol in selectedMapping.SelectNodes("Column"))
                {
                    string BRANELORName = eventsCol.SelectSingleNode("BRANELORName").InnerText;
                    string colDataType = eventsCol.SelectSingleNode("ColumnDataType").InnerText;
                    // bool.TrueString is "True", so these flags are set only by that exact text;
                    // "true" in lower case counts as false.
                    bool toGetID = eventsCol.SelectSingleNode("ToGetID").InnerText == bool.TrueString;
                    bool toGetResults = eventsCol.SelectSingleNode("ToGetResults").InnerText == bool.TrueString;
                    bool toConvertToMSecs = eventsCol.SelectSingleNode("ToConvertToMSecs").InnerText == bool.TrueString;

                    #region Add one row for each mapping
                    // One row per alternative report name, all sharing the same BRANELOR name and
                    // flags, so several source spellings can map to one target column.
                    foreach (XmlNode item in eventsCol.SelectNodes("SMARTNamesList/*"))
                    {
                        ReportColMappingsDS.ColumnMappingsRow colMappingsRow = reportColMappingsDS.ColumnMappings.NewColumnMappingsRow();
                        colMappingsRow.BRANELORName = BRANELORName;
                        colMappingsRow.SMARTName = item.InnerText;
                        colMappingsRow.ColumnDataType = colDataType;
                        colMappingsRow.ToGetID = toGetID;
                        colMappingsRow.ToGetResults = toGetResults;
                        colMappingsRow.ToConvertToMSecs = toConvertToMSecs;
                        reportColMappingsDS.ColumnMappings.AddColumnMappingsRow(colMappingsRow);
                    }
                    #endregion
                }
                #endregion
            }
            catch
            {
                throw;
            }
            return reportColMappingsDS;
        }
        /// <summary>
        /// Reads the column line and, for each BRANELOR name, stores the index of the first field
        /// containing any of its report names. It returns how many names matched, which the callers
        /// compare with GetNumberOfBRANELORNames. Matching is a case-sensitive substring test, so a
        /// report name Time would also match a field StartTime. Only the mapping row that matched
        /// gets the index, and the group's other rows keep theirs. Example: fields Trial, Event,
        /// Start, Duration with the groups Trial and Event returns 2.
        /// </summary>
        private int GetEventColumnsIndexes(string fileRow, ReportColMappingsDS colMappingsDS)
        {
            int mappedColumnsCount = 0;
            try
            {
                string[] fieldsList = ParseFileRow(fileRow);

                var columnMappingsGroupedByBRANELORName = colMappingsDS.ColumnMappings.Select(a => a.BRANELORName).Distinct();

                foreach (string BRANELORName in columnMappingsGroupedByBRANELORName)
                {
                        var columnMappingsSpecificByBRANELORName = colMappingsDS.ColumnMappings.Where(b => b.BRANELORName == BRANELORName).ToList();

                        int mappedListIndex = 0;
                        bool columnIndexFound = false;

                        // Scans the fields left to right and stops at the first field matched by
                        // any name of this group, so each BRANELOR name maps to at most one column
                        // and counts at most once.
                        while (!columnIndexFound && mappedListIndex < fieldsList.Length)
                        {
                            foreach (ReportColMappingsDS.ColumnMappingsRow item in columnMappingsSpecificByBRANELORName)
                            {
                                columnIndexFound = fieldsList[mappedListIndex].Contains(item.SMARTName);
                                if (columnIndexFound)
                                {
                                    item.ReportColumnIndex = mappedListIndex;
                                    mappedColumnsCount++;
                                    break;
                                }
                            }
                            mappedListIndex++;
                        }
                }
                
                // The report type is recognised only when the last field contains "Report Type";
                // otherwise reportTypeColIndex keeps its value.
                int lastFieldIndex = fieldsList.Length - 1;
                if (fieldsList[lastFieldIndex].Contains("Report Type"))
                {
                    reportTypeColIndex = lastFieldIndex;
                }
            }
            catch
            {
                throw;
            }
            return mappedColumnsCount;
        }
        /// <summary>
        /// The extension test compares exact text, so "report.CSV" is rejected.
        /// </summary>
        public bool ValidateFile(string reportPath)
        {
            return ValidateFileExists(reportPath) && ValidateFileName(reportPath);
        }
        /// <summary>
        /// Takes the last four characters only when the path is longer than four, so a bare ".csv"
        /// fails. Example: "C:\a.csv" gives ".csv" and passes.
        /// </summary>
        private bool ValidateFileName(string filePath)
        {
            string fileExtension = string.Empty;

            if (filePath.Trim() != string.Empty)                                        //Não esta vazia
            {
                int length = filePath.Length;
                if (length > 4) //4 é o tamanho da extensao .csv
                {
                    fileExtension = filePath.Substring(length - 4, 4);
                }
            }

            return fileExtension == ".csv"; //Verifica se sao os ultimos 4 caracteres
        }

        private bool ValidateFileExists(string filePath)
        {
            return File.Exists(filePath);
        }

        /// <summary>
        /// Builds the single events table from the mapping rows that received a column index. Each
        /// column is typed int for "Int" and string otherwise, and ID and TrialID come last.
        /// Columns are named after the BRANELOR name, which AddEventToDS, VerifyNewTrialRow and the
        /// query methods use to address values. The query methods also need columns named Trial,
        /// StartTime and Duration.
        /// </summary>
        private void CreateEventsDS(ReportColMappingsDS colMappingsDS)
        {
            try
            {
                DataTable eventsTable = new DataTable();
                var columnMappingsNotNullByIndex = colMappingsDS.ColumnMappings.Where(a => a.ReportColumnIndex >= 0).ToList();

                foreach (ReportColMappingsDS.ColumnMappingsRow colInfo in columnMappingsNotNullByIndex)
                {
                    switch (colInfo.ColumnDataType)
                    {
                        case "Int":
                            eventsTable.Columns.Add(new DataColumn(colInfo.BRANELORName, typeof(int)));
                            break;
                        default:
                            eventsTable.Columns.Add(new DataColumn(colInfo.BRANELORName, typeof(string)));
                            break;
                    }
                }
                eventsTable.Columns.Add(new DataColumn("ID", typeof(int)));
                eventsTable.Columns.Add(new DataColumn("TrialID", typeof(int)));

                eventsDS.Tables.Add(eventsTable);
            }
            catch
            {
                throw;
            }

        }

        /// <summary>
        /// Leaves the value alone when it already has the current culture's decimal separator.
        /// Otherwise it replaces every comma, or failing that every dot, or failing that every
        /// apostrophe, with that separator. Example under a culture whose separator is ',': "1.5"
        /// becomes "1,5", and "1,5" is kept.
        /// </summary>
        private string ReplaceDecimalSeparator(string fieldValue)
        {
            string decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            if (fieldValue.IndexOf(decimalSeparator) < 0)
            {
                if (fieldValue.IndexOf(",") >= 0)
                    fieldValue = fieldValue.Replace(",", decimalSeparator);
                else if (fieldValue.IndexOf(".") >= 0)
                    fieldValue = fieldValue.Replace(".", decimalSeparator);
                else if (fieldValue.IndexOf("'") >= 0)
                    fieldValue = fieldValue.Replace("'", decimalSeparator);
            }

            return fieldValue;
        }
        /// <summary>
        /// Reads the text as seconds in the current culture, multiplies by 1000 and converts to
        /// int, which rounds to the nearest value with halves going to the even number. Example:
        /// "2.5" gives "2500". Text that cannot be parsed, or a result beyond the int range,
        /// throws.
        /// </summary>
        private string ConvertToMiliseconds(string fieldValueInSeconds)
        {
            try
            {
                fieldValueInSeconds = ReplaceDecimalSeparator(fieldValueInSeconds);
                int fieldValueInMilisec = Convert.ToInt32(Convert.ToDouble(fieldValueInSeconds) * 1000);

                return fieldValueInMilisec.ToString();
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Because SMART reports don't have a column with the TrialID, we check if in this row there are do the needed have information, if not generates a new Trial
        /// </summary>
        /// <param name="fieldsList">The value list of the current row</param>
        private int VerifyNewTrialRow(string[] fieldsList, ReportColMappingsDS colMappingsDS)
        {
            // The first row opens trial 1. Each later row continues from the TrialID of the row
            // stored last, judged by the first mapping flagged ToGetResults; First throws when
            // there is none. For an "Int" column a new trial starts when the value drops below the
            // last one, so times 1000, 2500, 300 give trials 1, 1, 2. For other types any change
            // of text starts one. Trials are numbered consecutively and never revisited.
            int trialID = 1;
            bool newTrialNeeded = true;

            try
            {
                // This must run before the new row is added, so the last row in the table is the
                // previous event.
                int trialIDArrayIndex = eventsDS.Tables[0].Rows.Count;
                if (trialIDArrayIndex > 0)
                {
                    trialID = Convert.ToInt32(eventsDS.Tables[0].Rows[trialIDArrayIndex - 1]["TrialID"]);

                    var columnMappingsSpecificByResults = colMappingsDS.ColumnMappings.Where(a => a.ToGetResults).First();
                    string lastTrialTime = eventsDS.Tables[0].Rows[trialIDArrayIndex - 1][columnMappingsSpecificByResults.BRANELORName].ToString();
                    string trialTime = fieldsList[columnMappingsSpecificByResults.ReportColumnIndex];

                    // The current value is converted the same way AddEventToDS stores it, so both
                    // values compare in the same unit.
                    if (columnMappingsSpecificByResults.ToConvertToMSecs)
                    {
                        trialTime = ConvertToMiliseconds(trialTime);
                    }

                    switch (columnMappingsSpecificByResults.ColumnDataType)
                    {
                        case "Int":
                            newTrialNeeded = int.Parse(trialTime) < int.Parse(lastTrialTime);
                            break;
                        default:
                            newTrialNeeded = trialTime != lastTrialTime;
                            break;
                    }

                    if (newTrialNeeded)
                    {
                        trialID++;
                    }
                }
            }
            catch
            {
                throw;
            }
            return trialID;
        }
        /// <summary>
        /// Only the first event row with a non-empty value sets the report type; later rows are
        /// ignored.
        /// </summary>
        private void GetReportType(string[] fieldsList)
        {
            if (reportTypeColIndex != -1 && reportTypeColValue == String.Empty)
                reportTypeColValue = fieldsList[reportTypeColIndex];
        }
        /// <summary>
        /// Splits the row, picks its trial before adding it, copies each matched field into its
        /// BRANELOR column and appends the row. A ToGetID field is stored as text and also numbered
        /// through GetEventID; ToGetID takes precedence over ToConvertToMSecs when both are set.
        /// Text assigned to an "Int" column is converted by DataRow, and text that is not a number
        /// throws.
        /// </summary>
        private void AddEventToDS(string fileRow, ReportColMappingsDS colMappingsDS)
        {
            try
            {
                string[] fieldsList = ParseFileRow(fileRow);
                int trialID = VerifyNewTrialRow(fieldsList, colMappingsDS);

                List<ReportColMappingsDS.ColumnMappingsRow> columnMappingsList = colMappingsDS.ColumnMappings.Where(b => b.ReportColumnIndex >= 0).ToList();

                DataRow eventRow = eventsDS.Tables[0].NewRow();
                foreach (ReportColMappingsDS.ColumnMappingsRow item in columnMappingsList)
                {
                    if (item.ToGetID)
                    {
                        string field = fieldsList[item.ReportColumnIndex];
                        eventRow[item.BRANELORName] = field;
                        eventRow["ID"] = GetEventID(field);
                    }
                    else if(item.ToConvertToMSecs)
                    {
                        eventRow[item.BRANELORName] = ConvertToMiliseconds(fieldsList[item.ReportColumnIndex]);
                    }
                    else
                    {
                        eventRow[item.BRANELORName] = fieldsList[item.ReportColumnIndex];
                    }
                }

                eventRow["TrialID"] = trialID;

                eventsDS.Tables[0].Rows.Add(eventRow);

                GetReportType(fieldsList);
            }
            catch
            {
                throw;
            }

        }
        /// <summary>
        /// The number of matches GetEventColumnsIndexes must reach for a column line to be
        /// accepted.
        /// </summary>
        private int GetNumberOfBRANELORNames(ReportColMappingsDS colMappingsDS)
        {
            var columnMappingsGroupedByBRANELORName = colMappingsDS.ColumnMappings.Select(a => a.BRANELORName).Distinct().ToList();

            return columnMappingsGroupedByBRANELORName.Count();
        }

        /// <summary>
        /// Finds the name by a linear, case-sensitive scan of the values. A missing name yields key
        /// 0 from FirstOrDefault, and because keys start at 1, 0 means the name is new. A new name
        /// gets Count + 1, so IDs run 1, 2, 3 in order of first appearance; nothing is ever
        /// removed, so keys stay unique.
        /// </summary>
        private int GetEventID(string eventName)
        {
            int eventID = differentEventsList.FirstOrDefault(x => x.Value == eventName).Key;
            if (eventID == 0)
            {
                eventID = differentEventsList.Count() + 1;
                differentEventsList.Add(eventID, eventName);
            }
            return eventID;
        }
        /// <summary>
        /// Splits the trimmed row on every comma, then joins pieces back while a field that opened
        /// with a double quote has not yet closed with one, so a quoted value can hold commas. Each
        /// piece is trimmed and every double quote is removed from the finished field. Example:
        /// a,"b, c",d gives a / b,c / d, losing the space after the inner comma. A quoted field
        /// that never closes is not stored.
        /// </summary>
        private string[] ParseFileRow(string fileRow)
        {
            int fieldSeparatorCharIndex = -1;
            bool isTwoColumnsTogether = false;
            string fieldValue = String.Empty;
            string[] eventsList = new string[0];

            try
            {
                foreach (string field in fileRow.Trim().Split(CSV_SEPARATOR_CHAR))
                {
                    if (isTwoColumnsTogether)
                    {
                        fieldValue += (CSV_SEPARATOR_CHAR + field.Trim());
                    }
                    else
                    {
                        fieldValue = field.Trim();
                    }

                    // A field stays open only when it starts with a quote and does not end with
                    // one; a lone quote counts as closed and is stored as an empty string.
                    isTwoColumnsTogether = fieldValue != string.Empty && fieldValue.First().ToString() == ONE_DOUBLE_QUOTE ? (fieldValue.Last().ToString() != ONE_DOUBLE_QUOTE) : false;

                    if (!isTwoColumnsTogether)
                    {
                        fieldSeparatorCharIndex = fieldSeparatorCharIndex + 1;
                        Array.Resize(ref eventsList, fieldSeparatorCharIndex + 1);
                        eventsList[fieldSeparatorCharIndex] = fieldValue.Replace(ONE_DOUBLE_QUOTE, string.Empty);
                    }
                }
            }
            catch
            {
                throw;
            }
            return eventsList;
        }

        /// <summary>
        /// Removes one pair of quotes only when they wrap the whole line, as in "a,b" giving a,b. A
        /// line quoted at one end only, or not quoted, is returned unchanged.
        /// </summary>
        private string ReplaceSpecialCharsInLine(string fileLineRead)
        {
            string fileLine = fileLineRead;
            if (fileLineRead != string.Empty)
            {
                if (fileLineRead.First().ToString() == ONE_DOUBLE_QUOTE)
                {
                    if (fileLineRead.Last().ToString() == ONE_DOUBLE_QUOTE)
                    {
                        fileLineRead = fileLineRead.Substring(1, fileLineRead.Length - 2);
                        fileLine = fileLineRead;
                    }
                }
            }
            return fileLine;
        }

        /// <summary>
        /// Reads the file in UTF-8, one line at a time. Lines that IsHeaderRow accepts, up to the
        /// column line, fill the header, and the first other non-empty line is the column line. Its
        /// mapping version is the header's File Version when any header line was seen, else the
        /// assembly version, so header lines must include File Version to select a mapping. Every
        /// later non-empty line is stored as an event, even one that looks like a header line.
        /// </summary>
        private void ProcessReportFile(string reportPath)
        {
            // Each report is read on its own: the events, names and report type of a file read
            // before are dropped, so trials and events are those of this file only.
            eventsDS = new DataSet();
            differentEventsList.Clear();
            reportTypeColIndex = -1;
            reportTypeColValue = String.Empty;
            try
            {
                Header fileHeader = new Header();
                ReportColMappingsDS colMappingsDS = new ReportColMappingsDS();
                string dllVersion = DLLVersion;
                bool headerFound = false;
                bool eventColumnsSuccessfulMapped = false;
                // File.ReadLines keeps the file open until the loop ends, and WriteReportHeader
                // runs only after it, so the file is not rewritten while it is still being read.
                foreach (string lineRead in File.ReadLines(reportPath, Encoding.UTF8))
                {
                    // A row wrapped whole in quotes is unwrapped first, so header lines quoted
                    // this way still match their prefixes.
                    string fileLine = ReplaceSpecialCharsInLine(lineRead);

                    if (fileLine != string.Empty)
                    {
                        if (!eventColumnsSuccessfulMapped)
                        {
                            if (fileHeader.IsHeaderRow(fileLine))
                            {
                                headerFound = true;
                            }
                            else
                            {
                                if (headerFound)
                                {
                                    dllVersion = fileHeader.FileVersion;
                                }
                                // The mappings are loaded only when the column line is reached, so
                                // a File Version read from the header lines above can select them.
                                colMappingsDS = GetColumnMappings(dllVersion);
                                int eventColumnsCount = GetEventColumnsIndexes(fileLine, colMappingsDS);
                                // Every distinct BRANELOR name in the mapping must match a column,
                                // otherwise the report is rejected before any event row is read.
                                if (eventColumnsCount != GetNumberOfBRANELORNames(colMappingsDS))
                                {
                                    throw new Exception("Missing needed columns in the Smart Report");
                                }
                                eventColumnsSuccessfulMapped = true;
                            }
                        }
                        else
                        {
                            // The table is created on the first event line, once the column
                            // indexes are known, because its columns come from the matched
                            // mappings.
                            if (eventsDS.Tables.Count == 0)
                            {
                                CreateEventsDS(colMappingsDS);
                            }

                            AddEventToDS(fileLine, colMappingsDS);
                        }
                    }
                }
                // Only a file without header lines gets one. Its File Version is the assembly
                // version that chose the mapping, so a later read selects the same mapping.
                if (!headerFound)
                {
                    BuildReportHeader(reportPath, dllVersion, colMappingsDS);
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Fills a Header from the Guid and video path set on this object and from the loaded
        /// state: report type, number and names of events, and number of trials. It then writes the
        /// header to the top of the file and returns it.
        /// </summary>
        private Header BuildReportHeader(string reportPath, string DLLVersion, ReportColMappingsDS allColMappings)
        {
            Header fileHeader = new Header();
            try
            {
                fileHeader.FileVersion = DLLVersion;
                fileHeader.BRANELORGuid = _BRANELORGuid;
                fileHeader.VideoFilePath = _VideoFilePath;
                fileHeader.ReportType = reportTypeColValue;
                fileHeader.NumberOfEvents = GetNumberOfEvents().ToString();
                fileHeader.EventNamesList = GetListOfEventNames();
                fileHeader.NumberOfTrials = GetNumberOfTrials().ToString();
                string headerText = fileHeader.BuildFileHeader();
                WriteReportHeader(reportPath, headerText);
                
            }
            catch
            {
                throw;
            }
            return fileHeader;
        }

        /// <summary>
        /// Reads the whole file into memory, truncates it and writes the header followed by the old
        /// content, so the file is rewritten in place. The read-only flag is cleared first so
        /// FileMode.Truncate can open it, and the finally block sets it again even when writing
        /// fails. The file therefore ends read-only whatever its state before.
        /// </summary>
        private void WriteReportHeader(string reportPath, string headerText)
        {
            try
            {
                ChangeReadOnlyAttribute(reportPath, false);

                StreamReader streamReader = new StreamReader(reportPath, Encoding.UTF8);

                string allFileContent = streamReader.ReadToEnd();
                streamReader.Close();
                streamReader.Dispose();

                // With Encoding.UTF8 the writer starts the file with a byte order mark, and the
                // reader already dropped any earlier one, so one mark precedes the header.
                StreamWriter streamWriter = new StreamWriter(new FileStream(reportPath, FileMode.Truncate), Encoding.UTF8);

                streamWriter.Write(headerText + allFileContent);
                streamWriter.Close();
                streamWriter.Dispose();
            }
            catch
            {
                throw;
            }
            finally
            {
                ChangeReadOnlyAttribute(reportPath, true);
            }
        }

        /// <summary>
        /// Changes only the ReadOnly bit and keeps the other attributes, calling SetAttributes only
        /// when that bit must change.
        /// </summary>
        private void ChangeReadOnlyAttribute(string reportPath, bool setReadOnly)
        {
            FileAttributes attributes = File.GetAttributes(reportPath);
            bool isReadOnly = (attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;

            if (isReadOnly)
            {
                if (!setReadOnly)
                {
                    // remove the readonly attribute
                    File.SetAttributes(reportPath, attributes & ~FileAttributes.ReadOnly);
                }
            }
            else
            {
                if (setReadOnly)
                {
                    // add the readonly attribute
                    File.SetAttributes(reportPath, attributes | FileAttributes.ReadOnly);
                }
            }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Joins the event names with ", " and returns an empty string when none were loaded;
        /// BuildReportHeader writes the result as the Event Names line.
        /// </summary>
        public string GetListOfEventNames()
        {
            string eventNamesList = String.Empty;

            foreach (string eventName in differentEventsList.Values)
            {
                eventNamesList = eventNamesList + (eventNamesList != String.Empty ? ", " : "") + eventName;
            }

            return eventNamesList;
        }

        /// <summary>
        /// Counts distinct event names, not event rows.
        /// </summary>
        public int GetNumberOfEvents()
        {
            return differentEventsList.Count();
        }

        /// <summary>
        /// Counts distinct TrialID values; because trials are numbered consecutively from 1, this
        /// is also the highest TrialID. The events table exists only once an event row has been
        /// loaded.
        /// </summary>
        public int GetNumberOfTrials()
        {
            return eventsDS.Tables[0].AsEnumerable().Select(b => b.Field<int>("TrialID")).Distinct().Count();
        }
        /// <summary>
        /// Returns the Trial text of the rows with the given TrialID; First throws when no row has
        /// that ID.
        /// </summary>
        public string GetTrialName(int trialID)
        {
            return eventsDS.Tables[0].AsEnumerable().Where(b => b.Field<int>("TrialID") == trialID).Select(b => b.Field<string>("Trial")).Distinct().ToList().First();
        }
        /// <summary>
        /// Builds "id - name" pairs such as "1 - A, 2 - B". Distinct removes repeated pairs, so a
        /// trial appears once unless its rows carry different Trial text.
        /// </summary>
        public string GetListOfTrialNames()
        {
            var trialNames = eventsDS.Tables[0].AsEnumerable().Select(b => b.Field<int>("TrialID").ToString() + " - " + b.Field<string>("Trial")).Distinct();

            string trialNamesList = String.Empty;

            foreach (string trialName in trialNames)
            {
                trialNamesList = trialNamesList + (trialNamesList != String.Empty ? ", " : "") + trialName;
            }
            return trialNamesList;
        }
        /// <summary>
        /// An unknown ID gives the default pair, so the result is null.
        /// </summary>
        public string GetEventName(int eventID)
        {
            return differentEventsList.FirstOrDefault(x => x.Key == eventID).Value;
        }
        /// <summary>
        /// The distinct event IDs seen in the trial; the list is empty for an unknown trial.
        /// </summary>
        public List<int> GetEventsByTrial(int trialID)
        {
            List<int> eventsByTrial = eventsDS.Tables[0].AsEnumerable().Where(a => a.Field<int>("TrialID") == trialID).Select(a => a.Field<int>("ID")).Distinct().ToList();
            return eventsByTrial;
        }
        /// <summary>
        /// Makes one Marker for each row that matches both trial and event, in table order.
        /// StartTime and Duration are read as int, so their mappings must have ColumnDataType
        /// "Int".
        /// </summary>
        public List<Marker> GetEventMarkersByID(int trialID, int eventID)
        {
            List<Marker> listOfMarkers = new List<Marker>();
            List<DataRow> markersList = eventsDS.Tables[0].AsEnumerable().Where(a => a.Field<int>("TrialID") == trialID && a.Field<int>("ID") == eventID).ToList();

            for (int i = 0; i < markersList.Count(); i++)
            {
                Marker newMarker = new Marker();
                newMarker.StartTime = markersList[i].Field<int>("StartTime");
                newMarker.Duration = markersList[i].Field<int>("Duration");
                listOfMarkers.Add(newMarker);
            }
            return listOfMarkers;
        }
        /// <summary>
        /// The Guid is required first because a header written for a file that has none carries it.
        /// The path must then exist and end in ".csv" before the file is read.
        /// </summary>
        public void GetSmartEventsFromFile(string reportPath)
        {
            if (_BRANELORGuid == Guid.Empty)
            {
                throw new Exception("The Guid must be informed before try to process the Smart Report file");
            }
            if (!ValidateFile(reportPath))
            {
                throw new Exception("File does not exist or it is not a .csv: " + reportPath);
            }
            try
            {
                ProcessReportFile(reportPath);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Reads the whole file, drops blank and whitespace-only lines, and keeps the leading lines
        /// that start with fieldToSearch; the default "#" takes the full header block. Each kept
        /// line is passed to IsHeaderRow, which ignores unknown labels. When no leading line
        /// matches, the file is treated as having no header, and GetEvents loads it and writes one,
        /// which is returned. GetEvents passes "# File Version", which matches only when that label
        /// is on the first line, as BuildFileHeader writes it.
        /// </summary>
        public Header GetFileHeader(string reportPath, string fieldToSearch = "#")
        {
            Header fileHeader = new Header();

            var x = File.ReadAllLines(reportPath, Encoding.UTF8)
               .Where(line => !string.IsNullOrEmpty(line.Trim()))
               .TakeWhile(item => item.StartsWith(fieldToSearch));
            if (x.Any())
            {
                foreach (string fileLineRead in x)
                {
                    string fileLine = ReplaceSpecialCharsInLine(fileLineRead);
                    fileHeader.IsHeaderRow(fileLine);
                }
            }
            else
            {
                GetEvents(reportPath, out fileHeader, true);
            }

            return fileHeader;
        }
        /// <summary>
        /// Drops blank lines, skips the leading lines that start with '#', takes the next line as
        /// the column line and stores the rest as events. The mapping version comes from the File
        /// Version header unless writeFileHeader is set. With writeFileHeader a header is built,
        /// written to the file and returned; otherwise fileHeader is a new, empty Header. Throws
        /// when nothing follows the header lines.
        /// </summary>
        public void GetEvents(string reportPath, out Header fileHeader, bool writeFileHeader = false)
        {
            var eventsRows = File.ReadAllLines(reportPath, Encoding.UTF8)
              .Where(line => !string.IsNullOrEmpty(line.Trim()))
              .SkipWhile(item => item.StartsWith("#"));
            bool eventColumnsFound = false;
            if (eventsRows.Any())
            {
                string dllVersion = String.Empty;
                if (!writeFileHeader)
                {
                    dllVersion = GetFileHeader(reportPath, "# File Version").FileVersion;
                }
                // An empty version, always the case when writeFileHeader is set, falls back to the
                // assembly version.
                if (dllVersion == String.Empty)
                {
                    dllVersion = DLLVersion;
                }
                var colMappingsDS = new ReportColMappingsDS();
                foreach (string fileLineRead in eventsRows)
                {
                    string fileLine = ReplaceSpecialCharsInLine(fileLineRead);
                    if (!eventColumnsFound)
                    {
                        colMappingsDS = GetColumnMappings(dllVersion);
                        int eventColumnsCount = GetEventColumnsIndexes(fileLine, colMappingsDS);
                        if (eventColumnsCount != GetNumberOfBRANELORNames(colMappingsDS))
                        {
                            throw new Exception("Missing needed columns in the Smart Report");
                        }
                        eventColumnsFound = true;
                    }
                    else
                    {
                        if (eventsDS.Tables.Count == 0)
                        {
                            CreateEventsDS(colMappingsDS);
                        }
                        AddEventToDS(fileLine, colMappingsDS);
                    }
                }
                if (writeFileHeader)
                {
                    fileHeader = BuildReportHeader(reportPath, dllVersion, colMappingsDS);
                }
                else
                {
                    fileHeader = new Header();
                }
            }
            else
            {
                throw new Exception("The Smart Report is empty");
            }

        }
        /// <summary>
        /// Sets the loaded table and the event names to null, so methods that read them cannot be
        /// used afterwards.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path does any work, releasing managed references; a derived class can
        /// override this to add its own cleanup.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                eventsDS = null;
                differentEventsList = null;
            }

        }
        #endregion
    }
}

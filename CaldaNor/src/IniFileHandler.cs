#region namespaces

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

#endregion

// https://stackoverflow.com/questions/217902/reading-writing-an-ini-file
// https://stackoverflow.com/questions/3741897/reading-ini-file-in-c-sharp
// https://stackoverflow.com/questions/14519781/extract-key-value-pairs-from-ini-file-with-c-sharp-regex

namespace CaldaNor
{
    public partial class IniFileHandler
    {
        /// <summary>
        /// Gets or sets if the saved file should have an empty line after a Seciton
        /// </summary>
        public bool WriteWithEmptyLineAfterSection { get; set; } = true;

        /// <summary>
        /// Gets the current filename
        /// </summary>
        public string CurrentFileName { get; private set; }

        /// <summary>
        /// The encoding the content was read with. Save(fileName) passes it on.
        /// </summary>
        public Encoding CurrentEncoding { get; private set; }

        /// <summary>
        /// Applies to section names only; keys inside a section are always compared
        /// case-insensitively.
        /// </summary>
        public bool IsSectionNameCaseSensitive { get; private set; }

        /// <summary>
        /// Either form reads back the same, because the key is trimmed and blanks after '=' are
        /// skipped when loading.
        /// </summary>
        public bool WriteWithBlanks { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="IniFileHandler"/> class.
        /// </summary>
        /// <param name="caseSensitive">Activate the Case-Sensitivity of section/key names</param>
        public IniFileHandler(bool caseSensitive = false)
            : this(Encoding.UTF8, caseSensitive)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IniFileHandler"/> class.
        /// </summary>
        /// <param name="caseSensitive">Activate the Case-Sensitivity of section/key names</param>
        public IniFileHandler(Encoding encoding, bool caseSensitive = false)
            : this(string.Empty, encoding, caseSensitive)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="IniFileHandler"/> class.
        /// </summary>
        /// <param name="caseSensitive">Activate the Case-Sensitivity of section/key names</param>
        public IniFileHandler(string fileName, bool caseSensitive = false)
            : this(fileName, Encoding.UTF8, caseSensitive)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="IniFileHandler"/> class.
        /// </summary>
        /// <param name="caseSensitive">Activate the Case-Sensitivity of section/key names</param>
        public IniFileHandler(string fileName, Encoding encoding, bool caseSensitive = false)
            : this((File.Exists(fileName) ? new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None) : null), encoding, caseSensitive)
        {
            // Kept even when the file does not exist, so Save() later creates it. An empty name
            // leaves Save() without a target.
            this.CurrentFileName = fileName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IniFileHandler"/> class.
        /// </summary>
        /// <param name="stream">Stream, its cannot read (SeekBackward)</param>
        /// <param name="caseSensitive">Activate the Case-Sensitivity of section/key names</param>
        public IniFileHandler(Stream stream, bool caseSensitive = false)
            : this(stream, Encoding.UTF8, caseSensitive)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="IniFileHandler"/> class.
        /// </summary>
        /// <param name="stream">Stream, its cannot read (SeekBackward)</param>
        /// <param name="caseSensitive">Activate the Case-Sensitivity of section/key names</param>
        private IniFileHandler(Stream stream, Encoding encoding, bool caseSensitive = false)
        {
            this.CurrentEncoding = encoding;
            this.IsSectionNameCaseSensitive = caseSensitive;

            // Both maps use the same comparer, so a name resolves the same way whether its section
            // is loaded or pending.
            this.data = new Dictionary<string, IniFileSection>(caseSensitive ? StringComparer.InvariantCulture : StringComparer.InvariantCultureIgnoreCase);
            this.tmp_data = new Dictionary<string, IniFileSection>(caseSensitive ? StringComparer.InvariantCulture : StringComparer.InvariantCultureIgnoreCase);
            Load(stream, encoding);
        }

        /// <summary>
        /// Internal value for sections
        /// Format Format: Section{no_case} -> {no_case}Key{no_case} -> [hierarchie, value]
        /// </summary>
        private readonly Dictionary<string, IniFileSection> data;
        /// <summary>
        /// Holds sections handed out by the indexer for names not in data. They stay out of
        /// SectionNames, HasSection and Save until a value is set on them, which moves them into
        /// data.
        /// </summary>
        private readonly Dictionary<string, IniFileSection> tmp_data;

        /// <summary>
        /// Called on every set. Only the first call for a pending section finds it here; later
        /// calls, and calls for loaded sections, do nothing.
        /// </summary>
        internal void AddSectionToList(IniFileSection section)
        {
            bool del = this.tmp_data.ContainsKey(section.SectionName);

            if (del)
            {
                this.data.Add(section.SectionName, section);

                this.tmp_data.Remove(section.SectionName);
            }
        }

        /// <summary>
        /// Gets the section with the specific section name (See IniFileHandler.IsSectionNameCaseSensitive)
        /// </summary>
        public IniFileSection this[string section]
        {
            get
            {
                // Never returns null. An unknown name yields a pending section, the same instance
                // on each call, so merely reading a missing section changes nothing that is saved.
                if (!this.data.ContainsKey(section))
                {
                    if (!this.tmp_data.ContainsKey(section))
                    {
                        this.tmp_data.Add(section, new IniFileSection(section, this));
                    }

                    return this.tmp_data[section];
                }

                return this.data[section];
            }
        }

        /// <summary>
        /// Adds a new section with the specific name, if not existing
        /// </summary>
        /// <param name="section">section name</param>
        /// <returns>section object instance</returns>
        public IniFileSection AddSection(string section)
        {
            // Returns an existing section unchanged, so repeated calls are harmless.
            if (!this.data.ContainsKey(section))
            {
                this.data.Add(section, this.tmp_data.ContainsKey(section) ? this.tmp_data[section] : new IniFileSection(section, this));
                this.tmp_data.Remove(section);
            }

            return this.data[section];
        }

        /// <summary>
        /// Gets all section names in the current instance
        /// </summary>
        public string[] SectionNames
        {
            get { return data.Keys.ToArray(); }
        }

        /// <summary>
        /// gets if the named section exists
        /// </summary>
        /// <returns>true if existing</returns>
        public bool HasSection(string section)
        {
            return data.ContainsKey(section);
        }

        /// <summary>
        /// Saves to the CurrentFileName
        /// </summary>
        public void Save()
        {
            if (!string.IsNullOrEmpty(this.CurrentFileName))
            {
                // https://github.com/NuGet/NuGet.Client/issues/10
                // https://stackoverflow.com/a/20254132
                this.Save(this.CurrentFileName);
            }
            else
            {
                // A handler built from a stream, or with an empty file name, has no target to save
                // to.
                throw new FileNotFoundException("Filename is null or empty");
            }
        }

        /// <summary>
        /// Saves to the given filename
        /// </summary>
        /// <param name="fileName">should not be null or empty</param>
        public void Save(string fileName)
        {
            this.Save(fileName, this.CurrentEncoding);
        }

        public void Save(string fileName, System.Text.Encoding encoding)
        {
            // GetDirectoryName gives an empty string for a bare file name, which means the working
            // directory. CreateDirectory does nothing for a folder that already exists.
            string directory = Path.GetDirectoryName(fileName);

            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // FileMode.Create truncates an existing file, so the whole content is rewritten from
            // data.
            using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                this.Save(stream, encoding);
            }
        }

        /// <summary>
        /// Save to the stream
        /// </summary>
        public void Save(Stream stream)
        {
            this.Save(stream, Encoding.UTF8);
        }

        public void Save(Stream stream, Encoding encoding)
        {
            // Stream.Null is refused like null, since nothing written to it would be kept.
            if (stream == null || stream == Stream.Null)
            {
                throw new ArgumentNullException("stream");
            }

            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }

            // Disposing the writer also closes the stream passed in, so the caller cannot use it
            // after Save.
            using (var streamWriter = new StreamWriter(stream, encoding is UTF8Encoding ? new UTF8Encoding(false) : encoding))
            {
                bool first = true;

                foreach (KeyValuePair<string, IniFileSection> section in this.data)
                {
                    // The unnamed section, holding keys that came before any header, is written
                    // without a header line. If another section precedes it in the output, its
                    // keys read back under that section.
                    if (!string.IsNullOrEmpty(section.Key))
                    {
                        // A blank line goes only between headers, never before the first one.
                        if (!first)
                        {
                            if (this.WriteWithEmptyLineAfterSection)
                            {
                                streamWriter.WriteLine();
                            }
                        }

                        first = false;
                        streamWriter.WriteLine("[{0}]", section.Key);
                    }

                    foreach (KeyValuePair<string, IniFileKeyValue> pair in section.Value)
                    {
                        // Only Value is written, not Hierarchy, so '#' lines do not survive a save
                        // and load.
                        if (!string.IsNullOrEmpty(pair.Key) && pair.Value != null)
                        {
                            if (this.WriteWithBlanks)
                            {
                                streamWriter.WriteLine("{0} = {1}", pair.Key, pair.Value.Value);
                            }
                            else
                            {
                                streamWriter.WriteLine("{0}={1}", pair.Key, pair.Value.Value);
                            }
                        }
                    }
                }

                streamWriter.Flush();
            }
        }

        #region private code section

        /// <summary>
        /// Removes empty lines and comment-lines completely from the given string
        /// </summary>
        private readonly Regex regRemoveEmptyAndCommentLines = new Regex(@"(\s*;.*\r?\n)+|\r?\n(\s*\r?\n)*", RegexOptions.Compiled | RegexOptions.Multiline);

        private readonly Regex regParseIniData = new Regex(@"
                (?<IsSection>
                    ^\s*\[(?<SectionName>[^\]]+)?\]\s*$
                )
                |
                (?<IsKeyValue>
                    ^\s*(?<Key>[^=]+)\s*=\s*(?<Value>.*)$
                )
                |
                (?<IsHierarchy>
                    ^\s*\#(?<HierarchyName>.*)$
                )", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);

        /// <summary>
        /// Loads from the stream
        /// </summary>
        /// <param name="stream">must have a reader</param>
        /// <param name="encoding">encoding to use with the stream</param>
        private void Load(Stream stream, Encoding encoding)
        {
            // A null or empty stream, or a null encoding, leaves the handler empty.
            if (stream != null && stream != Stream.Null)
            {
                if (encoding != null)
                {
                    // Keys before the first header belong to the section whose name is the empty
                    // string.
                    string currentSection = string.Empty;

                    // read all and remove blanks and comments
                    string content;

                    // The reader lets a byte-order mark override the given encoding. Disposing it
                    // closes the stream, which releases the exclusive lock taken by the file-name
                    // constructor.
                    using (var sr = new StreamReader(stream, encoding))
                    {
                        content = sr.ReadToEnd();
                    }

                    // Each run of comment lines, or of line breaks with blank lines between them,
                    // becomes a single "\n", so all line breaks end up as '\n'. A ';' starts a
                    // comment wherever it stands, and the rest of that line is dropped, even
                    // inside a value. For example, "a=1\r\n\r\n; c\r\nb=2" becomes "a=1\nb=2". The
                    // split below then drops the empty pieces at the ends.
                    content = this.regRemoveEmptyAndCommentLines.Replace(content, "\n");

                    // split to lines
                    string[] lines = content.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

                    // A '#' line labels the keys after it until the next label or section header.
                    string hierarchy = string.Empty;

                    foreach (string line in lines)
                    {
                        // The alternatives are tried in order, so a '#' line holding '=' becomes a
                        // key starting with '#' rather than a label. "[]" gives the empty section
                        // name. The key runs up to the first '=', and the value is the rest,
                        // including further '=' and trailing blanks. For example, " Path = a=b "
                        // gives key "Path " (trimmed below) and value "a=b ".
                        var match = this.regParseIniData.Match(line);
                        // https://stackoverflow.com/a/31018450
                        if (match.Success)
                        {
                            if (match.Groups["IsSection"].Length > 0)
                            {
                                // A new header clears the label, so it never carries into the next
                                // section.
                                hierarchy = string.Empty;

                                // set to [...] with new section
                                string section = match.Groups["SectionName"].Value;

                                // A repeated header reopens the existing section and merges its
                                // keys. With case-insensitive names, "[A]" and "[a]" also share
                                // one section.
                                if (currentSection != section)
                                {
                                    currentSection = section;

                                    if (!this.data.ContainsKey(section))
                                    {
                                        this.data.Add(section, new IniFileSection(section, this));
                                    }
                                }
                            }
                            else if (match.Groups["IsKeyValue"].Length > 0)
                            {
                                if (!this.data.ContainsKey(currentSection))
                                {
                                    this.data.Add(currentSection, new IniFileSection(currentSection, this));
                                }

                                // Add throws on a key already present in this section, compared
                                // case-insensitively, so such a file makes the constructor throw.
                                this.data[currentSection].Add(match.Groups["Key"].Value.Trim(), new IniFileKeyValue(match.Groups["Value"].Value, hierarchy));
                            }
                            else if (match.Groups["IsHierarchy"].Length > 0)
                            {
                                hierarchy = match.Groups["HierarchyName"].Value.Trim();
                            }
                        }
                    }

                    // handle INCLUDE
                    foreach (KeyValuePair<string, IniFileSection> section in this.data)
                    {
                        IniFileSection sec = section.Value;

                        // A section with the key "*Include" takes the keys it lacks from the
                        // section named by that value. The marker must be spelled exactly so,
                        // because Contains on the key array compares ordinally, unlike the
                        // section's own lookups.
                        if (sec.AllKeys.Contains("*Include"))
                        {
                            string include = sec["*Include"];

                            // An unknown section name adds nothing, but the marker is still
                            // removed below.
                            if (this.data.ContainsKey(include))
                            {
                                IniFileSection incSec = this.data[include];

                                // check for key
                                foreach (string key in incSec.AllKeys)
                                {
                                    if (!sec.HasKey(key))
                                    {
                                        // The entry object is shared with the included section and
                                        // keeps that section's hierarchy label.
                                        sec.Add(key, incSec.GetKeyValue(key));
                                    }
                                    else
                                    {
                                        // For a key present in both sections, a non-empty own
                                        // value wins. An empty own value removes the key instead
                                        // of taking the included one: own "a=" with included "a=5"
                                        // leaves no key a.
                                        IniFileKeyValue own = sec.GetKeyValue(key);
                                        sec.Remove(key);

                                        if (!string.IsNullOrEmpty(own.Value))
                                        {
                                            sec.Add(key, own);
                                        }
                                    }
                                }
                            }

                            // Removed so the marker is not written back on Save.
                            sec.Remove("*Include");
                        }
                    }
                }
            }
        }

        #endregion private code section
    }

    /// <summary>
    /// An entry that cannot change after construction. Hierarchy is the last '#' label before the
    /// key in its section, empty when there was none, and null for values set in code.
    /// </summary>
    public class IniFileKeyValue
    {
        public IniFileKeyValue(string Value, string Hierarchy)
        {
            this.Value = Value;
            this.Hierarchy = Hierarchy;
        }

        /// <summary>
        /// Gets the value
        /// </summary>
        public string Value { get; }

        /// <summary>
        /// Gets the used Hierarchy
        /// </summary>
        public string Hierarchy { get; }

        public override string ToString()
        {
            return Value;
        }
    }

    /// <summary>
    /// Contains all sectional data
    /// </summary>
    public class IniFileSection : IEnumerable<KeyValuePair<string, IniFileKeyValue>>
    {
        private readonly IniFileHandler IniFileHandler;

        /// <summary>
        /// Gets the SectionName
        /// </summary>
        public string SectionName { get; private set; }

        /// <summary>
        /// Keys are case-insensitive regardless of the handler's flag, so "Port" and "port" are one
        /// key.
        /// </summary>
        private readonly Dictionary<string, IniFileKeyValue> data = new Dictionary<string, IniFileKeyValue>(StringComparer.InvariantCultureIgnoreCase);

        public IniFileSection(string sectionName, IniFileHandler iniFileHandler)
        {
            this.SectionName = sectionName;
            this.IniFileHandler = iniFileHandler;
        }

        /// <summary>
        /// Gets the enumerator
        /// </summary>
        public IEnumerator<KeyValuePair<string, IniFileKeyValue>> GetEnumerator()
        {
            return data.GetEnumerator();
        }

        /// <summary>
        /// Gets the enumerator
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Adds the specific key value pair
        /// </summary>
        public void Add(string key, IniFileKeyValue value)
        {
            // Throws ArgumentException if the key exists, whereas the Set methods replace the
            // value.
            data.Add(key, value);
        }

        /// <summary>
        /// Removes the specific key
        /// </summary>
        public void Remove(string key)
        {
            data.Remove(key);
        }

        /// <summary>
        /// gets if the section has a specific key
        /// </summary>
        /// <returns>true if existing</returns>
        public bool HasKey(string key)
        {
            return data.ContainsKey(key);
        }

        /// <summary>
        /// Gets all existing keys
        /// </summary>
        public string[] AllKeys
        {
            get { return data.Keys.ToArray(); }
        }

        /// <summary>
        /// Gets the named value (Default: null)
        /// </summary>
        public string this[string key]
        {
            get
            {
                if (data.TryGetValue(key, out var value))
                {
                    return value.Value;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the IniKeyValue
        /// </summary>
        public IniFileKeyValue GetKeyValue(string key)
        {
            if (data.ContainsKey(key))
            {
                return this.data[key];
            }

            return null;
        }

        #region get/set

        /// <summary>
        /// A retry after the converter rejected the text, swapping the decimal separator. Every '.'
        /// becomes ',' if there is any '.'; otherwise every ',' becomes '.'. The converter parses
        /// with the current culture, so under a culture using ',' the text "1.5" fails first and
        /// "1,5" then gives 1.5. Text with neither character returns defaultValue.
        /// </summary>
        private static object ParseDouble(object defaultValue, TypeConverter converter, string s)
        {
            string str;

            if (s.Contains("."))
            {
                str = s.Replace(".", ",");
            }
            else if (s.Contains(","))
            {
                str = s.Replace(",", ".");
            }
            else
            {
                return defaultValue;
            }

            try
            {
                return converter.ConvertFrom(str);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// to implement GetX functions
        /// </summary>
        /// <param name="key">value key</param>
        /// <param name="defaultValue">default value, if value does not exists</param>
        /// <param name="type">used value type</param>
        /// <returns>object of value type</returns>
        private object GetValueIntern(string key, object defaultValue, Type type)
        {
            // Every failure yields defaultValue: a missing key, a type with no string converter,
            // or text the converter rejects. Only double gets a separator retry, and bool also
            // accepts "1" as true; "0" still gives defaultValue, not false.
            if (data.TryGetValue(key, out var value))
            {
                TypeConverter converter = TypeDescriptor.GetConverter(type);

                if (converter.CanConvertFrom(typeof(string)))
                {
                    try
                    {
                        return converter.ConvertFrom(value.Value);
                    }
                    catch (Exception)
                    {
                        if (type == typeof(double))
                        {
                            return ParseDouble(defaultValue, converter, value.Value);
                        }
                        else if (type == typeof(bool) && value.Value == "1")
                        {
                            return true;
                        }
                    }
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets the custom value (or defaultValue if does not exist)
        /// </summary>
        public T GetValue<T>(string key, T defaultValue)
        {
            return (T)GetValueIntern(key, defaultValue, typeof(T));
        }

        /// <summary>
        /// Gets the string value (or defaultValue if not exists)
        /// </summary>
        public string GetString(string key, string defaultValue)
        {
            return this.GetValue<string>(key, defaultValue);
        }

        /// <summary>
        /// Gets the bool value (or defaultValue if not exists)
        /// </summary>
        public bool GetBool(string key, bool defaultValue)
        {
            return this.GetValue<bool>(key, defaultValue);
        }

        /// <summary>
        /// Gets the bool value (or defaultValue if not exists)
        /// </summary>
        public bool GetBoolean(string key, bool defaultValue)
        {
            return this.GetValue<bool>(key, defaultValue);
        }

        /// <summary>
        /// Gets the byte value (or defaultValue if not exists)
        /// </summary>
        public byte GetByte(string key, byte defaultValue)
        {
            return this.GetValue<byte>(key, defaultValue);
        }

        /// <summary>
        /// Gets the sbyte value (or defaultValue if not exists)
        /// </summary>
        public sbyte GetSByte(string key, sbyte defaultValue)
        {
            return this.GetValue<sbyte>(key, defaultValue);
        }

        /// <summary>
        /// Gets the short (int16) value (or defaultValue if not exists)
        /// </summary>
        public short GetShort(string key, short defaultValue)
        {
            return this.GetValue<short>(key, defaultValue);
        }

        /// <summary>
        /// Gets the ushort (uint16) value (or defaultValue if not exists)
        /// </summary>
        public ushort GetUShort(string key, ushort defaultValue)
        {
            return this.GetValue<ushort>(key, defaultValue);
        }

        /// <summary>
        /// Gets the int (int32) value (or defaultValue if not exists)
        /// </summary>
        public int GetInt(string key, int defaultValue)
        {
            return this.GetValue<int>(key, defaultValue);
        }

        /// <summary>
        /// Gets the uint (uint32) value (or defaultValue if not exists)
        /// </summary>
        public uint GetUInt(string key, uint defaultValue)
        {
            return this.GetValue<uint>(key, defaultValue);
        }

        /// <summary>
        /// Gets the long (int64) value (or defaultValue if not exists)
        /// </summary>
        public long GetLong(string key, long defaultValue)
        {
            return this.GetValue<long>(key, defaultValue);
        }

        /// <summary>
        /// Gets the ulong (uint64) value (or defaultValue if not exists)
        /// </summary>
        public ulong GetULong(string key, ulong defaultValue)
        {
            return this.GetValue<ulong>(key, defaultValue);
        }

        /// <summary>
        /// Gets the double value (or defaultValue if not exists)
        /// </summary>
        public double GetDouble(string key, double defaultValue)
        {
            return this.GetValue<double>(key, defaultValue);
        }

        /// <summary>
        /// Gets the decimal value (or defaultValue if not exists)
        /// </summary>
        public decimal GetDecimal(string key, decimal defaultValue)
        {
            return this.GetValue<decimal>(key, defaultValue);
        }

        /// <summary>
        /// Gets the DateTime value (or defaultValue if not exists)
        /// </summary>
        public DateTime GetDateTime(string key, DateTime defaultValue)
        {
            return this.GetValue<DateTime>(key, defaultValue);
        }

        private void SetValue(string key, object value)
        {
            while (data.ContainsKey(key))
            {
                data.Remove(key);
            }

            // Registers a pending section with the handler on its first set, so it joins
            // SectionNames and gets saved.
            if (IniFileHandler != null)
            {
                IniFileHandler.AddSectionToList(this);
            }

            // value must not be null. ToString formats numbers and dates in the current culture,
            // the same culture GetValue parses with, so values read back reliably only under that
            // culture.
            this.data.Add(key, new IniFileKeyValue(value.ToString(), null));
        }

        /// <summary>
        /// Sets the string value
        /// </summary>
        public void SetString(string key, string value)
        {
            this.SetValue(key, value);
        }

        /// <summary>
        /// Sets the bool value
        /// </summary>
        public void SetBool(string key, bool value)
        {
            this.SetValue(key, value);
        }

        /// <summary>
        /// Sets the byte value
        /// </summary>
        public void SetByte(string key, byte value)
        {
            this.SetValue(key, value);
        }

        /// <summary>
        /// Sets the sbyte value
        /// </summary>
        public void SetsByte(string key, sbyte value)
        {
            this.SetValue(key, value);
        }

        /// <summary>
        /// Sets the short (int16) value
        /// </summary>
        public void SetShort(string key, short value)
        {
            this.SetValue(key, value);
        }

        /// <summary>
        /// Sets the int (int32) value
        /// </summary>
        public void SetInt(string key, int value)
        {
            this.SetValue(key, value);
        }

        /// <summary>
        /// Sets the long (int64) value
        /// </summary>
        public void SetLong(string key, long value)
        {
            this.SetValue(key, value);
        }

        /// <summary>
        /// Sets the ushort (uint16) value
        /// </summary>
        public void SetUShort(string key, ushort value)
        {
            this.SetValue(key, value);
        }

        /// <summary>
        /// Sets the uiny (uint32) value
        /// </summary>
        public void SetUInt(string key, uint value)
        {
            this.SetValue(key, value);
        }

        /// <summary>
        /// Sets the ulong (uint64) value
        /// </summary>
        public void SetULong(string key, ulong value)
        {
            this.SetValue(key, value);
        }

        /// <summary>
        /// Sets the double value
        /// </summary>
        public void SetDouble(string key, double value)
        {
            this.SetValue(key, value);
        }

        /// <summary>
        /// Sets the decimal value
        /// </summary>
        public void SetDecimal(string key, decimal value)
        {
            this.SetValue(key, value);
        }

        /// <summary>
        /// Sets the DateTime value
        /// </summary>
        public void SetDateTime(string key, DateTime value)
        {
            this.SetValue(key, value);
        }

        #endregion get/set
    }
}

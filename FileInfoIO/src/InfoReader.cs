/*
 * Formats the settings of a recorded data file as labelled text lines at a chosen detail level,
 * for display or further parsing. There are three public entry points, one for each file family.
 * Each pairs a stream-settings helper with a file-info helper and joins their flat lines and their
 * grouped blocks into one result. The constructor chosen decides what the stream-settings helper
 * finds: a StreamSettingsPersistent, a list of ready-made lines, or nothing. Every line passes
 * through MakeString, so all output shares the one static separator. Instance fields are only read
 * after construction, so the ReadAll methods can be called in any order and each call builds new
 * lists.
 */
using System;
using System.Collections.Generic;
using Branelor.DataInterface;
using Branelor.DataStream;
using CaldaNor;
using BranelorSDK.Core.Streams;

namespace FileInfoIO
{
    /// <summary>
    /// Turns the settings of a recording file into labelled text lines. Each ReadAll… method
    /// returns a status plus two lists: flat lines, and grouped lines where each inner list is one
    /// block, such as array names or one instrument. The detail level comes from
    /// FileInfoReaderOptions.Information.
    /// </summary>
    public class InfoReader
    {
        /// <summary>
        /// The settings source read by all three Info helpers, set by every constructor. InfoMcd
        /// tests it for null before reading. InfoMsrs and InfoMw read its members directly in each
        /// branch that produces lines.
        /// </summary>
        private readonly SettingsFileInfo info;
        /// <summary>
        /// Only the two-argument StreamSettingsPersistent constructor can make this non-null.
        /// SspMsrs tests it, then reads AllSettings and RecorderDataFileSettings from it.
        /// </summary>
        private readonly StreamSettingsPersistent ssp;
        /// <summary>
        /// Only the list constructor sets this, and only SspMw reads it. The other constructors
        /// leave it at its default null.
        /// </summary>
        private readonly List<string> sspL;
        /// <summary>
        /// Goes between the ": " and the value of every line that MakeString builds, so a reader of
        /// the output can split label from value on this one char. It is public and static, so
        /// changing it affects every InfoReader at once.
        /// </summary>
        public static char sep = '²';

        /// <summary>
        /// For files read with stream settings. The ssp field is what makes SspMsrs produce output;
        /// sspL stays null here.
        /// </summary>
        public InfoReader(SettingsFileInfo info, StreamSettingsPersistent streamSettings)
        {
            this.info = info;
            this.ssp = streamSettings;
        }

        /// <summary>
        /// For the multiwell path. ReadAllMw_C2DInfo copies these ready-made lines, unchanged,
        /// ahead of the file info; ssp stays null.
        /// </summary>
        public InfoReader(SettingsFileInfo info, List<string> lines)
        {
            this.info = info;
            // The list is stored as given. SspMw later copies its items into a new list, so the
            // caller's list is never the one returned.
            this.sspL = lines;
        }

        /// <summary>
        /// Info only. Since ssp is null, SspMsrs returns (null, null) and ReadAllMsrsInfo adds
        /// nothing from stream settings.
        /// </summary>
        public InfoReader(SettingsFileInfo info)
        {
            this.info = info;
            this.ssp = null;
        }

        /// <summary>
        /// Merges the file-info lines with the stream-settings lines, file info first, and always
        /// reports OK. The sub-results are only checked to print a debug line.
        /// </summary>
        public (ResultTuple, (List<string>, List<List<string>>)) ReadAllMsrsInfo(FileInfoReaderOptions pCmdOptions)
        {
            // Debug messages go straight to the console between the caller's own output. They
            // never change the returned lines or status.
            if (pCmdOptions.Debug)
            {
                Console.WriteLine("Beginning of ReadAllMsrsInfo");
            }
            // Both helpers run before any merging. InfoMsrs supplies the lines that come first in
            // both returned lists, and SspMsrs supplies those that follow.
            var infoResult = this.InfoMsrs(pCmdOptions);
            var streamSettingsResult = this.SspMsrs(pCmdOptions);

            // Neither helper builds a fail status, so this test passes whenever both return at
            // all. An exception thrown inside either helper leaves ReadAllMsrsInfo as an
            // exception, not as a status.
            if (streamSettingsResult.Item1.IsOK() && infoResult.Item1.IsOK())
            {
                if (pCmdOptions.Debug)
                {
                    Console.WriteLine("i & s success");
                }
            }
            var strings = new List<string>();
            // Because the info lines are added first, at levels 3 and 4 a BaseFileName line, when
            // one is written, is the first line of the flat output.
            strings.AddRange(infoResult.Item2.Item1);
            // SspMsrs returns null lists when no StreamSettingsPersistent was given, so both
            // merges are guarded. InfoMsrs always returns non-null lists.
            if(streamSettingsResult.Item2.Item1 != null)
            {
                strings.AddRange(streamSettingsResult.Item2.Item1);
            }

            // Each inner list is copied, so the caller gets lists that are not shared with the
            // sub-results.
            var blocks = new List<List<string>>();
                // At levels 3 and 4 InfoMsrs contributes one block, the array names. SspMsrs
                // contributes its placeholder plus one block per instrument. With two instruments
                // the merged list reads: array names at 0, empty placeholder at 1, Instrument 1 at
                // 2, Instrument 2 at 3. At level 2 InfoMsrs adds no block, so the placeholder is
                // at 0 and the instruments start at 1.
                foreach (var block in infoResult.Item2.Item2)
                {
                    var x = new List<string>();
                    x.AddRange(block);
                    blocks.Add(x);
                }

            // Empty blocks, such as SspMsrs's placeholder, are copied too. A consumer of the
            // merged list must therefore accept inner lists with no lines.
            if (streamSettingsResult.Item2.Item2 != null)
            {
                foreach (var block in streamSettingsResult.Item2.Item2)
                {
                    var x = new List<string>();
                    x.AddRange(block);
                    blocks.Add(x);
                }
            }

            if (pCmdOptions.Debug)
            {
                Console.WriteLine("Added infos to infosL & arrInfosL");
            }
            
            // The OK status is built here, not passed on from the helpers. At an unrecognised
            // level both lists come back empty, and that emptiness is the only sign of the
            // mismatch.
            return (ResultTuple.CreateOkTuple(),  (strings, blocks));
        }
        /// <summary>
        /// Levels 1 to 4 are recognised here, each adding more fields. Any other value gives two
        /// empty lists, still with an OK status.
        /// </summary>
        private (ResultTuple, (List<string>, List<List<string>>)) InfoMsrs(FileInfoReaderOptions pCmdOptions)
        {

            var blocks = new List<List<string>>();
            var strings = new List<string>();
            if (pCmdOptions.Debug)
            {
                Console.WriteLine("InfoMsr --> Info: " + pCmdOptions.Information);
            }

            // Level 1 gives SoftwareVersion, plus device name and serial when DeviceID is set.
            // That is three flat lines with a device and one without. No blocks are produced.
            if (pCmdOptions.Information == 1)
            {
                strings.Add(MakeString("SoftwareVersion", info.SoftwareVersion));
                if (info.DeviceID != null)
                {
                    strings.Add(MakeString("DeviceId.DeviceName", info.DeviceID.DeviceName));
                    strings.Add(MakeString("DeviceId.SerialNumber", info.DeviceID.SerialNumber));
                }
            }
            else if (pCmdOptions.Information == 2)
            {
                // Level 2 repeats level 1's lines and adds Duration, FileDate and
                // TotalElectrodeChannels. That is six flat lines with a device and four without,
                // still with no blocks.
                strings.Add(MakeString("SoftwareVersion", info.SoftwareVersion));
                if (info.DeviceID != null)
                {
                    strings.Add(MakeString("DeviceId.DeviceName", info.DeviceID.DeviceName));
                    strings.Add(MakeString("DeviceId.SerialNumber", info.DeviceID.SerialNumber));
                }
                // Duration is passed through as the text stored in the settings. MakeString adds
                // no formatting of its own.
                strings.Add(MakeString("Duration", info.Duration));
                // A FileDate equal to DateTime.MinValue formats in de-DE as exactly this text, so
                // the test means "no date stored". This level then falls back to the time of the
                // first recorded data; levels 3 and 4 print N/A instead.
                if (info.FileDate.ToString(new System.Globalization.CultureInfo("de-DE")) == "01.01.0001 00:00:00")
                {
                    // The fallback is formatted with the invariant culture's general pattern,
                    // which differs from the "s" pattern in the else branch. So the FileDate value
                    // at this level can appear in either of two layouts, depending on which source
                    // was used.
                    strings.Add(MakeString("FileDate", info.TimeFirstRecordedData.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                }
                else
                {
                    // The "s" format gives a sortable, culture-independent stamp such as
                    // 2021-03-04T09:15:00.
                    strings.Add(MakeString("FileDate", info.FileDate.ToString("s")));
                }
                // Only the total channel count appears at level 2. The selected count is added at
                // levels 3 and 4.
                strings.Add(MakeString("TotalElectrodeChannels", info.TotalElectrodeChannels.ToString()));
            }
            else if (pCmdOptions.Information == 3 || pCmdOptions.Information == 4)
            {
                // Block 0 is created before anything is written to blocks[0] below. It holds the
                // array-name header followed by one line per name, and stays present even when
                // ArrayNames is empty.
                blocks.Add(new List<string>());
                if (info.BaseFileName != null)
                {
                    // BaseFileName is the one field in this branch that is skipped when null,
                    // rather than printed with an empty value.
                    strings.Add(MakeString("BaseFileName", info.BaseFileName));
                }
                // Levels 3 and 4 share this branch completely, so in InfoMsrs level 4 adds nothing
                // beyond level 3. The extra level-4 lines on this path come only from SspMsrs.
                strings.Add(MakeString("SoftwareVersion", info.SoftwareVersion));
                // Booleans print through bool.ToString, so the value after the separator reads
                // True or False.
                strings.Add(MakeString("IsMultiwellLayout", info.IsMultiwellLayout.ToString()));
                strings.Add(MakeString("DataSource", info.DataSource));
                // The stored size text is used as it is here. InfoMw instead computes whole
                // megabytes from the numeric FileSize.
                strings.Add(MakeString("FileSize", info.FileSizeString));
                strings.Add(MakeString("MeaID", info.MeaID));
                strings.Add(MakeString("MeaName", info.MeaName));
                strings.Add(MakeString("Duration", info.Duration));
                strings.Add(MakeString("IsMultiFile", info.IsMultiFile.ToString()));
                // The header's value is a single space, like the instrument headings in SspMsrs.
                // Every line in block 0 can then still be split into label and value at sep.
                blocks[0].Add(MakeString("ArrayNames", " "));
                // Each name becomes its own line under the header, in the collection's order. So
                // block 0 holds 1 + n lines for n names, and just the header for an empty
                // collection.
                foreach (var name in info.ArrayNames)
                {
                    blocks[0].Add(MakeString(" -Arrayname", name));
                }
                // Both channel counts appear at these levels, selected first and total second.
                strings.Add(MakeString("SelectedElectrodeChannels", info.SelectedElectrodeChannels.ToString()));
                strings.Add(MakeString("TotalElectrodeChannels", info.TotalElectrodeChannels.ToString()));
                if (info.FileDate.ToString(new System.Globalization.CultureInfo("de-DE")) == "01.01.0001 00:00:00")
                {
                    strings.Add(MakeString("FileDate", "N/A"));
                }
                else
                {
                    strings.Add(MakeString("FileDate", info.FileDate.ToString("s")));
                }
                // At these levels the device lines come last and include HwVersion, which levels 1
                // and 2 do not show.
                if (info.DeviceID != null)
                {

                    strings.Add(MakeString("DeviceId.DeviceName", info.DeviceID.DeviceName));
                    strings.Add(MakeString("DeviceId.SerialNumber", info.DeviceID.SerialNumber));
                    strings.Add(MakeString("DeviceId.HwVersion", info.DeviceID.HwVersion));

                }
            }
            if (pCmdOptions.Debug)
            {
                Console.WriteLine("Infos added");
            }
            // New lists are built on every call, so ReadAllMsrsInfo can copy from them without
            // affecting later calls.
            return (ResultTuple.CreateOkTuple(), (strings, blocks));
        }
        /// <summary>
        /// Returns (null, null) instead of empty lists when no stream settings were given, and
        /// callers check for that. Levels 2 to 4 put an empty block at index 0, then one block per
        /// instrument at indexes 1, 2, and so on.
        /// </summary>
        private (ResultTuple, (List<string>, List<List<string>>)) SspMsrs(FileInfoReaderOptions pCmdOptions)
        {
            // This null test is the only thing that separates the stream-settings path from the
            // info-only path. Every line below reads from ssp.
            if (this.ssp != null)
            {
                var strings = new List<string>();

                var blocks = new List<List<string>>();

                if (pCmdOptions.Debug)
                {
                    Console.WriteLine("SspMsrs --> Info: " + pCmdOptions.Information);
                }
                if (pCmdOptions.Information == 1)
                {
                    // Level 1 gives only the instrument count. The label already ends in ": ", so
                    // the line reads with a doubled colon before the separator.
                    strings.Add(MakeString("Instruments: ", ssp.AllSettings.Count.ToString()));
                }
                else if (pCmdOptions.Information == 2)
                {
                    // i serves as both the block index and the displayed instrument number. With
                    // three instruments, blocks 1, 2 and 3 are headed Instrument 1, Instrument 2
                    // and Instrument 3.
                    int i = 0;
                    // Placeholder at index 0, so that after i++ each instrument's block sits at
                    // index i, starting at 1.
                    blocks.Add(new List<string>());
                    // Level 2 writes nothing to the flat list. All of its output is in the blocks,
                    // two lines per instrument.
                    foreach (var stream in ssp.AllSettings)
                    {
                        // The new block is appended before i is incremented. After i++, blocks[i]
                        // is therefore exactly the list just added; reversing these two steps
                        // would write into the previous instrument's block.
                        blocks.Add(new List<string>());
                        i++;
                        // The numbering starts at 1 and matches the block index. The value is a
                        // single space, so the line acts as a heading.
                        blocks[i].Add(MakeString(string.Format("Instrument {0}",i)," "));
                        // The instrument name is reached through StreamID and SourceInstrumentID
                        // with no null checks, so each stream setting needs both to be present
                        // here.
                        blocks[i].Add(MakeString(" *InstrumentName", stream.StreamID.SourceInstrumentID.UniqueName));
                    }
                    for (int i2 = 0; i2 < ssp.AllSettings.Count; i2++)
                    {
                        var x = ssp.AllSettings[i2].DeviceID;
                    }
                }
                else if (pCmdOptions.Information == 3 || pCmdOptions.Information == 4)
                {
                    // Level 4 includes everything from level 3, plus the extra per-stream fields
                    // further down.
                    strings.Add(MakeString("DateTimeFirstRecordedData", ssp.RecorderDataFileSettings.DateTimeFirstRecordedData.ToString("s")));
                    strings.Add(MakeString("DateTimeLastRecordedData",  ssp.RecorderDataFileSettings.DateTimeLastRecordedData.ToString("s")));
                    // FileGuid prints in Guid's default form: 32 hex digits in hyphen-separated
                    // groups.
                    strings.Add(MakeString("FileGuid",                  ssp.RecorderDataFileSettings.FileGuid.ToString()));
                    // Levels 3 and 4 write these three flat lines, then use the same layout as
                    // level 2: a placeholder block, then one block per instrument. Each instrument
                    // block simply has more lines.
                    int i = 0;
                    blocks.Add(new List<string>());
                    foreach (var stream in ssp.AllSettings)
                    {
                        blocks.Add(new List<string>());
                        i++;
                        // Each level 3 block begins with the same heading and InstrumentName lines
                        // as at level 2. The stream, info-stream and layout lines follow them.
                        blocks[i].Add(MakeString(string.Format("Instrument {0}", i), " "));
                        blocks[i].Add(MakeString(" *InstrumentName",        stream.StreamID.SourceInstrumentID.UniqueName));
                        blocks[i].Add(MakeString(" *InfoStream Label",      stream.InfoStream.Label));
                        blocks[i].Add(MakeString(" *StreamID Name",         stream.StreamID.Name));
                        blocks[i].Add(MakeString(" *StreamID SpecificType", stream.StreamID.SpecificType.ToString()));
                        blocks[i].Add(MakeString(" *StreamId StreamType",   stream.StreamID.StreamType.ToString()));
                        // Only analog info streams expose Entities, so the entity count is written
                        // only for them.
                        if (stream.InfoStream is InfoStreamAnalog)
                        {
                            // The as cast yields an InfoStreamAnalog here because the is test has
                            // just succeeded. If Entities is empty, the line prints 0.
                            blocks[i].Add(MakeString(" *Number of Entities", (stream.InfoStream as InfoStreamAnalog).Entities.Count.ToString()));
                        }
                        blocks[i].Add(MakeString(" *InfoStream StreamType", stream.InfoStream.StreamType.ToString()));
                        // Only the size of the electrodes collection is shown. A layout without
                        // electrodes prints 0.
                        blocks[i].Add(MakeString(" *Electrodes",            stream.MeaLayout.electrodes.Count.ToString()));
                        blocks[i].Add(MakeString(" *MeaLayout MeaID",       stream.MeaLayout.MeaID));
                        blocks[i].Add(MakeString(" *MeaLayout MeaName",     stream.MeaLayout.MeaName));
                        // Level 4 appends 24 more lines per instrument after the level-3 lines.
                        // The level-4 output therefore extends each level-3 block without
                        // reordering it.
                        if (pCmdOptions.Information == 4)
                        {
                            blocks[i].Add(MakeString(" *StreamID Guid", stream.StreamID.Guid.ToString()));
                            blocks[i].Add(MakeString(" *CascadedMeaLayout", stream.CascadedMeaLayout.ToString()));
                            blocks[i].Add(MakeString(" *ChannelIDs Count", stream.ChannelStateMap.ChannelIDs.Count.ToString()));
                            blocks[i].Add(MakeString(" *InfoStream Name", stream.InfoStream.Name));
                            blocks[i].Add(MakeString(" *InfoStream StreamType", stream.InfoStream.StreamType.ToString()));
                            blocks[i].Add(MakeString(" *InfoStream Version", stream.InfoStream.Version.ToString()));
                            blocks[i].Add(MakeString(" *MeaLayout ArrayTypeName", stream.MeaLayout.ArrayTypeName));
                            // The layout's FileDate is passed straight to MakeString and prints as
                            // stored. The N/A handling used for the file-info dates does not apply
                            // to it.
                            blocks[i].Add(MakeString(" *MeaLayout FileDate", stream.MeaLayout.FileDate));
                            blocks[i].Add(MakeString(" *MeaLayout HasValidMultiWellInfo", stream.MeaLayout.HasValidMultiWellInfo.ToString()));
                            blocks[i].Add(MakeString(" *MeaLayout IsCustomLayout", stream.MeaLayout.IsCustomLayout.ToString()));
                            blocks[i].Add(MakeString(" *MeaLayout IsSingleWellFromMultiWell", stream.MeaLayout.IsSingleWellFromMultiWell.ToString()));
                            blocks[i].Add(MakeString(" *MeaLayout IsW2100Multiwell", stream.MeaLayout.IsW2100Multiwell.ToString()));
                            blocks[i].Add(MakeString(" *MeaLayout.Version", stream.MeaLayout.Version.ToString()));
                            blocks[i].Add(MakeString(" *OriginPortID StreamSpecificType", stream.OriginPortID.StreamSpecificType.ToString()));
                            blocks[i].Add(MakeString(" *OriginPortID StreamType", stream.OriginPortID.StreamType.ToString()));
                            blocks[i].Add(MakeString(" *SelectedArrayIndex", stream.SelectedArrayIndex.ToString()));
                            blocks[i].Add(MakeString(" *DeviceCategory", stream.StreamID.SourceInstrumentID.DeviceCategory));
                            blocks[i].Add(MakeString(" *DisplayName", stream.StreamID.SourceInstrumentID.DisplayName));
                            blocks[i].Add(MakeString(" *Guid", stream.StreamID.SourceInstrumentID.Guid.ToString()));
                            blocks[i].Add(MakeString(" *Instance", stream.StreamID.SourceInstrumentID.Instance.ToString()));
                            blocks[i].Add(MakeString(" *PaletteCategory", stream.StreamID.SourceInstrumentID.PaletteCategory));
                            blocks[i].Add(MakeString(" *UniqueName", stream.StreamID.SourceInstrumentID.UniqueName));
                            blocks[i].Add(MakeString(" *Version", stream.StreamID.SourceInstrumentID.Version.ToString()));
                            // The four version parts are joined with dots. For parts 2, 5, 0 and
                            // 13 the value reads 2.5.0.13.
                            blocks[i].Add(MakeString(" *Combined Version", stream.StreamID.SourceInstrumentID.VersionMajor.ToString() + "." + stream.StreamID.SourceInstrumentID.VersionMinor + "." + stream.StreamID.SourceInstrumentID.VersionPatchLevel + "." + stream.StreamID.SourceInstrumentID.VersionBuild));
                        }
                    }
                }
                if (pCmdOptions.Debug)
                {
                    Console.WriteLine("Ssp added");
                }
                // On this path block 0 is empty at levels 2 to 4, and at level 1 or an
                // unrecognised level the block list is empty.
                return (ResultTuple.CreateOkTuple(), (strings, blocks));
            }
            // No stream settings: the null lists tell ReadAllMsrsInfo to skip this part.
            return (ResultTuple.CreateOkTuple(), (null, null));


        }
        /// <summary>
        /// Multiwell path. The prebuilt lines passed to the constructor come first, then the file
        /// info. The result is always reported OK.
        /// </summary>
        public (ResultTuple, (List<string>, List<List<string>>)) ReadAllMw_C2DInfo(FileInfoReaderOptions pCmdOptions)
        {
            // Neither helper changes any field, so only the order of the concatenation below
            // decides the output order, not the order of these two calls.
            var streamSettingsResult = this.SspMw();
            var infoResult = this.InfoMw(pCmdOptions);

            // Only the debug message depends on these statuses. The merge below runs in either
            // case.
            if (infoResult.Item1.IsOK() && streamSettingsResult.Item1.IsOK())
            {
                if (pCmdOptions.Debug)
                {
                    Console.WriteLine("Got all MwInfos");
                }
            }
            
            var strings = new List<string>();
            strings.AddRange(streamSettingsResult.Item2.Item1);
            // For example, with constructor lines L1 and L2 and level 0 info with a device, the
            // flat list reads: L1, L2, SoftwareVersion, DeviceID.DeviceName,
            // DeviceID.SerialNumber.
            strings.AddRange(infoResult.Item2.Item1);
            
            var blocks = new List<List<string>>();
            // These inner lists are added as they are, not copied.
            foreach (var block in streamSettingsResult.Item2.Item2)
            {
                blocks.Add(block);
            }

            // On success SspMw returns an empty block list, so the info's block 0, when present,
            // is still at index 0 of the merged list.
            foreach (var block in infoResult.Item2.Item2)
            {
                var x = new List<string>();
                x.AddRange(block);
                blocks.Add(x);
            }

            if (pCmdOptions.Debug)
            {
                Console.WriteLine("infos added");
            }
            return (ResultTuple.CreateOkTuple(), (strings,blocks));

        }
        /// <summary>
        /// Copies the constructor-supplied lines. Any exception becomes a fail status with null
        /// lists, not a thrown error.
        /// </summary>
        private (ResultTuple, (List<string>, List<List<string>>)) SspMw()
        {
            
            var blocks = new List<List<string>>();
            var strings = new List<string>();
            try
            {
                // Each item is added as given, without MakeString, so these lines need not contain
                // the separator or follow the "label: " form.
                foreach (var trio in this.sspL)
                {
                    strings.Add(trio);
                }

                return (ResultTuple.CreateOkTuple(), (strings, blocks));
            }
            catch (Exception e)
            {
                return (ResultTuple.CreateFailTuple(e.Message), (null, null));
            }

        }
        /// <summary>
        /// Here the levels are numbered 0 to 3, one lower than in the Msrs and Mcd readers. Any
        /// other value gives empty lists.
        /// </summary>
        private (ResultTuple, (List<string>, List<List<string>>)) InfoMw(FileInfoReaderOptions pCmdOptions)
        {

            var blocks = new List<List<string>>();
            var strings = new List<string>();
            if (pCmdOptions.Debug)
            {
                Console.WriteLine("InfoMw --> Info: " + pCmdOptions.Information);
            }
            // Level 0 here has the same content as level 1 in InfoMsrs, but its labels spell
            // DeviceID with a capital D. A parser matching the Msrs or Mcd labels exactly will not
            // match these.
            if (pCmdOptions.Information == 0)
            {
                strings.Add(MakeString("SoftwareVersion", info.SoftwareVersion));
                if (info.DeviceID != null)
                {
                    strings.Add(MakeString("DeviceID.DeviceName", info.DeviceID.DeviceName));
                    strings.Add(MakeString("DeviceID.SerialNumber", info.DeviceID.SerialNumber));
                }

            }
            else if (pCmdOptions.Information == 1)
            {
                // Level 1 starts with the level-0 lines, then reports each stream kind found in
                // StreamIDs.
                strings.Add(MakeString("SoftwareVersion", info.SoftwareVersion));
                if (info.DeviceID != null)
                {
                    strings.Add(MakeString("DeviceID.DeviceName", info.DeviceID.DeviceName));
                    strings.Add(MakeString("DeviceID.SerialNumber", info.DeviceID.SerialNumber));
                }
                // Stream kinds are told apart by their display names, so these literal names must
                // match the names stored in the file exactly.
                foreach (StreamID strid in info.StreamIDs)
                {
                    // Each recognised stream name yields three lines: the name and two flags. The
                    // flags are file-wide properties of info, so two streams with the same name
                    // print the same flag values twice. Names outside the six literals add
                    // nothing.
                    if (strid.Name == "Electrode Raw Data")
                    {
                        strings.Add(MakeString("StreamName", strid.Name));
                        strings.Add(MakeString(" -HasElectrodeRawData", info.HasElectrodeRawData.ToString()));
                        strings.Add(MakeString(" -IsElectrodeRawDataSelected", info.IsElectrodeRawDataSelected.ToString()));
                    }
                    else if (strid.Name == "Analog Raw Data")
                    {
                        strings.Add(MakeString("StreamName", strid.Name));
                        strings.Add(MakeString(" -HasAnalogRawData", info.HasAnalogRawData.ToString()));
                        strings.Add(MakeString(" -IsAnalogRawDataSelected", info.IsAnalogRawDataSelected.ToString()));
                    }
                    else if (strid.Name == "Digital Data")
                    {
                        strings.Add(MakeString("StreamName", strid.Name));
                        strings.Add(MakeString(" -HasDigitalRawData", info.HasDigitalRawData.ToString()));
                        strings.Add(MakeString(" -IsDigitalRawDataSelected", info.IsDigitalRawDataSelected.ToString()));
                    }
                    else if (strid.Name == "Spikes")
                    {
                        strings.Add(MakeString("StreamName", strid.Name));
                        strings.Add(MakeString(" -HasSpikeCutouts", info.HasSpikeCutouts.ToString()));
                        strings.Add(MakeString(" -IsSpikeCutoutsSelected", info.IsSpikeCutoutsSelected.ToString()));
                    }
                    else if (strid.Name == "Sweep Data")
                    {
                        strings.Add(MakeString("StreamName", strid.Name));
                        strings.Add(MakeString(" -HasSweeps", info.HasSweeps.ToString()));
                        strings.Add(MakeString(" -IsSweepsSelected", info.IsSweepsSelected.ToString()));
                    }
                    else if (strid.Name == "Event Data")
                    {
                        strings.Add(MakeString("StreamName", strid.Name));
                        strings.Add(MakeString(" -HasTriggerEvents", info.HasTriggerEvents.ToString()));
                        strings.Add(MakeString(" -IsTriggerEventsSelected", info.IsTriggerEventsSelected.ToString()));
                    }
                }
            }
            else if (pCmdOptions.Information == 2 || pCmdOptions.Information == 3)
            {
                // Block 0 exists only at levels 2 and 3. The array-name code at the end of this
                // branch depends on it.
                blocks.Add(new List<string>());
                // Level 3 adds nothing beyond level 2 in this method, because both share this
                // branch.
                strings.Add(MakeString("BaseFileName", info.BaseFileName));
                strings.Add(MakeString("PathToDataFiles", info.PathToDataFiles));
                strings.Add(MakeString("IsMultiwellLayout", info.IsMultiwellLayout.ToString()));
                strings.Add(MakeString("DataSource", info.DataSource));
                // Turns bytes into whole megabytes of 1,000,000 bytes each. Math.Round on a
                // decimal rounds halves to the even number: 2,500,000 bytes gives 2 MB, 3,500,000
                // gives 4 MB, and 2,499,999 gives 2 MB.
                var m = System.Convert.ToDecimal(info.FileSize);
                m = System.Math.Round(m / 1000000, 0);
                // The unit is appended after rounding. For example, 123,400,000 bytes divides to
                // 123.4 and prints as "123 MB".
                strings.Add(MakeString("FileSize", m.ToString() + " MB"));
                strings.Add(MakeString("MeaID", info.MeaID));
                strings.Add(MakeString("MeaName", info.MeaName));
                // At these levels SoftwareVersion comes after the MEA fields. At levels 0 and 1 it
                // is the first line.
                strings.Add(MakeString("SoftwareVersion", info.SoftwareVersion));
                // An unset start time equals DateTime.MinValue, which formats in de-DE as this
                // text. Such a time is shown as N/A. Real times are printed with the invariant
                // culture, so the output does not depend on the machine's locale.
                if (info.TimeRecorderStart.ToString(new System.Globalization.CultureInfo("de-DE")) == "01.01.0001 00:00:00")
                {
                    strings.Add(MakeString("TimeRecorderStart", "N/A"));
                }
                else
                {
                    strings.Add(MakeString("TimeRecorderStart", info.TimeRecorderStart.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                }
                // The stop time is tested on its own. A file can therefore show a real start time
                // next to N/A for the stop.
                if (info.TimeRecorderStop.ToString(new System.Globalization.CultureInfo("de-DE")) == "01.01.0001 00:00:00")
                {
                    strings.Add(MakeString("TimeRecorderStop", "N/A"));
                }
                else
                {
                    strings.Add(MakeString("TimeRecorderStop", info.TimeRecorderStop.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                }


                // At these levels each recognised stream also prints its own SpecificType and
                // StreamType. A stream whose SourceInstrumentID is set then adds seven instrument
                // lines, twelve in all. One without it stops after five lines.
                foreach (StreamID strid in info.StreamIDs)
                {
                    if (strid.Name == "Electrode Raw Data")
                    {
                            
                        strings.Add(MakeString("StreamName", strid.Name));
                        strings.Add(MakeString(" -HasElectrodeRawData", info.HasElectrodeRawData.ToString()));
                        strings.Add(MakeString(" -IsElectrodeRawDataSelected", info.IsElectrodeRawDataSelected.ToString()));
                        strings.Add(MakeString(" -SpecificType", strid.SpecificType.ToString()));
                        strings.Add(MakeString(" -StreamType", strid.StreamType.ToString()));
                        // When SourceInstrumentID is null, the instrument lines are left out
                        // entirely rather than printed with empty values.
                        if (strid.SourceInstrumentID != null)
                        {
                            strings.Add(MakeString(" -DeviceCategory", strid.SourceInstrumentID.DeviceCategory));
                            strings.Add(MakeString(" -DisplayName", strid.SourceInstrumentID.DisplayName));
                            strings.Add(MakeString(" -Instance", strid.SourceInstrumentID.Instance.ToString()));
                            strings.Add(MakeString(" -PaletteCategory", strid.SourceInstrumentID.PaletteCategory));
                            strings.Add(MakeString(" -UniqueName", strid.SourceInstrumentID.UniqueName));
                            strings.Add(MakeString(" -Version", strid.SourceInstrumentID.Version.ToString()));
                            // The combined version joins major, minor, patch level and build with
                            // dots, giving for example 1.2.3.4. This line is marked with "*",
                            // unlike the "-" lines above it.
                            strings.Add(MakeString(" *Combined Version", strid.SourceInstrumentID.VersionMajor.ToString() + "." + strid.SourceInstrumentID.VersionMinor + "." + strid.SourceInstrumentID.VersionPatchLevel + "." + strid.SourceInstrumentID.VersionBuild));


                        }
                    }
                    else if (strid.Name == "Analog Raw Data")
                    {
                        // The analog stream follows the same five-plus-seven line pattern as the
                        // electrode stream, with the analog data flags in place of the electrode
                        // ones.
                        strings.Add(MakeString("StreamName", strid.Name));
                        strings.Add(MakeString(" -HasAnalogRawData", info.HasAnalogRawData.ToString()));
                        strings.Add(MakeString(" -IsAnalogRawDataSelected", info.IsAnalogRawDataSelected.ToString()));
                        strings.Add(MakeString(" -SpecificType", strid.SpecificType.ToString()));
                        strings.Add(MakeString(" -StreamType", strid.StreamType.ToString()));
                        if (strid.SourceInstrumentID != null)
                        {
                            strings.Add(MakeString(" -DeviceCategory", strid.SourceInstrumentID.DeviceCategory));
                            strings.Add(MakeString(" -DisplayName", strid.SourceInstrumentID.DisplayName));
                            strings.Add(MakeString(" -Instance", strid.SourceInstrumentID.Instance.ToString()));
                            strings.Add(MakeString(" -PaletteCategory", strid.SourceInstrumentID.PaletteCategory));
                            strings.Add(MakeString(" -UniqueName", strid.SourceInstrumentID.UniqueName));
                            strings.Add(MakeString(" -Version", strid.SourceInstrumentID.Version.ToString()));
                            strings.Add(MakeString(" *Combined Version", strid.SourceInstrumentID.VersionMajor.ToString() + "." + strid.SourceInstrumentID.VersionMinor + "." + strid.SourceInstrumentID.VersionPatchLevel + "." + strid.SourceInstrumentID.VersionBuild));

                        }
                    }
                    else if (strid.Name == "Digital Data")
                    {
                        // The digital stream uses the same pattern and reports the digital data
                        // flags.
                        strings.Add(MakeString("StreamName", strid.Name));
                        strings.Add(MakeString(" -HasDigitalRawData", info.HasDigitalRawData.ToString()));
                        strings.Add(MakeString(" -IsDigitalRawDataSelected", info.IsDigitalRawDataSelected.ToString()));
                        strings.Add(MakeString(" -SpecificType", strid.SpecificType.ToString()));
                        strings.Add(MakeString(" -StreamType", strid.StreamType.ToString()));
                        if (strid.SourceInstrumentID != null)
                        {
                            strings.Add(MakeString(" -DeviceCategory", strid.SourceInstrumentID.DeviceCategory));
                            strings.Add(MakeString(" -DisplayName", strid.SourceInstrumentID.DisplayName));
                            strings.Add(MakeString(" -Instance", strid.SourceInstrumentID.Instance.ToString()));
                            strings.Add(MakeString(" -PaletteCategory", strid.SourceInstrumentID.PaletteCategory));
                            strings.Add(MakeString(" -UniqueName", strid.SourceInstrumentID.UniqueName));
                            strings.Add(MakeString(" -Version", strid.SourceInstrumentID.Version.ToString()));
                            strings.Add(MakeString(" *Combined Version", strid.SourceInstrumentID.VersionMajor.ToString() + "." + strid.SourceInstrumentID.VersionMinor + "." + strid.SourceInstrumentID.VersionPatchLevel + "." + strid.SourceInstrumentID.VersionBuild));

                        }
                    }
                    else if (strid.Name == "Spikes")
                    {
                        // The spike stream uses the same pattern and reports the spike-cutout
                        // flags.
                        strings.Add(MakeString("StreamName", strid.Name));
                        strings.Add(MakeString(" -HasSpikeCutouts", info.HasSpikeCutouts.ToString()));
                        strings.Add(MakeString(" -IsSpikeCutoutsSelected", info.IsSpikeCutoutsSelected.ToString()));
                        strings.Add(MakeString(" -SpecificType", strid.SpecificType.ToString()));
                        strings.Add(MakeString(" -StreamType", strid.StreamType.ToString()));
                        if (strid.SourceInstrumentID != null)
                        {
                            strings.Add(MakeString(" -DeviceCategory", strid.SourceInstrumentID.DeviceCategory));
                            strings.Add(MakeString(" -DisplayName", strid.SourceInstrumentID.DisplayName));
                            strings.Add(MakeString(" -Instance", strid.SourceInstrumentID.Instance.ToString()));
                            strings.Add(MakeString(" -PaletteCategory", strid.SourceInstrumentID.PaletteCategory));
                            strings.Add(MakeString(" -UniqueName", strid.SourceInstrumentID.UniqueName));
                            strings.Add(MakeString(" -Version", strid.SourceInstrumentID.Version.ToString()));
                            strings.Add(MakeString(" *Combined Version", strid.SourceInstrumentID.VersionMajor.ToString() + "." + strid.SourceInstrumentID.VersionMinor + "." + strid.SourceInstrumentID.VersionPatchLevel + "." + strid.SourceInstrumentID.VersionBuild));

                        }
                    }
                    else if (strid.Name == "Sweep Data")
                    {
                        // The sweep stream uses the same pattern and reports the sweep flags.
                        strings.Add(MakeString("StreamName", strid.Name));
                        strings.Add(MakeString(" -HasSweeps", info.HasSweeps.ToString()));
                        strings.Add(MakeString(" -IsSweepsSelected", info.IsSweepsSelected.ToString()));
                        strings.Add(MakeString(" -SpecificType", strid.SpecificType.ToString()));
                        strings.Add(MakeString(" -StreamType", strid.StreamType.ToString()));
                        if (strid.SourceInstrumentID != null)
                        {
                            strings.Add(MakeString(" -DeviceCategory", strid.SourceInstrumentID.DeviceCategory));
                            strings.Add(MakeString(" -DisplayName", strid.SourceInstrumentID.DisplayName));
                            strings.Add(MakeString(" -Instance", strid.SourceInstrumentID.Instance.ToString()));
                            strings.Add(MakeString(" -PaletteCategory", strid.SourceInstrumentID.PaletteCategory));
                            strings.Add(MakeString(" -UniqueName", strid.SourceInstrumentID.UniqueName));
                            strings.Add(MakeString(" -Version", strid.SourceInstrumentID.Version.ToString()));
                            strings.Add(MakeString(" *Combined Version", strid.SourceInstrumentID.VersionMajor + "." + strid.SourceInstrumentID.VersionMinor + "." + strid.SourceInstrumentID.VersionPatchLevel + "." + strid.SourceInstrumentID.VersionBuild));

                        }
                    }
                    else if (strid.Name == "Event Data")
                    {
                        // The event stream uses the same pattern and reports the trigger-event
                        // flags.
                        strings.Add(MakeString("StreamName", strid.Name));
                        strings.Add(MakeString(" -HasTriggerEvents", info.HasTriggerEvents.ToString()));
                        strings.Add(MakeString(" -IsTriggerEventsSelected", info.IsTriggerEventsSelected.ToString()));
                        strings.Add(MakeString(" -SpecificType", strid.SpecificType.ToString()));
                        strings.Add(MakeString(" -StreamType", strid.StreamType.ToString()));
                        if (strid.SourceInstrumentID != null)
                        {
                            strings.Add(MakeString(" -DeviceCategory", strid.SourceInstrumentID.DeviceCategory));
                            strings.Add(MakeString(" -DisplayName", strid.SourceInstrumentID.DisplayName));
                            strings.Add(MakeString(" -Instance", strid.SourceInstrumentID.Instance.ToString()));
                            strings.Add(MakeString(" -PaletteCategory", strid.SourceInstrumentID.PaletteCategory));
                            strings.Add(MakeString(" -UniqueName", strid.SourceInstrumentID.UniqueName));
                            strings.Add(MakeString(" -Version", strid.SourceInstrumentID.Version.ToString()));
                            strings.Add(MakeString(" *Combined Version", strid.SourceInstrumentID.VersionMajor + "." + strid.SourceInstrumentID.VersionMinor + "." + strid.SourceInstrumentID.VersionPatchLevel + "." + strid.SourceInstrumentID.VersionBuild));

                        }
                    }
                }
                // The header is added only when there is at least one name, unlike the Msrs
                // reader, which always writes it.
                if (info.ArrayNames.Count != 0)
                {
                    // Because the header depends on there being names, block 0 stays empty when
                    // there are none. At levels 2 and 3 the caller then receives an empty first
                    // block.
                    blocks[0].Add(MakeString("ArrayNames", " "));
                    foreach (var name in info.ArrayNames)
                    {
                        blocks[0].Add(MakeString(" -Arrayname", name));
                    }
                }
            }
            if (pCmdOptions.Debug)
            {
                Console.WriteLine("infos read");
            }
            // Levels outside 0 to 3 return both lists empty, and then the block list has no block
            // 0 at all.
            return (ResultTuple.CreateOkTuple(), (strings, blocks));
        }
        /// <summary>
        /// The Mcd path fails only when the info part fails. In that case the single flat line is
        /// the error message and the grouped list is null. Otherwise both parts are merged,
        /// stream-settings part first.
        /// </summary>
        public (ResultTuple, (List<string>, List<List<string>>)) ReadAllMcdInfo(FileInfoReaderOptions pCmdOptions)
        {
            // SspMcd contributes no lines, so on success the merged output consists of InfoMcd's
            // lists, copied.
            var streamSettingsResult = this.SspMcd();
            var infoResult = this.InfoMcd(pCmdOptions);

            if (infoResult.Item1.IsOK() && streamSettingsResult.Item1.IsOK())
            {
                if (pCmdOptions.Debug)
                {
                    Console.WriteLine("results are ok");
                }
            }
            // Only the info status decides success. SspMcd's status plays no part in what is
            // returned.
            if (infoResult.Item1.IsOK())
            {
                var strings = new List<string>();
                strings.AddRange(streamSettingsResult.Item2.Item1);
                strings.AddRange(infoResult.Item2.Item1);

                var blocks = new List<List<string>>();
                // Blocks are copied as in ReadAllMsrsInfo. InfoMcd always supplies block 0, so the
                // merged list's first block is the array-name block. That block is empty at levels
                // 1 and 2, and whenever the file has no array names.
                foreach (var block in streamSettingsResult.Item2.Item2)
                {
                    var x = new List<string>();
                    x.AddRange(block);
                    blocks.Add(x);
                }

                foreach (var block in infoResult.Item2.Item2)
                {
                    var x = new List<string>();
                    x.AddRange(block);
                    blocks.Add(x);
                }
                if (pCmdOptions.Debug)
                {
                    Console.WriteLine("Infos added");
                }
                return (ResultTuple.CreateOkTuple(), (strings, blocks));
            }
            else
            {
                var rl = new List<string>();
                // On failure the flat list holds the bare message, with no label and no separator.
                // A consumer that splits lines at sep must allow for this.
                rl.Add(infoResult.Item1.Message);
                // The first line is appended to the message only when it carries the BaseFileName
                // label, so the error names the file it came from.
                if (streamSettingsResult.Item2.Item1.Count > 0 && streamSettingsResult.Item2.Item1[0].Contains("BaseFileName"))
                {
                    // With a first line such as "BaseFileName: ²rec", the status reads: Error:
                    // "Failed to open Mcd File" occured in : BaseFileName: ²rec. It quotes the
                    // whole line, separator included.
                    return (ResultTuple.CreateFailTuple("Error: \"" + infoResult.Item1.Message + "\" occured in : " + streamSettingsResult.Item2.Item1[0]), (rl, null));
                }
               
                // Without such a line, the status carries only the quoted message, for example
                // Error: "Failed to open Mcd File".
                return (ResultTuple.CreateFailTuple("Error: \"" + infoResult.Item1.Message + "\""), (rl, null));
            }
        }
        /// <summary>
        /// Always OK, with two empty lists, so the merge in ReadAllMcdInfo adds nothing from this
        /// part.
        /// </summary>
        private (ResultTuple, (List<string>, List<List<string>>)) SspMcd()
        {
            var blocks = new List<List<string>>();
            var strings = new List<string>();
            return (ResultTuple.CreateOkTuple(), (strings, blocks));

        }
        /// <summary>
        /// Block 0 is created before the info check, so blocks[0] exists at every level. A null
        /// info gives a fail status with null lists.
        /// </summary>
        private (ResultTuple, (List<string>, List<List<string>>)) InfoMcd(FileInfoReaderOptions pCmdOptions)
        {
            
            var blocks = new List<List<string>>();
            var strings = new List<string>();
            // Block 0 also exists on the fail path, but it is dropped there, because the fail
            // result returns null lists.
            blocks.Add(new List<string>());

            // info is the only input tested. When it is null nothing else is read, and the else
            // branch returns the fail status.
            if (info != null)
            {
                if (pCmdOptions.Debug)
                {
                    Console.WriteLine("InfoBranelor --> Info: " + pCmdOptions.Information);
                }
                // The level tests here are separate ifs, not an else chain. The values are
                // mutually exclusive, so at most one branch runs.
                if (pCmdOptions.Information == 1)
                {
                    // Level 1 gives the same three lines, with the same DeviceId labels, as level
                    // 1 of InfoMsrs.
                    strings.Add(MakeString("SoftwareVersion", info.SoftwareVersion));
                    if (info.DeviceID != null)
                    {
                        strings.Add(MakeString("DeviceId.DeviceName", info.DeviceID.DeviceName));
                        strings.Add(MakeString("DeviceId.SerialNumber", info.DeviceID.SerialNumber));
                    }
                }

                if (pCmdOptions.Information == 2)
                {
                    // Level 2 prints SoftwareVersion and, only when DeviceID is set, a detailed
                    // device description. Without a device it is a single line.
                    strings.Add(MakeString("SoftwareVersion", info.SoftwareVersion));
                    if (info.DeviceID != null)
                    {
                        strings.Add(MakeString("DeviceId.DeviceName", info.DeviceID.DeviceName));
                        strings.Add(MakeString("DeviceId.DevicePath", info.DeviceID.DevicePath));
                        strings.Add(MakeString("DeviceId.HwVersion", info.DeviceID.HwVersion));
                        strings.Add(MakeString("DeviceId.Ident", info.DeviceID.Ident));
                        strings.Add(MakeString("DeviceId.Manufacturer", info.DeviceID.Manufacturer));
                        strings.Add(MakeString("DeviceId.ProductName", info.DeviceID.ProductName));
                        strings.Add(MakeString("DeviceId.SerialNumber", info.DeviceID.SerialNumber));

                        // Nested settings objects are checked for null before their fields are
                        // read. Scalar fields such as BcdDevice are read directly.
                        if (info.DeviceID.DeviceUsbInfo != null)
                        {
                            // Text fields of DeviceUsbInfo are printed as stored. The two speeds
                            // and the vendor id are converted with ToString.
                            strings.Add(MakeString("DeviceId.DeviceUsbInfo.RootHubName", info.DeviceID.DeviceUsbInfo.RootHubName));
                            strings.Add(MakeString("DeviceId.DeviceUsbInfo.RootHubVendorName", info.DeviceID.DeviceUsbInfo.RootHubVendorName));
                            strings.Add(MakeString("DeviceId.DeviceUsbInfo.DeviceSpeed", info.DeviceID.DeviceUsbInfo.DeviceSpeed.ToString()));
                            strings.Add(MakeString("DeviceId.DeviceUsbInfo.EnumerationSpeed", info.DeviceID.DeviceUsbInfo.EnumerationSpeed.ToString()));
                            strings.Add(MakeString("DeviceId.DeviceUsbInfo.UsbVendorIdEnum", info.DeviceID.DeviceUsbInfo.UsbVendorIdEnum.ToString()));
                        }
                        strings.Add(MakeString("DeviceId.BcdDevice", info.DeviceID.BcdDevice.ToString()));
                        strings.Add(MakeString("DeviceId.BusType", info.DeviceID.BusType.ToString()));

                        // The Me2100Settings lines appear only when that settings object exists.
                        // Their values are printed with ToString where they are not already text.
                        if (info.DeviceID.Me2100Settings != null)
                        {
                            strings.Add(MakeString("DeviceId.Me2100Settings.DeviceName", info.DeviceID.Me2100Settings.DeviceName));
                            strings.Add(MakeString("DeviceId.Me2100Settings.SelectedMultiInstanceSerialNumber",
                                info.DeviceID.Me2100Settings.SelectedMultiInstanceSerialNumber));
                            
                            strings.Add(MakeString("DeviceID.Me2100Settings.IsMe2100MultiInstanceMode",
                                info.DeviceID.Me2100Settings.IsMe2100MultiInstanceMode.ToString()));
                            strings.Add(MakeString("DeviceID.Me2100Settings.MultiHeadstageMode", info.DeviceID.Me2100Settings.MultiHeadstageMode.ToString()));
                            strings.Add(MakeString("DeviceID.Me2100Settings.SuspendModeAcqDuration", info.DeviceID.Me2100Settings.SuspendModeAcqDuration.ToString()));
                            strings.Add(MakeString("DeviceID.Me2100Settings.SuspendModeEnabled", info.DeviceID.Me2100Settings.SuspendModeEnabled.ToString()));
                            strings.Add(MakeString("DeviceID.Me2100Settings.SuspendModeSleepDuration",
                                info.DeviceID.Me2100Settings.SuspendModeSleepDuration.ToString()));
                            strings.Add(MakeString("DeviceID.Me2100Settings.Version", info.DeviceID.Me2100Settings.Version.ToString()));
                        }
                        strings.Add(MakeString("DeviceId.ProductID", info.DeviceID.ProductID.ToString()));

                        // The PropDeviceConfig group likewise appears only when the object exists,
                        // giving twelve lines of configuration values.
                        if (info.DeviceID.PropDeviceConfig != null)
                        {
                            strings.Add(MakeString("DeviceID.PropDeviceConfig.AdapterType",
                                info.DeviceID.PropDeviceConfig.AdapterType.ToString()));
                            strings.Add(MakeString("DeviceID.PropDeviceConfig.ChannelCountDSP",
                                info.DeviceID.PropDeviceConfig.ChannelCountDSP.ToString()));
                            strings.Add(MakeString("DeviceID.PropDeviceConfig.ChannelCountHS1",
                                info.DeviceID.PropDeviceConfig.ChannelCountHS1.ToString()));
                            strings.Add(MakeString("DeviceID.PropDeviceConfig.ChannelCountHS2",
                                info.DeviceID.PropDeviceConfig.ChannelCountHS2.ToString()));
                            strings.Add(MakeString("DeviceID.PropDeviceConfig.ChannelCountIF", info.DeviceID.PropDeviceConfig.ChannelCountIF.ToString()));
                            strings.Add(MakeString("DeviceID.PropDeviceConfig.ConsecutiveHeadstageIndex",
                                info.DeviceID.PropDeviceConfig.ConsecutiveHeadstageIndex.ToString()));
                            strings.Add(MakeString("DeviceID.PropDeviceConfig.HeadstageConnectorIndex",
                                info.DeviceID.PropDeviceConfig.HeadstageConnectorIndex.ToString()));
                            strings.Add(MakeString("DeviceID.PropDeviceConfig.HeadstageId", info.DeviceID.PropDeviceConfig.HeadstageId.ToString()));
                            strings.Add(MakeString("DeviceID.PropDeviceConfig.InstanceIndex", info.DeviceID.PropDeviceConfig.InstanceIndex.ToString()));
                            strings.Add(MakeString("DeviceID.PropDeviceConfig.VirtualDevice", info.DeviceID.PropDeviceConfig.VirtualDevice.ToString()));
                            strings.Add(MakeString("DeviceID.PropDeviceConfig.LockMaskDataSource",
                                info.DeviceID.PropDeviceConfig.LockMaskDataSource.ToString()));
                        }
                        strings.Add(MakeString("DeviceId.", info.DeviceID.VendorID.ToString()));
                        strings.Add(MakeString("DeviceId.", info.DeviceID.Version.ToString()));
                        strings.Add(MakeString("DeviceId.", info.DeviceID.W2100MultiHeadstageMode.ToString()));
                        strings.Add(MakeString("DeviceId.", info.DeviceID.DeviceName));
                        strings.Add(MakeString("DeviceId.", info.DeviceID.DeviceName));
                        strings.Add(MakeString("DeviceId.", info.DeviceID.DeviceName));
                        strings.Add(MakeString("DeviceId.", info.DeviceID.DeviceName));
                        strings.Add(MakeString("DeviceId.", info.DeviceID.DeviceName));

                    }
                }
                if (pCmdOptions.Information == 3 || pCmdOptions.Information == 4)
                {
                    // Levels 3 and 4 open with the same eight file-level lines, with BaseFileName
                    // first.
                    strings.Add(MakeString("BaseFileName", info.BaseFileName));
                    strings.Add(MakeString("PathToDataFiles", info.PathToDataFiles));
                    strings.Add(MakeString("IsMultiwellLayout", info.IsMultiwellLayout.ToString()));
                    strings.Add(MakeString("DataSource", info.DataSource));
                    // The stored size text is printed as is, as in InfoMsrs, rather than computed
                    // in megabytes as in InfoMw.
                    strings.Add(MakeString("FileSize", info.FileSizeString));
                    strings.Add(MakeString("MeaID", info.MeaID));
                    strings.Add(MakeString("MeaName", info.MeaName));
                    strings.Add(MakeString("SoftwareVersion", info.SoftwareVersion));
                    // Level 4 adds the fields from here to W2100MultiWell. The recorder times,
                    // duration and data-stream groups that follow this block apply to both levels
                    // 3 and 4.
                    if (pCmdOptions.Information == 4)
                    {
                        // Here the array names are skipped both when ArrayNames is null and when
                        // it is empty. Either case adds no numbered lines.
                        if (info.ArrayNames != null)
                        {
                            if (info.ArrayNames.Count > 0)
                            {
                                int count = 0;
                                foreach (var name in info.ArrayNames)
                                {
                                    count++;
                                    // Array names are numbered from 1 in the label itself, for
                                    // example "ArrayName 2", because at this level they go into
                                    // the flat list rather than into block 0.
                                    strings.Add(MakeString(string.Format("ArrayName {0}",count), name));
                                }
                            }
                        }

                        // These two values are read without checks. A null value prints as an
                        // empty value after the separator.
                        strings.Add(MakeString("CultureName", info.CultureName));
                        strings.Add(MakeString("Description", info.Description));
                        
                        // At level 4 the device lines use labels without a prefix, such as
                        // DeviceName and SerialNumber. They therefore differ from level 2's
                        // DeviceId-prefixed labels for the same values.
                        if (info.DeviceID != null)
                        {
                            strings.Add(MakeString("DeviceName", info.DeviceID.DeviceName));
                            strings.Add(MakeString("HwVersion", info.DeviceID.HwVersion));
                            strings.Add(MakeString("BcdDevice", info.DeviceID.BcdDevice.ToString()));
                            strings.Add(MakeString("BusType", info.DeviceID.BusType.ToString()));
                            strings.Add(MakeString("DevicePath", info.DeviceID.DevicePath));
                            // The null-conditional operator turns a missing DeviceUsbInfo into a
                            // null value, which MakeString prints as empty, instead of failing.
                            // The same holds for Me2100Settings and PropDeviceConfig below.
                            strings.Add(MakeString("DeviceUsbInfo", info.DeviceID.DeviceUsbInfo?.ToString()));
                            strings.Add(MakeString("Ident", info.DeviceID.Ident));
                            strings.Add(MakeString("Me2100Settings", info.DeviceID.Me2100Settings?.ToString()));
                            strings.Add(MakeString("ProductID", info.DeviceID.ProductID.ToString()));
                            strings.Add(MakeString("ProductName", info.DeviceID.ProductName));
                            strings.Add(MakeString("PropDeviceConfig", info.DeviceID.PropDeviceConfig?.ToString()));
                            strings.Add(MakeString("SerialNumber", info.DeviceID.SerialNumber));
                            strings.Add(MakeString("VendorID", info.DeviceID.VendorID.ToString()));
                            strings.Add(MakeString("Version", info.DeviceID.Version.ToString()));
                        }
                        if (info.ExperimentSettingsInfo != null)
                        {
                            // The counter numbers the instruments from 1, giving labels
                            // InstrumentName 1, InstrumentName 2 and so on, in the order
                            // GetInstrumentNames returns them.
                            var activeNames = info.ExperimentSettingsInfo.GetInstrumentNames();
                            int count=0;
                            // Each entry is a tuple, and only its first item, the name, is
                            // printed.
                            foreach (var name in activeNames)
                            {
                                count++;
                                strings.Add(MakeString(string.Format("InstrumentName {0}", count), name.Item1));
                            }
                        }
                        // FileDate equal to DateTime.MinValue means no date was stored, so N/A is
                        // shown instead of year 1.
                        if (info.FileDate.ToString(new System.Globalization.CultureInfo("de-DE")) == "01.01.0001 00:00:00")
                        {
                            strings.Add(MakeString("FileDate", "N/A"));
                        }
                        else
                        {
                            // Here a stored FileDate prints with the invariant culture's general
                            // pattern, not the "s" format that InfoMsrs uses.
                            strings.Add(MakeString("FileDate", info.FileDate.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                        }
                        if (info.MultiLinearLayoutInfo != null)
                        {
                            strings.Add(MakeString("MultiLinearLayoutInfo", info.MultiLinearLayoutInfo.ToString()));
                        }
                        strings.Add(MakeString("MultiLinearType", info.MultiLinearType.ToString()));
                        strings.Add(MakeString("MultiwellType", info.MultiwellType.ToString()));
                        // A zero duration is shown as N/A. The test compares the ToString text
                        // against "0".
                        if (info.RecordingDuration.ToString() == "0")
                        {
                            strings.Add(MakeString("RecordingDuration", "N/A"));
                        }
                        else
                        {
                            // Any non-zero duration prints through its own ToString, with no unit
                            // added.
                            strings.Add(MakeString("RecordingDuration", info.RecordingDuration.ToString()));
                        }
                        // Each stream adds four lines. Only the name label carries the counter, so
                        // SpecificType, StreamType and SourceInstrumentID repeat the same labels
                        // for every stream, and a parser must relate them to the preceding
                        // StreamName line.
                        if (info.StreamIDs != null)
                        {
                            int count =0;
                            foreach (var streamID in info.StreamIDs)
                            {
                                count++;
                                strings.Add(MakeString(string.Format("StreamName {0}",count), streamID.Name));
                                strings.Add(MakeString("SpecificType", streamID.SpecificType.ToString()));
                                strings.Add(MakeString("StreamType", streamID.StreamType.ToString()));
                                // A stream without a SourceInstrumentID prints this line with an
                                // empty value, because ?. yields null.
                                strings.Add(MakeString("SourceInstrumentID", streamID.SourceInstrumentID?.ToString()));
                            }
                        }
                        strings.Add(MakeString("W2100MultiWell", info.W2100MultiWell.ToString()));
                        

                    }
                    // Same MinValue test as for FileDate: an unset start or stop time is shown as
                    // N/A.
                    if (info.TimeRecorderStart.ToString(new System.Globalization.CultureInfo("de-DE")) == "01.01.0001 00:00:00")
                    {
                        strings.Add(MakeString("TimeRecorderStart", "N/A"));
                    }
                    else
                    {
                        strings.Add(MakeString("TimeRecorderStart", info.TimeRecorderStart.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                    }
                    if (info.TimeRecorderStop.ToString(new System.Globalization.CultureInfo("de-DE")) == "01.01.0001 00:00:00")
                    {
                        strings.Add(MakeString("TimeRecorderStop", "N/A"));
                    }
                    else
                    {
                        strings.Add(MakeString("TimeRecorderStop", info.TimeRecorderStop.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                    }
                    // Duration follows the recorder start and stop times at both levels.
                    strings.Add(MakeString("Duration", info.Duration));

                    // Each stream kind present in the file starts with a label prefixed
                    // "Separator*", followed by "*" lines for its details. A reader of the output
                    // can start a new group at each "Separator" line. Kinds the file lacks produce
                    // no lines.
                    if (info.HasElectrodeRawData)
                    {
                        // The value on a Separator line is always True, because the line is
                        // written only when its flag is set.
                        strings.Add(MakeString("Separator*HasElectrodeRawData", info.HasElectrodeRawData.ToString()));
                        // Sample rates are formatted with the invariant culture, so the decimal
                        // point is "." whatever the machine's locale.
                        strings.Add(MakeString("*ElectrodeDataSampleRate", info.ElectrodeDataSampleRate.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                        strings.Add(MakeString("*IsElectrodeRawDataSelected", info.IsElectrodeRawDataSelected.ToString()));
                        strings.Add(MakeString("*TotalElectrodeChannels", info.TotalElectrodeChannels.ToString()));
                        strings.Add(MakeString("*SelectedElectrodeChannels", info.SelectedElectrodeChannels.ToString()));
                        
                    }
                    // The groups follow a fixed order: electrode, digital, analog, spike cutouts,
                    // sweeps, trigger events, acceleration, filter, gyroscope, cross-channel,
                    // opto-stim, quality, spike timestamps, then HasTbsiQualityData. A missing
                    // kind simply drops out of the sequence.
                    if (info.HasDigitalRawData)
                    {
                        strings.Add(MakeString("Separator*HasDigitalRawData", info.HasDigitalRawData.ToString()));
                        strings.Add(MakeString("*DigitalDataSampleRate", info.DigitalDataSampleRate.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                        strings.Add(MakeString("*IsDigitalRawDataSelected", info.IsDigitalRawDataSelected.ToString()));
                        strings.Add(MakeString("*TotalDigitalChannels", info.TotalDigitalChannels.ToString()));
                        strings.Add(MakeString("*SelectedDigitalChannels", info.SelectedDigitalChannels.ToString()));
                    }
                    if (info.HasAnalogRawData)
                    {
                        strings.Add(MakeString("Separator*HasAnalogRawData", info.HasAnalogRawData.ToString()));
                        strings.Add(MakeString("*AnalogDataSampleRate", info.AnalogDataSampleRate.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                        strings.Add(MakeString("*IsAnalogRawDataSelected", info.IsAnalogRawDataSelected.ToString()));
                        strings.Add(MakeString("*TotalAnalogChannels", info.TotalAnalogChannels.ToString()));
                        strings.Add(MakeString("*SelectedAnalogChannels", info.SelectedAnalogChannels.ToString()));
                    }
                    // The spike-cutout group has no sample-rate line. It carries a tool-tip text
                    // next to its channel counts instead.
                    if (info.HasSpikeCutouts)
                    {
                        strings.Add(MakeString("Separator*HasSpikeCutouts", info.HasSpikeCutouts.ToString()));
                        strings.Add(MakeString("*IsSpikeCutoutsSelected", info.IsSpikeCutoutsSelected.ToString()));
                        strings.Add(MakeString("*SpikeCutoutToolTip", info.SpikeCutoutToolTip));
                        strings.Add(MakeString("*TotalSpikeCutoutChannels", info.TotalSpikeCutoutChannels.ToString()));
                        strings.Add(MakeString("*SelectedSpikeCutoutChannels", info.SelectedSpikeCutoutChannels.ToString()));
                    }
                    // The sweep, trigger-event, filter and cross-channel groups carry no channel
                    // counts. Only their flags and, where present, tool-tip texts are printed.
                    if (info.HasSweeps)
                    {
                        strings.Add(MakeString("Separator*HasSweeps", info.HasSweeps.ToString()));
                        strings.Add(MakeString("*SweepsToolTip", info.SweepsToolTip));
                        strings.Add(MakeString("*IsSweepsSelected", info.IsSweepsSelected.ToString()));
                    }
                    if (info.HasTriggerEvents)
                    {
                        strings.Add(MakeString("Separator*HasTriggerEvents", info.HasTriggerEvents.ToString()));
                        strings.Add(MakeString("*IsTriggerEventsSelected", info.IsTriggerEventsSelected.ToString()));
                        strings.Add(MakeString("*TriggerEventToolTip", info.TriggerEventToolTip));
                        strings.Add(MakeString("*HasTriggeredDataStreams", info.HasTriggeredDataStreams.ToString()));
                    }
                    if (info.HasAccelerationData)
                    {
                        strings.Add(MakeString("Separator*HasAccelerationData", info.HasAccelerationData.ToString()));
                        // In this group the selection flag comes before the sample rate, the
                        // reverse of the electrode, digital and analog groups.
                        strings.Add(MakeString("*IsAccelerationDataSelected", info.IsAccelerationDataSelected.ToString()));
                        strings.Add(MakeString("*AccelerationDataSampleRate", info.AccelerationDataSampleRate.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                        strings.Add(MakeString("*TotalAccelerationChannels", info.TotalAccelerationChannels.ToString()));
                        strings.Add(MakeString("*SelectedAccelerationChannels", info.SelectedAccelerationChannels.ToString()));
                    }
                    if (info.HasFilterData)
                    {
                        strings.Add(MakeString("Separator*HasFilterData", info.HasFilterData.ToString()));
                        strings.Add(MakeString("*IsFilterDataSelected", info.IsFilterDataSelected.ToString()));
                        strings.Add(MakeString("*FilterToolTip", info.FilterToolTip));
                    }
                    if (info.HasGyroscopeData)
                    {
                        strings.Add(MakeString("Separator*HasGyroscopeData", info.HasGyroscopeData.ToString()));
                        strings.Add(MakeString("*GyroscopeDataSampleRate", info.GyroscopeDataSampleRate.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                        strings.Add(MakeString("*IsGyroscopeDataSelected", info.IsGyroscopeDataSelected.ToString()));
                        strings.Add(MakeString("*TotalGyroscopeChannels", info.TotalGyroscopeChannels.ToString()));
                        strings.Add(MakeString("*SelectedGyroscopeChannels", info.SelectedGyroscopeChannels.ToString()));
                    }
                    if (info.HasCrossChannelData)
                    {
                        strings.Add(MakeString("Separator*HasCrossChannelData", info.HasCrossChannelData.ToString()));
                        strings.Add(MakeString("*IsCrossChannelDataSelected", info.IsCrossChannelDataSelected.ToString()));
                    }
                    if (info.HasOptoStimData)
                    {
                        strings.Add(MakeString("Separator*HasOptoStimData", info.HasOptoStimData.ToString()));
                        strings.Add(MakeString("*OptoStimDataSampleRate", info.OptoStimDataSampleRate.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                        strings.Add(MakeString("*IsOptoStimDataSelected", info.IsOptoStimDataSelected.ToString()));
                        strings.Add(MakeString("*TotalOptoStimChannels", info.TotalOptoStimChannels.ToString()));
                        strings.Add(MakeString("*SelectedOptoStimChannels", info.SelectedOptoStimChannels.ToString()));
                    }
                    if (info.HasQualityData)
                    {
                        strings.Add(MakeString("Separator*HasQualityData", info.HasQualityData.ToString()));
                        strings.Add(MakeString("*QualityDataSampleRate", info.QualityDataSampleRate.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                        strings.Add(MakeString("*IsQualityDataSelected", info.IsQualityDataSelected.ToString()));
                        strings.Add(MakeString("*TotalQualityChannels", info.TotalQualityChannels.ToString()));
                        strings.Add(MakeString("*SelectedQualityChannels", info.SelectedQualityChannels.ToString()));
                    }
                    if (info.HasSpikeTimestamps)
                    {
                        strings.Add(MakeString("Separator*HasSpikeTimestamps", info.HasSpikeTimestamps.ToString()));
                        strings.Add(MakeString("*SpikeTimestampToolTip", info.SpikeTimestampToolTip));
                        strings.Add(MakeString("*IsSpikeTimestampsSelected", info.IsSpikeTimestampsSelected.ToString()));
                        strings.Add(MakeString("*TotalSpikeTimestampChannels", info.TotalSpikeTimestampChannels.ToString()));
                        strings.Add(MakeString("*SelectedSpikeTimestampChannels", info.SelectedSpikeTimestampChannels.ToString()));
                    }
                    if (info.HasTbsiQualityData)
                    {
                        strings.Add(MakeString("Separator*HasTbsiQualityData", info.HasTbsiQualityData.ToString()));
                        strings.Add(MakeString("*TbsiQualityDataSampleRate", info.TbsiQualityDataSampleRate.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                        strings.Add(MakeString("*IsTbsiQualityDataSelected", info.IsTbsiQualityDataSelected.ToString()));
                        strings.Add(MakeString("*TotalTbsiQualityChannels", info.TotalTbsiQualityChannels.ToString()));
                        strings.Add(MakeString("*SelectedTbsiQualityChannels", info.SelectedTbsiQualityChannels.ToString()));
                        
                    }
                    // Array names also go into block 0 here, as a header plus one line per name.
                    // This happens only when there is at least one name, and at both levels 3 and
                    // 4.
                    if (info.ArrayNames.Count != 0)
                    {
                        blocks[0].Add(MakeString("ArrayNames", " "));
                        foreach (var name in info.ArrayNames)
                        {
                            blocks[0].Add(MakeString(" -Arrayname", name));
                        }
                    }
                }
                if (pCmdOptions.Debug)
                {
                    Console.WriteLine("Infos read");
                }
            }
            else
            {
                // ReadAllMcdInfo never merges these null lists. On failure it builds its own
                // result from the message instead.
                return (ResultTuple.CreateFailTuple("Failed to open Mcd File"), (null, null));
            }

            // This return is reached for every level when info is set. Levels other than 1 to 4
            // give an empty flat list and a single empty block.
            return (ResultTuple.CreateOkTuple(), (strings, blocks));
        }
        /// <summary>
        /// Builds "label: " + sep + value. For example, "Duration" and "00:05:00" become "Duration:
        /// ²00:05:00". A null value yields an empty text after the separator.
        /// </summary>
        private string MakeString(string label, string val)
        {
            // sep is read at the moment each line is built. A later change to the static field
            // affects lines built afterwards, not lines already returned.
            return string.Format("{0}: {1}{2}", label, sep, val);
        }
    }
    
}

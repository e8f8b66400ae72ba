/*
 * Works out the data folder, chooses which recording files to handle, and reads metadata from
 * three kinds of file into a SettingsFileInfo. GetDataPath writes DataPath onto the
 * FileInfoReaderOptions object it is given and returns that same object. WhatFileToUse and the
 * Open* methods then read DataPath from that object. WhatFileToUse turns the options into a list
 * of entries, each pairing a ResultTuple status with a file name, folder and dotted extension, so
 * most problems arrive as fail entries rather than exceptions. OpenMsrsFile, OpenMw_C2DFile and
 * OpenMcdFile each check a fixed configuration folder before returning a status plus the gathered
 * info, and the Debug option adds console tracing throughout.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using Branelor.DataInterface;
using CaldaNor;
using Branelor.RawDataFileIO;
using DataStream = Branelor.DataStream;

namespace FileInfoIO
{
    /// <summary>
    /// Has no fields, so every method works only on its arguments and the file system.
    /// </summary>
    public class InfoOpener
    {
        /// <summary>
        /// Fills DataPath according to where the program was started and returns the same options
        /// object it was given, changed in place.
        /// </summary>
        public FileInfoReaderOptions GetDataPath(FileInfoReaderOptions pCmdOptions)
        {
            if (pCmdOptions.Debug)
            {
                Console.WriteLine("Program was executed on: " + pCmdOptions.WhereProgramWasExecuted);
            }

            // Unless WhatProgramWasExecuted is one of these two names, any DataPath already given
            // is replaced by the working directory. Only for those two names is a given DataPath
            // kept or resolved below.
            if ((pCmdOptions.WhereProgramWasExecuted != "msvsmon") && (pCmdOptions.WhereProgramWasExecuted != "VsDebugConsole"))
            {
                pCmdOptions.DataPath = Environment.CurrentDirectory;
            }
            else
            {
                try
                {
                    // With no DataPath, the value comes from key PathToExperimenterDataFiles in
                    // the Config section of an ini file under the APPDATA folder. Each failed step
                    // writes its error text into DataPath itself, so callers receive that text as
                    // if it were the path.
                    if (pCmdOptions.DataPath == null || pCmdOptions.DataPath == null)
                    {
                        if (pCmdOptions.Debug)
                        {
                            Console.WriteLine("Get DataPath from IniFile");
                        }

                        string iniFilePath = Environment.GetEnvironmentVariable("APPDATA") + "\\Multi Channel Systems\\Multi Channel Analyzer\\Multi Channel Analyzer.ini";
                        
                        if (File.Exists(iniFilePath))
                        {
                            List<string> iniPath = iniFilePath.Split('\\').ToList();
                            if (iniPath.Count > 0)
                            {
                                CaldaNor.IniFileHandler searchinginiPath = new CaldaNor.IniFileHandler(iniFilePath, false);
                                // Only the Config section is read; if it is absent, DataPath gets
                                // an error text instead of a folder.
                                if (searchinginiPath.SectionNames.Contains<string>("Config"))
                                {
                                    CaldaNor.IniFileSection iniSection = searchinginiPath["Config"];
                                    pCmdOptions.DataPath = iniSection["PathToExperimenterDataFiles"];
                                }
                                else
                                {
                                    pCmdOptions.DataPath = "Sections don't contain \"Config\".";
                                }
                            }
                            else
                            {
                                pCmdOptions.DataPath = "iniPath.Count is smaller than 1.";
                            }
                        }
                        else
                        {
                            pCmdOptions.DataPath = ".ini File doesn't exist.";
                        }
                        if (pCmdOptions.Debug)
                        {
                            Console.WriteLine("Got Path");
                        }
                    }
                    else
                    {
                        // A DataPath of "." becomes the current working directory; the two lines
                        // above print even when Debug is off.
                        if (pCmdOptions.DataPath == ".")
                        {
                            Console.WriteLine("Get Full Path: " + Path.GetFullPath("."));
                            Console.WriteLine("GetCurrentDirectory: " + Directory.GetCurrentDirectory());
                            pCmdOptions.DataPath = Directory.GetCurrentDirectory();
                        }
                        // A DataPath of ".." is also set to the current working directory; its
                        // parent is only written to the console.
                        if (pCmdOptions.DataPath == "..")
                        {
                            pCmdOptions.DataPath = Directory.GetCurrentDirectory();
                            Console.WriteLine(Directory.GetParent(pCmdOptions.DataPath));
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception from the ini lookup or path resolution leaves DataPath as
                    // "N/A" instead of leaving the method.
                    pCmdOptions.DataPath = "N/A";
                }

            }
            if (pCmdOptions.Debug)
            {
                Console.WriteLine("DataPath: " + pCmdOptions.DataPath);
            }
            return pCmdOptions;
        }

        /// returns all the needed information to open the data file
        public List<(ResultTuple, (string fileName, string filePath, string fileExt))> WhatFileToUse(FileInfoReaderOptions pCmdOptions)
        {
            
            // Checks run in a fixed order: the help flags, then PrintAll, then a single file name.
            // The first check that applies returns, and -e without -a ends in a fail entry.
            if (pCmdOptions.Debug)
            {

                Console.WriteLine(string.Format("WhatFileToUse with pCMDOptions: \nInfo: {0} \nFileName: {1} \nDataPath: {2}", 
                    pCmdOptions.Information ,pCmdOptions.FileName, pCmdOptions.DataPath) + 
                    string.Format("\nFileExtension: {0}\nHelp: {1} \nHelp2: {2} \nOutputType: {3} \nPrintAll: {4}",
                    pCmdOptions.FileExtension,pCmdOptions.Help,pCmdOptions.Help2,pCmdOptions.OutputType,pCmdOptions.PrintAll));
            }

            // Each entry is (status, (fileName, filePath, fileExt)). Fail entries carry three
            // nulls, so readers must test the status before using the strings.
            var resultList = new List<(ResultTuple, (string fileName, string filePath, string fileExt))>();

            if (pCmdOptions.Help || pCmdOptions.Help2)
            {
                if (pCmdOptions.Debug)
                {
                    Console.WriteLine("Help true");
                    Console.WriteLine("Print help msg in InfoOpener at l.168");
                }
                // Help wins over every other option: the list holds one fail entry, and its
                // message is what the caller sees.
                var resultTuple = ResultTuple.CreateFailTuple("Print help msg in InfoOpener at l.168");
                resultList.Add((resultTuple, (null, null, null)));
                return resultList;
            }

            if (pCmdOptions.PrintAll)
            {
                try
                {

                    // Collects files under DataPath and all of its subfolders. Each pass reads one
                    // folder's files, appends that folder's subfolders to the end of allFolders
                    // and removes the folder. The while loop repeats until no folder is left, so a
                    // folder skipped by the shifting index is taken on the next pass.
                    List<string> allFiles = Directory.GetFiles(pCmdOptions.DataPath).ToList();
                    List<string> allFolders = Directory.GetDirectories(pCmdOptions.DataPath).ToList();
                    while (allFolders.Count > 0)
                    {
                        for (int i = 0; i < allFolders.Count; i++)
                        {
                            allFiles.AddRange(Directory.GetFiles(allFolders[i]));
                            allFolders.AddRange(Directory.GetDirectories(allFolders[i]));
                            allFolders.Remove(allFolders[i]);
                        }
                    }

                    if (pCmdOptions.Debug)
                    {
                        Console.WriteLine("Got all files for -a");
                    }
                    foreach (string file in allFiles)
                    {
                        if (pCmdOptions.Debug)
                        {
                            Console.WriteLine("File: " + file);
                        }
                        if (pCmdOptions.FileExtension == null)
                        {
                            // With no -e, a file is kept when its full path ends with one of five
                            // suffixes; the match is on the text alone, without the dot.
                            if (file.EndsWith("msrs") || file.EndsWith("mwc") || file.EndsWith("mwd") || file.EndsWith("c2d") || file.EndsWith("mcd"))
                            {
                                if (pCmdOptions.Debug)
                                {
                                    Console.WriteLine("Valid FileExtension");
                                }
                                // file is a full path, so the name part keeps its folders:
                                // "C:\d\sub\rec.mcd" yields name "C:\d\sub\rec" and extension
                                // ".mcd", while filePath is still DataPath.
                                var fileExtFilename = GetFileExtAndName(file);

                                if (pCmdOptions.Debug)
                                {
                                    Console.WriteLine("fileName: " + fileExtFilename.fileName + ", pCmdOptions.DataPath: " + pCmdOptions.DataPath + ", fileExt: " + fileExtFilename.fileExt);
                                }

                                // Each match gets its own OK entry, in collection order:
                                // top-folder files first, then those of the subfolders.
                                var resultTuple = ResultTuple.CreateOkTuple();
                                resultList.Add((resultTuple, (fileExtFilename.fileName, pCmdOptions.DataPath, fileExtFilename.fileExt)));
                            }

                        }
                        else if (pCmdOptions.FileExtension != null)
                        {
                            if (pCmdOptions.Debug)
                            {
                                Console.WriteLine("FileExtension: " + pCmdOptions.FileExtension);
                            }
                            // This tests the requested extension. A known extension adds each file
                            // ending with it. An unknown one adds one fail entry per file.
                            if (pCmdOptions.FileExtension.EndsWith("mcd") || pCmdOptions.FileExtension.EndsWith("c2d") || pCmdOptions.FileExtension.EndsWith("mwd") || pCmdOptions.FileExtension.EndsWith("mwc") || pCmdOptions.FileExtension.EndsWith("msrs"))
                            {
                                if (!file.EndsWith(pCmdOptions.FileExtension))
                                {
                                    continue;
                                }
                                var fileExtFilename = GetFileExtAndName(file);
                                
                                var resultTuple = ResultTuple.CreateOkTuple();
                                resultList.Add((resultTuple, (fileExtFilename.fileName, pCmdOptions.DataPath, fileExtFilename.fileExt)));
                            }
                            else
                            {
                                var resultTuple = ResultTuple.CreateFailTuple("Error: Unknown Extension: " + pCmdOptions.FileExtension);
                                resultList.Add((resultTuple, (null, null, null)));
                            }
                            if (pCmdOptions.Debug)
                            {
                                Console.WriteLine("Added File or FailTuple");
                            }
                        }
                    }
                    // If no file matches, the list returned here is empty and holds no fail entry.
                    return resultList;
                }
                catch (Exception printAllExcep)
                {
                    // An error while listing folders appends one fail entry after any entries
                    // already added, and the list is returned.
                    var resultTuple = ResultTuple.CreateFailTuple("\nError: " + printAllExcep.Message);
                    resultList.Add((resultTuple, (null, null, null)));
                    return resultList;
                }
            }

            if (pCmdOptions.FileExtension == null)
            {
                try
                {
                    // -i and its value are always added, so argsDummy has at least two items and
                    // any FileName makes it at least three. As a result, the test below passes
                    // whenever FileName is set.
                    var argsDummy = MakeArgsDummy(pCmdOptions);
                    if (pCmdOptions.Debug)
                    {
                        Console.WriteLine("Made ArgsDummy");
                    }
                    var resultTuple = ResultTuple.CreateOkTuple();
                    if ((argsDummy.Count > 2 || pCmdOptions.DataPath == null) && pCmdOptions.FileName != null)
                    {
                        if (pCmdOptions.OutputType != null)
                        {
                            // The last dot-separated piece is the extension: "rec.01.mcd" gives
                            // ".mcd" and the name "rec.01". A name without a dot, such as "rec",
                            // gives extension ".rec" and name "rec", because Replace then finds
                            // nothing to remove.
                            List<string> nameSplitting = pCmdOptions.FileName.Split('.').ToList();

                            string realFileExt = "." + nameSplitting[nameSplitting.Count - 1];
                            string filename = pCmdOptions.FileName.Replace(realFileExt, "");
                            resultList.Add((resultTuple, (filename, pCmdOptions.DataPath, realFileExt)));
                            if (pCmdOptions.Debug)
                            {
                                Console.WriteLine("Added File");
                            }
                        }
                        else
                        {
                            // Builds the same entry as the branch above; OutputType does not
                            // change the result here.
                            List<string> nameSplitting = pCmdOptions.FileName.Split('.').ToList();
                            string realFileExt = "." + nameSplitting[nameSplitting.Count - 1];
                            resultList.Add((resultTuple, (pCmdOptions.FileName.Replace("." + nameSplitting[nameSplitting.Count - 1], ""), pCmdOptions.DataPath, realFileExt)));
                            if (pCmdOptions.Debug)
                            {
                                Console.WriteLine("Added File");
                            }
                        }


                        return resultList;
                    }
                    else
                    {
                        // Reached when no file name was given, or when nothing was set beyond
                        // "-i" and DataPath is not null.
                        var fileTupleFail = ResultTuple.CreateFailTuple("Print help msg in InfoOpener at l.372");
                        resultList.Add((fileTupleFail, (null, null, null)));
                    }

                    if (pCmdOptions.Debug)
                    {
                        Console.WriteLine("Added FileTuple");
                    }

                    return resultList;
                }
                catch (CmdLineParser.CmdLineParserException parserExcept)
                {
                    var fileTupleFail = ResultTuple.CreateFailTuple("Print help msg in InfoOpener at l.381\nError: " + parserExcept.Message);
                    resultList.Add((fileTupleFail, (null, null, null)));
                    if (pCmdOptions.Debug)
                    {
                        Console.WriteLine("Added FailTuple");
                    }
                    return resultList;
                }

            }
            else
            {
                // An extension given without PrintAll is rejected with a single fail entry.
                var fileTupleFail = ResultTuple.CreateFailTuple("\"-e\" can only be combined with \"-a\"");
                resultList.Add((fileTupleFail, (null, null, null)));
                if (pCmdOptions.Debug)
                {
                    Console.WriteLine("Added FailTuple");
                }
                return resultList;
            }

        }

        /// <summary>
        /// Splits on every dot: the last piece becomes the dotted extension and the rest are joined
        /// back with dots, so "a.b.mcd" gives (".mcd", "a.b"). The loop puts a dot before each
        /// piece and Remove(0,1) drops the first one. The tuple holds the extension first and the
        /// name second.
        /// </summary>
        private static (string fileExt, string fileName) GetFileExtAndName(string file)
        {
            List<string> fileExtCheck = file.Split('.').ToList();
            if (fileExtCheck.Count < 2)
            {
                return (string.Empty, file);
            }
            string realFileExt = "." + fileExtCheck[fileExtCheck.Count - 1];
            fileExtCheck.RemoveAt(fileExtCheck.Count - 1);
            string filename = "";
            if (fileExtCheck.Count > 1)
            {
                foreach (var item in fileExtCheck)
                {
                    filename = filename + "." + item;
                }
                filename = filename.Remove(0,1);
            }
            else
            {
                // A single remaining piece is the whole name. A path with no dot at all was
                // returned above with an empty extension.
                filename = fileExtCheck[0];
            }
            return (realFileExt, filename);
        }

        /// <summary>
        /// Opens a settings file at DataPath joined with fileName through SettingsFileHandler and
        /// fills a SettingsFileInfo from the loaded StreamSettingsPersistent. If the fixed
        /// configuration folder is missing, a fail tuple with null payloads is returned before
        /// anything is opened.
        /// </summary>
        public (ResultTuple, (StreamSettingsPersistent, SettingsFileInfo)) OpenMsrsFile(string fileName, FileInfoReaderOptions pCmdOptions)
        {
            const string ConfigDir = @"c:\Program Files\Multi Channel Analyzer\ConfigFiles\";
            if (!Directory.Exists(ConfigDir))
                return (ResultTuple.CreateFailTuple(@"config directory not found: c:\Program Files\Multi Channel Analyzer\ConfigFiles\"), (null, null));

            SettingsFileHandler settingsFileHandler = new SettingsFileHandler(pCmdOptions.DataPath, ConfigDir);
            ResultTuple result;

            result = settingsFileHandler.OpenSettingsFile(Path.Combine(pCmdOptions.DataPath, fileName), out StreamSettingsPersistent ssp, true, out ExperimentSettingsInfo experimentSettingsInfo);
            if (result.IsOK() && pCmdOptions.Debug)
            {
                Console.WriteLine("result.IsOK()");
            }

            // Two message texts end the method early with the handler's own result and null
            // payloads: one starting with "Could not find", and the exact text about 'Average'.
            // With any other message, the code goes on to use ssp.
            if (result.Message.StartsWith("Could not find"))
                return (result, (null, null));

            if (result.Message == "Requested value 'Average' was not found.")
                return (result, (null, null));

            // The info is created with the handler's settings extension and the sampled data
            // extension, and ssp.MakeSettingsFileInfo then fills it.
            SettingsFileInfo info = new SettingsFileInfo(SettingsFileHandler.SettingsExtension, StreamSettingsPersistent.SampledDataFileExtension);
            ssp.MakeSettingsFileInfo(info, true);

            if (pCmdOptions.Debug)
            {
                Console.WriteLine("ssp & info creation success");
            }
            // The status returned is a new OK tuple, not result.
            return (ResultTuple.CreateOkTuple(), (ssp, info));
        }

        /// <summary>
        /// Reads the header and stream list of a multiwell file through Reader. It returns header
        /// lines plus a SettingsFileInfo marked as multiwell layout. fileExtension is appended as
        /// plain text after the Path.Combine, so it must carry its dot: ("C:\d", "rec", ".mwd")
        /// opens "C:\d\rec.mwd", which is the shape WhatFileToUse produces.
        /// </summary>
        public (ResultTuple, (List<string>, SettingsFileInfo)) OpenMw_C2DFile(FileInfoReaderOptions pCmdOptions, string fileName, string fileExtension)
        {
            const string ConfigDir = @"c:\Program Files\Multi Channel Analyzer\ConfigFiles\";
            if (!Directory.Exists(ConfigDir))
                return (ResultTuple.CreateFailTuple(@"config directory not found: c:\Program Files\Multi Channel Analyzer\ConfigFiles\"), (null, null));
            
            
            List<string> infoMsg = new List<string> { };
            // StreamIDs starts empty and collects one StreamID for each stream found in any
            // recording below.
            SettingsFileInfo info = new SettingsFileInfo(String.Empty, "mwc,mwd")
            {
                StreamIDs = new List<BranelorSDK.Core.Streams.StreamID>(),
                IsMultiwellLayout = true,
                DataSource = "Multiwell-MEA",
            };
            string file = Path.Combine(pCmdOptions.DataPath, fileName);
            file += fileExtension;
            Reader w_c2dReader = new Reader();
            if (pCmdOptions.Debug)
            {
                Console.WriteLine("Created Reader");
            }
            try
            {
                w_c2dReader.FileOpen(file);
                FileInfo w_c2dFileInfo = new FileInfo(file);
                if (pCmdOptions.Debug)
                {
                    Console.WriteLine("Opened File & made new FileInfo");
                }
                // FileSize comes from the file system; the other fields are copied from the file
                // header, with the name and version trimmed.
                info.FileSize = w_c2dFileInfo.Length;
                info.MeaID = w_c2dReader.FileHdr.MeaLayout;
                info.MeaName = w_c2dReader.FileHdr.MeaName.Trim();
                info.SoftwareVersion = w_c2dReader.FileHdr.ProgramVersion.Trim();
                info.TimeRecorderStart = w_c2dReader.FileHdr.Date;
                info.FileGuid = w_c2dReader.FileHdr.Guid;

                // Each infoMsg line joins a label and a header value with the same separator
                // character.
                infoMsg.Add("FileID: \u00b2" + w_c2dReader.FileHdr.Magic);
                infoMsg.Add("MeaSN: \u00b2" + w_c2dReader.FileHdr.MeaSN);
                infoMsg.Add("ProgramName: \u00b2" + w_c2dReader.FileHdr.ProgramName);

                // Every recording is scanned. Streams from all recordings go into the same
                // StreamIDs list, and the Has/Is flags are only ever set to true, never reset.
                foreach (KeyValuePair<Int32, RecordingHeader> pair in w_c2dReader.RecordingHdr)
                {
                    
                    if (pair.Value.AnalogStreams.Count > 0)
                    {
                        info.TimeRecorderStart = w_c2dReader.FileHdr.Date;

                        // Each analog stream is classed by its sub type: Signal becomes electrode
                        // raw, SignalWide becomes analog raw and Digital becomes digital data.
                        // Other sub types add nothing, and each new settings object gets the
                        // dictionary key as its StreamID.Guid.
                        foreach (KeyValuePair<Guid, DataStream.InfoStreamAnalog> SensorPair in pair.Value.AnalogStreams.ToList())
                        {

                            //Electrode Raw
                            if (SensorPair.Value.DataSubType == DataStream.enAnalogSubType.Signal)
                            {
                                info.HasElectrodeRawData = true;
                                info.IsElectrodeRawDataSelected = true;
                                BranelorSDK.Core.Streams.SampledDataStreamSettings analog = new BranelorSDK.Core.Streams.SampledDataStreamSettings(
                                    streamType: BranelorSDK.Core.Streams.EnStreamType.SampledData,
                                    subType: BranelorSDK.Core.Streams.EnStreamSpecificType.SampledElectrodeRaw,
                                    name: "Electrode Raw Data",
                                    isCacheStream: true);
                                analog.StreamID.Guid = SensorPair.Key;
                                info.StreamIDs.Add(analog.StreamID);
                            }

                            //Analog Raw
                            if (SensorPair.Value.DataSubType == DataStream.enAnalogSubType.SignalWide)
                            {
                                info.HasAnalogRawData = true;
                                info.IsAnalogRawDataSelected = true;
                                BranelorSDK.Core.Streams.SampledDataStreamSettings electrode = new BranelorSDK.Core.Streams.SampledDataStreamSettings(
                                    streamType: BranelorSDK.Core.Streams.EnStreamType.SampledAnalog,
                                    subType: BranelorSDK.Core.Streams.EnStreamSpecificType.SampledAnalogRaw,
                                    name: "Analog Raw Data",
                                    isCacheStream: true);
                                electrode.StreamID.Guid = SensorPair.Key;
                                info.StreamIDs.Add(electrode.StreamID);
                            }

                            //Digital
                            else if (SensorPair.Value.DataSubType == DataStream.enAnalogSubType.Digital)
                            {
                                info.HasDigitalRawData = true;
                                info.IsDigitalRawDataSelected = true;
                                BranelorSDK.Core.Streams.SampledDataStreamSettings electrode = new BranelorSDK.Core.Streams.SampledDataStreamSettings(
                                    streamType: BranelorSDK.Core.Streams.EnStreamType.SampledDigitalRaw,
                                    subType: BranelorSDK.Core.Streams.EnStreamSpecificType.SampledDigitalRaw,
                                    name: "Digital Data",
                                    isCacheStream: true);
                                electrode.StreamID.Guid = SensorPair.Key;
                                info.StreamIDs.Add(electrode.StreamID);
                            }

                        }
                    }

                    List<KeyValuePair<Guid, DataStream.InfoStreamSegment>> segmentStreams = pair.Value.SegmentStreams.ToList();


                    // Spikes
                    if (segmentStreams.Count > 0)
                    {
                        // A segment stream of sub type Spike becomes a spike stream; every other
                        // segment sub type becomes a sweep stream.
                        foreach (KeyValuePair<Guid, DataStream.InfoStreamSegment> SensorPair in segmentStreams)
                        {
                            BranelorSDK.Core.Streams.SampledDataStreamSettings segment;
                            if (SensorPair.Value.DataSubType == DataStream.enSegmentSubType.Spike)
                            {
                                segment = new BranelorSDK.Core.Streams.SampledDataStreamSettings(
                                            streamType: BranelorSDK.Core.Streams.EnStreamType.Spike,
                                            subType: BranelorSDK.Core.Streams.EnStreamSpecificType.SpikeDefault,
                                            name: "Spikes",
                                            isCacheStream: true);
                                info.HasSpikeCutouts = true;
                                info.IsSpikeCutoutsSelected = true;
                            }
                            else
                            {
                                segment = new BranelorSDK.Core.Streams.SampledDataStreamSettings(
                                        streamType: BranelorSDK.Core.Streams.EnStreamType.Sweep,
                                        subType: BranelorSDK.Core.Streams.EnStreamSpecificType.SweepDefault,
                                        name: "Sweep Data",
                                        isCacheStream: true);
                                info.HasSweeps = true;
                                info.IsSweepsSelected = true;
                            }
                            segment.StreamID.Guid = SensorPair.Key;
                            info.StreamIDs.Add(segment.StreamID);
                        }
                    }

                    // Events
                    List<KeyValuePair<Guid, DataStream.InfoStreamEvent>> eventStreams = pair.Value.EventStreams.ToList();
                    // Any event stream sets the trigger flags, and then each event stream adds one
                    // Event stream ID.
                    if (eventStreams.Count > 0)
                    {
                        info.HasTriggerEvents = true;
                        info.IsTriggerEventsSelected = true;
                        foreach (KeyValuePair<Guid, DataStream.InfoStreamEvent> SensorPair in pair.Value.EventStreams)
                        {
                            BranelorSDK.Core.Streams.SampledDataStreamSettings analog = new BranelorSDK.Core.Streams.SampledDataStreamSettings(
                                    streamType: BranelorSDK.Core.Streams.EnStreamType.Event,
                                    subType: BranelorSDK.Core.Streams.EnStreamSpecificType.EventDefault,
                                    name: "Event Data",
                                    isCacheStream: true);
                            analog.StreamID.Guid = SensorPair.Key;
                            info.StreamIDs.Add(analog.StreamID);
                        }
                    }

                }
                if (pCmdOptions.Debug)
                {
                    Console.WriteLine("Added all infos to info & ssp");
                }
                return (ResultTuple.CreateOkTuple(), (infoMsg, info));
            }
            catch (Exception w_c2dExcept)
            {
                // Any exception while opening or reading returns a fail tuple naming the full file
                // path, with both payloads null.
                return (ResultTuple.CreateFailTuple("Failed to read Multiwell Screen file: " + file + "\nError: " + w_c2dExcept.Message), (default(List<string>), default(SettingsFileInfo)));
            }
        }

        /// <summary>
        /// Opens an experiment file through McdFileHandler, passing loadList on. It copies the
        /// file's summary into a SettingsFileInfo whose Is*Selected flags mirror the matching Has*
        /// values. The handler is built before the configuration folder is checked, but a missing
        /// folder still returns a fail tuple before any file is opened.
        /// </summary>
        public (ResultTuple, (List<string>, SettingsFileInfo)) OpenMcdFile(ExperimentFileInfo fileInfo, bool loadList, FileInfoReaderOptions pCmdOptions)
        {
            const string ConfigDir = @"c:\Program Files\Multi Channel Analyzer\ConfigFiles\";
            SettingsFileInfo mcdInfo = new SettingsFileInfo(string.Empty, "mcd");
            List<string> infoMsg = new List<string>();
            McdFileHandler McdHandler = new McdFileHandler(ConfigDir);
            if (!Directory.Exists(ConfigDir))
                return (ResultTuple.CreateFailTuple(@"Directory of configuration files not found: c:\Program Files\Multi Channel Analyzer\ConfigFiles\"), (null, null));

            try
            {
                var openResult = McdHandler.OpenMcdFile(fileInfo, loadList, out var mcdFileInfo);
                if (openResult.IsOK())
                {
                    if (pCmdOptions.Debug)
                    {
                        Console.WriteLine("openResult.IsOK()");
                    }

                    mcdInfo.BaseFileName = fileInfo.FileName;
                    mcdInfo.HasElectrodeRawData = mcdFileInfo.HasElectrodeRawData();
                    mcdInfo.IsElectrodeRawDataSelected = mcdFileInfo.HasElectrodeRawData();
                    mcdInfo.HasAnalogRawData = mcdFileInfo.HasAnalogRawData();
                    mcdInfo.IsAnalogRawDataSelected = mcdFileInfo.HasAnalogRawData();
                    mcdInfo.HasDigitalRawData = mcdFileInfo.HasDigitalRawData();
                    mcdInfo.IsDigitalRawDataSelected = mcdFileInfo.HasDigitalRawData();
                    mcdInfo.IsFilterDataSelected = mcdFileInfo.HasFilterData();
                    mcdInfo.HasFilterData = mcdFileInfo.HasFilterData();
                    mcdInfo.HasCrossChannelData = mcdFileInfo.HasCrossChannelData();
                    mcdInfo.IsCrossChannelDataSelected = mcdFileInfo.HasCrossChannelData();
                    mcdInfo.HasTriggerEvents = mcdFileInfo.HasTriggerEvents;
                    mcdInfo.IsTriggerEventsSelected = mcdFileInfo.HasTriggerEvents;
                    // Spike timestamps are reported from HasSpikeCutoutData as well; there is no
                    // separate timestamp check here.
                    mcdInfo.HasSpikeCutouts = mcdFileInfo.HasSpikeCutoutData();
                    mcdInfo.IsSpikeCutoutsSelected = mcdFileInfo.HasSpikeCutoutData();
                    mcdInfo.SpikeCutoutToolTip = mcdFileInfo.SpikeCutoutToolTip;
                    mcdInfo.HasSpikeTimestamps = mcdFileInfo.HasSpikeCutoutData();
                    mcdInfo.IsSpikeTimestampsSelected = mcdFileInfo.HasSpikeCutoutData();
                    mcdInfo.SpikeTimestampToolTip = mcdFileInfo.SpikeTimestampToolTip;
                    // Sweeps are always reported as absent for this kind of file, whatever it
                    // contains.
                    mcdInfo.HasSweeps = false;
                    mcdInfo.IsSweepsSelected = false;
                    mcdInfo.SweepsToolTip = string.Empty;
                    mcdInfo.HasTriggeredDataStreams = mcdFileInfo.IsTriggeredFile;
                    mcdInfo.TimeRecorderStart = mcdFileInfo.GetStartTime();
                    mcdInfo.TimeRecorderStop = mcdFileInfo.GetStopTime();
                    mcdInfo.TotalElectrodeChannels = mcdFileInfo.TotalElectrodeChannels;
                    mcdInfo.SelectedElectrodeChannels = mcdFileInfo.SelectedElectrodeChannels;
                    mcdInfo.ElectrodeDataSampleRate = mcdFileInfo.ElectrodeSampleRate;
                    mcdInfo.TotalAnalogChannels = mcdFileInfo.TotalAnalogChannels;
                    mcdInfo.SelectedAnalogChannels = mcdFileInfo.SelectedAnalogChannels;
                    mcdInfo.AnalogDataSampleRate = mcdFileInfo.AnalogSampleRate;
                    mcdInfo.TotalDigitalChannels = mcdFileInfo.TotalDigitalChannels;
                    mcdInfo.SelectedDigitalChannels = mcdFileInfo.SelectedDigitalChannels;
                    mcdInfo.DigitalDataSampleRate = mcdFileInfo.DigitalSampleRate;
                    mcdInfo.SoftwareVersion = mcdFileInfo.SwVersion;
                    mcdInfo.DataSource = mcdFileInfo.DataSource;
                    mcdInfo.MeaName = mcdFileInfo.MeaName;
                    mcdInfo.IsMultiwellLayout = false;

                    // The file size is read from the directory and file name held in fileInfo.
                    FileInfo fileinfo = new FileInfo(Path.Combine(fileInfo.FileDirectory, fileInfo.FileName));
                    mcdInfo.FileSize = fileinfo.Length;
                    // infoMsg carries one fixed entry; unlike OpenMw_C2DFile, no header lines are
                    // added.
                    infoMsg.Add("ErrorAvoider");
                    if (pCmdOptions.Debug)
                    {
                        Console.WriteLine("Got infos");
                    }
                    return (ResultTuple.CreateOkTuple(), (infoMsg, mcdInfo));
                }
                else
                {
                    // A failed open passes the handler's message on with null payloads; an
                    // exception does the same with the exception's message.
                    return (ResultTuple.CreateFailTuple(openResult.Message), (null, null));
                }
            }
            catch (Exception fileNotReadExcept)
            {
                return (ResultTuple.CreateFailTuple(fileNotReadExcept.Message), (null, null));
            }
        }

        /// <summary>
        /// Rebuilds a command-line style argument list from the options in a fixed order: file
        /// name, -e value, -p value, -o value, -a, -i value, -h, -?. Debug is never included. With
        /// FileName "rec.mcd", DataPath "C:\d" and no other flags, the list is "rec.mcd", "-p",
        /// "C:\d", "-i" and the Information text.
        /// </summary>
        public List<string> MakeArgsDummy(FileInfoReaderOptions pCmdOptions)
        {

            if (pCmdOptions.Debug)
            {
                Console.WriteLine("Beginning of ArgsDummyMaking");
            }

            var argsDummy = new List<string>();

            if (pCmdOptions.FileName != null)
            {
                argsDummy.Add(pCmdOptions.FileName);
            }
            if (pCmdOptions.FileExtension != null)
            {
                argsDummy.Add("-e");
                argsDummy.Add(pCmdOptions.FileExtension);
            }
            if (pCmdOptions.DataPath != null)
            {
                argsDummy.Add("-p");
                argsDummy.Add(pCmdOptions.DataPath);
            }

            if (pCmdOptions.OutputType != null)
            {
                argsDummy.Add("-o");
                argsDummy.Add(pCmdOptions.OutputType);
            }

            if (pCmdOptions.PrintAll)
            {
                argsDummy.Add("-a");
            }
            
                // -i and Information's text are added unconditionally, so the list always holds at
                // least these two items.
                argsDummy.Add("-i");
                argsDummy.Add(pCmdOptions.Information.ToString());
            
            if (pCmdOptions.Help)
            {
                argsDummy.Add("-h");
            }
            if (pCmdOptions.Help2)
            {
                argsDummy.Add("-?");
            }
            if (pCmdOptions.Debug)
            {
                Console.WriteLine("End of creating ArgsDummy");
            }

            return argsDummy;
        }
    }
}

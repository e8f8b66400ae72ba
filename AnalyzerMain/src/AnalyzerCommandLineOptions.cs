using CaldaNor;
using Option = CaldaNor.CmdLineParser.Option;

namespace AnalyzerMain
{
    /// <summary>
    /// Holds the complete command line options of the Multi Channel Analyzer
    /// </summary>
    public class AnalyzerCommandLineOptions
    {
        private readonly Option debugOption;
        private readonly Option traceLevelOption;
        private readonly Option testModeOption;
        private readonly Option thirdPartyVendor;
        private readonly Option fileToOpen;

        /// <summary>
        /// Gets the Option object of the -exp switch
        /// </summary>
        public Option ExperimentSetupOption { get; }

        /// <summary>
        /// Gets the Option object of the -r switch
        /// </summary>
        public Option AutoLoadRawDataExplorer { get; }

        /// <summary>
        /// Gets the Option object of the -s switch
        /// </summary>
        public Option AutoLoadSpikeExplorer { get; }

        /// <summary>
        /// Gets the Option object of the -w switch
        /// </summary>
        public Option AutoLoadSweepExplorer { get; }

        /// <summary>
        /// Gets the corresponding code to the auto load parameter
        /// </summary>
        public EnAutoLoadExplorer GetAutoLoadExplorer()
        {
            // Only one explorer is auto-loaded, checked in the order -r, -s, -w. So "-s -w" gives
            // SpikeExplorer, and no switch gives None.
            EnAutoLoadExplorer result = EnAutoLoadExplorer.None;

            if (AutoLoadRawDataExplorer.IsMatched)
            {
                result = EnAutoLoadExplorer.RawDataExplorer;
            }
            else if (AutoLoadSpikeExplorer.IsMatched)
            {
                result = EnAutoLoadExplorer.SpikeExplorer;
            }
            else if (AutoLoadSweepExplorer.IsMatched)
            {
                result = EnAutoLoadExplorer.SweepExplorer;
            }

            return result;
        }

        /// <summary>
        /// Gets the third party vendor
        /// </summary>
        public string GetThirdPartyVendor()
        {
            if (thirdPartyVendor.IsMatched)
            {
                return (string)thirdPartyVendor.Value;
            }

            return null;
        }

        /// <summary>
        /// Name of the file, which should automatically get opened by the analyzer application.
        /// If the name of the file is not passed to the commands of the analyzer application, it
        /// returns null;
        /// </summary>
        public string GetFileToOpen()
        {
            // Returns null when -f is absent. Otherwise the value is passed on as given, with no
            // check here that the file exists.
            if (fileToOpen.IsMatched)
            {
                return (string)fileToOpen.Value;
            }

            return null;
        }

        /// <summary>
        /// None is 0, so a default-initialized value means no explorer is auto-loaded.
        /// </summary>
        public enum EnAutoLoadExplorer
        {
            None = 0,
            RawDataExplorer = 1,
            SpikeExplorer = 2,
            SweepExplorer = 3,
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="commandLineArgs">Command line arguments typically the args array from Main()</param>
        public AnalyzerCommandLineOptions(string[] commandLineArgs)
        {
            var cmdLine = new CmdLineParser();

            cmdLine.ThrowInvalidOptionsException = false;

            // Every switch must be registered here before Parse, because the Option fields read by
            // the getters are only matched by that one call.
            debugOption = cmdLine.AddBoolSwitch("-d", "DebugMode");
            testModeOption = cmdLine.AddBoolSwitch("-t", "TestMode");
            traceLevelOption = cmdLine.AddIntParameter("-l", "TraceLevel", false);
            thirdPartyVendor = cmdLine.AddStringParameter("-tpv", "ThirdPartyVendor", false);
            fileToOpen = cmdLine.AddStringParameter("-f", "File to Open", false);

            AutoLoadRawDataExplorer = cmdLine.AddBoolSwitch("-r", "Auto load Raw Data Explorer");
            AutoLoadSpikeExplorer = cmdLine.AddBoolSwitch("-s", "Auto load Spike Explorer");
            AutoLoadSweepExplorer = cmdLine.AddBoolSwitch("-w", "Auto load Sweep Explorer");

            ExperimentSetupOption = cmdLine.AddStringParameter("-exp", "Experiment Setup File", false);

            cmdLine.Parse(commandLineArgs);
        }

        /// <summary>
        /// Indicates if the program is in debug mode.
        /// </summary>
        public bool IsDebugMode
        {
            get
            {
                return debugOption.IsMatched;
            }
        }

        /// <summary>
        /// Indicates if the program is in test mode
        /// </summary>
        public bool IsTestMode
        {
            get
            {
                return testModeOption.IsMatched;
            }
        }

        /// <summary>
        /// Gets the desired trace level
        /// </summary>
        /// <returns>System.Diagnostics.TraceLevel</returns>
        public System.Diagnostics.TraceLevel GetTraceLevel()
        {
            // Without -l, tracing is Off. With -l, 0 to 4 map from Off up to Verbose, and any
            // other number, e.g. "-l 7", falls back to Error rather than Off.
            if (traceLevelOption.IsMatched)
            {
                switch ((int)traceLevelOption.Value)
                {
                    case 0:
                        return System.Diagnostics.TraceLevel.Off;
                    case 1:
                        return System.Diagnostics.TraceLevel.Error;
                    case 2:
                        return System.Diagnostics.TraceLevel.Warning;
                    case 3:
                        return System.Diagnostics.TraceLevel.Info;
                    case 4:
                        return System.Diagnostics.TraceLevel.Verbose;
                    default:
                        return System.Diagnostics.TraceLevel.Error;
                }
            }
            else
            {
                return System.Diagnostics.TraceLevel.Off;
            }
        }
    }


}

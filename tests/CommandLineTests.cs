/*
 * Checks how the analyzer reads its command line. With no arguments every option has its default.
 * Each switch is read, with the next argument as its value where it takes one, and an unknown
 * switch is ignored. The trace level comes from a number. One explorer wins when several explorer
 * switches are given. The vendor name passed with -tpv reaches the global environment.
 */
using System.Diagnostics;
using AnalyzerMain;
using BranelorSDK.Core;
using BranelorSDK.Core.Ports;
using Xunit;
using static AnalyzerMain.AnalyzerCommandLineOptions;

namespace Tests
{
    public class CommandLineTests
    {
        [Fact]
        public void NoArgumentsGiveDefaults()
        {
            var options = new AnalyzerCommandLineOptions(new string[0]);

            Assert.False(options.IsDebugMode);
            Assert.False(options.IsTestMode);
            Assert.Equal(TraceLevel.Off, options.GetTraceLevel());
            Assert.Null(options.GetThirdPartyVendor());
            Assert.Null(options.GetFileToOpen());
            Assert.Equal(EnAutoLoadExplorer.None, options.GetAutoLoadExplorer());
            Assert.False(options.ExperimentSetupOption.IsMatched);
        }

        [Fact]
        public void EverySwitchIsRead()
        {
            // -f, -tpv and -exp take the following argument as their value. -unknown neither fails
            // nor disturbs the other switches.
            var options = new AnalyzerCommandLineOptions(new[] { "-d", "-t", "-f", @"data\rec.msrs", "-tpv", "Panlab", "-exp", "setup.msa", "-unknown" });

            Assert.True(options.IsDebugMode);
            Assert.True(options.IsTestMode);
            Assert.Equal(@"data\rec.msrs", options.GetFileToOpen());
            Assert.Equal("Panlab", options.GetThirdPartyVendor());
            Assert.Equal("setup.msa", options.ExperimentSetupOption.Value);
        }

        [Fact]
        public void CampdenVendorSwitchesCampdenModeOn()
        {
            // As the main window builds the environment the explorers and the options dialog read.
            var options = new AnalyzerCommandLineOptions(new[] { "-tpv", "Campden" });
            // Only the vendor built from the -tpv value matters here. The other constructor
            // arguments play no part in the check.
            var environment = new GlobalEnvironment(null, new ThirdPartyVendor(options.GetThirdPartyVendor()), false, false);

            Assert.True(environment.ThirdPartyVendor.IsCampden());
        }

        /// <summary>
        /// 0 to 4 map in order onto Off, Error, Warning, Info and Verbose. 7 gives Error, and a
        /// value that is not a number gives Off.
        /// </summary>
        [Theory]
        [InlineData("0", TraceLevel.Off)]
        [InlineData("1", TraceLevel.Error)]
        [InlineData("2", TraceLevel.Warning)]
        [InlineData("3", TraceLevel.Info)]
        [InlineData("4", TraceLevel.Verbose)]
        [InlineData("7", TraceLevel.Error)]
        [InlineData("x", TraceLevel.Off)]
        public void TraceLevelFromNumber(string level, TraceLevel expected)
        {
            Assert.Equal(expected, new AnalyzerCommandLineOptions(new[] { "-l", level }).GetTraceLevel());
        }

        /// <summary>
        /// When several explorer switches are given, -r wins over -s and -s wins over -w.
        /// </summary>
        [Theory]
        [InlineData(EnAutoLoadExplorer.RawDataExplorer, "-w", "-s", "-r")]
        [InlineData(EnAutoLoadExplorer.SpikeExplorer, "-w", "-s")]
        [InlineData(EnAutoLoadExplorer.SweepExplorer, "-w")]
        public void AutoLoadPriority(EnAutoLoadExplorer expected, params string[] args)
        {
            Assert.Equal(expected, new AnalyzerCommandLineOptions(args).GetAutoLoadExplorer());
        }
    }
}

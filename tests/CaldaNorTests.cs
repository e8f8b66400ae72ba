/*
 * Covers three helpers from one library. An INI reader and writer handles include lines and
 * lookups that ignore case. Conversions turn unit strings into numbers for frequencies and times,
 * and back. A result object gathers failure messages.
 */
using System.IO;
using CaldaNor;
using Xunit;

namespace Tests
{
    public class CaldaNorTests
    {
        [Fact]
        public void IniFileReadsIncludesAndRoundTrips()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ini");
            // Config pulls in Base through *Include, so its A reads 1 while its own B=3 replaces
            // Base's 2. The spaces around "=" in the Path line are not kept in the value.
            File.WriteAllText(file, "; comment\n[Base]\nA=1\nB=2\n\n[Config]\n*Include=Base\nB=3\nPath = data\\recordings\n");

            var ini = new IniFileHandler(file);

            Assert.Equal(new[] { "Base", "Config" }, ini.SectionNames);
            Assert.Equal("1", ini["Config"]["A"]);
            // Section and key lookups ignore case. A missing section still gives an object that
            // returns the default.
            Assert.Equal(3, ini["config"].GetInt("b", 0));
            Assert.Equal("data\\recordings", ini["Config"].GetString("Path", null));
            Assert.Equal(7, ini["Missing"].GetInt("X", 7));

            ini["New"].SetInt("Count", 5);
            // Save writes back to the file the handler was opened from. The reread shows the new
            // section, and Config's B stays 3.
            ini.Save();

            var reread = new IniFileHandler(file);
            Assert.Equal(5, reread["New"].GetInt("Count", 0));
            Assert.Equal("3", reread["Config"]["B"]);
            File.Delete(file);
        }

        [Fact]
        public void UnitValuesConvertBothWays()
        {
            Assert.Equal(10000, Convert.Frequency("10 kHz"));
            // Whole kilohertz are written in kHz and other values in Hz. For times, 7200000000 µs
            // reads "2 h" while 90000000 µs stays "90 s". A MHz string does not convert.
            Assert.Equal("10 kHz", Convert.Frequency(10000));
            Assert.Equal("1500 Hz", Convert.Frequency(1500));
            Assert.Equal(2500L, Convert.Time("2500 µs"));
            Assert.Equal("2 h", Convert.Time(7200000000L));
            Assert.Equal("90 s", Convert.Time(90000000L));
            Assert.False(Convert.TryConvertFrequency("10 MHz", out int _).IsOK());
        }

        [Fact]
        public void FailMessagesAccumulate()
        {
            var result = ResultTuple.CreateOkTuple();
            result.AddFailMessage("a");
            result.AddFailMessage("b");

            Assert.False(result.IsOK());
            // Messages are joined with "\n" in the order they were added, and a single message
            // already makes the result not OK.
            Assert.Equal("a\nb", result.Message);
        }
    }
}

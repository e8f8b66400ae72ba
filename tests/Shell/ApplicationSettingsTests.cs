/*
 * One test writes window geometry through SaveGuiToIni into the real user INI file and checks that
 * a fresh ApplicationSettings reads it back.
 */
using System.IO;
using AnalyzerMain;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The main window keeps its geometry through ApplicationSettings in the user's INI file. The
    /// tests put back what the file held before.
    /// </summary>
    public class ApplicationSettingsTests
    {
        [Fact]
        public void SavedWindowGeometryIsReadBack()
        {
            var settings = new ApplicationSettings();
            string iniFile = settings.GetIniFilePath();
            // The file must already exist, since reading its old text throws otherwise and the
            // test fails.
            string before = File.ReadAllText(iniFile);
            try
            {
                settings.WindowLeft = 120;
                settings.WindowTop = 80;
                settings.WindowWidth = 1024;
                settings.WindowHeight = 700;
                settings.WindowState = 2;
                settings.RestoreMainWindow = false;
                settings.SaveGuiToIni();

                // The new instance has only the file to go by, so matching values prove the save
                // reached it.
                var reread = new ApplicationSettings();

                Assert.Equal(120, reread.WindowLeft);
                Assert.Equal(80, reread.WindowTop);
                Assert.Equal(1024, reread.WindowWidth);
                Assert.Equal(700, reread.WindowHeight);
                Assert.Equal(2, reread.WindowState);
                Assert.False(reread.RestoreMainWindow);
            }
            finally
            {
                // Writing the old text back leaves the user's file as it was, even when an assert
                // fails.
                File.WriteAllText(iniFile, before);
            }
        }
    }
}

// Stand-in for the missing GalteLio library: only the members this program calls.
namespace GalteLio.Tools
{
    public static class GeneralTools
    {
        /// <summary>
        /// Editions of the analyzer; the application INI names one of them (default Professional).
        /// </summary>
        public enum EnEdition
        {
            Professional,
            Light,
            BetaScreen
        }

        /// <summary>
        /// Product name of the analyzer in an edition (window title, settings and data folders).
        /// </summary>
        public static string GetAnalyzerProductName(EnEdition edition)
        {
            return GetProductName("Analyzer", edition);
        }

        /// <summary>
        /// Product name of the experimenter (recording program) in the same edition; its data folder is where the
        /// analyzer looks for recordings by default.
        /// </summary>
        public static string GetExperimenterProductName(EnEdition edition)
        {
            return GetProductName("Experimenter", edition);
        }

        private static string GetProductName(string program, EnEdition edition)
        {
            switch (edition)
            {
                case EnEdition.Light:
                    return program + " Light";
                case EnEdition.BetaScreen:
                    return program + " Screen";
                default:
                    return program;
            }
        }
    }
}

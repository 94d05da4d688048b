using Peak.Tools.Logger.Models;

namespace Peak.Tools.Logger.Models
{
    public static class LogLevelExtensions
    {
        /// <summary>
        /// True for equal levels. None (-1) counts as more important than every other level.
        /// </summary>
        public static bool IsAtLeastAsImportantAs(this LogLevel comparedLogLevel, LogLevel referenceLogLevel)
        {
            //Since the implicit declaration order of the enum goes from the most important to least important
            //We can compare their priorities using their numerical value
            return ((int)comparedLogLevel) <= (int)referenceLogLevel;
        }

        public static string ConvertToString(this LogLevel loggerLevel)
        {
            // Information is shortened to "Info"; all other levels use their enum name.
            if (loggerLevel == LogLevel.Information)
                return "Info";
            else
                return loggerLevel.ToString();
        }
    }
}

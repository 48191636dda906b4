using System;
using System.Globalization;

namespace TelbeTia
{
    public static class AssemblyResolver
    {
        /// <summary>
        /// The program's version as major.minor, written in the current culture so that
        /// Convert.ToDecimal reads it back: version 1.2.0.0 gives "1.2".
        /// </summary>
        public static string GetVersion()
        {
            Version version = typeof(AssemblyResolver).Assembly.GetName().Version;
            return decimal.Parse(version.Major + "." + version.Minor, CultureInfo.InvariantCulture).ToString(CultureInfo.CurrentCulture);
        }
    }
}

using System;
using System.Globalization;

namespace FENRIREL.Common
{
    /// <summary>
    /// A program or siteini version as it is shown and compared. Version 1.x shows the
    /// revision as hundredths, so 1.2.3.5612 reads "1.2.3/56.12"; other major versions use the
    /// plain four-part string. For comparing, the text is flattened into one number: "V" and
    /// dots are dropped and "/" becomes the decimal point, so "V1.1.1/5.32" is 111.532.
    /// </summary>
    public class ConsoleVersion
    {
        private string m_text;
        private double m_number;

        public ConsoleVersion() : this("0") { }

        private ConsoleVersion(string text)
        {
            m_text = text.Trim();
            // Short results are right-padded to three digits so that "2" reads as 200 and "16"
            // as 160, the same scale as a three-part version such as "1.6.1".
            string flat = m_text.Replace("V", "").Replace("v", "").Replace(".", "").Replace("/", ".").Trim();
            if ((flat != "0") && (flat.Length < 3)) flat = flat.PadRight(3, '0');
            if (!Double.TryParse(flat, NumberStyles.Float, CultureInfo.InvariantCulture, out m_number)) m_number = 0;
        }

        public static explicit operator ConsoleVersion(Version version)
        {
            if (version.Major == 1)
                return new ConsoleVersion(version.Major + "." + version.Minor + "." + version.Build + "/" + (version.Revision / 100.0).ToString("F2", CultureInfo.InvariantCulture));
            return new ConsoleVersion(version.ToString());
        }

        public static explicit operator ConsoleVersion(string version)
        {
            return new ConsoleVersion(version ?? "0");
        }

        public static bool operator <(ConsoleVersion a, ConsoleVersion b) { return a.m_number < b.m_number; }
        public static bool operator >(ConsoleVersion a, ConsoleVersion b) { return a.m_number > b.m_number; }

        public override string ToString()
        {
            return m_text;
        }
    }
}

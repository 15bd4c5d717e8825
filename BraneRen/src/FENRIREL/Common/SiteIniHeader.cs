using System;

namespace FENRIREL.Common
{
    /// <summary>
    /// The header comment lines of a siteini (or mdb ini) file, such as
    /// "* @Revision 7 - some remark" and "* @MinSWversion: V1.1.1/5.32".
    /// </summary>
    public class SiteIniHeader
    {
        public class RevisionNumber
        {
            public string NumberString { get; set; }
        }

        /// <summary>
        /// The revision of the file; only the first revision line counts.
        /// </summary>
        public RevisionNumber Revision { get; private set; }

        /// <summary>
        /// The minimum program version the file needs, as written after the colon ("0" when the
        /// file does not say).
        /// </summary>
        public string MinSw { get; private set; }

        private bool m_revisionFound;

        public SiteIniHeader()
        {
            Revision = new RevisionNumber() { NumberString = "0" };
            MinSw = "0";
        }

        /// <summary>
        /// Reads one line of the file. Returns false when the line is a header line that it
        /// took, true when the caller is to go on with the line.
        /// </summary>
        public bool parseLine(string line)
        {
            string l = line.Trim();
            if (l.StartsWith("* @Revision") || l.StartsWith("*@Revision"))
            {
                // The text before the first '-' is the revision.
                if (!m_revisionFound)
                {
                    m_revisionFound = true;
                    Revision.NumberString = l.Split('-')[0].Replace("*", "").Replace("@Revision", "").Trim();
                }
                return false;
            }
            if (l.StartsWith("* @MinSWversion") || l.StartsWith("*@MinSWversion") || l.StartsWith("* @MinVersion"))
            {
                // Only the text between the first and second colon is used.
                if (l.Contains(":")) MinSw = l.Split(':')[1].Trim();
                if (MinSw == "") MinSw = "0";
                return false;
            }
            return true;
        }
    }
}

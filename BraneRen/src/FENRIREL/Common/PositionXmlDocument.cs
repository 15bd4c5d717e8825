using System.Xml;

namespace FENRIREL.Common
{
    /// <summary>
    /// An XmlDocument whose elements remember the line they stand on in the loaded file, so
    /// that errors in a config file can point at the line.
    /// </summary>
    public class PositionXmlDocument : XmlDocument
    {
        private IXmlLineInfo m_lineInfo;

        public override void Load(string filename)
        {
            using (XmlTextReader reader = new XmlTextReader(filename))
            {
                m_lineInfo = reader;
                Load(reader);
                m_lineInfo = null;
            }
        }

        public override XmlElement CreateElement(string prefix, string localName, string namespaceURI)
        {
            return new PositionXmlElement(prefix, localName, namespaceURI, this,
                                          (m_lineInfo != null) ? m_lineInfo.LineNumber : 0);
        }
    }

    /// <summary>
    /// An element of a PositionXmlDocument, with the line number it was read from (0 when it
    /// was not read from a file).
    /// </summary>
    public class PositionXmlElement : XmlElement
    {
        public int LineNumber { get; private set; }

        public PositionXmlElement(string prefix, string localName, string namespaceURI, XmlDocument doc, int lineNumber)
            : base(prefix, localName, namespaceURI, doc)
        {
            LineNumber = lineNumber;
        }
    }
}

/*
 * Wraps an XMLTV audio element holding optional present and stereo children. The constructor
 * clears both children and then imports from the given element, which may be null. Import reads
 * the first present and the first stereo child it finds. Export builds the bare audio element,
 * appends each child that has text, and returns null when neither child was appended.
 */
using System.Xml;

namespace FENRIREL.xmltv
{
    /// <summary>
    /// Audio model.
    /// </summary>
    public class Audio : BaseXmltv_Super
    {
        // Properties
        private Present _Present;
        public Present Present { get { return _Present; } set { _Present = value; } }

        private Stereo _Stereo;
        public Stereo Stereo { get { return _Stereo; } set { _Stereo = value; } }

        // Constructors
        public Audio(XmlElement? el = null)
            : base("audio", null)
        {
            _Init();
            // The base constructor chosen here only stores the name, so the element is read here;
            // Import also calls the base Import for the element's own text.
            Import(el);
        }

        // Importing
        new public void Import(XmlElement el)
        {
            base.Import(el);
            if (el == null)
                return;

            XmlElement node = (XmlElement)el.SelectSingleNode("present");
            if (node != null)
                Present = new Present(node);
            node = (XmlElement)el.SelectSingleNode("stereo");
            if (node != null)
                Stereo = new Stereo(node);
        }

        // Exporting
        new public XmlElement? Export(XmlDocument iDoc)
        {
            // A null attribute list means the audio element itself is written with no attributes.
            XmlElement? s = Export(iDoc, null);
            int count = 0;
            if (s != null)
            {
                if (Present != null && !Present.IsEmpty())
                {
                    // Children are created in the audio element's own document, because
                    // AppendChild rejects nodes from another document.
                    XmlElement? node = Present.Export(s.OwnerDocument);
                    if (node != null)
                    {
                        s.AppendChild(node);
                        count += 1;
                    }
                }
                if (Stereo != null && !Stereo.IsEmpty())
                {
                    XmlElement? node = Stereo.Export(s.OwnerDocument);
                    if (node != null)
                    {
                        s.AppendChild(node);
                        count += 1;
                    }
                }
            }
            // count is the number of children appended. For example, an Audio whose Present has
            // empty text and whose Stereo is null exports as null.
            if (count == 0)
                return null;
            return s;
        }

        // Utility
        private void _Init()
        {
            Present = null;
            Stereo = null;
        }
    }
}

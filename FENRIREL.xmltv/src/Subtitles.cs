/*
 * Represents a subtitles element with a type attribute and an optional language child. The type
 * lives in the base attribute store, while the language is a separate field. Import fills that
 * field from the first language child, and Export appends it after the base element is built. A
 * missing language child leaves Language null, and Export then writes no language.
 */
using System.Collections.Generic;
using System.Xml;

namespace FENRIREL.xmltv
{
    /// <summary>
    /// This class is used for subtitle information
    /// </summary>
    public class Subtitles : BaseXmltv_Super
    {
        private Language language;

        /// <summary>
        /// Possible values for the type attribute are "teletext", "onscreen" and "deaf-signed".
        /// </summary>
        public string Type
        {
            // Kept through the base attribute accessors under the type key, the one attribute this
            // class lists as supported.
            get { return GetAttribute(Consts.ELEMENT_TYPE); }
            set { SetAttribute(Consts.ELEMENT_TYPE, value); }
        }

        /// <summary>
        /// The language that the subtitles are in
        /// </summary>
        public Language Language
        {
            get { return language; }
            set { language = value; }
        }

        public Subtitles(XmlElement el) 
            : base(Consts.SUBTITLES, new List<string> { Consts.ELEMENT_TYPE }, null, null)
        {
            Import(el);
        }
        
        public Subtitles(Dictionary<string, string> attrList = null)
            : base(Consts.SUBTITLES, new List<string> { Consts.ELEMENT_TYPE }, null, attrList)
        {
        }

        public new void Import(XmlElement el)
        {
            // Base attributes are handled first; a null element then stops before the language
            // lookup.
            base.Import(el);

            if (el == null) { return; }

            // Import language
            XmlElement CurEl = (XmlElement)el.SelectSingleNode(Consts.LANGUAGE);
            if (CurEl != null)
            {
                Language = new Language(CurEl);
            }
        }

        public new XmlElement Export(XmlDocument iDoc)
        {
            XmlElement element = base.Export(iDoc);

            // When the base export returns null, nothing is appended and null is returned.
            if (element != null && Language != null)
            {
                element.AppendChild(Language.Export(element.OwnerDocument));
            }

            return element;
        }

        public static new List<string> SupportedAttributes()
        {
            return new List<string> { Consts.ELEMENT_TYPE };
        }
    }
}

using System.Xml;

namespace FENRIREL.xmltv
{
    /// <summary>
    /// This class is used for review information
    /// </summary>
    public class Review : BaseXmltv_ElementWithLang
    {
        private string type;
        private string source;
        private string reviewer;

        /// <summary>
        /// An optional attribute which specifies whether the review was a written or audio review. Currently recognised values include "text" and "audio".
        /// </summary>
        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// This optional attribute gives the source of the review; it can be a URL.
        /// </summary>
        public string Source
        {
            get { return source; }
            set { source = value; }
        }

        /// <summary>
        /// This optional attribute specifies the reviewer; it can be an email address.
        /// </summary>
        public string Reviewer
        {
            get { return reviewer; }
            set { reviewer = value; }
        }

        /// <summary>
        /// Init clears type, source and reviewer before Import fills in those present in el.
        /// </summary>
        public Review(XmlElement el)
            : base(Consts.REVIEW, el)
        {
            Init();
            Import(el);
        }

        /// <summary>
        /// The language becomes the lang attribute. Type, source and reviewer start as null.
        /// </summary>
        public Review(string value, string language)
            : base(Consts.REVIEW, value, new System.Collections.Generic.Dictionary<string, string> { { Consts.ELEMENT_LANG, language } })
        {
            Init();
        }

        public Review(string value = null, System.Collections.Generic.Dictionary<string, string> attrList = null)
            : base(Consts.REVIEW, value, attrList)
        {
            Init();
        }

        /// <summary>
        /// Only type, source and reviewer are read here. An attribute missing from el leaves its
        /// property unchanged, and a null el changes nothing.
        /// </summary>
        public void Import(XmlElement el)
        {
            if (el == null) { return; }

            if (el.HasAttribute(Consts.ELEMENT_TYPE))
            {
                Type = el.Attributes[Consts.ELEMENT_TYPE].Value;
            }
            if (el.HasAttribute(Consts.ELEMENT_SOURCE))
            {
                Source = el.Attributes[Consts.ELEMENT_SOURCE].Value;
            }
            if (el.HasAttribute(Consts.ELEMENT_REVIEWER))
            {
                Reviewer = el.Attributes[Consts.ELEMENT_REVIEWER].Value;
            }
        }

        /// <summary>
        /// An attribute is written only when its value is not null, empty or whitespace. A
        /// whitespace-only type, source or reviewer is therefore dropped on export.
        /// </summary>
        public XmlElement Export(XmlDocument iDoc)
        {
            XmlElement element = base.Export(iDoc);

            if (!string.IsNullOrWhiteSpace(Type))
            {
                XmlAttribute attr = element.OwnerDocument.CreateAttribute(Consts.ELEMENT_TYPE);
                attr.InnerText = Type;
                element.Attributes.Append(attr);
            }

            if (!string.IsNullOrWhiteSpace(Source))
            {
                XmlAttribute attr = element.OwnerDocument.CreateAttribute(Consts.ELEMENT_SOURCE);
                attr.InnerText = Source;
                element.Attributes.Append(attr);
            }

            if (!string.IsNullOrWhiteSpace(Reviewer))
            {
                XmlAttribute attr = element.OwnerDocument.CreateAttribute(Consts.ELEMENT_REVIEWER);
                attr.InnerText = Reviewer;
                element.Attributes.Append(attr);
            }

            return element;
        }

        private void Init()
        {
            Type = null;
            Source = null;
            Reviewer = null;
        }
    }
}

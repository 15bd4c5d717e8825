/*
 * Models a subtitles element with a type attribute, held in the base attribute store, and an
 * optional language child. Every constructor registers type as the one supported attribute; the
 * XML constructor then imports, reading the base part and the first language child. Export lets
 * the base create the element and appends the language child when one is set.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace FENRIREL.common.xmltv
{
	public class Subtitles : BaseXmltv_Super
    {
        #region data members
        /// <summary>
        /// Null unless a language child was imported or the property was set; Export skips it when
        /// null.
        /// </summary>
        private Language	mLanguage;
        #endregion // data members

        #region properties

        ///
        /// the type attribute
        ///
		public string Type
        {
            get => GetAttribute("type"); 
            set => SetAttribute("type", value);
        }

        ///
        /// the language element
        ///
        public Language Language { get => mLanguage; set => mLanguage = value; }

        #endregion // properties

        #region constructors

		public Subtitles(XmlElement el) :
            base("subtitles", SupportedAttributes(), null, null)
        {
            // The element goes through Import rather than the base constructor, so Import's own
            // base call reads the base part.
            this.Import(el);
        }

		public Subtitles(Dictionary<string, string> attrList = null) :
            base("subtitles", SupportedAttributes(), null, attrList)
        {
        }

        #endregion // constructors

        #region methods

        ///
        /// initialize the fields we support
        ///
        public void Import(XmlElement el)
		{
            base.Import(el);

            if (el == null) return;

            // initialize
            XmlElement subEl;
            subEl = (XmlElement)el.SelectSingleNode("language");
            if (subEl != null)
                this.Language = new Language(subEl);
        }

		public XmlElement Export(XmlDocument iDoc)
		{
            // call first
            XmlElement el = base.Export(iDoc);

            // Appends only when the base produced an element; a null result from the base is
            // returned unchanged.
            if (el != null)
            {
                // add the sub elements

                // language
                if (this.Language != null)
                {
                    el.AppendChild(this.Language.Export(el.OwnerDocument));
                }

            }
            return el;
		}

        ///
        /// return the list of attributes we support
        /// 
        public static List<string> SupportedAttributes()
        { return new List<string>() { "type" }; }

        #endregion // methods
    }
}

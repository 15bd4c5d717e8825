/*
 * Represents a review element. The base class for elements with a language handles the text and
 * its attributes, while this class keeps type, source and reviewer in separate fields. Every
 * constructor first clears the three fields; the XML constructor then copies whichever of the
 * three attributes are present. Export writes each non-blank field as an attribute on the element
 * the base produced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace FENRIREL.common.xmltv
{
	public class Review : BaseXmltv_ElementWithLang
    {
        #region data members
        /// <summary>
        /// Exposed as Type; it is kept apart from the base attribute list and written out by
        /// Export.
        /// </summary>
        private string mReviewType;
        private string mSource;
        private string mReviewer;
        #endregion // data members

        #region properties

        public string  Type        { get => this.mReviewType;   set => this.mReviewType = value; }

        public string  Source      { get => this.mSource;       set => this.mSource = value; }

        public string  Reviewer    { get => this.mReviewer;     set => this.mReviewer = value; }

        #endregion // properties

        #region constructors

		/// <summary>
		/// The base also receives el; Initialize and Import then set only the three extra fields.
		/// </summary>
		public Review(XmlElement el) : base("review", el)
        {
            Initialize();

            Import(el);
		}
        ///
        /// constructors
        /// 
		public Review(string value, string language) : base("review", value, new Dictionary<string, string>() { { "lang", language } })
        {
            Initialize();
        }
        ///
        /// constructors
        /// 
		public Review(string value = null, Dictionary<string, string> attrList = null) : base("review", value, attrList)
        {
            Initialize();
        }

        #endregion // constructors

        #region methods
        ///
        /// import
        ///
        public void Import(XmlElement el)
        {
            // Import does not call a base import. It reads only the three extra attributes, and
            // any that are missing keep their current values.
            if (el == null) return;

            if (el.HasAttribute("type"))
                this.Type = el.Attributes["type"].Value;
            if (el.HasAttribute("source"))
                this.Source = el.Attributes["source"].Value;
            if (el.HasAttribute("reviewer"))
                this.Reviewer = el.Attributes["reviewer"].Value;
        }

        ///
        /// export
        ///
        public XmlElement Export(XmlDocument iDoc)
        {
            XmlElement el = base.Export(iDoc);

            // Whitespace-only values count as absent, so Type = " " exports no attribute.
            if (!String.IsNullOrWhiteSpace(this.Type))
            {
                XmlAttribute attr = el.OwnerDocument.CreateAttribute("type");
                attr.InnerText = this.Type;
                // If the element already carries an attribute of this name,
                // XmlAttributeCollection.Append replaces it with this one.
                el.Attributes.Append(attr);
            }

            if (!String.IsNullOrWhiteSpace(this.Source))
            {
                XmlAttribute attr = el.OwnerDocument.CreateAttribute("source");
                attr.InnerText = this.Source;
                el.Attributes.Append(attr);
            }

            if (!String.IsNullOrWhiteSpace(this.Reviewer))
            {
                XmlAttribute attr = el.OwnerDocument.CreateAttribute("reviewer");
                attr.InnerText = this.Reviewer;
                el.Attributes.Append(attr);
            }

            return el;
        }

        ///
        /// initialize the fieles we recognise
		///
        private void Initialize()
        {
            // Sets all three fields to null; this runs first in every constructor.
            Type = null;
            Source = null;
            Reviewer = null;
        }
        
        #endregion // methods
    }
}

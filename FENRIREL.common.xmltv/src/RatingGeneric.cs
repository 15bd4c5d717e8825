/*
 * Holds a rating-like element with a system attribute, one value child and any number of icon
 * children. The element name is passed in, and star-rating builds on this class. Every constructor
 * gives the base "system" as the only supported attribute and then calls Init, which creates an
 * empty Value and an empty icon list; the XML constructor imports on top of that. Export builds
 * the element, then appends the value and each icon that exported. Equality compares name,
 * attributes, value and icons, while the hash comes from the exported XML text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace FENRIREL.common.xmltv
{
    /// <summary>
    /// RatingGeneric element, base allowed by the element type, rating and star-rating
    /// </summary>
	public class RatingGeneric : BaseXmltv_Super, IXmlElementRating
    {
        #region data members
        /// <summary>
        /// Starts as an empty Value from Init, so the string constructors can set Value.Value
        /// directly. Import replaces it only when a value child exists.
        /// </summary>
        private Value       mValue;
        /// <summary>
        /// Created empty by Init. Import appends to this list, so a second Import adds the icons
        /// again instead of replacing them.
        /// </summary>
        private List<Icon>  mIcons;
        #endregion // data members

        #region properties

        ///
        /// the system attribute
        ///
		public string System
        {
            // The value lives in the base attribute store rather than in a field, so Equals
            // compares it through Attributes.
            get => GetAttribute("system");
            set => SetAttribute("system", value);
        }

        ///
        /// Value
        ///
        public Value	Value	    { get => this.mValue;        set => this.mValue = value; }

        ///
        /// the icon elements
        ///
		public List<Icon> Icons { get => mIcons; set => mIcons = value; }

        #endregion // properties

        #region constructors

		/// <summary>
		/// Init must run before Import, because Import appends to the Icons list that Init creates.
		/// </summary>
		public RatingGeneric(string ratingType, XmlElement el) :
            base(ratingType, SupportedAttributes(), null, null)
        {
            this.Init();
            this.Import(el);
        }

		/// <summary>
		/// The system value becomes the only attribute entry; a null system is still stored as an
		/// entry with a null value.
		/// </summary>
		public RatingGeneric(string ratingType, string value, string system) :
            base(ratingType, SupportedAttributes(), null, new Dictionary<string, string>() { { "system", system } })
        {
            this.Init();

            this.Value.Value = value;
        }

		public RatingGeneric(string ratingType, string value = null, Dictionary<string, string> attrList = null) :
            base(ratingType, SupportedAttributes(), null, attrList)
        {
            this.Init();

            this.Value.Value = value;
        }

        #endregion // constructors

        #region methods

        ///
        /// initialize the fields we support
        ///
        public void Import(XmlElement el)
		{
            // The base import runs before the null check, so it also receives a null element.
            base.Import(el);

            if (el == null) return;

            XmlElement subEl;

            // value
            subEl = (XmlElement)el.SelectSingleNode("value");
            // Only the first value child is read.
            if (subEl != null)
                this.Value = new Value(subEl);

            /// icon
            foreach (XmlElement icon in el.SelectNodes("icon"))
            {
                this.Icons.Add(new Icon(icon));
            }
		}

		/// <summary>
		/// The base element is built first; the value and icons are then exported into its owner
		/// document so they can be appended.
		/// </summary>
		public XmlElement Export(XmlDocument iDoc = null)
		{
            // call first
            XmlElement el = Export(iDoc, SupportedAttributes());

            // now fill in the contents

            // add the value element
            if (this.Value != null)
            {
                // A child's Export may return null, and then nothing is appended for it.
                XmlElement subEl = this.Value.Export(el.OwnerDocument);
                // skip if it didn't export
                if (subEl != null)
                {
                    el.AppendChild(subEl);
                }
            }

            // add the icons
            if (this.Icons != null)
            {
                foreach (Icon icon in this.Icons)
                {
                    XmlElement subEl = icon.Export(el.OwnerDocument);
                    // skip if it didn't export
                    if (subEl != null)
                    {
                        el.AppendChild(subEl);
                    }
                }
            }

            return el;
        }

        ///
        /// return the list of attributes we support
        ///
        public static List<string> SupportedAttributes()
        { return new List<string>() { "system" }; }

        ///
        /// initialize the data members
        ///
        private void Init()
        {
            this.Icons = new List<Icon>();
            this.Value = new Value();
        }

        #endregion // methods

        #region overrides

        /// <summary>
        /// obj as RatingGeneric yields null for any other type, so such objects compare unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            return Equals(obj as RatingGeneric);
        }

        /// <summary>
        /// Exports this rating to a new document and hashes the OuterXml string, so each call costs
        /// a full export.
        /// </summary>
        public override int GetHashCode()
        {
            return GetHashCode(this);
        }

        #endregion // overrides

        #region IEqualityComparer<Rating> Members

        public bool Equals(RatingGeneric b)
        {
            if (b == null) return false;
            // Element names must match exactly, since string != compares characters ordinally.
            if (this.Name != b.Name) return false;

            /// attributes
            if (this.Attributes != null && b.Attributes != null)
            {
                // Both attribute sets are sorted by key before the pairwise comparison, so the
                // order in which attributes were added does not matter.
                if (!this.Attributes.OrderBy(a => a.Key).SequenceEqual(b.Attributes.OrderBy(a => a.Key)))
                    return false;
            }
            else if (this.Attributes != null || b.Attributes != null)
            {
                // one has attributes but the other doesn't
                return false;
            }

            /// Value
            if (this.Value != null && b.Value != null)
            {
                if (!this.Value.Equals(b.Value))
                    return false;
            }
            else if (this.Value != null || b.Value != null)
            {
                // one has a value but the other doesn't
                return false;
            }

            /// Icons
            if (this.Icons != null && b.Icons != null)
            {
                // The icon counts must match, and each icon here must be found in b through Icon's
                // Equals, so icon order is ignored.
                if (!this.Icons.Count.Equals(b.Icons.Count))
                    return false;

                foreach (var it in this.Icons)
                {
                    if (!b.Icons.Contains(it)) return false;
                }
            }
            else if (this.Icons != null || b.Icons != null)
            {
                // one has icons but the other doesn't
                return false;
            }

            return true;
        }

		public int GetHashCode(RatingGeneric a)
        {
            // Hashes the rating passed in, not this, so the method can serve any instance.
            return a.Export(new XmlDocument()).OuterXml.GetHashCode();
        }

        #endregion // IEqualityComparer<Rating> Members
    }
}

/*
 * Models a rating element whose tag name the caller chooses. It holds a system attribute, one
 * value child and any number of icon children. Every constructor calls Init first, so Value and
 * Icons are set before Import or the value assignment runs. Import reads an existing element into
 * these members, and Export writes them back as a new element, value before icons. Equals compares
 * name, attributes, value and icons, while GetHashCode hashes the exported XML text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace FENRIREL.xmltv
{
    /// <summary>
    /// This class is used for rating information
    /// </summary>
    public class RatingGeneric : BaseXmltv_Super, IXmlElementRating
    {
		/// <summary>
		/// Holds the value child; Init sets it to an empty Value so the constructors can assign
		/// Value.Value without a null check.
		/// </summary>
		private Value ratingValue;
        private List<Icon> icons;

        /// <summary>
        /// A string that identifies the source from which the rating comes, eg "BBFC" or "Motion Picture Ratings Board of Japan"
        /// </summary>
        public string System
        {
            // Kept through the base GetAttribute/SetAttribute under the rating system key, not in
            // a field of this class.
            get { return GetAttribute(Consts.RATING_SYSTEM); }
            set { SetAttribute(Consts.RATING_SYSTEM, value); }
        }

        /// <summary>
        /// A string representing the rating, eg "15", "Y18", "青-G", etc
        /// </summary>
        public Value Value
        {
            get { return ratingValue; }
            set { ratingValue = value; }
        }

        /// <summary>
        /// References to one or more images that visually depict the rating, specifically a small icon or logo that represents the rating approval.
        /// </summary>
        public List<Icon> Icons
        {
            get { return icons; }
            set { icons = value; }
        }

        /// <summary>
        /// Parses an existing element; Init must run before Import because Import appends to the
        /// Icons list that Init creates.
        /// </summary>
        public RatingGeneric(string ratingType, XmlElement el)
            : base(ratingType, new List<string> { Consts.RATING_SYSTEM }, null, null)
        {
            Init();
            Import(el);
        }

        /// <summary>
        /// The system string goes into the base attribute dictionary under the rating system key.
        /// </summary>
        public RatingGeneric(string ratingType, string value, string system)
            : base(ratingType, new List<string> { Consts.RATING_SYSTEM }, null, new Dictionary<string, string> { { Consts.RATING_SYSTEM, system } })
        {
            Init();
            // Fills the empty Value object made by Init instead of replacing it.
            Value.Value = value;
        }

        public RatingGeneric(string ratingType, string value = null, Dictionary<string, string> attrList = null)
            : base(ratingType, new List<string> { Consts.RATING_SYSTEM }, null, attrList)
        {
            Init();
            Value.Value = value;
        }

        public new void Import(XmlElement el)
        {
            // The base import runs before the null check here, so it too is handed null when el is
            // null.
            base.Import(el);

            if (el == null) { return; }

            // Import value
            XmlElement CurEl = (XmlElement)el.SelectSingleNode(Consts.DEFAULT_VALUE);
            if (CurEl != null)
            {
                // Only the first matching value child is read; if there is none, the empty Value
                // from Init stays.
                Value = new Value(CurEl);
            }

            // Import icons
            foreach (XmlElement icon_el in el.SelectNodes(Consts.ICON_RATING))
            {
                // Icons are appended, so importing twice into the same object keeps the icons from
                // both elements.
                Icons.Add(new Icon(icon_el));
            }
        }

        public XmlElement Export(XmlDocument iDoc = null)
        {
            // The base call is given the rating system as its attribute list. Children below are
            // created through OwnerDocument so they belong to the same document as this element.
            XmlElement element = base.Export(iDoc, new List<string> { Consts.RATING_SYSTEM });

            if (Value != null)
            {
                XmlElement value_el = Value.Export(element.OwnerDocument);
                // A value that exports to null is skipped, leaving an element with no value child.
                if (value_el != null) { element.AppendChild(value_el); }
            }

            if (Icons != null)
            {
                foreach (var icon in Icons)
                {
                    XmlElement icon_el = icon.Export(element.OwnerDocument);
                    if (icon_el != null) { element.AppendChild(icon_el); }
                }
            }

            return element;
        }

        /// <summary>
        /// Hides the base member and returns the one attribute this class handles.
        /// </summary>
        public static new List<string> SupportedAttributes()
        {
            return new List<string> { Consts.RATING_SYSTEM };
        }

        private void Init()
        {
            Icons = new List<Icon>();
            Value = new Value((string)null);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) { return false; }
            // A non-null object that is not a RatingGeneric becomes null through the as cast and
            // so compares unequal.
            return Equals(obj as RatingGeneric);
        }

        public override int GetHashCode()
        {
            // Hashes the exported XML, so two objects that export the same text share a hash.
            return GetHashCode(this);
        }

        public bool Equals(RatingGeneric b)
        {
            if (b == null) { return false; }

            if (Name != b.Name) { return false; }

            if (Attributes != null && b.Attributes != null)
            {
                // Both attribute sets are sorted by key, so insertion order does not matter; keys
                // and values must then match pair by pair.
                if (!Attributes.OrderBy(a => a.Key).SequenceEqual(b.Attributes.OrderBy(a => a.Key))) { return false; }
            }
            else if (Attributes != null || b.Attributes != null) { return false; }

            if (Value != null && b.Value != null)
            {
                if (!Value.Equals(b.Value)) { return false; }
            }
            else if (Value != null || b.Value != null) { return false; }

            if (Icons != null && b.Icons != null)
            {
                // Icon order is ignored: the counts must match, and every icon here must be found
                // in b through Contains, which uses Icon's equality.
                if (!Icons.Count.Equals(b.Icons.Count)) { return false; }

                foreach (var icon in Icons)
                {
                    if (!b.Icons.Contains(icon)) { return false; }
                }
            }
            else if (Icons != null || b.Icons != null) { return false; }

            return true;
        }

        public int GetHashCode(RatingGeneric a)
        {
            // Exports into a fresh document on each call, so the hash follows the current state
            // rather than a stored value.
            return a.Export(new XmlDocument()).OuterXml.GetHashCode();
        }
    }
}

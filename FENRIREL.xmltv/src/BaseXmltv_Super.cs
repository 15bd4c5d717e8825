/*
 * Holds the shared model for XMLTV elements: a fixed element name, an optional text value, and an
 * attribute dictionary filtered against a per-instance list of allowed names. An instance is built
 * either from an XmlElement, which is read only when its tag equals the name, or from a value and
 * an attribute map routed through SetAttribute. Export turns the model back into an XmlElement in
 * a given or new document, writing allowed, non-blank attributes in allowed-list order. Equality
 * and hashing use the name, value and attributes, and the static ToString(XmlElement)
 * pretty-prints any element with two-space indentation.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FENRIREL.xmltv
{
    /// <summary>
    /// Base class implementing all basic XMLTV element functionality.
    /// </summary>
    public abstract class BaseXmltv_Super : IXmlElementBase, IEquatable<BaseXmltv_Super>
    {
        // Properties
        private readonly String _Name;
        public String Name { get { return _Name; } }

        private Dictionary<String, String> _Attributes;
        public Dictionary<String, String> Attributes { get { return _Attributes; } set { _Attributes = value; } }

        /// <summary>
        /// Allowed attribute names. When this is null, SetAttribute stores nothing and the default
        /// Import and Export paths handle no attributes.
        /// </summary>
        private readonly List<String> _ValidAttrs;

        private String _Value = null;
        public String Value { get { return _Value; } set { _Value = value; } }

        protected BaseXmltv_Super(String name, List<String> validAttrs, XmlElement el)
        {
            _ValidAttrs = validAttrs;
            _Attributes = new Dictionary<string, string>();
            _Name = name;
            // Nothing is read when el is null or its tag differs from name, which leaves Value
            // null and the attributes empty.
            Import(el, validAttrs);
        }

        protected BaseXmltv_Super(String name, List<String> validAttrs, String value = null, Dictionary<String, String> attrList = null)
        {
            _ValidAttrs = validAttrs;
            _Attributes = new Dictionary<string, string>();
            _Name = name;
            Value = value;

            // Each entry goes through SetAttribute, so names outside validAttrs are silently
            // dropped.
            if (attrList != null)
                foreach (KeyValuePair<String, String> kvp in attrList)
                    SetAttribute(kvp.Key, kvp.Value);
        }

        // Exporting
        public XmlElement Export(XmlDocument doc = null)
        {
            return Export(doc, _ValidAttrs);
        }

        public XmlElement Export(XmlDocument doc, List<String> validAttrs)
        {
            if (String.IsNullOrEmpty(Name))
                return null;
            // A fresh document is created when none is given. The new element is created in it but
            // not appended, so the caller must attach it.
            if (doc == null)
                doc = new XmlDocument();

            XmlElement xEl = doc.CreateElement(Name);
            if (xEl != null)
            {
                // Value
                if (!String.IsNullOrEmpty(Value))
                    xEl.InnerText = Value;

                // Attributes
                if (validAttrs != null)
                {
                    // Iterating validAttrs rather than Attributes fixes the output order and
                    // leaves out stored names not in the list. For example, validAttrs {src,
                    // width} with Attributes {width:"10", src:"a.png", height:"5"} writes src and
                    // then width.
                    foreach (String attName in validAttrs)
                    {
                        if (Attributes.ContainsKey(attName))
                        {
                            String value = Attributes[attName];
                            // Null, empty and whitespace-only values are not written.
                            if (!String.IsNullOrWhiteSpace(value) && value != "")
                            {
                                XmlAttribute xA = doc.CreateAttribute(attName);
                                xA.InnerText = value;
                                xEl.Attributes.Append(xA);
                            }
                        }
                    }
                }
            }

            return xEl;
        }

        // Importing
        public void Import(XmlElement el)
        {
            Import(el, _ValidAttrs);
        }

        // ToString
        public override String ToString()
        {
            return Value;
        }

        public static String ToString(XmlElement el)
        {
            using (StringWriter sw = new StringWriter())
            {
                // The writer is disposed before the StringWriter is read, which flushes the
                // buffered XML.
                using (XmlTextWriter tx = new XmlTextWriter(sw))
                {
                    tx.Formatting = Formatting.Indented;
                    tx.Indentation = 2;
                    el.WriteTo(tx);
                }
                return sw.ToString();
            }
        }

        // Utility
        private void Import(XmlElement xEl, List<String> validAttrs)
        {
            // An element with a different tag is ignored entirely.
            if (xEl != null && xEl.Name.Equals(Name))
            {
                // Text is taken only when the inner XML has no '<'. An element with child elements
                // therefore keeps its previous Value instead of the joined text of its
                // descendants.
                if (!xEl.InnerXml.Contains('<')) // Prevent dumping xml if xml is required
                    Value = xEl.InnerText;

                // Attributes missing from validAttrs are skipped. Importing again overwrites
                // earlier values of the same name.
                foreach (XmlAttribute att in xEl.Attributes)
                    if (validAttrs != null && validAttrs.Contains(att.Name))
                    {
                        if (Attributes.ContainsKey(att.Name))
                            Attributes[att.Name] = att.Value;
                        else
                            Attributes.Add(att.Name, att.Value);
                    }
            }
        }

        // Equalability
        public bool IsEmpty()
        {
            // Only the text counts, so an element that has attributes but no text is empty.
            return String.IsNullOrEmpty(Value);
        }

        public void SetAttribute(String name, String value)
        {
            if (_ValidAttrs != null && _ValidAttrs.Contains(name))
            {
                // Remove followed by Add replaces any earlier value. A null value is stored as
                // null, GetAttribute then returns null, and Export skips it.
                _Attributes.Remove(name);
                _Attributes.Add(name, value);
            }
        }

        public String GetAttribute(String name)
        {
            if (!Attributes.ContainsKey(name))
                return null;
            // An empty string is reported as null, the same as a missing key.
            if ("" == Attributes[name])
                return null;
            return Attributes[name];
        }

        public override bool Equals(Object obj)
        {
            if (obj == null) return false;
            return Equals(obj as BaseXmltv_Super);
        }

        public override int GetHashCode()
        {
            return GetHashCode(this);
        }

        public bool Equals(BaseXmltv_Super other)
        {
            if (other == null)
                return false;
            if (Name != other.Name)
                return false;
            if (Value != other.Value)
                return false;
            // Both maps are sorted by key before comparing, so insertion order does not affect
            // equality.
            if (Attributes != null && other.Attributes != null)
                return Attributes.OrderBy(x => x.Key).SequenceEqual(other.Attributes.OrderBy(x => x.Key));
            if (Attributes != null || other.Attributes != null)
                return false;
            return true;
        }

        public int GetHashCode(BaseXmltv_Super obj)
        {
            if (obj == null) return 0;
            // The hash comes from a tagged string. For example, name "icon", null value and
            // {src:"a.png"} give "NiconAksrcva.png".
            String hash = "";
            if (obj.Name != null)
                hash += "N" + obj.Name;
            if (obj.Value != null)
                hash += "V" + obj.Value;
            if (obj.Attributes != null)
            {
                hash += "A";
                foreach (KeyValuePair<String, String> kvp in obj.Attributes)
                    hash += "k" + kvp.Key + "v" + kvp.Value;
            }
            return hash.GetHashCode();
        }
    }
}

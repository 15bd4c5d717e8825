/*
 * Base for elements whose only permitted attribute is lang, read and written through the Lang
 * property. Lang reads as null when the attribute is missing or empty, and the base class filter
 * drops any other attribute passed in or imported.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace FENRIREL.xmltv
{
    /// <summary>
    /// Base class for XMLTV elements that support a language attribute.
    /// </summary>
    public abstract class BaseXmltv_ElementWithLang : BaseXmltv_ElementNonEmpty
    {
        public String Lang
        {
            get { return GetAttribute("lang"); }
            set { SetAttribute("lang", value); }
        }

        protected BaseXmltv_ElementWithLang(String name, XmlElement el)
            : base(name, new List<String> { "lang" }, el)
        {
        }

        protected BaseXmltv_ElementWithLang(String name, String value = null, Dictionary<String, String> attrList = null)
            : base(name, new List<String> { "lang" }, value, attrList)
        {
        }

        /// <summary>
        /// Returns a new list on each call, so callers can change it without affecting any
        /// instance.
        /// </summary>
        new public static List<String> SupportedAttributes()
        {
            return new List<String> { "lang" };
        }
    }
}

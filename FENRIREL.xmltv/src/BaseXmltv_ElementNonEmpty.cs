/*
 * Base for elements whose Export is skipped when the text value is null or empty, while ExportBool
 * exports them whatever the value. Both constructors pass straight through to the base class.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace FENRIREL.xmltv
{
    /// <summary>
    /// Base class for XMLTV elements that are both empty and non-empty.
    /// </summary>
    public abstract class BaseXmltv_ElementNonEmpty : BaseXmltv_Super
    {
        protected BaseXmltv_ElementNonEmpty(String name, List<String> validAttrs, XmlElement el)
            : base(name, validAttrs, el)
        {
        }

        protected BaseXmltv_ElementNonEmpty(String name, List<String> validAttrs, String value = null, Dictionary<String, String> attrList = null)
            : base(name, validAttrs, value, attrList)
        {
        }

        /// <summary>
        /// These methods hide rather than override the base ones, so a call made through a
        /// BaseXmltv_Super reference skips the empty-value check.
        /// </summary>
        new public XmlElement Export(XmlDocument doc = null)
        {
            if (String.IsNullOrEmpty(Value))
                return null;
            return base.Export(doc);
        }

        /// <summary>
        /// Skips the empty check, so an element with no text still exports its name and attributes.
        /// </summary>
        public XmlElement ExportBool(XmlDocument doc = null)
        {
            return base.Export(doc);
        }

        new public XmlElement Export(XmlDocument doc, List<String> validAttrs)
        {
            if (String.IsNullOrEmpty(Value))
                return null;
            return base.Export(doc, validAttrs);
        }
    }
}

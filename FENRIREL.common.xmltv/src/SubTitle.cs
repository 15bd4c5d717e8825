/*
 * Sub-title element text with an optional language. The two-string constructor stores the language
 * as the lang attribute.
 */
using System.Collections.Generic;
using System.Xml;

namespace FENRIREL.common.xmltv
{
	public class SubTitle : BaseXmltv_ElementWithLang
    {
        /// constructors
		public SubTitle(XmlElement el) : base("sub-title", el) {}
		public SubTitle(string value, string language) : base("sub-title", value, new Dictionary<string, string>() { { "lang", language } }) { }
		public SubTitle(string value = null, Dictionary<string, string> attrList = null) : base("sub-title", value, attrList) { }
    }
}

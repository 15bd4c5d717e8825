/*
 * Title element text; the two-string constructor stores lang as the only attribute.
 */
using System.Collections.Generic;
using System.Xml;

namespace FENRIREL.common.xmltv
{
	public class Title : BaseXmltv_ElementWithLang
    {
        /// constructors
		public Title(XmlElement el) : base("title", el){}
		public Title(string value, string lang) : base("title", value, new Dictionary<string,string>() { {"lang", lang } }) {}
		public Title(string value = null, Dictionary<string,string> attrList = null) : base("title", value, attrList) {}
    }
}

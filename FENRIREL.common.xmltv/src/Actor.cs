/*
 * Represents an XMLTV actor element whose text is the name and whose optional role attribute is
 * exposed as Role. Every constructor registers role as the only supported attribute with the base,
 * and reading and writing XML are forwarded to the base.
 */
using System.Collections.Generic;
using System.Xml;

namespace FENRIREL.common.xmltv
{
    public class Actor : BaseXmltv_Super, IXmlElementBase
    {

        public Actor(XmlElement el = null) : base("actor", new List<string> { "role" }, el)
        {
        }
        public Actor(string value = null, Dictionary<string, string> attrList = null) : base("actor", new List<string> { "role" }, value, attrList)
        {
            // Copies role from the dictionary into Role after the base constructor has run.
            if (attrList != null && attrList.ContainsKey("role")) Role = attrList["role"];
        }
        public Actor(string value, string role) : base("actor", new List<string> { "role" }, value, new Dictionary<string, string> { { "role", role } })
        {
        }


        public string Role { get => GetAttribute("role"); set => SetAttribute("role", value); }

        public void Import(XmlElement el)
        {
            base.Import(el);
        }
        public XmlElement Export(XmlDocument iDoc)
        {
            return base.Export(iDoc);
        }

        public static List<string> SupportedAttributes()
        {
            return new List<string> { "role" };
        }
    }
}

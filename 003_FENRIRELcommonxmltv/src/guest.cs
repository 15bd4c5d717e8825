/*
 * Credit entry of kind "guest", built either from an XML element, which is then passed to Import,
 * or from a name.
 */
using System.Xml;

namespace FENRIREL.common.xmltv
{
    public  class guest : credit
        {
            // Overloaded constructors
            // ================================================================
            public guest(XmlElement el = null)
                : base("guest", el)
            {
                Import(el);
            }
            public guest(string name)
                : base("guest", name)
            { }
        }
}

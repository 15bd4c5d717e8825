/*
 * Credit entry of kind "presenter", built either from an optional XML element or from a name, both
 * passed to the credit base.
 */
using System.Xml;

namespace FENRIREL.common.xmltv
{
    public  class presenter : credit
        {
            // Overloaded constructors
            // ================================================================
            public presenter(XmlElement el = null)
                : base("presenter", el)
            { }
            public presenter(string name)
                : base("presenter", name)
            { }
        }
}

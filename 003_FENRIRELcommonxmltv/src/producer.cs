/*
 * Credit entry of kind "producer", built either from an XML element, which is then passed to
 * Import, or from a name.
 */
using System.Xml;

namespace FENRIREL.common.xmltv
{
    public  class producer : credit
        {
            // Overloaded constructors
            // ================================================================
            public producer(XmlElement el = null)
                : base("producer", el)
            {
                Import(el);
            }
            public producer(string name)
                : base("producer", name)
            { }
        }
}

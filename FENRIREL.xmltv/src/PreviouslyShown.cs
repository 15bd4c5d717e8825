using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;

namespace FENRIREL.xmltv
{
    /// <summary>
    /// If programme has been shown before given omit channel attribute if previous time was on the same channel as now (this element is a bit redundant, but this is for ease of parsing).
    /// If no ‘start’ it means that the show has been shown somewhere before, but it is unknown when.
    /// If this element is present, but with no attributes, it means we know it has been shown before (on an unknown channel).
    /// </summary>
    public class PreviouslyShown : BaseXmltv_Super, IXmlElementBase
    {
        /// <summary>
        /// Start getter/setter
        /// </summary>
        public XmltvDateTime Start { 
            // A new XmltvDateTime is built from the stored attribute text on every read, so
            // changing the returned object does not change this element; assign Start to change
            // it.
            get { 
                return new XmltvDateTime(GetAttribute(AttributesName.start)); 
            } 
            set { 
                // The value is stored as text through its ToString form, so the attribute holds
                // whatever format XmltvDateTime prints.
                SetAttribute(AttributesName.start, value.ToString());}
        }

        /// <summary>
        /// Channel Getter/setter
        /// </summary>
        public string? Channel { 
            get { 
                return GetAttribute(AttributesName.channel); 
            }
            set{
                SetAttribute(AttributesName.channel, value);
            }
        }
        
        /// <summary>
        /// Import funciton
        /// </summary>
        /// <param name="el">the XML element</param>
        public PreviouslyShown(XmlElement? el = null) : base(ElementsName.previouslyshown, [AttributesName.start, AttributesName.channel], el) { }

        /// <summary>
        /// Generating funciton
        /// </summary>
        /// <param name="attrList">attributes list to be applied for current element</param>
        public PreviouslyShown(Dictionary<string, string>? attrList = null) : base(ElementsName.previouslyshown, [AttributesName.start, AttributesName.channel], null, attrList) { }

        /// <summary>
        /// Method to check if an attribute is applicable for current element
        /// </summary>
        /// <returns>list of supported attributes for 'previouslyshown' element</returns>
        public new static List<string> SupportedAttributes()
        {
            // This list must stay in step with the list passed to both constructors above, which
            // repeat the same two attributes.
            return new List<string>([AttributesName.start, AttributesName.channel]);
        }
    }
}

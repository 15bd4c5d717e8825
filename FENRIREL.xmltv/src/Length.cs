using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;

namespace FENRIREL.xmltv
{
    /// <summary>
    /// Duration of the program. Supported units are seconds, minutes and hours.
    /// </summary>
    public class Length : BaseXmltv_Super
    {
        /// <summary>
        /// Units supported
        /// </summary>
        public enum Units {
            seconds,
            minutes,
            hours
        }

        /// <summary>
        /// Units 
        /// </summary>
        public Units units;

        /// <summary>
        /// Import funciton
        /// </summary>
        /// <param name="el">the XML element</param>
        public Length(XmlElement el) : base(ElementsName.length,SupportedAttributes(), el) {
            if (Attributes != null) {
                if (Attributes.ContainsKey(AttributesName.units))
                {
                    string unit;
                    // When the units attribute is absent the field keeps its default, the first
                    // enum member, so such a length is treated as seconds.
                    if (Attributes.TryGetValue(AttributesName.units, out unit))
                    {
                        if (unit == StringUnit.seconds) { units = Units.seconds; }
                        else if (unit == StringUnit.minutes) { units = Units.minutes; }
                        else if (unit == StringUnit.hours) { units = Units.hours; }
                        else {
                            // Any units text other than the three known strings stops the import
                            // here, so a listing with an unknown unit cannot be read as a
                            // programme at all.
                            throw new InvalidCastException(string.Format(DefaultMessage.UnknownUnit, unit, el.OuterXml));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Generating funciton
        /// </summary>
        /// <param name="value">Lenth in multiple precision values</param>
        /// <param name="units">Units</param>
        public Length(string value, Units units) : base( ElementsName.length, SupportedAttributes(), value, null ) {
            this.units=units;
        }        

        /// <summary>
        /// Export function
        /// </summary>
        /// <param name="iDoc">optional reference to the XML Document to use as source for "createElement"</param>
        /// <returns>The Element export</returns>
        public new XmlElement? Export(XmlDocument? iDoc = null)
        {
            // A length with no text is dropped from output entirely, so the units attribute is
            // never written alone.
            if (string.IsNullOrEmpty(this.Value)) { return null; }
            XmlElement? xe = base.Export(iDoc);
            if (xe != null)
            {
                // Starting from seconds keeps the attribute valid even if the enum value is
                // outside the three handled cases, for example a cast integer.
                string unitString = StringUnit.seconds;
                switch (this.units)
                {
                    case Units.seconds:
                        unitString = StringUnit.seconds;
                        break;
                    case Units.minutes:
                        unitString = StringUnit.minutes;
                        break;
                    case Units.hours:
                        unitString = StringUnit.hours;
                        break;
                }
                // The units attribute is set after the base export, so it always replaces any
                // units text that the base may have copied from Attributes.
                xe.SetAttribute(AttributesName.units, unitString);
            }

            return xe;
        }

        /// <summary>
        /// Supported list
        /// </summary>
        /// <returns>the list of supported attributes for current element</returns>
        public new static List<string> SupportedAttributes()
        {
            // Only units is accepted as an attribute of this element; other attributes are not in
            // the supported list.
            return new List<string>([AttributesName.units]);
        }
    }
}

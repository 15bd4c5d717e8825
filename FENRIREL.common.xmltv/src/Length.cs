/*
 * Models an XMLTV length element whose value is qualified by a units attribute limited to seconds,
 * minutes or hours. Parsing maps the attribute text onto the Units enum and rejects any other
 * text. Export writes the enum back as text onto the element the base class produces.
 */
using System;
using System.Collections.Generic;

namespace FENRIREL.common.xmltv
{
    public class Length : BaseXmltv_Super
    {
        public enum Units { seconds, minutes, hours };
        /// <summary>
        /// Stays at seconds, the enum's first member, when parsing finds no units attribute,
        /// because the field is then never assigned.
        /// </summary>
        public Units units;

        public Length(System.Xml.XmlElement el)
            : base("length", new List<string>() { "units" }, el)
        {
            String val;
            if (Attributes != null && Attributes.ContainsKey("units") && Attributes.TryGetValue("units", out val))
            {
                switch (val)
                {
                    case "seconds":
                        units = Units.seconds;
                        break;
                    case "minutes":
                        units = Units.minutes;
                        break;
                    case "hours":
                        units = Units.hours;
                        break;
                    // Any other text, for example "days", throws with the offending element's XML
                    // in the message.
                    default:
                        throw new System.InvalidCastException(String.Format("Invalid units attribute \"{0}\" inside \"{1}\"", val, el.OuterXml));
                }
            }
        }
        public Length(String value, Units units)
            : base("length", new List<string>() { "units" }, value, (Dictionary<String, String>)null)
        {
            this.units = units;
        }
        public System.Xml.XmlElement Export(System.Xml.XmlDocument iDoc)
        {
            // A null or empty value yields no element at all, so callers must handle a null
            // return.
            if (String.IsNullOrEmpty(Value))
                return null;
            System.Xml.XmlElement el = base.Export(iDoc);
            if (null != el)
            {
                // Every enum member is handled below, so this stays empty only for a value cast
                // outside the enum.
                String sUnits = "";
                switch (units)
                {
                    case Units.seconds:
                        sUnits = "seconds";
                        break;
                    case Units.minutes:
                        sUnits = "minutes";
                        break;
                    case Units.hours:
                        sUnits = "hours";
                        break;
                }
                el.SetAttribute("units", sUnits);
            }
            return el;
        }
        public static new List<String> SupportedAttributes()
        {
            return new List<string>() { "units" };
        }
    }
}

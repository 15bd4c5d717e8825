using System.Xml;

namespace FENRIREL.xmltv
{
    /// <summary>
    /// This class represents an aspect of video
    /// </summary>
    public class Aspect : BaseXmltv_Super
    {
        /// <summary>
        /// Aspect, Colour and Quality hold text only and have no supported attributes.
        /// </summary>
        public Aspect(XmlElement el)
            : base(Consts.ASPECT, null, el) { }

        public Aspect(string value = null)
            : base(Consts.ASPECT, null, value, null) { }
    }

    /// <summary>
    /// This class represents a colour of video. The default value is "colour".
    /// </summary>
    public class Colour : BaseXmltv_Super
    {
        public Colour(XmlElement el)
            : base(Consts.COLOUR, null, el) { }

        public Colour(string value = null)
            : base(Consts.COLOUR, null, value, null) { }
    }

    /// <summary>
    /// This class represents the quality of video. Possible values are "SDTV", "HD-1080i", "HD-720p", "HD-720i", "HD-576p", "HD-576i", "HD-540p", "HD-540i", "HD", and "SD".
    /// </summary>
    public class Quality : BaseXmltv_Super
    {
        public Quality(XmlElement el)
            : base(Consts.QUALITY, null, el) { }

        public Quality(string value = null)
            : base(Consts.QUALITY, null, value, null) { }
    }

    /// <summary>
    /// This class is used for Video information
    /// </summary>
    public class Video : BaseXmltv_Super
    {
        private Present present;
        private Colour colour;
        private Aspect aspect;
        private Quality quality;

        /// <summary>
        /// If the present value is absent, this is taken to mean that the Video tag is unspecified or unknown.
        /// </summary>
        public Present Present
        {
            get { return present; }
            set { present = value; }
        }

        /// <summary>
        /// If the colour value is absent, then it defaults to "colour".
        /// </summary>
        public Colour Colour
        {
            get { return colour; }
            set { colour = value; }
        }

        public Aspect Aspect
        {
            get { return aspect; }
            set { aspect = value; }
        }

        public Quality Quality
        {
            get { return quality; }
            set { quality = value; }
        }

        /// <summary>
        /// el may be null. In that case all four parts stay null, because Import returns right
        /// after the base import.
        /// </summary>
        public Video(XmlElement el = null)
            : base(Consts.VIDEO, null, null, null)
        {
            Init();
            Import(el);
        }

        /// <summary>
        /// Only the first matching child of each kind is read. A missing child leaves its property
        /// as it was.
        /// </summary>
        public new void Import(XmlElement el)
        {
            base.Import(el);

            if (el == null) { return; }

            // Import present
            XmlElement CurEl = (XmlElement)el.SelectSingleNode(Consts.VIDEO_PRESENT);
            if (CurEl != null)
            {
                Present = new Present(CurEl);
            }

            // Import colour
            CurEl = (XmlElement)el.SelectSingleNode(Consts.COLOUR);
            if (CurEl != null)
            {
                Colour = new Colour(CurEl);
            }

            // Import aspect
            CurEl = (XmlElement)el.SelectSingleNode(Consts.ASPECT);
            if (CurEl != null)
            {
                Aspect = new Aspect(CurEl);
            }

            // Import quality
            CurEl = (XmlElement)el.SelectSingleNode(Consts.QUALITY);
            if (CurEl != null)
            {
                Quality = new Quality(CurEl);
            }
        }

        public new XmlElement Export(XmlDocument iDoc)
        {
            // The base export is called with no attribute list, so the video element itself
            // carries no attributes.
            XmlElement element = Export(iDoc, null);
            int numChildElements = 0;

            if (element != null)
            {
                // A part is skipped when it is null or empty. It is counted only after it has
                // actually been appended.
                if (Present != null && !Present.IsEmpty())
                {
                    XmlElement Present_el = Present.Export(element.OwnerDocument);
                    if (Present_el != null)
                    { 
                        element.AppendChild(Present_el);
                        numChildElements++;
                    }
                }

                if (Colour != null && !Colour.IsEmpty())
                {
                    XmlElement Colour_el = Colour.Export(element.OwnerDocument);
                    if (Colour_el != null)
                    { 
                        element.AppendChild(Colour_el);
                        numChildElements++;
                    }
                }

                if (Aspect != null && !Aspect.IsEmpty())
                {
                    XmlElement Aspect_el = Aspect.Export(element.OwnerDocument);
                    if (Aspect_el != null)
                    { 
                        element.AppendChild(Aspect_el);
                        numChildElements++;
                    }
                }

                if (Quality != null && !Quality.IsEmpty())
                {
                    XmlElement Quality_el = Quality.Export(element.OwnerDocument);
                    if (Quality_el != null)
                    { 
                        element.AppendChild(Quality_el);
                        numChildElements++;
                    }
                }
            }

            // If no part was written, the result is null rather than an empty element, so callers
            // must handle null. Children always appear in the order present, colour, aspect,
            // quality.
            if (numChildElements == 0) { return null; }

            return element;
        }

        private void Init()
        {
            Present = null;
            Colour = null;
            Aspect = null;
            Quality = null;
        }
    }
}

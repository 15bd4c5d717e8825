/*
 * Models a programme's video element with four optional children: present, colour, aspect and
 * quality. The last three are defined here as plain text elements on the shared base. Video starts
 * with all four null and imports the first child of each name from the given element. Export
 * appends each child that is set, not empty and successfully exported. A video with no exported
 * children is dropped: Export returns null, so callers must handle a missing video element.
 */
using System;
using System.Xml;

namespace FENRIREL.common.xmltv
{
    /// <summary>
    /// aspect element of the video element
    /// </summary>
	public class Aspect : BaseXmltv_Super
    {
        /// constructors
		public Aspect(XmlElement el) : base("aspect", null, el){}
		/// <summary>
		/// Value-only element with no supported attribute list; the XML constructor hands the
		/// element to the base to read.
		/// </summary>
		public Aspect(string value = null) : base("aspect", null, value, null){}
    }

	public class Colour : BaseXmltv_Super
    {
        public Colour( XmlElement el ) : base("colour", null, el ) {}
        public Colour( string value = null ) : base("colour", null, value, null ){}
    }

	public class Quality : BaseXmltv_Super
    {
        public Quality( XmlElement el ) : base("quality", null, el ) {}
        public Quality( string value = null ) : base("quality", null, value, null ){}
    }

    /// <summary>
    /// video element
    ///<video>
    ///	<present>yes</present>
    ///	<colour>(mono|colour)</colour>
    ///	<aspect>4:3|14:9|16:9</aspect>
    ///	<quality>edtv|hdtv|other</quality>
    ///</video>
    /// </summary>
	public class Video : BaseXmltv_Super
    {
        #region data members
        /// <summary>
        /// Each child stays null unless imported or set; Export skips children that are null or
        /// empty.
        /// </summary>
        private Present		mPresent;
        private Colour		mColour;
        private Aspect		mAspect;
        private Quality		mQuality;
        #endregion // data members

        #region properties

        public Present  Present { get => this.mPresent;      set => this.mPresent = value; }

        public Colour   Colour  { get => this.mColour;       set => this.mColour = value; }

        public Aspect   Aspect  { get => this.mAspect;       set => this.mAspect = value; }

        public Quality  Quality { get => this.mQuality;      set => this.mQuality = value; }

        #endregion // properties

        #region constructors

        ///
        /// constructors
        ///
		public Video(XmlElement el = null) : base("video", null) {
            // Initialize nulls the four children before Import, which fills only those present in
            // el.
            Initialize();
            Import(el);
        }

        #endregion // constructors

        #region methods

        public void Import(XmlElement el)
        {
            // The base import runs even for a null element; the children are read only after it.
            base.Import(el);
            
            if (el == null) return;

            // present
            XmlElement sub = (XmlElement)el.SelectSingleNode("present");
            if (sub != null)
                this.Present = new Present(sub);

            // colour
            sub = (XmlElement)el.SelectSingleNode("colour");
            if (sub != null)
                this.Colour = new Colour(sub);

            // Aspect
            sub = (XmlElement)el.SelectSingleNode("aspect");
            if (sub != null)
                this.Aspect = new Aspect(sub);

            // quality
            sub = (XmlElement)el.SelectSingleNode("quality");
            if (sub != null)
                this.Quality = new Quality(sub);
        }

        public XmlElement Export(XmlDocument iDoc)
        {
            // Counts the appended children. For example, with only colour set the count is 1 and
            // the element is returned; with none set the count is 0 and null is returned.
            XmlElement el = Export(iDoc, null);
            Int32 children = 0;
            if (el != null)
            {
                // IsEmpty lets a child object exist and still be left out of the output.
                if (this.Present != null && !this.Present.IsEmpty())
                {
                    var sub = this.Present.Export(el.OwnerDocument);
                    if (sub != null)
                    {
                        el.AppendChild(sub);
                        children++;
                    }
                }

                if (this.Colour != null && !this.Colour.IsEmpty())
                {
                    var sub = this.Colour.Export(el.OwnerDocument);
                    if (sub != null)
                    {
                        el.AppendChild(sub);
                        children++;
                    }
                }

                if (this.Aspect != null && !this.Aspect.IsEmpty())
                {
                    var sub = this.Aspect.Export(el.OwnerDocument);
                    if (sub != null)
                    {
                        el.AppendChild(sub);
                        children++;
                    }
                }

                if (this.Quality != null && !this.Quality.IsEmpty())
                {
                    var sub = this.Quality.Export(el.OwnerDocument);
                    if (sub != null)
                    {
                        el.AppendChild(sub);
                        children++;
                    }
                }
            }
            // Null is returned both when the base produced no element and when nothing was
            // appended to it.
            if (children == 0)
                return null;
            return el;
        }

        private void Initialize()
        {
            Present = null;
            Colour = null;
            Aspect = null;
            Quality = null;
        }

        #endregion // methods
    }
}

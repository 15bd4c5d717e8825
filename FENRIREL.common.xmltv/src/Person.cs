/*
 * Models the person elements of a programme's credits, such as director or guest. An abstract base
 * holds one Name child, and each subclass only fixes the element name it writes. An object is
 * built empty, from a Name, from an attribute dictionary, or from an XmlElement whose first name
 * child becomes the Name. Export asks the base class to create the element for the given document,
 * then appends the Name's element as a child. Actor also writes a role attribute on top of that.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace FENRIREL.common.xmltv
{
    ///
    /// a base class for the elements director, actor, writer, adapter, producer, composer, editor, presenter,
    /// commentator, guest
    ///
    public abstract class BasePerson : BaseXmltv_Super
    {
        #region data members
        /// <summary>
        /// Holds the single person name. It is null when none was given or the source element had
        /// no name child, and then Export writes no name child.
        /// </summary>
        private Name mName;
        #endregion // data members

        #region properties

        public Name Name { get => this.mName; set => this.mName = value; }

        #endregion // properties

        #region constructors

		/// <summary>
		/// Passes null as the second base argument and keeps the given Name reference, so later
		/// changes to that Name show up in this object's export.
		/// </summary>
		public BasePerson(String memberElementName, Name person)
            : base(memberElementName, null)
        {
            this.Name = person;
        }

        /// <summary>
        /// The base is handed the element; the name child is read here, as this class's Import does.
        /// </summary>
        public BasePerson(String memberElementName, XmlElement el = null)
            : base(memberElementName, null, el)
        {
            // SelectSingleNode with a relative path gives only the first direct name child, so any
            // further name children are ignored.
            XmlElement subEl = (el == null) ? null : (XmlElement)el.SelectSingleNode("name");
            if (subEl != null)
                this.Name = new Name(subEl);
        }

		/// <summary>
		/// Builds a person whose attributes come from attrList. Name stays null until it is set or
		/// imported.
		/// </summary>
		public BasePerson(String memberElementName, Dictionary<String, String> attrList = null)
            : base(memberElementName, null, null, attrList)
        {}

        #endregion // constructors

        #region methods

        /// <summary>
        /// Runs the base import first, then lets the first name child, if any, replace Name. When
        /// there is no name child, the current Name is kept rather than cleared.
        /// </summary>
        public void Import(XmlElement el)
        {
            base.Import(el); 

            // A null element leaves the name untouched once the base call has run.
            if (el == null) return;

            /// name
            XmlElement subEl = (XmlElement)el.SelectSingleNode("name");
            if (subEl != null)
                this.Name = new Name(subEl);
        }

        /// <summary>
        /// Builds the element through the base Export with no attribute list, then adds the Name
        /// child.
        /// </summary>
        public XmlElement Export(XmlDocument iDoc)
        {
            // call first
            XmlElement el = base.Export(iDoc, null);
            // add the sub elements
            // name
            if (this.Name != null)
            {
                // Exports into el's own document because XmlNode.AppendChild rejects a node
                // created by a different XmlDocument.
                el.AppendChild(this.Name.Export(el.OwnerDocument));
            }

            return el;
        }
        #endregion // methods
    }

    ///
    /// Director element
    ///
    public class Director : BasePerson
    {
        ///
        /// constructors
        ///
		public Director(XmlElement el) : base("director", el) {}
		/// <summary>
		/// Each person subclass repeats the three base constructors and only supplies its element
		/// name.
		/// </summary>
		public Director(Name person) : base("director", person) {}
		public Director(Dictionary<String, String> attrList = null) : base("director", attrList) {}
    }

    ///
    /// Actor element
    ///
    public class Actor : BasePerson
    {
        #region data members
        /// <summary>
        /// Role is read from the element's role attribute when built from XML and written back by
        /// Export.
        /// </summary>
        private string mRole;
        #endregion // data members

        #region properties

        public string Role { get => this.mRole; set => this.mRole = value; }

        #endregion // properties

        #region constructors
        ///
        /// constructors
        ///
		public Actor(XmlElement el)                 : base("actor", el)             { Init(); if (el != null && el.HasAttribute("role")) Role = el.GetAttribute("role"); }
		/// <summary>
		/// Init sets Role to null, so the role argument has to be assigned after Init, as it is
		/// here.
		/// </summary>
		public Actor(Name person, String role)      : base("actor", person)         { Init(); Role = role; }
        public Actor(Name person)                   : base("actor", person)         { Init(); }
        public Actor(Dictionary<String, String> attrList = null) : base("actor", attrList)       { Init(); }
        
        #endregion // constructors

        #region methods

        /// <summary>
        /// Called first in every Actor constructor body, after the base part is built.
        /// </summary>
        private void Init()
        {
            this.Role = null;
        }

        /// <summary>
        /// This hides BasePerson.Export rather than overriding it, so the role attribute is added
        /// only when the call is made through an Actor-typed reference.
        /// </summary>
        public new XmlElement Export(XmlDocument iDoc)
        {
            XmlElement el = base.Export(iDoc);
            // An empty role counts as missing, so Role = "" exports no attribute.
            if (!String.IsNullOrEmpty(this.Role))
                el.SetAttribute("role", this.Role);
            return el;
        }

        #endregion // methods
    }

    ///
    /// Writer element
    ///
    public class Writer : BasePerson
    {
        ///
        /// constructors
        ///
		public Writer(XmlElement el) : base("writer", el) {}
		public Writer(Name person) : base("writer", person) {}
		public Writer(Dictionary<String, String> attrList = null) : base("writer", attrList) {}
    }

    ///
    /// Adapter element
    ///
    public class Adapter : BasePerson
    {
        ///
        /// constructors
        ///
		public Adapter(XmlElement el) :base("adapter", el) { }
		public Adapter(Name person) :base("adapter", person) { }
		public Adapter(Dictionary<String, String> attrList = null) : base("adapter", attrList) { }
    }

    ///
    /// Producer element
    ///
    public class Producer : BasePerson
    {
        ///
        /// constructors
        ///
		public Producer(XmlElement el) : base("producer", el) {}
		public Producer(Name person) : base("producer", person) {}
		public Producer(Dictionary<String, String> attrList = null) : base("producer", attrList) {}
    }

    ///
    /// Composer element
    ///
    public class Composer : BasePerson
    {
        ///
        /// constructors
        ///
		public Composer(XmlElement el) : base("composer", el) {}
		public Composer(Name person) : base("composer", person) {}
		public Composer(Dictionary<String, String> attrList = null) : base("composer", attrList) {}
    }

    ///
    /// Editor element
    ///
    public class Editor : BasePerson
    {
        ///
        /// constructors
        ///
		public Editor(XmlElement el) : base("editor", el) {}
		public Editor(Name person) : base("editor", person) {}
		public Editor(Dictionary<String, String> attrList = null) : base("editor", attrList) { }
    }

    ///
    /// Presenter element
    ///
    public class Presenter : BasePerson
    {
        ///
        /// constructors
        ///
		public Presenter(XmlElement el) : base("presenter", el) { }
		public Presenter(Name person) : base("presenter", person) { }
		public Presenter(Dictionary<String, String> attrList = null) : base("presenter", attrList) { }
    }

    ///
    /// Commentator element
    ///
    public class Commentator : BasePerson
    {
        ///
        /// constructors
        ///
		public Commentator(XmlElement el) : base("commentator", el) { }
		public Commentator(Name person) : base("commentator", person) { }
		public Commentator(Dictionary<String, String> attrList = null) : base("commentator", attrList) { }
    }

    ///
    /// Guest element
    ///
    public class Guest : BasePerson
    {
        ///
        /// constructors
        ///
		public Guest(XmlElement el) : base("guest", el) { }
		public Guest(Name person) : base("guest", person) { }
		public Guest(Dictionary<String, String> attrList = null) : base("guest", attrList) { }
    }
}

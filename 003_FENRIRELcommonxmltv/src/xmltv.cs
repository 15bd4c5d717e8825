/*
 * Wraps XMLTV programme-guide elements, mainly the credits block, as objects that can be read from
 * and written back to XML. Each class derives from BaseXmltv_Element, which keeps the source
 * XmlElement from Import and, by default, exports a deep copy of it into a target document. The
 * credit classes replace that default: Import reads the person's name from the element text, and
 * Export builds a fresh element named after the credit type. The credits class reads its child
 * credit elements into typed lists, then exports them into one <credits> element. All of them must
 * build their elements in the same XmlDocument so they can be appended to each other.
 */
namespace FENRIREL.common.xmltv {
    using System.Xml;
    using System.Collections.Generic;

    /// <summary>
    /// Base class that keeps the last imported element so that a subclass without its own Export
    /// can still write it out unchanged.
    /// </summary>
    public abstract class BaseXmltv_Element {
        private XmlElement _Element;
        private string _Name;

        public BaseXmltv_Element() { }
        protected BaseXmltv_Element(XmlElement el) {
            _Element = el;
        }

        /// <summary>
        /// A null doc is replaced by a new, empty document, so the caller receives an element owned
        /// by that document.
        /// </summary>
        public virtual XmlElement Export(XmlDocument doc) {
            if (doc == null) {
                doc = new XmlDocument();
            }
            // ImportNode with deep=true copies the stored element and all its descendants into
            // doc, so the stored source node is left unchanged.
            return doc.ImportNode(_Element, true) as XmlElement;
        }

        public virtual void Import(XmlElement el) {
            _Element = el;
        }
    }

    public class xmltvDateTime {
        private string _Value;
        private string _Format;

        public xmltvDateTime(string value = null) {
            _Value = value;
        }

        /// <summary>
        /// Both a null value and an empty value come out as "", so callers never receive null.
        /// </summary>
        public override string ToString() {
            if (string.IsNullOrEmpty(_Value)) {
                return "";
            }
            return _Value;
        }

        public void setFormat(string format) {
            _Format = format;
        }
    }

    public class adapter : credit {
        public adapter(XmlElement el = null)
            : base("adapter", el) {
            // The credit base constructor has already called Import when el is non-null, so this
            // second call reads the same name again; when el is null it only resets the stored
            // element to null.
            Import(el);
        }
        public adapter(string name)
            : base("adapter", name) { }
    }

    public class commentator : credit {
        /// <summary>
        /// Relies on the credit constructor alone to import el.
        /// </summary>
        public commentator(XmlElement el = null)
            : base("commentator", el) { }
        public commentator(string name)
            : base("commentator", name) { }
    }

    public class composer : credit {
        public composer(XmlElement el = null)
            : base("composer", el) {
            Import(el);
        }
        public composer(string name)
            : base("composer", name) { }
    }

    public class actor : credit {

        #region Properties (1) 

        /// <summary>
        /// Read from the element's role attribute; an empty or whitespace role is left out on
        /// export.
        /// </summary>
        public string role { get; set; }
        #endregion Properties 

        #region Constructors (2) 

        public actor(XmlElement el = null)
            : base("actor", el) {
            if (el == null) {
                return;
            }
            Import(el);
        }

        /// <summary>
        /// The base constructor has already stored name, so assigning it again gives the same
        /// value.
        /// </summary>
        public actor(string name, string role)
            : base("actor", name) {
            this.name = name;
            this.role = role;
        }

        #endregion Constructors 

        #region Methods (2) 

        // Public Methods (2) 

        public override void Import(XmlElement el) {
            base.Import(el);
            if (el == null) {
                return;
            }
            // GetAttribute returns an empty string, not null, when the element has no role
            // attribute.
            role = el.GetAttribute("role");
        }

        public override XmlElement Export(XmlDocument doc) {
            // The base result is used only as a guard: it is null when name is blank, so a
            // nameless actor exports nothing.
            XmlElement el = base.Export(doc);

            if (el != null) {
                // Builds a new element in the same owner document as the base result, named after
                // the runtime type, so the result is "actor" for this class, which allows the role
                // attribute to be added.
                el = el.OwnerDocument.CreateElement(this.GetType().Name);
                el.InnerText = name;

                if (!string.IsNullOrWhiteSpace(role)) {
                    el.SetAttribute("role", role);
                }
            }
            return el;
        }

        #endregion Methods 
    }

    /// <summary>
    /// Gathers the credit entries of one programme; only directors, actors and writers are read and
    /// written here.
    /// </summary>
    public class credits : BaseXmltv_Element {

        #region Properties (10) 

        public List<director> directors { get; set; }

        public List<actor> actors { get; set; }

        public List<writer> writers { get; set; }

        public List<adapter> adapters { get; set; }

        public List<producer> producers { get; set; }

        public List<composer> composers { get; set; }

        public List<editor> editors { get; set; }

        public List<presenter> presenters { get; set; }

        public List<commentator> commentators { get; set; }

        public List<guest> guests { get; set; }

        #endregion Properties 

        #region Constructors (1) 

        public credits(XmlElement el = null) {
            // Only these three lists are created; the other list properties stay null until a
            // caller assigns them.
            directors = new List<director>();
            actors = new List<actor>();
            writers = new List<writer>();
            if (el == null) {
                return;
            }
            Import(el);
        }
        #endregion Constructors 

        #region Methods (2) 

        // Public Methods (2) 

        public override void Import(XmlElement el) {
            base.Import(el);

            if (el == null) {
                return;
            }
            // import directors
            foreach (XmlElement sub_el in el.SelectNodes("director")) {
                // SelectNodes("director") matches direct children only, in document order. Entries
                // are appended to the existing list, so importing again adds duplicates.
                directors.Add(new director(sub_el));

            }
            // import actors
            foreach (XmlElement sub_el in el.SelectNodes("actor")) {
                actors.Add(new actor(sub_el));

            }
            // import writers
            foreach (XmlElement sub_el in el.SelectNodes("writer")) {
                writers.Add(new writer(sub_el));

            }
        }

        public override XmlElement Export(XmlDocument doc) {
            XmlElement el = null;
            if (doc == null) {
                doc = new XmlDocument();
            }
            // Children are grouped by type on export. For example, a source order of actor,
            // director, actor is written back as director, actor, actor.
            el = doc.CreateElement("credits");

            // export directors
            foreach (director item in directors) {
                // Passing the same doc is required: AppendChild throws if the child was created in
                // a different XmlDocument.
                XmlElement child = item.Export(doc);
                if (child != null) {
                    el.AppendChild(child);
                }
            }
            // export actors
            foreach (actor item in actors) {
                XmlElement child = item.Export(doc);
                if (child != null) {
                    el.AppendChild(child);
                }
            }
            // export writers
            foreach (writer item in writers) {
                XmlElement child = item.Export(doc);
                if (child != null) {
                    el.AppendChild(child);
                }
            }
            return el;
        }

        #endregion Methods 
    }
    public class credit : BaseXmltv_Element {

        #region Properties (1) 

        public string name { get; set; }
        /// <summary>
        /// The credit type doubles as the XML element name, both when matching on import and when
        /// naming the element on export.
        /// </summary>
        private string _type = "unkown";

        #endregion Properties 

        #region Constructors (2) 

        /// <summary>
        /// Import is virtual, so when it runs from this constructor a subclass override such as
        /// actor.Import is already the one called.
        /// </summary>
        public credit(string type, XmlElement el = null) : base(el) {
            _type = type;
            if (el == null) {
                return;
            }
            Import(el);
        }

        public credit(string type, string name) {
            _type = type;
            this.name = name;
        }

        #endregion Constructors 

        #region Methods (2) 

        // Public Methods (2) 

        public override void Import(XmlElement el) {
            base.Import(el);

            if (el == null) {
                return;
            }
            // The name is taken only when the element's tag matches this credit type. For example,
            // a <writer> element passed to a director leaves name null.
            if (el.Name == _type) {
                this.name = el.InnerText;
            }
        }

        /// <summary>
        /// Returns null instead of an element when name is null, empty or whitespace; callers such
        /// as credits.Export skip null results.
        /// </summary>
        public override XmlElement Export(XmlDocument doc) {
            XmlElement el = null;
            // only add if we have a name
            if (!string.IsNullOrWhiteSpace(name)) {
                if (doc == null) {
                    doc = new XmlDocument();
                }
                el = doc.CreateElement(this._type);
                el.InnerText = name;
            }
            return el;

        }

        #endregion Methods 
    }

    public class director : credit {
        public director(XmlElement el = null)
            : base("director", el) {
            // The element is imported twice, once in the base constructor and once here; both
            // passes set the same name.
            Import(el);
        }
        public director(string name)
            : base("director", name) { }
    }

    public class writer : credit {
        public writer(XmlElement el = null)
            : base("writer", el) {
            Import(el);
        }
        public writer(string name)
            : base("writer", name) { }
    }

    /// <summary>
    /// Has no parsing of its own: it keeps the source element and exports a deep copy of it through
    /// the base class.
    /// </summary>
    public class desc : BaseXmltv_Element {
        public desc(XmlElement source)
            : base(source) {

        }
    }

    public class editor : credit {
        public editor(XmlElement el = null)
            : base("editor", el) {
            Import(el);
        }
        public editor(string name)
            : base("editor", name) { }
    }
}

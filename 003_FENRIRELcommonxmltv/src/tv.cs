/*
 * Loads an XMLTV file into a list of programme objects and rebuilds a tv document from them. The
 * constructor calls Import, which parses the file and wraps each /tv/programme element. Export
 * creates a tv root carrying the non-empty header properties and appends each programme's exported
 * element. ToString serialises that result as indented text. Import does not read the header
 * properties from the file, so they stay null until a caller sets them.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text;

namespace FENRIREL.common.xmltv
{

    public class tv
    {
        public string date { get; set; }
        public string source_info_url { get; set; }
        public string source_info_name { get; set; }
        public string source_data_url { get; set; }
        public string generator_info_name { get; set; }
        public string generator_info_url { get; set; }

        // Constructors
        // ================================================================
        private string _Path;
        /// <summary>
        /// Holds the parsed input; only Import reads it, to find the programme elements.
        /// </summary>
        private XmlDocument _XmlDoc;
        private List<programme> _LstProgrammes;
        public tv(string path)
        {
            this._LstProgrammes = new List<programme>();
            this._Path = path;
            this.Import(path);
        }
        public override string ToString()
        {
            // produce the output document as text
            XmlDocument writeDoc = this.Export();
            StringBuilder sb = new StringBuilder();
            // Indents with two spaces and ends lines with CRLF; NewLineHandling.Replace also turns
            // line breaks inside text content into CRLF.
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = "  ",
                NewLineChars = "\r\n",
                NewLineHandling = NewLineHandling.Replace
            };
            // Disposing the writer flushes it, so sb holds the full text only after the using
            // block ends.
            using (XmlWriter writer = XmlWriter.Create(sb, xmlWriterSettings))
            {
                writeDoc.Save(writer);
            }
            return sb.ToString();
        }
        // methods
        private void Import(string path)
        {
            this._XmlDoc = new XmlDocument();
            // A null resolver keeps Load from fetching external resources, such as a DTD the file
            // refers to.
            this._XmlDoc.XmlResolver = null;
            // A load failure is only written to the console and not rethrown, so construction
            // still succeeds and the loop below runs on whatever the document holds.
            try
            {
                this._XmlDoc.Load(path);
            }
            catch (Exception e)
            {
                System.Console.WriteLine("corrupt Xmltv input file");
                System.Console.WriteLine(e.Message);
            }
            foreach (XmlElement xmlprog in this._XmlDoc.SelectNodes("/tv/programme"))
            {
                this._LstProgrammes.Add(new programme(xmlprog));
            }
        }

        /// <summary>
        /// When iDoc is given, the tv element is appended to it, and AppendChild throws if that
        /// document already has a root element.
        /// </summary>
        public XmlDocument Export(XmlDocument iDoc = null)
        {
            XmlDocument doc;
            if (iDoc == null)
            {
                doc = new XmlDocument();
            }
            else
            {
                doc = iDoc;
            }
            XmlDeclaration docDecl = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            XmlElement docRoot = doc.DocumentElement;
            // For a new document DocumentElement is null, and InsertBefore with a null reference
            // node appends, so the declaration becomes the first node.
            doc.InsertBefore(docDecl, docRoot);
            XmlElement topel = doc.CreateElement("tv");
            doc.AppendChild(topel);
 
            if (!String.IsNullOrEmpty(date)) topel.SetAttribute("date", this.date);
            if (!String.IsNullOrEmpty(source_info_url)) topel.SetAttribute("source-info-url",this.source_info_url);
            if (!String.IsNullOrEmpty(source_info_name)) topel.SetAttribute("source-info-name", this.source_info_name);
            if (!String.IsNullOrEmpty(source_data_url)) topel.SetAttribute("source-data-url", this.source_data_url);
            if (!String.IsNullOrEmpty(generator_info_name)) topel.SetAttribute("generator-info-name", this.generator_info_name);
            if (!String.IsNullOrEmpty(generator_info_url)) topel.SetAttribute("generator-info-url", this.generator_info_url);

            foreach(programme iprog in this._LstProgrammes){
                // programme.Export already creates its element in doc; ImportNode adds a deep copy
                // of it, and that copy is what gets appended.
                XmlNode impprog = doc.ImportNode(iprog.Export (doc), true);
                topel.AppendChild(impprog);
            }
            return doc;
        } // Export

    } //xmltv
}

/*
 * Wraps an XMLTV audio element that holds at most one present child and one stereo child.
 * Construction first clears both children, then imports from the given element, reading its first
 * direct present and stereo children into their own wrappers. Export builds an audio element with
 * no attributes and appends each child whose value is non-empty. It returns null when no child was
 * appended.
 */
using System.Xml;

namespace FENRIREL.common.xmltv
{
     public class Audio : BaseXmltv_Super
     {
          private Present _present;
          private Stereo _stereo;

          public Present Present
          {
               get
               {
                    return this._present;
               }
               set
               {
                    this._present = value;
               }
          }

          public Stereo Stereo
          {
               get
               {
                    return this._stereo;
               }
               set
               {
                    this._stereo = value;
               }
          }

          /// <summary>
          /// With two arguments this picks the base constructor that takes a value, so Value starts
          /// null and no attribute names are allowed. The element, if any, is read afterwards by
          /// Import.
          /// </summary>
          public Audio(XmlElement el = null) : base("audio", null)
          {
               Setup();
               Import(el);
          }

          /// <summary>
          /// Children missing from el leave the current Present and Stereo as they were, because
          /// only children that are found get assigned.
          /// </summary>
          new public void Import(XmlElement el)
          {
               base.Import(el);
               if (el == null)
               {
                    return;
               }
               XmlElement subel;
               subel = (XmlElement)el.SelectSingleNode("present");
               if (subel != null)
               {
                    this.Present = new Present(subel);
               }
               subel = (XmlElement)el.SelectSingleNode("stereo");
               if (subel != null)
               {
                    this.Stereo = new Stereo(subel);
               }
          }

          /// <summary>
          /// Calls the two-argument base Export with a null attribute list, so no attributes are
          /// written. Children are created from tmp.OwnerDocument because an element from another
          /// document could not be appended. An audio element with text but no non-empty child
          /// exports as null.
          /// </summary>
          public new XmlElement Export(XmlDocument iDoc)
          {
               XmlElement tmp = Export(iDoc, null);
               int _got = 0;
               if (tmp != null)
               {
                    if (this.Present != null && !this.Present.IsEmpty())
                    {
                         XmlElement el = this.Present.Export(tmp.OwnerDocument);
                         if (el != null)
                         {
                              tmp.AppendChild(el);
                              _got++;
                         }
                    }
                    if (this.Stereo != null && !this.Stereo.IsEmpty())
                    {
                         XmlElement el = this.Stereo.Export(tmp.OwnerDocument);
                         if (el != null)
                         {
                              tmp.AppendChild(el);
                              _got++;
                         }
                    }
               }
               if (_got == 0)
               {
                    return null;
               }
               return tmp;
          }

          private void Setup()
          {
               this.Present = null;
               this.Stereo = null;
          }
     }
}

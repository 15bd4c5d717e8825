/*
 * Writes a fixed two-channel xmltv guide into a fresh temporary folder, loads it through Tv and
 * checks how its programmes are grouped per channel, then saves it and compares the saved file
 * with the input. The comparison is done on parsed XmlDocuments: the root's generator attribute,
 * the channel elements as serialized text, and each programme in document order by channel, start
 * and stop instant, and child elements. The folder is deleted in the finally block, whether or not
 * an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using FENRIREL.common.xmltv;
using Xunit;

namespace BraneRen.Tests
{
    /// <summary>
    /// Reads a small xmltv guide through the object model (Tv) and writes it back with Tv.Save.
    /// </summary>
    public class XmltvModelTests
    {
        /// <summary>
        /// The third programme's times have no zone offset and its rating has no system attribute,
        /// while the first carries two episode-num systems and a credited role. The saved output
        /// must keep all of these as they are.
        /// </summary>
        private const string Guide =
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
            "<tv generator-info-name=\"model-test\">\n" +
            "  <channel id=\"one.example\">\n" +
            "    <display-name lang=\"en\">Channel One</display-name>\n" +
            "  </channel>\n" +
            "  <channel id=\"two.example\">\n" +
            "    <display-name lang=\"en\">Channel Two</display-name>\n" +
            "  </channel>\n" +
            "  <programme start=\"20240301200000 +0100\" stop=\"20240301213000 +0100\" channel=\"one.example\">\n" +
            "    <title lang=\"en\">The First Show</title>\n" +
            "    <credits>\n" +
            "      <director>Jane Director</director>\n" +
            "      <actor role=\"Hero\">Alice Actor</actor>\n" +
            "      <actor>Bob Actor</actor>\n" +
            "    </credits>\n" +
            "    <episode-num system=\"xmltv_ns\">1.4/10.</episode-num>\n" +
            "    <episode-num system=\"onscreen\">S2 E5/10</episode-num>\n" +
            "    <rating system=\"MPAA\">\n" +
            "      <value>PG</value>\n" +
            "    </rating>\n" +
            "  </programme>\n" +
            "  <programme start=\"20240301213000 +0100\" stop=\"20240301223000 +0100\" channel=\"one.example\">\n" +
            "    <title lang=\"en\">Late News</title>\n" +
            "    <rating system=\"FSK\">\n" +
            "      <value>12</value>\n" +
            "    </rating>\n" +
            "  </programme>\n" +
            "  <programme start=\"20240301180000\" stop=\"20240301193000\" channel=\"two.example\">\n" +
            "    <title lang=\"de\">Der Film</title>\n" +
            "    <credits>\n" +
            "      <director>Max Regie</director>\n" +
            "      <actor role=\"Kommissar\">Erika Muster</actor>\n" +
            "    </credits>\n" +
            "    <episode-num system=\"xmltv_ns\">0.0/6.</episode-num>\n" +
            "    <rating>\n" +
            "      <value>16</value>\n" +
            "    </rating>\n" +
            "  </programme>\n" +
            "</tv>\n";

        [Fact]
        public void LoadAndSave_KeepsChannelsProgrammesAndTheirElements()
        {
            // A GUID in "N" format (32 hex digits, no hyphens) gives each run its own folder, so
            // runs do not share files.
            string folder = Path.Combine(Path.GetTempPath(), "xmltvmodel-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string inPath = Path.Combine(folder, "in.xml");
                string outPath = Path.Combine(folder, "out.xml");
                File.WriteAllText(inPath, Guide);

                Tv tv = new Tv(inPath);
                // ChanProgs follows the order in which the channel elements appear, and each entry
                // holds that channel's programmes.
                Assert.Equal(new[] { "one.example", "two.example" }, tv.ChanProgs.Select(cp => cp.Channel.Id));
                // one.example owns "The First Show" and "Late News"; two.example owns only "Der
                // Film".
                Assert.Equal(new[] { 2, 1 }, tv.ChanProgs.Select(cp => cp.Programmes.Count));
                tv.Save(outPath);

                XmlDocument input = new XmlDocument();
                input.LoadXml(Guide);
                XmlDocument output = new XmlDocument();
                output.Load(outPath);

                Assert.Equal("model-test", output.DocumentElement.GetAttribute("generator-info-name"));
                // The channels are compared as OuterXml strings, so each id, display-name text and
                // lang attribute must come back unchanged.
                Assert.Equal(OuterXmls(input.DocumentElement, "channel"), OuterXmls(output.DocumentElement, "channel"));

                List<XmlElement> inProgs = input.SelectNodes("/tv/programme").Cast<XmlElement>().ToList();
                List<XmlElement> outProgs = output.SelectNodes("/tv/programme").Cast<XmlElement>().ToList();
                // Checking the counts first keeps the index loop below from running past the end
                // of the shorter list.
                Assert.Equal(inProgs.Count, outProgs.Count);
                for (int i = 0; i < inProgs.Count; i++)
                {
                    XmlElement expected = inProgs[i];
                    XmlElement actual = outProgs[i];
                    Assert.Equal(expected.GetAttribute("channel"), actual.GetAttribute("channel"));
                    // The model writes the times in UTC; the instant must be the same.
                    foreach (string time in new[] { "start", "stop" })
                    {
                        Assert.True(actual.HasAttribute(time), time + " missing");
                        // Both sides are parsed through XmltvDateTime, so two spellings of the
                        // same moment compare equal even when their zone offsets differ.
                        Assert.Equal(new XmltvDateTime(expected.GetAttribute(time)).Value, new XmltvDateTime(actual.GetAttribute(time)).Value);
                    }
                    // title, credits, episode-num and rating come back as they were, and nothing is added.
                    Assert.Equal(OuterXmls(expected, "*"), OuterXmls(actual, "*"));
                }
            }
            finally
            {
                // The recursive delete also removes in.xml and out.xml.
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// childName is an XPath relative to parent, so "channel" selects only direct channel
        /// children and "*" selects every child element, in document order.
        /// </summary>
        private static List<string> OuterXmls(XmlElement parent, string childName)
        {
            return parent.SelectNodes(childName).Cast<XmlElement>().Select(e => e.OuterXml).ToList();
        }
    }
}

/*
 * Runs the grabber on its example folder and checks the guide it writes. It then checks the error
 * paths of a missing folder, a missing config and an unknown settings element. The start and stop
 * checks rebuild today's 06:00 in the site's zone, so they follow the test machine's date.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace BraneRen.Tests
{
    /// <summary>
    /// The program's start: a grab of the example folder, and the errors a new user meets first.
    /// The exit codes 3000 and 1 reach the shell modulo 256.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void Grab_WritesTheGuideOfBothChannels()
        {
            using (GrabberRun run = new GrabberRun().Mode("").Run())
            {
                Assert.True(run.ExitCode == 0, run.Output);
                XmlDocument guide = new XmlDocument();
                guide.LoadXml(run.File_("guide.xml"));
                Assert.Equal(new[] { "StubOne.stub", "StubTwo.stub" },
                             guide.SelectNodes("/tv/channel/@id").Cast<XmlNode>().Select(n => n.Value));
                Assert.Equal(9, guide.SelectNodes("/tv/programme[@channel='StubOne.stub']").Count);
                Assert.Equal(8, guide.SelectNodes("/tv/programme[@channel='StubTwo.stub']").Count);

                // 06:00 today, site time Europe/Amsterdam, with the index's stop and the detail page's elements
                XmlElement first = (XmlElement)guide.SelectSingleNode("/tv/programme[title='Morning News']");
                DateTime today = DateTime.Today.AddHours(6);
                // The offset is taken for today's 06:00, so it follows daylight saving. TimeSpan's
                // hhmm format has no sign, so the sign is added by hand; for example, a +02:00
                // offset gives " +0200".
                TimeSpan offset = TimeZoneInfo.FindSystemTimeZoneById("Europe/Amsterdam").GetUtcOffset(today);
                Assert.Equal(today.ToString("yyyyMMddHHmmss") + " " + (offset < TimeSpan.Zero ? "-" : "+") + offset.ToString("hhmm"), first.GetAttribute("start"));
                // StartsWith leaves the zone part of stop unchecked.
                Assert.StartsWith(today.ToString("yyyyMMdd") + "070000", first.GetAttribute("stop"));
                Assert.Equal("Early edition", first.SelectSingleNode("sub-title").InnerText);
                Assert.Equal("Anna Byrne", first.SelectSingleNode("credits/director").InnerText);
                Assert.Equal("News", first.SelectSingleNode("category").InnerText);
                Assert.Contains("weather and traffic (n)", first.SelectSingleNode("desc").InnerText);
            }
        }

        [Fact]
        public void StartErrors_MissingFolderMissingConfigAndBadElement()
        {
            using (GrabberRun run = new GrabberRun())
            {
                // An absent folder ends the run with exit code 1, and the message goes to the
                // output rather than the log.
                run.Run(Path.Combine(run.Folder, "nothing-here"));
                Assert.Equal(1, run.ExitCode);
                Assert.Contains("doesn't exist!", run.Output);

                string config = Path.Combine(run.Folder, "LorveTro++.config.xml");
                string text = File.ReadAllText(config);
                File.Move(config, config + ".away");
                run.Run();
                // 3000 % 256 is 184, the value the shell receives.
                Assert.Equal(3000 % 256, run.ExitCode);
                Assert.Contains("doesn't exist", run.Log);

                File.WriteAllText(config, text.Replace("<logging>on</logging>", "<logging>on</logging>\n  <colour>red</colour>"));
                run.Run();
                Assert.Equal(3000 % 256, run.ExitCode);
                Assert.Contains("Settings element contains invalid sub-element \"colour\"", run.Log);
                // The error also names the config line where the bad element stands.
                Assert.Contains("line: 8", run.Log);
            }
        }
    }
}

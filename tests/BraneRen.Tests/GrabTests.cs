using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Xunit;

namespace BraneRen.Tests
{
    /// <summary>
    /// The grab job: a missing channel, a missing siteini and robots.txt, summer time starting
    /// during the grab, the merge of a second run into the guide, the mode letters, siteini forms
    /// (no cultureinfo, an empty split, no block start, a loop first) and the siteini checks
    /// (debug dump, exit 4000 on a bad line).
    /// </summary>
    public class GrabTests
    {
        private const string Config = "LorveTro++.config.xml";
        private const string Ini = "siteini.user/stubtv.ini";

        [Fact]
        public void Grab_SkipsAMissingChannelOrSiteIniAndFlagsOneRobotsDisallows()
        {
            using (GrabberRun run = new GrabberRun())
            {
                // ch9 has no index page (404); there is no nosuch.ini, so that channel gets the config folder's
                // empty.ini (no shows); the page of "private" sits under /private/, which the stub robots.txt disallows
                Edit(run, Config, "<timespan>1</timespan>", "<timespan>0</timespan>");
                Edit(run, Config, "  <channel update=\"i\" site=\"stubtv\" site_id=\"ch2\"",
                     "  <channel update=\"i\" site=\"stubtv\" site_id=\"ch9\" xmltv_id=\"Missing.stub\">Missing</channel>\n" +
                     "  <channel update=\"i\" site=\"nosuch\" site_id=\"x\" xmltv_id=\"Nosuch.tv\">No such</channel>\n" +
                     "  <channel update=\"i\" site=\"stubtv\" site_id=\"private\" xmltv_id=\"Private.stub\">Private</channel>\n" +
                     "  <channel update=\"i\" site=\"stubtv\" site_id=\"ch2\"");
                run.Mode("").Run();
                Assert.True(run.ExitCode == 0, run.Output);
                Assert.Contains("no index page data received from Missing.stub", run.Log);
                Assert.Contains("empty.ini assumed, will yield no results!", run.Log);
                Assert.Contains("(   5/5   ) STUBTV -- chan. (xmltv_id=StubTwo.stub)", run.Log);
                XmlDocument guide = run.Xml("guide.xml");
                Assert.Equal(0, guide.SelectNodes("/tv/programme[@channel='Missing.stub' or @channel='Nosuch.tv']").Count);
                Assert.Equal(4, guide.SelectNodes("/tv/programme[@channel='StubTwo.stub']").Count);

                // robots.txt is kept in robots/; a disallowed channel is flagged, and grabbed as the code does
                Assert.Contains("Disallow: /private/", File.ReadAllText(Path.Combine(run.Folder, "robots", "127.0.0.1:" + run.Port + ".robots")));
                Assert.Contains("stubtv doesn't allow epg grabbing", run.Log);
                Assert.Equal("Closed Doors", guide.SelectSingleNode("/tv/programme[@channel='Private.stub']/title").InnerText);

                // mode ! skips robots.txt
                Directory.Delete(Path.Combine(run.Folder, "robots"), true);
                run.Mode("!").Run();
                Assert.True(run.ExitCode == 0, run.Output);
                Assert.DoesNotContain("allow epg grabbing", run.Log);
                Assert.False(Directory.Exists(Path.Combine(run.Folder, "robots")));
            }
        }

        [Fact]
        public void SummerTimeStartingTomorrow_HoldsForEveryChannelOfTheSite_WithTheZoneDataBesideTheProgram()
        {
            using (GrabberRun run = new GrabberRun().Mode(""))
            {
                // a copy of the program with a timezonesdata.txt beside it: zone Test/Dst, +0100, summer time from tomorrow 03:00
                string program = Path.Combine(run.Folder, "program");
                Directory.CreateDirectory(program);
                foreach (string file in new[] { "BraneRen.dll", "BraneRen.runtimeconfig.json" })
                    File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(program, file));
                DateTime on = DateTime.Today.AddDays(1), off = on.AddDays(30);
                File.WriteAllText(Path.Combine(program, "timezonesdata.txt"), string.Format(CultureInfo.InvariantCulture,
                    "Rule Tst {0:yyyy} only - {0:MMM d} 3:00 1:00 S\nRule Tst {1:yyyy} only - {1:MMM d} 3:00 0 -\nZone Test/Dst 1:00 Tst T%sT\n", on, off));
                Edit(run, Ini, "timezone=Europe/Amsterdam", "timezone=Test/Dst");
                run.Run(program: Path.Combine(program, "BraneRen.dll"));
                Assert.True(run.ExitCode == 0, run.Output);
                // today's 9 shows in winter time, tomorrow's 8 (4 per channel) in summer time
                XmlDocument guide = run.Xml("guide.xml");
                Assert.Equal(9, guide.SelectNodes("/tv/programme[contains(@start, ' +0100')]").Count);
                Assert.Equal(8, guide.SelectNodes("/tv/programme[starts-with(@start, '" + on.ToString("yyyyMMdd") + "') and contains(@start, ' +0200')]").Count);
            }
        }

        [Fact]
        public void SecondRun_KeepsSameShowsChangesAChangedOneAndAddsANewOne()
        {
            using (GrabberRun run = new GrabberRun().Mode("").Run())
            {
                // between the runs: today's Midday Report starts 15 minutes later, Stub Two's last show is gone
                XmlDocument guide = run.Xml("guide.xml");
                XmlElement midday = (XmlElement)guide.SelectSingleNode("/tv/programme[title='Midday Report']");
                string start = midday.GetAttribute("start");
                midday.SetAttribute("start", start.Replace("120000", "121500"));
                XmlNode last = guide.SelectNodes("/tv/programme[@channel='StubTwo.stub']").Cast<XmlNode>().Last();
                last.ParentNode.RemoveChild(last);
                guide.Save(Path.Combine(run.Folder, "guide.xml"));

                run.Run();
                Assert.True(run.ExitCode == 0, run.Output);
                Assert.Contains("ii.........", run.Output);
                Assert.Contains("ii..c....n", run.Output);
                guide = run.Xml("guide.xml");
                Assert.Equal(17, guide.SelectNodes("/tv/programme").Count);
                Assert.Equal(start, ((XmlElement)guide.SelectSingleNode("/tv/programme[title='Midday Report']")).GetAttribute("start"));
                Assert.Equal(new[] { "News and weather at noon (c)", "A concert recorded last summer (n)" },
                             guide.SelectNodes("/tv/programme/desc[contains(., ')')]").Cast<XmlNode>().Select(n => n.InnerText));

                // a multi title scrub gives tomorrow's Wild Coasts as "Wild Coasts|Wilde Kusten"; the guide has it
                // as "Sea Life|Wild Coasts": its second title is the site's first, so the show is kept as it is
                Edit(run, Ini, "index_title.scrub {single|<span class=\"title\">||</span>|</span>}", "index_title.scrub {multi||<span class=\"title\">|</span>|}");
                guide.SelectNodes("/tv/programme[title='Wild Coasts']")[1]["title"].InnerText = "Sea Life|Wild Coasts";
                guide.Save(Path.Combine(run.Folder, "guide.xml"));
                run.Run();
                Assert.True(run.ExitCode == 0, run.Output);
                Assert.Equal(new[] { "Whales off the western islands" },
                             run.Xml("guide.xml").SelectNodes("/tv/programme[title='Sea Life|Wild Coasts']/desc").Cast<XmlNode>().Select(n => n.InnerText));
            }
        }

        [Fact]
        public void ModeLetters_NoWaitsDebugGuideVerifyTimingsNoSuffixesNoUpload()
        {
            using (GrabberRun run = new GrabberRun().Mode("dvmn"))
            {
                Edit(run, Config, "<filename>guide.xml</filename>", "<filename>out/guide.xml</filename>");
                Stopwatch watch = Stopwatch.StartNew();
                run.Run();
                Assert.True(run.ExitCode == 0, run.Output);
                // ~: without it the run ends with waits of 3 s and 5 s
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(8), watch.Elapsed.ToString());
                // d: the guide goes to guide-debug.xml instead, in the guide's folder, which is made
                Assert.False(File.Exists(Path.Combine(run.Folder, "out", "guide.xml")));
                XmlDocument guide = run.Xml("out/guide-debug.xml");
                // v: a second pass per channel that adds nothing twice
                Assert.Equal(2, Regex.Matches(run.Log, "Verifying result and performing remaining updates").Count);
                Assert.Equal(17, guide.SelectNodes("/tv/programme").Count);
                // m: time per update; n: no "(n)" after the descriptions; #: no statistics upload
                Assert.Contains(" sec/update", run.Log);
                Assert.Equal(0, guide.SelectNodes("/tv/programme/desc[contains(., '(n)')]").Count);
                Assert.DoesNotContain("statistics upload", run.Log);
            }
        }

        [Fact]
        public void SiteIni_WithoutCultureInfoAnEmptyFirstSplitAnEmptyBlockStartAndALoopFirst()
        {
            using (GrabberRun run = new GrabberRun().Mode(""))
            {
                // no cultureinfo (the shows' language "en"), a showsplit that finds nothing before
                // the one that does, a title scrub without block start, a loop as the first operation
                Edit(run, Ini, "|cultureinfo=en-GB", "");
                Edit(run, Ini, "index_showsplit.scrub {multi|<li class=\"show\">", "index_showsplit.scrub {multi|<li class=\"nomatch\">|||</li>}\nindex_showsplit.scrub {multi|<li class=\"show\">");
                Edit(run, Ini, "index_title.scrub {single|<span class=\"title\">||</span>|</span>}", "index_title.scrub {single||<span class=\"title\">|</span>|}");
                Edit(run, Ini, "*\n* show detail", "loop {(max=1)|end}\nindex_category.modify {addend|\"\"}\nend_loop\n*\n* show detail");
                run.Run();
                Assert.True(run.ExitCode == 0, run.Output);
                XmlDocument guide = run.Xml("guide.xml");
                Assert.Equal(17, guide.SelectNodes("/tv/programme").Count);
                Assert.Equal("Morning News", guide.SelectSingleNode("/tv/programme/title[@lang='en']").InnerText);
                // a second run finds the shows it wrote, in the language it gave them
                run.Run();
                Assert.True(run.ExitCode == 0, run.Output);
                Assert.DoesNotContain("Unable to update channel", run.Log);
                Assert.Equal(17, run.Xml("guide.xml").SelectNodes("/tv/programme").Count);
            }
        }

        [Fact]
        public void SiteIni_DebugWritesThePageAndABadLineEndsWith4000()
        {
            using (GrabberRun run = new GrabberRun().Mode(""))
            {
                Edit(run, Ini, "index_title.scrub {single|", "index_title.scrub {single(debug)|");
                run.Run();
                Assert.True(run.ExitCode == 0, run.Output);
                Assert.Contains("<span class=\"title\">", run.File_("html.source.htm"));

                Edit(run, Ini, "|</span>|</span>}\nindex_description", "|</span>|</span>\nindex_description");
                run.Run();
                Assert.Equal(4000 % 256, run.ExitCode);
                Assert.Contains("InvalidSiteIniSyntaxException", run.Log);
                Assert.Contains("stubtv.ini", run.Log);
                Assert.Contains("line: 15", run.Log);
                Assert.Contains("No end of the command line } found", run.Log);

                // a regex line that ends after its condition is a syntax error too
                Edit(run, Ini, "|</span>|</span>\nindex_description", "|</span>|</span>}\nindex_title.modify {regex(debug)\nindex_description");
                run.Run();
                Assert.Equal(4000 % 256, run.ExitCode);
                Assert.Contains("Expected a |", run.Log);
            }
        }

        private static void Edit(GrabberRun run, string file, string from, string to)
        {
            string path = Path.Combine(run.Folder, file);
            string text = File.ReadAllText(path);
            Assert.Contains(from, text);
            File.WriteAllText(path, text.Replace(from, to));
        }

    }
}

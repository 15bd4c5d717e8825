using System;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace BraneRen.Tests
{
    /// <summary>
    /// Update modes, channel groups, special channels and one-show-only, each from the program's
    /// start on the stub site (ch1: 5 shows today, 4 tomorrow; ch2: 4 and 4), with the config
    /// written into the temporary copy before the run.
    /// </summary>
    public class UpdateTests
    {
        private static void WriteConfig(GrabberRun run, string settings)
        {
            File.WriteAllText(Path.Combine(run.Folder, "LorveTro++.config.xml"),
                "<?xml version=\"1.0\"?>\n<settings>\n  <filename>guide.xml</filename>\n  <mode>~#</mode>\n" +
                "  <logging>on</logging>\n  <retry time-out=\"5\">2</retry>\n" + settings + "</settings>\n");
        }

        private static XmlDocument Guide(GrabberRun run)
        {
            Assert.True(run.ExitCode == 0, run.Output);
            return run.Xml("guide.xml");
        }

        private static string[] Titles(XmlDocument guide, string channel, string filter = "")
        {
            return guide.SelectNodes("/tv/programme[@channel='" + channel + "'" + filter + "]/title")
                        .Cast<XmlNode>().Select(n => n.InnerText).ToArray();
        }

        [Fact]
        public void UpdateTypes_KeepAndFetchAgainWhatTheirModeSays()
        {
            using (GrabberRun run = new GrabberRun().Mode("").Run())
            {
                // the existing guide: every description "old", tomorrow's "City of Glass" missing,
                // and a show of yesterday in front of StubOne's
                XmlDocument old = Guide(run);
                foreach (XmlNode desc in old.SelectNodes("/tv/programme/desc")) desc.InnerText = "old";
                XmlNode city = old.SelectSingleNode("/tv/programme[title='City of Glass']");
                city.ParentNode.RemoveChild(city);
                XmlElement first = (XmlElement)old.SelectSingleNode("/tv/programme[@channel='StubOne.stub']");
                XmlElement past = (XmlElement)first.CloneNode(true);
                string zone = first.GetAttribute("start").Substring(14);
                past.SetAttribute("start", DateTime.Today.AddDays(-1).ToString("yyyyMMdd") + "120000" + zone);
                past.SetAttribute("stop", DateTime.Today.AddDays(-1).ToString("yyyyMMdd") + "130000" + zone);
                past["title"].InnerText = "Yesterday";
                first.ParentNode.InsertBefore(past, first);

                // StubTwo has no update value and is skipped; StubOne's shows that keep "old" are the
                // ones its update type keeps of the guide, the others were fetched again
                string tomorrow = " and starts-with(@start,'" + DateTime.Today.AddDays(1).ToString("yyyyMMdd") + "')";
                var expected = new[] {
                    new { Type = "none", Shows = 8, Old = Titles(old, "StubOne.stub", " and title!='Yesterday'") },
                    new { Type = "i", Shows = 9, Old = Titles(old, "StubOne.stub", " and title!='Yesterday'") },
                    new { Type = "l", Shows = 9, Old = Titles(old, "StubOne.stub", tomorrow) },
                    new { Type = "s", Shows = 9, Old = new string[0] },
                    new { Type = "f", Shows = 9, Old = new string[0] } };
                foreach (var e in expected)
                {
                    old.Save(Path.Combine(run.Folder, "guide.xml"));
                    WriteConfig(run, "  <timespan>1</timespan>\n" +
                        "  <channel update=\"" + e.Type + "\" site=\"stubtv\" site_id=\"ch1\" xmltv_id=\"StubOne.stub\">Stub One</channel>\n" +
                        "  <channel site=\"stubtv\" site_id=\"ch2\" xmltv_id=\"StubTwo.stub\">Stub Two</channel>\n");
                    XmlDocument guide = Guide(run.Run());
                    Assert.True(e.Shows == Titles(guide, "StubOne.stub").Length, e.Type);
                    Assert.True(e.Old.SequenceEqual(Titles(guide, "StubOne.stub", " and desc='old'")), e.Type);
                    Assert.Empty(Titles(guide, "StubOne.stub", " and title='Yesterday'"));
                    Assert.Equal(8, Titles(guide, "StubTwo.stub", " and desc='old'").Length);
                    Assert.Contains("(xmltv_id=StubTwo.stub) -- skipped .. mode None", run.Log);
                }

                // a channel whose site does not answer gets its shows back as the guide had them, but
                // for yesterday's (no keeppastdays)
                old.Save(Path.Combine(run.Folder, "guide.xml"));
                WriteConfig(run, "  <timespan>1</timespan>\n" +
                    "  <channel update=\"f\" site=\"stubtv\" site_id=\"gone\" xmltv_id=\"StubOne.stub\">Stub One</channel>\n");
                Assert.Equal(Titles(old, "StubOne.stub", " and title!='Yesterday'"), Titles(Guide(run.Run()), "StubOne.stub"));
                Assert.Contains("Existing guide data restored!", run.Log);

                // a channel with no shows first: StubOne's fetched shows still go after the channels;
                // a kept description with a marker inside keeps its end
                old.SelectSingleNode("/tv/programme[@channel='StubTwo.stub']/desc").InnerText = "old (r) and new";
                old.Save(Path.Combine(run.Folder, "guide.xml"));
                WriteConfig(run, "  <timespan>1</timespan>\n" +
                    "  <channel update=\"f\" site=\"stubtv\" site_id=\"gone\" xmltv_id=\"Zero.stub\">Zero</channel>\n" +
                    "  <channel update=\"f\" site=\"stubtv\" site_id=\"ch1\" xmltv_id=\"StubOne.stub\">Stub One</channel>\n" +
                    "  <channel site=\"stubtv\" site_id=\"ch2\" xmltv_id=\"StubTwo.stub\">Stub Two</channel>\n");
                XmlDocument ordered = Guide(run.Run());
                Assert.Null(ordered.SelectSingleNode("/tv/programme/following-sibling::channel"));
                Assert.Equal("old (r) and new", ordered.SelectSingleNode("/tv/programme[@channel='StubTwo.stub']/desc").InnerText);

                // two shows inside StubOne's first (06:00-07:00), the later one first: all three
                // are dropped while the guide loads, and the first is fetched again
                XmlDocument overlapping = (XmlDocument)old.CloneNode(true);
                XmlElement firstToday = (XmlElement)overlapping.SelectSingleNode("/tv/programme[@channel='StubOne.stub' and title!='Yesterday']");
                foreach (string minute in new[] { "30", "45" })
                {
                    XmlElement inside = (XmlElement)firstToday.CloneNode(true);
                    inside.SetAttribute("start", DateTime.Today.ToString("yyyyMMdd") + "06" + minute + "00" + zone);
                    inside.SetAttribute("stop", DateTime.Today.ToString("yyyyMMdd") + "065900" + zone);
                    inside["title"].InnerText = "Inside";
                    firstToday.ParentNode.InsertAfter(inside, firstToday);
                }
                overlapping.Save(Path.Combine(run.Folder, "guide.xml"));
                WriteConfig(run, "  <timespan>1</timespan>\n  <update>i</update>\n" +
                    "  <channel site=\"stubtv\" site_id=\"ch1\" xmltv_id=\"StubOne.stub\">Stub One</channel>\n");
                XmlDocument repaired = Guide(run.Run());
                Assert.Equal(9, Titles(repaired, "StubOne.stub").Length);
                Assert.Empty(Titles(repaired, "StubOne.stub", " and title='Inside'"));
                Assert.Contains("removed 3 overlapping shows in StubOne.stub", run.Log);

                // a channel group overrides the global timespan and update: StubTwo today only, all
                // fetched again (force), while StubOne keeps the global incremental update and, by
                // the global keeppastdays, yesterday's show
                old.Save(Path.Combine(run.Folder, "guide.xml"));
                WriteConfig(run, "  <timespan keeppastdays=\"1\">1</timespan>\n  <update>i</update>\n" +
                    "  <channel site=\"stubtv\" site_id=\"ch1\" xmltv_id=\"StubOne.stub\">Stub One</channel>\n" +
                    "  <channels name=\"today only\">\n    <timespan>0</timespan>\n    <update>f</update>\n" +
                    "    <channel site=\"stubtv\" site_id=\"ch2\" xmltv_id=\"StubTwo.stub\">Stub Two</channel>\n  </channels>\n");
                XmlDocument grouped = Guide(run.Run());
                Assert.Equal(9, Titles(grouped, "StubOne.stub", " and desc='old'").Length);
                Assert.Equal(new[] { "Cartoon Time", "Wild Coasts", "Midday Report", "Football Tonight" }, Titles(grouped, "StubTwo.stub"));
                Assert.Empty(Titles(grouped, "StubTwo.stub", " and desc='old'"));
                Assert.Contains("Group (", run.Log);
                Assert.Contains(") today only:", run.Log);
            }
        }

        [Fact]
        public void SpecialChannels_PeriodIncludeExcludeCombiAndSameAs()
        {
            using (GrabberRun run = new GrabberRun())
            {
                // stubnodesc: the stub site read without descriptions
                string ini = Path.Combine(run.Folder, "siteini.user", "stubtv.ini");
                File.WriteAllLines(Path.Combine(run.Folder, "siteini.user", "stubnodesc.ini"), File.ReadAllLines(ini).Where(l => !l.StartsWith("index_description")));
                WriteConfig(run, "  <timespan>1</timespan>\n  <update>i</update>\n" +
                    "  <channel site=\"stubtv\" site_id=\"ch2\" xmltv_id=\"Mornings.stub\" period=\"07:00-10:00\">Mornings</channel>\n" +
                    "  <channel site=\"stubtv\" site_id=\"ch1\" xmltv_id=\"Nights.stub\" period=\"21:30-06:30\">Nights</channel>\n" +
                    "  <channel site=\"stubtv\" site_id=\"ch2\" xmltv_id=\"NoNews.stub\" exclude=\"report|tonight\">No news</channel>\n" +
                    "  <channel site=\"stubtv\" site_id=\"ch2\" xmltv_id=\"Cartoons.stub\" include=\"cartoon\">Cartoons</channel>\n" +
                    "  <channel site=\"stubtv\" site_id=\"ch1\" xmltv_id=\"Combo.stub\" period=\"06:00-08:00\">Combo</channel>\n" +
                    "  <channel site=\"stubtv\" site_id=\"ch2\" xmltv_id=\"Combo.stub\" period=\"07:30-13:00\">Combo</channel>\n" +
                    "  <channel site=\"stubnodesc\" site_id=\"ch1\" xmltv_id=\"ComboNoDesc.stub\" period=\"06:00-08:00\">Combo</channel>\n" +
                    "  <channel site=\"stubtv\" site_id=\"ch2\" xmltv_id=\"ComboNoDesc.stub\" period=\"07:30-13:00\">Combo</channel>\n" +
                    "  <channel same_as=\"Mornings.stub\" offset=\"1\" xmltv_id=\"MorningsPlus1.stub\">Mornings +1</channel>\n" +
                    "  <channel same_as=\"Combo.stub\" xmltv_id=\"ComboToo.stub\">Combo too</channel>\n");
                XmlDocument guide = Guide(run.Run());

                // the period holds on each day, also for the first show of a new day
                Assert.Equal(new[] { "Cartoon Time", "Wild Coasts", "Cartoon Time", "Wild Coasts" }, Titles(guide, "Mornings.stub"));
                // one past midnight takes a show before its end time into the period of the evening
                // before, trimmed at the edges (06:00-07:00 to 06:00-06:30)
                Assert.Equal(new[] { "Morning News", "Late Film: Harbour Lights", "Morning News", "City of Glass" }, Titles(guide, "Nights.stub"));
                Assert.Equal("0630", ((XmlElement)guide.SelectSingleNode("/tv/programme[@channel='Nights.stub']")).GetAttribute("stop").Substring(8, 4));
                Assert.Equal(new[] { "Cartoon Time", "Wild Coasts", "Cartoon Time", "Wild Coasts", "Stars on Stage" }, Titles(guide, "NoNews.stub"));
                Assert.Equal(new[] { "Cartoon Time", "Cartoon Time" }, Titles(guide, "Cartoons.stub"));

                // two sites merged under one xmltv_id: the later one fits its shows between the
                // earlier one's, so the channel's shows follow each other without overlap, also
                // where the earlier one's shows have no description
                Assert.Equal(new[] { "Morning News", "Garden Hour", "Wild Coasts", "Midday Report", "Morning News", "Cooking Together", "Wild Coasts", "Midday Report" },
                             Titles(guide, "Combo.stub"));
                Assert.Equal(Titles(guide, "Combo.stub"), Titles(guide, "ComboNoDesc.stub"));
                string stop = "";
                foreach (XmlElement show in guide.SelectNodes("/tv/programme[@channel='Combo.stub']"))
                {
                    Assert.True(string.CompareOrdinal(show.GetAttribute("start"), stop) >= 0, show.OuterXml);
                    stop = show.GetAttribute("stop");
                }

                // same_as with an offset copies the shows an hour later; without one it only adds
                // its name to the original channel
                XmlElement[] mornings = guide.SelectNodes("/tv/programme[@channel='Mornings.stub']").Cast<XmlElement>().ToArray();
                XmlElement[] plus1 = guide.SelectNodes("/tv/programme[@channel='MorningsPlus1.stub']").Cast<XmlElement>().ToArray();
                Assert.Equal(mornings.Length, plus1.Length);
                for (int i = 0; i < plus1.Length; i++)
                {
                    DateTime start = DateTime.ParseExact(mornings[i].GetAttribute("start").Substring(0, 14), "yyyyMMddHHmmss", null);
                    Assert.StartsWith(start.AddHours(1).ToString("yyyyMMddHHmmss"), plus1[i].GetAttribute("start"));
                    Assert.Equal(mornings[i]["title"].InnerText, plus1[i]["title"].InnerText);
                }
                Assert.Equal(new[] { "Combo", "Combo too" },
                             guide.SelectNodes("/tv/channel[@id='Combo.stub']/display-name").Cast<XmlNode>().Select(n => n.InnerText));
                Assert.Null(guide.SelectSingleNode("/tv/channel[@id='ComboToo.stub']"));
            }
        }

        [Fact]
        public void OneShowOnly_KeepsTheShowOnAtTheTimeAndRenewsIt()
        {
            using (GrabberRun run = new GrabberRun())
            {
                // 22:30 inline for the global group; 20:15 by attribute in a channel group
                WriteConfig(run, "  <timespan>1 22:30</timespan>\n  <update>i</update>\n" +
                    "  <channel site=\"stubtv\" site_id=\"ch1\" xmltv_id=\"StubOne.stub\">Stub One</channel>\n" +
                    "  <channels>\n    <timespan oneshowonly=\"20:15\">1</timespan>\n" +
                    "    <channel site=\"stubtv\" site_id=\"ch2\" xmltv_id=\"StubTwo.stub\">Stub Two</channel>\n  </channels>\n" +
                    "  <channels>\n    <timespan oneshowonly=\"07:00\">1</timespan>\n" +
                    "    <channel site=\"stubtv\" site_id=\"ch1\" xmltv_id=\"Sevens.stub\">Sevens</channel>\n  </channels>\n");
                XmlDocument guide = Guide(run.Run());
                Assert.Equal(new[] { "City of Glass" }, Titles(guide, "StubOne.stub"));
                Assert.Equal(new[] { "Football Tonight" }, Titles(guide, "StubTwo.stub"));
                // a show that ends at the time (06:00-07:00) is not on then
                Assert.Equal(new[] { "Garden Hour", "Cooking Together" }, Titles(guide, "Sevens.stub"));
                Assert.Contains("one-show-only mode for show around 22:30", run.Log);

                // the next run renews the kept show instead of leaving it as it is
                guide = Guide(run.Run());
                Assert.Equal(new[] { "City of Glass" }, Titles(guide, "StubOne.stub"));
                Assert.EndsWith("(r)", guide.SelectSingleNode("/tv/programme[@channel='StubTwo.stub']/desc").InnerText);
            }
        }
    }
}

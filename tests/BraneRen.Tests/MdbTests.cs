using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Xunit;

namespace BraneRen.Tests
{
    /// <summary>
    /// The MDB post-process (&lt;postprocess&gt;mdb&lt;/postprocess&gt;, example/mdb/) with grab off, on a
    /// guide the test writes, against the movie-database stub site stubs/mdbstub.
    /// </summary>
    public class MdbTests
    {
        private static readonly string Day = DateTime.Today.ToString("yyyyMMdd");

        /// <summary>Writes guide.xml, turns grab off and mdb on, and points the mdb inis at the served stub site.</summary>
        private static string Prepare(GrabberRun run, string programmes)
        {
            string guide = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<tv>\n"
                + "  <channel id=\"StubOne.stub\"><display-name lang=\"en\">Stub One</display-name><url>http://www.stubtv</url></channel>\n"
                + programmes.Replace("DAY", Day) + "</tv>\n";
            File.WriteAllText(Path.Combine(run.Folder, "guide.xml"), guide);
            string config = Path.Combine(run.Folder, "LorveTro++.config.xml");
            string settings = Regex.Replace(File.ReadAllText(config), @"\s*<postprocess[^>]*>[^<]*</postprocess>", "");
            File.WriteAllText(config, settings.Replace("</settings>", "  <postprocess run=\"y\" grab=\"n\">mdb</postprocess>\n</settings>"));
            foreach (string ini in Directory.GetFiles(Path.Combine(run.Folder, "mdb"), "*.ini"))
                File.WriteAllText(ini, File.ReadAllText(ini).Replace("127.0.0.1:8643", "127.0.0.1:" + run.Port));
            File.Delete(Path.Combine(run.Folder, "mdb", "lmdb.xml"));   // left by a README run
            return guide;
        }


        [Fact]
        public void Mdb_MatchesAFilmAndASeriesEpisode()
        {
            using (GrabberRun run = new GrabberRun(site: "mdbstub"))
            {
                // the episode's episode-num has no system attribute, so it is onscreen
                string guide = Prepare(run,
                    "  <programme start=\"DAY070000 +0100\" stop=\"DAY083000 +0100\" channel=\"StubOne.stub\"><title lang=\"en\">Garden Hour</title><sub-title lang=\"en\">Roses in pots</sub-title>"
                    + "<credits><director>Mark Hollis</director><actor>Jane Fern</actor></credits><category lang=\"en\">Lifestyle</category><episode-num>S02E03</episode-num></programme>\n"
                    + "  <programme start=\"DAY210000 +0100\" stop=\"DAY224500 +0100\" channel=\"StubOne.stub\"><title lang=\"en\">City of Glass</title>"
                    + "<credits><director>Hugo Brandt</director><actor>Eva Linde</actor><actor>Karl Moss</actor></credits><category lang=\"en\">Movie</category></programme>\n");
                run.Run();

                Assert.True(run.ExitCode == 0, run.Output);
                Assert.Equal(guide, run.File_("guide.xml"));
                XmlDocument mdb = run.Xml("mdb/guide-mdb.xml");

                XmlNode film = mdb.SelectSingleNode("/tv/programme[title='City of Glass']");
                Assert.Equal(new[] { "Hugo Brandt" }, film.SelectNodes("credits/director").Cast<XmlNode>().Select(n => n.InnerText));
                Assert.Equal(new[] { "Eva Linde", "Karl Moss", "Ida Kern" }, film.SelectNodes("credits/actor").Cast<XmlNode>().Select(n => n.InnerText));
                Assert.Matches(@"^7[.,]4/10$", film.SelectSingleNode("star-rating[@system='mdbstub']/value").InnerText);
                Assert.Null(film.SelectSingleNode("episode-num"));

                XmlNode episode = mdb.SelectSingleNode("/tv/programme[title='Garden Hour']");
                Assert.Equal("S02E03", episode.SelectSingleNode("episode-num[@system='onscreen']").InnerText);
                Assert.Matches(@"^8[.,]1/10$", episode.SelectSingleNode("star-rating[@system='mdbstub']/value").InnerText);
                Assert.Equal(new[] { "Jane Fern", "Tom Ash" }, episode.SelectNodes("credits/actor").Cast<XmlNode>().Select(n => n.InnerText));

                // the local movie database keeps both, the episode with its number
                XmlDocument lmdb = run.Xml("mdb/lmdb.xml");
                Assert.Equal(new[] { "202", "101" }, lmdb.SelectNodes("/shows/show/showid").Cast<XmlNode>().Select(n => n.InnerText));
                Assert.Equal("S02E03", lmdb.SelectSingleNode("/shows/show[showid='202']/episode-num").InnerText);
            }
        }

        [Fact]
        public void Mdb_LeavesShowsTheSiteDoesNotFindAsTheyWere()
        {
            using (GrabberRun run = new GrabberRun(site: "mdbstub"))
            {
                // a film the site has no search page for (404), an episode of a known series that
                // the site does not list, and a show that is no candidate and has no credits
                Prepare(run,
                    "  <programme start=\"DAY070000 +0100\" stop=\"DAY083000 +0100\" channel=\"StubOne.stub\"><title lang=\"en\">Garden Hour</title><sub-title lang=\"en\">Weeds and paths</sub-title>"
                    + "<credits><director>Mark Hollis</director></credits><category lang=\"en\">Lifestyle</category><episode-num system=\"onscreen\">S02E04</episode-num></programme>\n"
                    + "  <programme start=\"DAY120000 +0100\" stop=\"DAY130000 +0100\" channel=\"StubOne.stub\"><title lang=\"en\">Midday Report</title><category lang=\"en\">News</category></programme>\n"
                    + "  <programme start=\"DAY140000 +0100\" stop=\"DAY153000 +0100\" channel=\"StubOne.stub\"><title lang=\"en\">Harbour Lights</title>"
                    + "<credits><director>Olga Berg</director><actor>Nils Dahl</actor></credits><category lang=\"en\">Movie</category></programme>\n");
                run.Run();

                Assert.True(run.ExitCode == 0, run.Output);
                Assert.Equal(run.Xml("guide.xml").SelectNodes("/tv/programme").Cast<XmlNode>().Select(n => n.OuterXml),
                             run.Xml("mdb/guide-mdb.xml").SelectNodes("/tv/programme").Cast<XmlNode>().Select(n => n.OuterXml));
                Assert.Equal(2, run.Xml("mdb/lmdb.xml").SelectNodes("/shows/no-match").Count);

                // a second run with the episode number required: no local entry has Colour Lab's
                // number, so the first entry (City of Glass) is not taken on the score of the last one
                // (a film whose two titles, 90 apart so a run keeps both, each match the guide's)
                Prepare(run, "  <programme start=\"DAY090000 +0100\" stop=\"DAY100000 +0100\" channel=\"StubOne.stub\"><title lang=\"en\">Colour Lab</title><sub-title lang=\"en\">Blue</sub-title>"
                    + "<category lang=\"en\">Lifestyle</category><episode-num system=\"onscreen\">S01E02</episode-num></programme>\n");
                string config = Path.Combine(run.Folder, "mdb", "mdb.config.xml");
                File.WriteAllText(config, File.ReadAllText(config).Replace("mustmatch=\"title,sub-title\"", "mustmatch=\"title,episode-num\""));
                File.WriteAllText(Path.Combine(run.Folder, "mdb", "lmdb.xml"), "<shows><show><entry-date>" + Day + "</entry-date><showid>101</showid><titles><title>City of Glass</title></titles>"
                    + "<credits><director>Hugo Brandt</director></credits><star-rating>7.4</star-rating></show><show><entry-date>" + Day + "</entry-date><showid>505</showid>"
                    + "<titles><title>Colour Lab</title><title>Color Lab</title></titles></show></shows>");
                run.Run();
                Assert.True(run.ExitCode == 0, run.Output);
                Assert.Equal(run.Xml("guide.xml").SelectNodes("/tv/programme").Cast<XmlNode>().Select(n => n.OuterXml),
                             run.Xml("mdb/guide-mdb.xml").SelectNodes("/tv/programme").Cast<XmlNode>().Select(n => n.OuterXml));
            }
        }
    }
}

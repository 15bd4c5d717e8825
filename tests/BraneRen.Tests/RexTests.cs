/*
 * Runs the grabber with the REX post-process switched on and checks the rearranged guide that REX
 * writes into the rex folder, beside the grabber's own guide.xml. WithRex adds the postprocess
 * element to the main config and can replace rex.config.xml, so it must be applied before Run.
 * Several tests edit guide.xml or the configs between runs on one folder. These edits cover REX on
 * an existing guide, a target that names the grabber's own guide, rules that are ignored, and
 * where new elements are placed.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using Xunit;

namespace BraneRen.Tests
{
    /// <summary>
    /// The REX post-process: &lt;postprocess run="y"&gt;rex&lt;/postprocess&gt; in the config rearranges the
    /// grabbed guide by rex/rex.config.xml into the file that config names.
    /// </summary>
    public class RexTests
    {
        /// <summary>
        /// Inserts the postprocess element before &lt;/settings&gt; and returns the same run so Run
        /// can be chained. With no rexConfig, the folder's existing rex.config.xml is used.
        /// </summary>
        private static GrabberRun WithRex(GrabberRun run, string rexConfig = null)
        {
            string config = Path.Combine(run.Folder, "LorveTro++.config.xml");
            File.WriteAllText(config, File.ReadAllText(config).Replace("</settings>", "  <postprocess run=\"y\">rex</postprocess>\n</settings>"));
            if (rexConfig != null) File.WriteAllText(Path.Combine(run.Folder, "rex", "rex.config.xml"), rexConfig);
            return run;
        }


        [Fact]
        public void Rex_WritesTheRearrangedGuideAndLeavesTheGrabbersOwn()
        {
            using (GrabberRun run = WithRex(new GrabberRun()).Run())
            {
                Assert.True(run.ExitCode == 0, run.Output);
                XmlNode grabbed = run.Xml("guide.xml").SelectSingleNode("/tv/programme[title='Morning News']");
                Assert.Equal("Early edition", grabbed.SelectSingleNode("sub-title").InnerText);
                Assert.NotNull(grabbed.SelectSingleNode("credits"));

                // example/rex/rex.config.xml: the sub-title goes in front of the description, sub-title and credits go
                XmlDocument rex = run.Xml("rex/guide-rex.xml");
                // Seventeen is the 9 plus 8 programmes of the grabbed guide checked in StartTests,
                // so REX dropped none.
                Assert.Equal(17, rex.SelectNodes("/tv/programme").Count);
                Assert.Empty(rex.SelectNodes("//sub-title | //credits"));
                XmlNode first = rex.SelectSingleNode("/tv/programme[title='Morning News']");
                Assert.StartsWith("Early edition: The news of the morning, with weather and traffic", first.SelectSingleNode("desc").InnerText);
                Assert.EndsWith("(n)", first.SelectSingleNode("desc").InnerText);
                Assert.Equal("News", first.SelectSingleNode("category").InnerText);
                Assert.StartsWith("Animated shorts for young viewers", rex.SelectSingleNode("/tv/programme[title='Cartoon Time']/desc").InnerText);
                Assert.Contains("Finished Postprocess REX", run.Log);

                // a <filename> naming the grabber's guide is turned into the rex folder
                string rexConfig = Path.Combine(run.Folder, "rex", "rex.config.xml");
                // Pointing the target at ../guide.xml names the grabber's own file. The run logs
                // the clash and writes rex/guide.xml instead, which leaves the grabber's 9
                // sub-titles in place.
                File.WriteAllText(rexConfig, File.ReadAllText(rexConfig).Replace("guide-rex.xml", "../guide.xml"));
                run.Run();
                Assert.True(run.ExitCode == 0, run.Output);
                Assert.Contains("Target xmltv file must be different from", run.Log);
                Assert.Equal(9, run.Xml("guide.xml").SelectNodes("//sub-title").Count);
                Assert.Empty(run.Xml("rex/guide.xml").SelectNodes("//sub-title"));

                // REX alone on the guide that is there: a description ending in a marker and spaces
                string guide = Path.Combine(run.Folder, "guide.xml");
                // Replaces the Morning News description text up to the next tag, leaving a marker
                // followed by spaces.
                File.WriteAllText(guide, Regex.Replace(File.ReadAllText(guide), "The news of the morning[^<]*", "The news at noon. (r)      "));
                string config = Path.Combine(run.Folder, "LorveTro++.config.xml");
                // grab="n" keeps the edited guide.xml as REX's input instead of grabbing anew.
                File.WriteAllText(config, File.ReadAllText(config).Replace("<postprocess run=\"y\">", "<postprocess run=\"y\" grab=\"n\">"));
                run.Run();
                Assert.True(run.ExitCode == 0, run.Output);
                // The expected text has the trailing spaces gone and two spaces before (r) where
                // the edit left one.
                Assert.Equal("Early edition: The news at noon.  (r)", run.Xml("rex/guide.xml").SelectSingleNode("/tv/programme[title='Morning News']/desc").InnerText);
            }
        }

        [Fact]
        public void Rex_RemoveKeepOnlyElementsWithContentAreReportedAndIgnored()
        {
            // credits and presenter are given content, although only an empty element or keep is
            // allowed for them. The run must report both and leave credits as grabbed, while the
            // empty sub-title still removes its element.
            string rexConfig = "<settings>\n  <filename>guide-rex.xml</filename>\n  <credits>director</credits>\n  <presenter>'title'</presenter>\n  <sub-title></sub-title>\n</settings>\n";
            using (GrabberRun run = WithRex(new GrabberRun(), rexConfig).Run())
            {
                Assert.True(run.ExitCode == 0, run.Output);
                Assert.Contains("xmltv element -credits- is 'remove/keep' only!", run.Log);
                Assert.Contains("Irregular rex.config specification: <credits>director</credits> , ignored!!", run.Log);
                Assert.Contains("xmltv element -presenter- is 'remove/keep' only!", run.Log);

                XmlDocument rex = run.Xml("rex/guide-rex.xml");
                Assert.Equal("Anna Byrne", rex.SelectSingleNode("/tv/programme[title='Morning News']/credits/director").InnerText);
                Assert.Empty(rex.SelectNodes("//sub-title"));
            }
        }

        [Fact]
        public void Rex_DirectorActorRulesWithoutMdbKeepDistinctNamesAndMergeDuplicates()
        {
            // REX alone: no mdb ini gives the name match; the second actor rule repeats every actor
            string rexConfig = "<settings>\n  <filename>guide-rex.xml</filename>\n  <director>'director'</director>\n  <actor>'actor'</actor>\n  <actor>'actor'</actor>\n</settings>\n";
            using (GrabberRun run = WithRex(new GrabberRun(), rexConfig).Run())
            {
                Assert.True(run.ExitCode == 0, run.Output);
                XmlNode credits = run.Xml("rex/guide-rex.xml").SelectSingleNode("/tv/programme[title='Morning News']/credits");
                Assert.Equal("Anna Byrne", credits.SelectSingleNode("director").InnerText);
                // Each actor appears once although the rule is given twice, with Lisa Marsh
                // second.
                Assert.Equal(2, credits.SelectNodes("actor").Count);
                Assert.Equal("Lisa Marsh", credits.SelectSingleNode("actor[2]").InnerText);
            }
        }

        [Fact]
        public void Rex_NewElementsGoAfterWhatIsLeftWhenTheirAnchorIsRemoved()
        {
            // desc in place of the removed sub-title, episode-num in place of the removed category
            string rexConfig = "<settings>\n  <filename>guide-rex.xml</filename>\n  <sub-title></sub-title>\n  <desc>'subtitle'</desc>\n  <category></category>\n  <episode-num>'title'</episode-num>\n</settings>\n";
            using (GrabberRun run = new GrabberRun().Run())
            {
                // the grabbed guide without its descriptions; the next, incremental, run keeps its shows
                string guide = Path.Combine(run.Folder, "guide.xml");
                // Strips every desc element that has attributes, so REX finds no description in
                // the guide.
                File.WriteAllText(guide, Regex.Replace(File.ReadAllText(guide), "<desc [^<]*</desc>", ""));
                // WithRex is applied after a grab has already run, and the run repeats on that
                // folder.
                WithRex(run, rexConfig).Run();
                Assert.True(run.ExitCode == 0, run.Output);
                XmlNode first = run.Xml("rex/guide-rex.xml").SelectSingleNode("/tv/programme[title='Morning News']");
                string names = "";
                foreach (XmlNode n in first.ChildNodes) names += n.Name + " ";
                // The trailing space comes from the loop appending a space after each name.
                Assert.Equal("title desc credits episode-num ", names);
                Assert.Equal("Early edition", first.SelectSingleNode("desc").InnerText);
            }
        }
    }
}

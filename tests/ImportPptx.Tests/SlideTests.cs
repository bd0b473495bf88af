/*
 * Checks the slide-level parts of an import: backgrounds, layout shapes, transitions, animations,
 * shape ids and hyperlink actions. Each test rewrites slides of the base deck with Deck.Write, and
 * adds slides on the first slide's layout where it needs more. It then runs the import and
 * compares the slide or item JSON. The animation and hyperlink tests expect shapes and slides to
 * be named by the IDs the import hands out, not by the deck's own.
 */
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Newtonsoft.Json.Linq;
using Xunit;
using P = DocumentFormat.OpenXml.Presentation;

namespace ImportPptx.Tests
{
    public class SlideTests
    {
        /// <summary>
        /// Background properties: the given fill, followed by an empty effect list.
        /// </summary>
        private static string Bg(string fill) => "<p:bg><p:bgPr>" + fill + "<a:effectLst/></p:bgPr></p:bg>";

        [Fact]
        public void Backgrounds()
        {
            string deck = Deck.Make(d =>
            {
                d.Slide(0).Write("", Bg("<a:solidFill><a:srgbClr val=\"336699\"/></a:solidFill>"));
                // The EMF is added as an image part of slide 2 itself, and the blip names it by
                // that relationship id.
                d.Slide(1).Write("", Bg("<a:blipFill><a:blip r:embed=\"" + d.Slide(1).AddImage(Path.Combine(Importer.Root, "tests", "data", "shape.emf")) + "\"/><a:stretch/></a:blipFill>"));
                d.AddSlide().Write("", Bg("<a:gradFill><a:gsLst><a:gs pos=\"0\"><a:srgbClr val=\"FF0000\"/></a:gs><a:gs pos=\"100000\"><a:srgbClr val=\"0000FF\"/></a:gs></a:gsLst></a:gradFill>"));
            });

            var before = Directory.GetFiles(Path.GetTempPath(), "*.png");

            var slides = new Importer().Import(deck).Slides;

            Assert.Equal(before, Directory.GetFiles(Path.GetTempPath(), "*.png")); // the slide is exported into the resource folder
            Assert.Equal("#336699", (string)slides[0]["color"]);
            foreach (var slide in slides.Skip(1))
            {
                Assert.Matches("^[0-9a-f]{32}\\.png$", (string)slide["document"]); // the EMF made a PNG, the gradient an exported slide
            }
        }

        [Fact]
        public void LayoutWithItsOwnShapesGivesOneExportedBackground()
        {
            string deck = Deck.Make(d =>
            {
                // This third slide is on slide 1's layout, so slides 1 and 3 share the layout that
                // gets an ellipse below.
                d.AddSlide().Write("");
                var layout = d.Slide(0).SlideLayoutPart.SlideLayout;
                // The namespaces are declared on the p:sp itself because the element is built
                // alone from its XML, with no slide around it to declare the a and p prefixes.
                layout.CommonSlideData.ShapeTree.Append(new P.Shape(Deck.Sp(9, "ellipse").Replace("<p:sp>", "<p:sp " + Deck.Ns + ">")));
            });

            var run = new Importer().Import(deck);

            string document = (string)run.Slides[0]["document"];
            Assert.Equal(document, (string)run.Slides[2]["document"]);
            using (var png = System.Drawing.Image.FromFile(run.Resource(run.Slides[0])))
            {
                // 2160 x 1215 keeps the slide's 960:540 ratio, at 2.25 times.
                Assert.Equal(new System.Drawing.Size(2160, 1215), png.Size);
            }
            Assert.Equal("", (string)run.Slides[1]["document"]); // slide 2 is on another layout
        }

        [Fact]
        public void Transitions()
        {
            string[] transitions =
            {
                "<p:transition spd=\"med\"><p:fade thruBlk=\"1\"/></p:transition>",
                "<p:transition spd=\"slow\"><p:push dir=\"u\"/></p:transition>",
                "<p:transition><p:cover dir=\"ld\"/></p:transition>",
                "<p:transition><p:fade thruBlk=\"0\"/></p:transition>",
                "<p:transition><p:pull dir=\"r\"/></p:transition>",
                "<p:transition><p:strips dir=\"ru\"/></p:transition>",
                "<mc:AlternateContent><mc:Choice Requires=\"p14\"><p:transition p14:dur=\"1500\"><p14:warp dir=\"in\"/></p:transition></mc:Choice><mc:Fallback><p:transition><p:fade/></p:transition></mc:Fallback></mc:AlternateContent>",
            };
            string deck = Deck.Make(d =>
            {
                // Slides 1 and 2 already exist in the base deck. Each later transition gets a new
                // slide, five in all, so the slides follow the order of the array.
                for (int i = 0; i < transitions.Length; i++)
                {
                    (i < 2 ? d.Slide(i) : d.AddSlide()).Write("", after: transitions[i]);
                }
            });

            var slides = new Importer().Import(deck).Slides;

            // Reading the array in order: speed med gives 0.75, slow gives 1 and no speed gives
            // 0.5. thruBlk 1 gives BLACKMID and 0 gives SMOOTH, and pull becomes UNCOVER. The p14
            // Choice is taken over the Fallback fade, and its dur of 1500 ms gives 1.5.
            Assert.Equal(new[] { "EFFECT_FADEOUT BLACKMID 0.75", "EFFECT_PROMOTE UP 1", "EFFECT_COVER LEFTDOWN 0.5", "EFFECT_FADEOUT SMOOTH 0.5", "EFFECT_UNCOVER RIGHT 0.5", "EFFECT_COVER SMOOTH 0.5", "EFFECT_SCALE ENLARGE 1.5" },
                slides.Select(x => $"{x["effect_type"]} {x["effect_direction"]} {x["effect_time"]}"));
        }

        /// <summary>
        /// Builds one timing node: an outer cTn with the given id, preset and start delay, holding
        /// a set that makes shape spid visible. The set's inner cTn takes id + 1, so the ids passed
        /// in must leave room for it. Its 750 ms duration is read back as 0.75.
        /// </summary>
        private static string Effect(int id, string preset, string nodeType, string delay, int spid, string behaviour = "")
        {
            return $"<p:par><p:cTn id=\"{id}\" {preset} fill=\"hold\" nodeType=\"{nodeType}\"><p:stCondLst><p:cond delay=\"{delay}\"/></p:stCondLst><p:childTnLst>"
                + $"<p:set><p:cBhvr><p:cTn id=\"{id + 1}\" dur=\"750\"/><p:tgtEl><p:spTgt spid=\"{spid}\"/></p:tgtEl></p:cBhvr><p:to><p:strVal val=\"visible\"/></p:to></p:set>{behaviour}</p:childTnLst></p:cTn></p:par>";
        }

        [Fact]
        public void AnimationsFollowTheNewShapeIds()
        {
            string paragraph = "<a:p><a:r><a:t>t</a:t></a:r></a:p>";
            // The main sequence holds a click fly-in of shape 2 after 500 ms, then a zoom of shape
            // 4 with it, then a motion path of shape 4 after that. The interactive sequence exits
            // shape 2 when shape 3 is clicked.
            string timing = "<p:timing><p:tnLst><p:par><p:cTn id=\"1\" dur=\"indefinite\" nodeType=\"tmRoot\"><p:childTnLst>"
                + "<p:seq><p:cTn id=\"2\" dur=\"indefinite\" nodeType=\"mainSeq\"><p:childTnLst>"
                + Effect(3, "presetID=\"2\" presetClass=\"entr\" presetSubtype=\"4\"", "clickEffect", "500", 2)
                + Effect(5, "presetID=\"53\" presetClass=\"entr\" presetSubtype=\"16\"", "withEffect", "indefinite", 4)
                + Effect(7, "presetID=\"0\" presetClass=\"path\" presetSubtype=\"0\"", "afterEffect", "0", 4,
                    "<p:animMotion origin=\"layout\" path=\"M 0 0 L 0.25 0.5 E\"><p:cBhvr><p:cTn id=\"9\" dur=\"2000\"/><p:tgtEl><p:spTgt spid=\"4\"/></p:tgtEl></p:cBhvr></p:animMotion>")
                + "</p:childTnLst></p:cTn></p:seq>"
                + "<p:seq><p:cTn id=\"10\" nodeType=\"interactiveSeq\"><p:childTnLst>"
                + Effect(11, "presetID=\"22\" presetClass=\"exit\" presetSubtype=\"8\"", "clickEffect", "0", 2)
                + "</p:childTnLst></p:cTn><p:nextCondLst><p:cond evt=\"onClick\" delay=\"0\"><p:tgtEl><p:spTgt spid=\"3\"/></p:tgtEl></p:cond></p:nextCondLst></p:seq>"
                + "</p:childTnLst></p:cTn></p:par></p:tnLst></p:timing>";
            string deck = Deck.Make(d => d.Slide(0).Write(Deck.Sp(2, "rect", paragraph) + Deck.Sp(3, "rect", paragraph, x: 0, y: 0) + Deck.Sp(4, "rect", paragraph, x: 0, y: 0, cx: 914400, cy: 914400), after: timing));

            // At 1000 x 1000, shape 4's 914400 EMU square becomes 100 x 100 and sits 218.75 down;
            // the anchor check below relies on this.
            var items = new Importer().Import(deck, "1000,1000").Items(0);

            var ids = items.Select(x => (string)x["ID"]).ToArray();
            // No item keeps the deck's id 2, so the animations must point at the new IDs.
            Assert.DoesNotContain("2", ids);
            var fly = items[0]["animations"]["appearance"];
            Assert.Equal(new[] { ids[0], "EFFECT_FLY", "UP", "CLICK", "0.75", "0.5", "PAGEKEY", "1" },
                new[] { "target", "type", "direction", "trigger", "duration", "delay", "trigger_source", "number" }.Select(k => (string)fly[k]));
            // The exit is in the interactive sequence, so its trigger_source is the new ID of the
            // clicked shape 3, and its number is -1.
            var exit = items[0]["animations"]["disappearance"];
            Assert.Equal(new[] { "EFFECT_ERASURE", "RIGHT", ids[1], "-1" }, new[] { "type", "direction", "trigger_source", "number" }.Select(k => (string)exit[k]));
            var zoom = items[2]["animations"]["appearance"];
            Assert.Equal(new[] { "EFFECT_ZOOM", "OBJECT", "BEFORE", "1" }, new[] { "type", "direction", "trigger", "number" }.Select(k => (string)zoom[k]));
            var path = items[2]["animations"]["emphasis"];
            // The path's end is its start plus 0.25 x 1000 and 0.5 x 562.5: 50 + 250 = 300 and
            // 268.75 + 281.25 = 550. Its 2000 ms motion gives the duration 2.
            Assert.Equal(new[] { "EFFECT_PATH_CUSTOM", "AFTER", "2", "2" }, new[] { "type", "trigger", "number", "duration" }.Select(k => (string)path[k]));
            // M 0 0, M 0 0, L 0.25 0.5 of the 1000x562.5 slide, from the centre of the box 0,218.75-100,318.75
            Assert.Equal(new[] { "50,268.75", "50,268.75", "300,550" }, JObject.Parse((string)path["info"])["anchors"].Select(x => (string)x["anchorPoint"]));
        }

        [Fact]
        public void ShapesSharingAnIdAreBothKept()
        {
            // Both shapes are written with cNvPr id 2; only their text and the second one's
            // position at 0,0 differ.
            string deck = Deck.Make(d => d.Slide(0).Write(Deck.Sp(2, "rect", "<a:p><a:r><a:t>a</a:t></a:r></a:p>") + Deck.Sp(2, "rect", "<a:p><a:r><a:t>b</a:t></a:r></a:p>", x: 0, y: 0)));

            var items = new Importer().Import(deck).Items(0);

            Assert.Equal(new[] { "a", "b" }, items.Select(x => (string)x["txt"]["content"][0]["line"][0]["text"]));
            Assert.NotEqual((string)items[0]["ID"], (string)items[1]["ID"]);
        }

        [Fact]
        public void HyperlinksAndActions()
        {
            string Link(int id, string hlink) => Deck.Sp(id, "rect", "<a:p><a:r><a:t>l</a:t></a:r></a:p>", cNvPrInner: hlink);
            string deck = Deck.Make(d =>
            {
                var slide = d.Slide(0);
                // The slide-jump link needs a relationship from slide 1 to slide 2's part. The
                // show-jump links carry an empty r:id and name their target in the action.
                string jump = slide.GetIdOfPart(slide.AddPart(d.Slide(1)));
                string file = slide.AddHyperlinkRelationship(new System.Uri("notes.pdf", System.UriKind.Relative), true).Id;
                string web = slide.AddHyperlinkRelationship(new System.Uri("http://example.com/a"), true).Id;
                slide.Write(Link(2, $"<a:hlinkClick r:id=\"{jump}\" action=\"ppaction://hlinksldjump\"/>")
                    + string.Concat(new[] { "nextslide", "previousslide", "firstslide", "lastslide" }.Select((x, i) => Link(3 + i, $"<a:hlinkClick r:id=\"\" action=\"ppaction://hlinkshowjump?jump={x}\"/>")))
                    + Link(7, $"<a:hlinkClick r:id=\"{file}\" action=\"ppaction://hlinkfile\"/>")
                    + Link(8, $"<a:hlinkClick r:id=\"{web}\"/>"));
                // This third slide is added after the links are written, and it is what lastslide
                // resolves to.
                d.AddSlide().Write("");
            });

            var run = new Importer().Import(deck);

            string[] slideIds = run.Slides.Select(x => (string)x["ID"]).ToArray();
            // From slide 1, nextslide gives slide 2, and previousslide gives slide 1 itself
            // because no slide comes before it. The file link keeps its relative path.
            var expected = new[] { "ACTION_GOTOSLIDE " + slideIds[1], "ACTION_GOTOSLIDE " + slideIds[1], "ACTION_GOTOSLIDE " + slideIds[0], "ACTION_GOTOSLIDE " + slideIds[0], "ACTION_GOTOSLIDE " + slideIds[2], "ACTION_OPENFILE notes.pdf", "ACTION_OPENWEB http://example.com/a" };
            Assert.Equal(expected, run.Items(0).Select(x => $"{x["InteractiveType"]} {x["InteractiveValue"]}"));
        }
    }
}

/*
 * Checks that the importer turns DrawingML text in generated decks into JSON text boards:
 * paragraph and run properties, colours written in each colour model, and placeholder text that
 * inherits from layout, master and theme. Each test builds a deck with Deck.Make, imports it with
 * Importer, takes the single item on slide 0 and reads its "txt" content, where each paragraph
 * holds "properties" and a "line" array of runs.
 */
using System.Drawing;
using System.Linq;
using DocumentFormat.OpenXml.Drawing;
using Newtonsoft.Json.Linq;
using Xunit;
using P = DocumentFormat.OpenXml.Presentation;

namespace ImportPptx.Tests
{
    public class TextTests
    {
        [Fact]
        public void RunsAndParagraphsCarryTheirProperties()
        {
            // The first paragraph sets centre alignment, 150% line spacing (spcPct in thousandths
            // of a percent), 6pt space before (spcPts in hundredths of a point) and a character
            // bullet. Its runs cover bold, italic, underline, strike, a red fill, separate latin
            // and east-asian typefaces, and positive and negative baselines.
            string deck = Deck.Make(d => d.Slide(0).Write(Deck.Sp(2, paragraphs:
                "<a:p><a:pPr algn=\"ctr\"><a:lnSpc><a:spcPct val=\"150000\"/></a:lnSpc><a:spcBef><a:spcPts val=\"600\"/></a:spcBef><a:buChar char=\"n\"/></a:pPr>"
                + "<a:r><a:rPr sz=\"2400\" b=\"1\" i=\"1\" u=\"sng\" strike=\"sngStrike\"><a:solidFill><a:srgbClr val=\"FF0000\"/></a:solidFill><a:latin typeface=\"Georgia\"/><a:ea typeface=\"SimHei\"/></a:rPr><a:t>Ab中文</a:t></a:r>"
                + "<a:r><a:rPr baseline=\"30000\"/><a:t>2</a:t></a:r><a:r><a:rPr baseline=\"-25000\"/><a:t>x</a:t></a:r></a:p>"
                + "<a:p><a:pPr algn=\"just\"><a:buAutoNum type=\"arabicPeriod\"/></a:pPr><a:r><a:t>n</a:t></a:r></a:p>")));

            var text = new Importer().Import(deck).Items(0).Single();

            Assert.Equal("HHTextBoard", (string)text["Type"]);
            var first = text["txt"]["content"][0];
            Assert.Equal("center", (string)first["properties"]["aligen"]);
            Assert.Equal(-3, (int)first["properties"]["bullet"]["value"]);
            // Only the prefixes are checked, so the number format after them can change without
            // breaking this test.
            Assert.StartsWith("precent:", (string)first["properties"]["linespacing"]);
            Assert.StartsWith("point:", (string)first["properties"]["spacebefore"]);
            var second = text["txt"]["content"][1]["properties"];
            // The second paragraph shows that "just" maps to "justified" and that an auto-numbered
            // bullet is reported with type "number".
            Assert.Equal(new[] { "justified", "number" }, new[] { (string)second["aligen"], (string)second["bullet"]["type"] });
            var line = (JArray)first["line"];
            // The first run "Ab中文" comes back as two entries, "Ab" and "中文", so each script can
            // carry its own typeface, as the later checks show.
            Assert.Equal(new[] { "Ab", "中文", "2", "x" }, line.Select(x => (string)x["text"]));
            var latin = line[0]["properties"];
            // sz 2400 is 24pt in hundredths of a point, and the importer reports it as 48, twice
            // the point size.
            Assert.Equal(new object[] { true, true, true, true, 48.0, "#FF0000", "Georgia" },
                new object[] { (bool)latin["bold"], (bool)latin["italic"], (bool)latin["underline"], (bool)latin["strike"], (double)latin["fontsize"], (string)latin["color"], (string)latin["family"] });
            // The CJK half of the split run takes the ea typeface rather than the latin one.
            Assert.Equal("SimHei", (string)line[1]["properties"]["family"]);
            Assert.Equal("super", (string)line[2]["properties"]["vertical-align"]);
            Assert.Equal("sub", (string)line[3]["properties"]["vertical-align"]);
        }

        [Fact]
        public void ColoursOfEveryModelReachTheRuns()
        {
            // Wraps one colour element in the solid fill of a one-character run, so each run
            // differs only in its colour model.
            string Run(string colour) => $"<a:r><a:rPr><a:solidFill>{colour}</a:solidFill></a:rPr><a:t>c</a:t></a:r>";
            string deck = Deck.Make(d =>
            {
                d.Slide(0).Write(Deck.Sp(2, paragraphs: "<a:p>"
                    + Run("<a:hslClr hue=\"7200000\" sat=\"100000\" lum=\"25000\"/>") + Run("<a:scrgbClr r=\"0\" g=\"0\" b=\"100000\"/>")
                    + Run("<a:schemeClr val=\"hlink\"><a:tint val=\"25000\"/></a:schemeClr>") + Run("<a:schemeClr val=\"accent2\"><a:lumMod val=\"100000\"/></a:schemeClr>")
                    + Run("<a:sysClr val=\"infoBk\" lastClr=\"FFFFE1\"/>") + Run("<a:sysClr val=\"background\" lastClr=\"000000\"/>") + "</a:p>"));
                // theme defaults for shapes whose text has no size
                d.Slide(0).SlideLayoutPart.SlideMasterPart.ThemePart.Theme.ObjectDefaults = new ObjectDefaults(new ShapeDefault(new ShapeProperties(), new BodyProperties(), new ListStyle(new DefaultParagraphProperties(new DefaultRunProperties()))));
            });

            // The runs come back in document order, so they line up one for one with the expected
            // list below.
            var line = (JArray)new Importer().Import(deck).Items(0).Single()["txt"]["content"][0]["line"];

            // hsl(120, 100%, 25%); scRGB blue; a 25% tint of hlink #0000FF is a quarter of it over white; accent2 #C0504D back through HSL at all its luminance; the tooltip and desktop colours
            Assert.Equal(new[] { "#007F00", "#0000FF", "#BFBFFF", "#BF4E4D", ColorTranslator.ToHtml(Color.FromArgb(SystemColors.Info.ToArgb())), ColorTranslator.ToHtml(Color.FromArgb(SystemColors.Desktop.ToArgb())) },
                line.Select(x => (string)x["properties"]["color"]));
        }

        [Fact]
        public void PlaceholderTextTakesWhatItLacksFromLayoutMasterAndTheme()
        {
            string deck = Deck.Make(d =>
            {
                var slide = d.Slide(0);
                // The shape holds a title placeholder and nothing but its text, so its position,
                // alignment and run formatting must all be inherited.
                slide.Write(Deck.Sp(2, null, "<a:p><a:r><a:t>Title</a:t></a:r></a:p>", nvPr: "<p:nvPr><p:ph type=\"title\"/></p:nvPr>"));
                var master = slide.SlideLayoutPart.SlideMasterPart;
                // The master's level-1 title style supplies accent2 colour, a "+mj-lt" typeface
                // reference, 50pt size, bold and right alignment.
                master.SlideMaster.TextStyles = new P.TextStyles(new P.TitleStyle(new Level1ParagraphProperties(
                    new DefaultRunProperties(new SolidFill(new SchemeColor { Val = SchemeColorValues.Accent2 }), new LatinFont { Typeface = "+mj-lt" }) { FontSize = 5000, Bold = true }) { Alignment = TextAlignmentTypeValues.Right }));
                // Setting the theme's major latin font to Impact is what the "+mj-lt" reference in
                // the master style resolves to.
                master.ThemePart.Theme.ThemeElements.FontScheme.MajorFont.LatinFont.Typeface = "Impact";
                var layoutTitle = slide.SlideLayoutPart.SlideLayout.CommonSlideData.ShapeTree.Elements<P.Shape>().First();
                // The layout's title adds only italic, so the expected run mixes italic from the
                // layout with size, bold, colour and font from the master and theme.
                layoutTitle.TextBody.ListStyle = new ListStyle(new Level1ParagraphProperties(new DefaultRunProperties { Italic = true }));
            });

            var title = new Importer().Import(deck).Items(0).Single();

            Assert.Equal("HHTextBoard", (string)title["Type"]);
            Assert.Equal("96,43.087,1823.925,223.37", (string)title["BoundingBox"]); // the layout's place
            Assert.Equal("right", (string)title["txt"]["content"][0]["properties"]["aligen"]);
            var run = title["txt"]["content"][0]["line"][0]["properties"];
            // FontSize 5000 is 50pt and is reported as 100, following the same doubling as 2400
            // becoming 48 above.
            Assert.Equal(new object[] { 100.0, true, true, "#C0504D", "Impact" },
                new object[] { (double)run["fontsize"], (bool)run["bold"], (bool)run["italic"], (string)run["color"], (string)run["family"] });
        }
    }
}

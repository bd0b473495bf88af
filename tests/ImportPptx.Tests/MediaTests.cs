/*
 * Checks how the importer turns pictures, media, embedded documents and drawn shapes into JSON
 * items and resource files. Most tests patch the base deck with Deck, run the built program
 * through Importer, and read back the items and the files they name. Importer.Resource also
 * asserts that each named file exists. One test calls resourceInfo.GetJson directly, to check how
 * a picture is fitted into its box without running an import.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Xunit;

namespace ImportPptx.Tests
{
    public class MediaTests
    {
        [Fact]
        public void PictureIsAPngUnderItsMd5TheSizeOfItsBox()
        {
            string deck = Deck.Make(d =>
            {
                var slide = d.Slide(0);
                // The 80 x 40 image and the 1828800 x 914400 EMU box share a 2:1 ratio, so the box
                // alone sets the size. Two inches by one is 192 x 96 on the 960 x 540 slide, and
                // the 1920 x 1080 target doubles that to 384 x 192.
                slide.Write(Deck.Pic(2, slide.AddImage(Deck.Png(80, 40)), cx: 1828800, cy: 914400));
            });

            var run = new Importer().Import(deck);
            var picture = run.Items(0).Single();

            Assert.Equal("HHImagePic", (string)picture["Type"]);
            Assert.Equal("0,0,384,192", (string)picture["BoundingBox"]);
            using (var png = Image.FromFile(run.Resource(picture)))
            {
                Assert.Equal(new Size(384, 192), png.Size);
            }
        }

        [Fact]
        public void PictureBoxWiderThanItsImageIsFittedToItsRatioAndKeptOnTheBoard()
        {
            var info = ExternInfo.CreateInstance();
            // Deck.Png writes into the temp folder, so the folder of this throwaway PNG is also
            // where the 200 x 100 PNG below is found.
            info.resourceDir = Path.GetDirectoryName(Deck.Png(1, 1));
            info.HhixSize = new SizeF(1920, 1080);
            string png = Deck.Png(200, 100);

            // The 400 x 100 box at 10,20 is wider than the 2:1 image. Its width of 400 is kept and
            // the height becomes 200. Centred on the box's middle at y 70, the picture runs from
            // -30 to 170, and the top of -30 is cut to 0.
            var json = new resourceInfo { resourceFile = Path.GetFileName(png), resourceExt = "png" }.GetJson(new PointF(10, 20), new SizeF(400, 100));

            Assert.Equal("10,0,410,170", (string)json["BoundingBox"]); // 200 high, centred on the box, cut at the board's top
        }

        [Fact]
        public void VideoAudioAndEmbeddedDocument()
        {
            string deck = Deck.Make(d =>
            {
                var slide = d.Slide(0);
                // Each media part gets its own short marker bytes, so every resource can be
                // matched byte for byte to its source below.
                var video = d.CreateMediaDataPart(MediaDataPartType.Avi);
                video.FeedData(new MemoryStream(new byte[] { 1, 2, 3 }));
                slide.AddVideoReferenceRelationship(video, "rIdV");
                var audio = d.CreateMediaDataPart(MediaDataPartType.Mp3);
                audio.FeedData(new MemoryStream(new byte[] { 4, 5, 6 }));
                slide.AddAudioReferenceRelationship(audio, "rIdA");
                var doc = slide.AddEmbeddedPackagePart(EmbeddedPackagePartType.Docx);
                doc.FeedData(new MemoryStream(new byte[] { 7, 8, 9 }));
                string poster = slide.AddImage(Deck.Png(10, 10));
                string ole = "<p:oleObj name=\"Document\" r:id=\"" + slide.GetIdOfPart(doc) + "\" progId=\"Word.Document.12\"><p:embed/>";
                // The OLE frame carries its object twice: in Choice, and in Fallback with a poster
                // picture. Only one document item is expected for it.
                slide.Write(Deck.Pic(2, poster, nvPr: "<p:nvPr><a:videoFile r:link=\"rIdV\"/></p:nvPr>")
                    + Deck.Pic(3, poster, nvPr: "<p:nvPr><a:audioFile r:link=\"rIdA\"/></p:nvPr>")
                    + "<p:graphicFrame><p:nvGraphicFramePr><p:cNvPr id=\"4\" name=\"Document\"/><p:cNvGraphicFramePr/><p:nvPr/></p:nvGraphicFramePr><p:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"914400\" cy=\"914400\"/></p:xfrm>"
                    + "<a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/presentationml/2006/ole\"><mc:AlternateContent><mc:Choice xmlns:v=\"urn:schemas-microsoft-com:vml\" Requires=\"v\">" + ole + "</p:oleObj></mc:Choice>"
                    + "<mc:Fallback>" + ole + Deck.Pic(0, poster) + "</p:oleObj></mc:Fallback></mc:AlternateContent></a:graphicData></a:graphic></p:graphicFrame>");
            });

            var run = new Importer().Import(deck);
            var items = run.Items(0);

            Assert.Equal(new[] { "HHMediaVideo", "HHMediaAudio", "HHMediaDoc" }, items.Select(x => (string)x["Type"]));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(run.Resource(items[0])));
            Assert.Equal(new byte[] { 4, 5, 6 }, File.ReadAllBytes(run.Resource(items[1])));
            Assert.Equal(new byte[] { 7, 8, 9 }, File.ReadAllBytes(run.Resource(items[2])));
            // The log sits beside the executable and is shared by all runs; deleting it first
            // leaves only this second run's lines for the checks that follow.
            File.Delete(Importer.Log);
            Assert.Equal(0, run.Run("deck.pptx", "missing", "out.json", "1920,1080", "1").ExitCode); // no resource folder: what can't be written is logged
            Assert.Contains("UtilExtention.Save", File.ReadAllText(Importer.Log));
            Assert.Contains("Presentationextention.ExportShape", File.ReadAllText(Importer.Log));
        }

        [Fact]
        public void DrawnThingsAreExportedAsPng()
        {
            // The connector has zero height. Its 38100 EMU line is 4 at 9525 EMU a unit and 8 once
            // doubled for the 1920 target, which gives the 8-high box asserted below. Its 914400
            // EMU length gives 96, doubled to 192.
            string Cxn(int id) => $"<p:cxnSp><p:nvCxnSpPr><p:cNvPr id=\"{id}\" name=\"c\"/><p:cNvCxnSpPr/><p:nvPr/></p:nvCxnSpPr><p:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"914400\" cy=\"0\"/></a:xfrm><a:prstGeom prst=\"straightConnector1\"><a:avLst/></a:prstGeom><a:ln w=\"38100\"/></p:spPr></p:cxnSp>";
            string Frame(int id, string uri, string data) => $"<p:graphicFrame><p:nvGraphicFramePr><p:cNvPr id=\"{id}\" name=\"f\"/><p:cNvGraphicFramePr/><p:nvPr/></p:nvGraphicFramePr><p:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"914400\" cy=\"914400\"/></p:xfrm><a:graphic><a:graphicData uri=\"{uri}\">{data}</a:graphicData></a:graphic></p:graphicFrame>";
            string empty = "<a:p><a:endParaRPr/></a:p>";
            // The group (id 5) counts as one item together with its children 6 and 7. The
            // equation's AlternateContent also counts once, not as two shapes.
            string deck = Deck.Make(d => d.Slide(0).Write(
                Deck.Sp(2, "ellipse", empty) + Deck.Sp(3, "rightArrow", empty)
                + Deck.Sp(4, "rect", empty).Replace("<a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom>", "<a:custGeom><a:pathLst><a:path w=\"10\" h=\"10\"><a:moveTo><a:pt x=\"0\" y=\"0\"/></a:moveTo><a:lnTo><a:pt x=\"10\" y=\"10\"/></a:lnTo></a:path></a:pathLst></a:custGeom>")
                + "<p:grpSp><p:nvGrpSpPr><p:cNvPr id=\"5\" name=\"g\"/><p:cNvGrpSpPr/><p:nvPr/></p:nvGrpSpPr><p:grpSpPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"914400\" cy=\"914400\"/><a:chOff x=\"0\" y=\"0\"/><a:chExt cx=\"914400\" cy=\"914400\"/></a:xfrm></p:grpSpPr>" + Deck.Sp(6, "ellipse", empty) + Deck.Sp(7, "rect", empty) + "</p:grpSp>"
                + Cxn(8)
                + Frame(9, "http://schemas.openxmlformats.org/drawingml/2006/table", "<a:tbl><a:tblPr/><a:tblGrid><a:gridCol w=\"914400\"/></a:tblGrid><a:tr h=\"914400\"><a:tc><a:txBody><a:bodyPr/><a:p><a:r><a:t>cell</a:t></a:r></a:p></a:txBody><a:tcPr/></a:tc></a:tr></a:tbl>")
                + Frame(10, "http://schemas.openxmlformats.org/drawingml/2006/chart", "<c:chart xmlns:c=\"http://schemas.openxmlformats.org/drawingml/2006/chart\" r:id=\"rIdChart\"/>")
                + "<mc:AlternateContent><mc:Choice Requires=\"a14\">" + Deck.Sp(11, "rect", "<a:p><a14:m><m:oMathPara xmlns:m=\"http://schemas.openxmlformats.org/officeDocument/2006/math\"><m:oMath><m:r><m:t>x</m:t></m:r></m:oMath></m:oMathPara></a14:m></a:p>").Replace("<p:cNvSpPr/>", "<p:cNvSpPr txBox=\"1\"/>")
                + "</mc:Choice><mc:Fallback>" + Deck.Sp(11, "rect", "<a:p><a:r><a:t>x</a:t></a:r></a:p>") + "</mc:Fallback></mc:AlternateContent>"));

            // Taken before the run, so that any PNG the export left in the temp folder would show
            // up as a difference.
            var before = Directory.GetFiles(Path.GetTempPath(), "*.png");

            var run = new Importer().Import(deck);
            var items = run.Items(0);

            Assert.Equal(before, Directory.GetFiles(Path.GetTempPath(), "*.png")); // exported into the resource folder
            Assert.Equal(8, items.Count); // ellipse, arrow, custom shape, group, connector, table, chart, equation
            Assert.All(items, x => Assert.EndsWith(".png", run.Resource(x)));
            Assert.All(items, x => Assert.Equal("HHImagePic", (string)x["Type"]));
            Assert.Equal("0,0,192,8", (string)items[4]["BoundingBox"]); // the straight connector: 1 inch long, its 3 pt line high
        }
    }
}

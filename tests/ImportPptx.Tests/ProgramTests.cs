/*
 * Runs whole imports end to end. The cases are a plain two-slide deck, scaling into another board
 * size, an old .ppt made with soffice, and the stripping of effects and controls from a working
 * copy. The last test checks the exit codes and log lines of failing runs. Each run gets its own
 * Importer work folder.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Xunit;

namespace ImportPptx.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void ConvertsATwoSlideDeckWithTextAndPicture()
        {
            var run = new Importer().Import(Deck.Base);

            Assert.Equal(0, run.ExitCode);
            Assert.Equal(2, run.Slides.Count);
            var text = run.Items(0).Single(x => (string)x["Type"] == "HHTextBoard");
            Assert.Equal("Hello world ", (string)text["txt"]["content"][0]["line"][0]["text"]);
            var picture = run.Items(0).Single(x => (string)x["Type"] == "HHImagePic");
            string png = run.Resource(picture);
            using (var md5 = MD5.Create())
            {
                // A picture's file name is expected to be the lowercase hex MD5 of the file's own
                // bytes, followed by .png.
                Assert.Equal(Path.GetFileName(png), string.Concat(md5.ComputeHash(File.ReadAllBytes(png)).Select(b => b.ToString("x2"))) + ".png");
            }
        }

        [Fact]
        public void ScalesAndCentresTheSlideIntoTheGivenSize()
        {
            // On a 1000 x 1000 board, the 960 x 540 slide scales by 1000/960 to 1000 x 562.5. So
            // 720000 EMU is 75.59 at 9525 EMU a unit and 78.74 after scaling. Adding 218.75 to the
            // y of 78.74 gives the top of 297.49.
            var run = new Importer().Import(Deck.Base, "1000,1000");

            Assert.Equal(new[] { 960.0, 540.0 }, new[] { (double)run.Json["SlideWidth"], (double)run.Json["SlideHeight"] });
            // the text box at 720000,720000 EMU, 3600000 x 720000: scaled by 1000/960, centred down by (1000 - 540 * 1000/960) / 2
            Assert.Equal("78.74,297.49,472.441,376.23", (string)run.Items(0)[0]["BoundingBox"]);
        }

        [Fact]
        public void OldPptIsSavedAsPptxThenImported()
        {
            string dir = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.Copy(Deck.Base, Path.Combine(dir, "deck.pptx"));
            // soffice writes deck.ppt beside deck.pptx. Import then copies it into the work folder
            // as deck.ppt, so the program sees the .ppt extension.
            using (var soffice = System.Diagnostics.Process.Start("soffice", $"--headless --convert-to ppt --outdir {dir} {dir}/deck.pptx"))
            {
                soffice.WaitForExit();
            }

            var run = new Importer().Import(Path.Combine(dir, "deck.ppt"), name: "deck.ppt");

            Assert.Equal(0, run.ExitCode);
            Assert.Equal(2, run.Slides.Count);
            Assert.Contains(run.Items(0), x => (string)x["Type"] == "HHTextBoard");
        }

        [Fact]
        public void ShadowsReflectionsAndControlsAreStrippedFromACopy()
        {
            string deck = Deck.Make(d =>
            {
                d.Slide(0).Write(Deck.Sp(2, "ellipse", "<a:p><a:endParaRPr/></a:p>").Replace("</a:prstGeom>", "</a:prstGeom><a:effectLst><a:outerShdw dist=\"38100\"><a:prstClr val=\"black\"/></a:outerShdw><a:reflection/></a:effectLst>"));
                d.Slide(0).Slide.CommonSlideData.Append(new DocumentFormat.OpenXml.Presentation.ControlList());
            });
            // Taken after Deck.Make, so the only new .pptx after the run is the working copy the
            // import left in the temp folder. Single below fails if there is none, or more than
            // one.
            var before = Directory.GetFiles(Path.GetTempPath(), "*.pptx");

            var run = new Importer().Import(deck);

            Assert.Equal(0, run.ExitCode);
            Assert.Equal("HHImagePic", (string)run.Items(0).Single()["Type"]);
            Assert.Equal(File.ReadAllBytes(deck), File.ReadAllBytes(Path.Combine(run.Work, "deck.pptx"))); // the user's deck is left as it was
            string copy = Directory.GetFiles(Path.GetTempPath(), "*.pptx").Except(before).Single();
            using (var document = DocumentFormat.OpenXml.Packaging.PresentationDocument.Open(copy, false))
            {
                var slide = document.Slide(0).Slide;
                Assert.Null(slide.CommonSlideData.ControlList);
                Assert.Empty(slide.Descendants().Where(x => x.LocalName == "outerShdw" || x.LocalName == "reflection"));
            }
        }

        [Fact]
        public void Errors()
        {
            // No deck was copied, yet -11 is expected: with the fifth argument missing, the
            // argument count fails before any file is looked for. Exit codes are read back as
            // signed bytes, so 245 reads as -11.
            Assert.Equal(-11, new Importer().Run("deck.pptx", "res", "out.json", "1920,1080").ExitCode);
            Assert.Equal(-12, new Importer().Run("missing.pptx", "res", "out.json", "1920,1080", "1").ExitCode);
            string text = Path.GetTempFileName();
            File.WriteAllText(text, "not a deck");
            Assert.Equal(-13, new Importer().Import(text).ExitCode);
            string cut = Path.GetTempFileName();
            File.WriteAllBytes(cut, File.ReadAllBytes(Deck.Base).Take(20000).ToArray());
            Assert.Equal(-18, new Importer().Import(cut).ExitCode); // a deck cut short: its zip has no directory
            // Removing the slide list leaves a readable package with no slides, which is expected
            // to give -17.
            string empty = Deck.Make(d => d.PresentationPart.Presentation.SlideIdList.Remove());
            Assert.Equal(-17, new Importer().Import(empty).ExitCode);
            var run = new Importer();
            File.Copy(Deck.Base, Path.Combine(run.Work, "deck.pptx"));
            Assert.Equal(-22, run.Run("deck.pptx", "res", "res", "1920,1080", "1").ExitCode); // the JSON path is a folder
            Assert.Contains("WriteAllText failed", File.ReadAllText(Importer.Log));
            // The same work folder with a slide argument that is not a number gives -18 again,
            // this time logged as a Program.Main exception.
            Assert.Equal(-18, run.Run("deck.pptx", "res", "out.json", "1920,1080", "first").ExitCode);
            Assert.Contains("Program.Main exception", File.ReadAllText(Importer.Log));
        }
    }
}

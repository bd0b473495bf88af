using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Newtonsoft.Json.Linq;
using Xunit;

// LibreOffice and ImportPptx.log are shared: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ImportPptx.Tests
{
    /// <summary>Runs the built ImportPptx.exe under mono, as its users run it, in a work folder of its own.</summary>
    public class Importer
    {
        /// <summary>
        /// Static initializers run in textual order, so Root must stay declared above Exe, which
        /// reads it.
        /// </summary>
        public static readonly string Root = FindRoot();
        /// <summary>
        /// The folder above the test output picks the build: tests run from bin/Release/net48 use
        /// src/bin/Release/net48/ImportPptx.exe.
        /// </summary>
        public static readonly string Exe = Path.Combine(Root, "src", "bin", new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name, "net48", "ImportPptx.exe");
        /// <summary>
        /// The log sits beside the executable, so every test writes the same file.
        /// </summary>
        public static string Log => Path.Combine(Path.GetDirectoryName(Exe), "ImportPptx.log");

        /// <summary>
        /// A fresh folder per instance keeps one test's deck, resources and out.json apart from
        /// another's.
        /// </summary>
        public string Work { get; } = Path.Combine(Path.GetTempPath(), "importpptx-" + Guid.NewGuid().ToString("N"));
        public string Res => Path.Combine(Work, "res");
        public int ExitCode { get; private set; }
        public JObject Json { get; private set; }

        public Importer()
        {
            // Import passes "res" as the resource folder, so it must exist before the run.
            // MediaTests also runs once with a folder that doesn't exist.
            Directory.CreateDirectory(Res);
        }

        public JArray Slides => (JArray)Json["Slides"];

        public JArray Items(int slide) => (JArray)Slides[slide]["Items"];

        /// <summary>Copies the deck into the work folder and imports it; Json is the document written, if any.</summary>
        public Importer Import(string deck, string size = "1920,1080", string name = "deck.pptx")
        {
            // The deck is copied under a plain name, so the argument given is relative to Work,
            // the process's working directory.
            File.Copy(deck, Path.Combine(Work, name));
            return Run(name, "res", "out.json", size, "1");
        }

        public Importer Run(params string[] args)
        {
            // Each argument is wrapped in double quotes, so a path with spaces stays one argument.
            var info = new ProcessStartInfo("mono", "\"" + Exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = Work,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (var process = Process.Start(info))
            {
                // Output is drained before waiting. Otherwise a child that fills the redirected
                // pipe would block, and WaitForExit would never return.
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // The cast turns 255 back into -1, and 128 to 255 into -128 to -1.
                ExitCode = (sbyte)process.ExitCode; // a process's exit code is its low byte here
            }
            string json = Path.Combine(Work, "out.json");
            // Json is null when no out.json exists, and Slides and Items then throw.
            Json = File.Exists(json) ? JObject.Parse(File.ReadAllText(json)) : null;
            return this;
        }

        /// <summary>The resource file that a JSON "document" names, checked to be there.</summary>
        public string Resource(JToken item)
        {
            // "document" is a name relative to the resource folder. A missing one gives null,
            // which Path.Combine rejects.
            string file = Path.Combine(Res, (string)item["document"]);
            Assert.True(File.Exists(file), file);
            return file;
        }

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up to the folder holding src/ImportPptx.csproj. If no folder has it, dir
            // becomes null past the root and the loop throws.
            while (!File.Exists(Path.Combine(dir.FullName, "src", "ImportPptx.csproj")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }
    }

    /// <summary>Test decks: tests/data/base.pptx (made by LibreOffice: two slides, a text box and a picture, then an ellipse and a text box), patched with the Open XML SDK.</summary>
    public static class Deck
    {
        public const string Ns = "xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:p=\"http://schemas.openxmlformats.org/presentationml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"";
        public static readonly string Base = Path.Combine(Importer.Root, "tests", "data", "base.pptx");

        public static string Make(Action<PresentationDocument> edit)
        {
            // Works on a temp copy, so base.pptx stays unchanged for other tests.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pptx");
            File.Copy(Base, file);
            // Changes are written when the document is disposed, so the file is complete only
            // after this block.
            using (var document = PresentationDocument.Open(file, true))
            {
                edit(document);
            }
            return file;
        }

        public static SlidePart Slide(this PresentationDocument document, int index)
        {
            var id = document.PresentationPart.Presentation.SlideIdList.Elements<DocumentFormat.OpenXml.Presentation.SlideId>().ElementAt(index);
            return (SlidePart)document.PresentationPart.GetPartById(id.RelationshipId);
        }

        /// <summary>Writes the slide anew: its shapes, what goes before the shape tree (a background) and after cSld (transition, timing).</summary>
        public static void Write(this SlidePart slide, string shapes, string background = "", string after = "")
        {
            string xml = "<p:sld " + Ns + " xmlns:mc=\"http://schemas.openxmlformats.org/markup-compatibility/2006\" xmlns:p14=\"http://schemas.microsoft.com/office/powerpoint/2010/main\" xmlns:a14=\"http://schemas.microsoft.com/office/drawing/2010/main\">"
                + "<p:cSld>" + background + "<p:spTree><p:nvGrpSpPr><p:cNvPr id=\"1\" name=\"\"/><p:cNvGrpSpPr/><p:nvPr/></p:nvGrpSpPr><p:grpSpPr/>"
                + shapes + "</p:spTree></p:cSld>" + after + "</p:sld>";
            // FileMode.Create truncates, so a shorter slide leaves no old XML behind. The part's
            // relationships, such as images added earlier, are kept.
            using (var stream = slide.GetStream(FileMode.Create))
            using (var writer = new StreamWriter(stream))
            {
                writer.Write(xml);
            }
        }

        /// <summary>A p:sp with an id, a preset geometry and the position (EMU) and paragraphs given.</summary>
        public static string Sp(int id, string geometry = "rect", string paragraphs = "", long x = 914400, long y = 914400, long cx = 1828800, long cy = 914400, string nvPr = "<p:nvPr/>", string cNvPrInner = "")
        {
            // A null geometry gives an empty spPr with no position. An empty paragraphs string
            // leaves out the text body.
            return $"<p:sp><p:nvSpPr><p:cNvPr id=\"{id}\" name=\"s{id}\">{cNvPrInner}</p:cNvPr><p:cNvSpPr/>{nvPr}</p:nvSpPr>"
                + (geometry == null ? "<p:spPr/>" : $"<p:spPr><a:xfrm><a:off x=\"{x}\" y=\"{y}\"/><a:ext cx=\"{cx}\" cy=\"{cy}\"/></a:xfrm><a:prstGeom prst=\"{geometry}\"><a:avLst/></a:prstGeom></p:spPr>")
                + (paragraphs == "" ? "" : $"<p:txBody><a:bodyPr/><a:lstStyle/>{paragraphs}</p:txBody>") + "</p:sp>";
        }

        /// <summary>A p:pic showing the image of relationship rId.</summary>
        public static string Pic(int id, string rId, long cx = 1828800, long cy = 1828800, string nvPr = "<p:nvPr/>")
        {
            return $"<p:pic><p:nvPicPr><p:cNvPr id=\"{id}\" name=\"p{id}\"/><p:cNvPicPr/>{nvPr}</p:nvPicPr><p:blipFill><a:blip r:embed=\"{rId}\"/><a:stretch><a:fillRect/></a:stretch></p:blipFill>"
                + $"<p:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"{cx}\" cy=\"{cy}\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></p:spPr></p:pic>";
        }

        /// <summary>A new slide after the others, on the first slide's layout.</summary>
        public static SlidePart AddSlide(this PresentationDocument document)
        {
            var presentation = document.PresentationPart;
            var slide = presentation.AddNewPart<SlidePart>();
            // A slide needs a layout relationship; this one shares the first slide's.
            slide.AddPart(document.Slide(0).SlideLayoutPart);
            var ids = presentation.Presentation.SlideIdList;
            // Slide ids must be unique, so the new one is the largest plus one: 256 and 257 give
            // 258.
            ids.Append(new DocumentFormat.OpenXml.Presentation.SlideId { Id = ids.Elements<DocumentFormat.OpenXml.Presentation.SlideId>().Max(x => x.Id.Value) + 1, RelationshipId = presentation.GetIdOfPart(slide) });
            return slide;
        }

        /// <summary>A PNG of the size given, made here.</summary>
        public static string Png(int width, int height)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            using (var bitmap = new System.Drawing.Bitmap(width, height))
            {
                bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            }
            return file;
        }

        public static string AddImage(this SlidePart slide, string file)
        {
            // Any extension but .emf is stored as a PNG part. The returned relationship id goes in
            // a blip's r:embed.
            var image = slide.AddImagePart(Path.GetExtension(file) == ".emf" ? ImagePartType.Emf : ImagePartType.Png);
            using (var stream = File.OpenRead(file))
            {
                image.FeedData(stream);
            }
            return slide.GetIdOfPart(image);
        }
    }
}

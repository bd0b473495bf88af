// Stand-in for NetOffice.PowerPointApi (NetOffice and PowerPoint are not to be had here): an opened deck,
// held in memory so that no file stays open, with its slides as PowerPoint lists them. A slide exports as
// a blank PNG: no renderer is rebuilt here.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using P = DocumentFormat.OpenXml.Presentation;

namespace NetOffice.PowerPointApi
{
    public class Presentation
    {
        private readonly MemoryStream package = new MemoryStream();
        private PresentationDocument document;

        internal Presentation(byte[] content)
        {
            package.Write(content, 0, content.Length);
            package.Position = 0;
            document = PresentationDocument.Open(package, true);
            if (document.PresentationPart == null)
            {
                throw new FileFormatException("Not a presentation"); // Mono opens any stream as a new, empty package
            }
        }

        public string Password { get; set; }

        public Slides Slides => new Slides(document.PresentationPart);

        /// <summary>Writes the deck as it stands now, as a .pptx.</summary>
        public void SaveAs(string fileName, int fileFormat, int embedTrueTypeFonts)
        {
            document.Clone(fileName).Dispose();
        }

        public void Close()
        {
            document?.Dispose();
            document = null;
        }
    }

    public class Slides
    {
        private readonly PresentationPart presentationPart;

        internal Slides(PresentationPart presentationPart)
        {
            this.presentationPart = presentationPart;
        }

        private P.SlideId[] Ids => presentationPart.Presentation.SlideIdList?.Elements<P.SlideId>().ToArray() ?? new P.SlideId[0];

        public int Count => Ids.Length;

        /// <summary>1-based, as in PowerPoint.</summary>
        public Slide this[int index] => new Slide(presentationPart, Ids[index - 1]);
    }

    public class Slide
    {
        private readonly P.SlideId id;

        internal Slide(PresentationPart presentationPart, P.SlideId id)
        {
            this.id = id;
            Part = (SlidePart)presentationPart.GetPartById(id.RelationshipId);
            var size = presentationPart.Presentation.SlideSize;
            Master = new Master { Width = size.Cx / 12700f, Height = size.Cy / 12700f };
        }

        internal SlidePart Part { get; }

        public int SlideID => (int)id.Id.Value;

        public Master Master { get; }

        public Shapes Shapes => new Shapes(this);

        public void Export(string fileName, string filterName, float scaleWidth, float scaleHeight)
        {
            using (var bitmap = new Bitmap((int)scaleWidth, (int)scaleHeight))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.White);
                }
                bitmap.Save(fileName, ImageFormat.Png);
            }
        }
    }

    /// <summary>The slide master: its size is the slide size, in points.</summary>
    public class Master
    {
        public float Width { get; internal set; }

        public float Height { get; internal set; }
    }
}

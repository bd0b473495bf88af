// Stand-in for NetOffice.PowerPointApi (NetOffice and PowerPoint are not to be had here): a slide's shapes,
// the top-level items of its shape tree. A shape exports as a PNG of its share of the slide, holding its
// own picture where it has one, else blank: no renderer is rebuilt here.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using NetOffice.PowerPointApi.Enums;
using A = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;

namespace NetOffice.PowerPointApi
{
    public class Shapes
    {
        private readonly Slide slide;
        private readonly List<OpenXmlElement> items;

        internal Shapes(Slide slide)
        {
            this.slide = slide;
            items = slide.Part.Slide.CommonSlideData.ShapeTree.ChildElements
                .SelectMany(x => x is AlternateContent ? x.GetFirstChild<AlternateContentChoice>()?.ChildElements ?? Enumerable.Empty<OpenXmlElement>() : new[] { x })
                .Where(x => x is P.Shape || x is P.Picture || x is P.GroupShape || x is P.ConnectionShape || x is P.GraphicFrame)
                .ToList();
        }

        public int Count => items.Count;

        /// <summary>1-based, as in PowerPoint.</summary>
        public Shape this[int index] => new Shape(slide, items[index - 1]);
    }

    public class Shape
    {
        private readonly Slide slide;
        private readonly OpenXmlElement element;
        private readonly OpenXmlElement xfrm;

        internal Shape(Slide slide, OpenXmlElement element)
        {
            this.slide = slide;
            this.element = element;
            // p:xfrm of a graphic frame, else the a:xfrm in its spPr or grpSpPr
            xfrm = element.ChildElements.Concat(element.ChildElements.SelectMany(x => x.ChildElements)).FirstOrDefault(x => x.LocalName == "xfrm");
        }

        public int Id => (int)element.Descendants<P.NonVisualDrawingProperties>().First().Id.Value;

        public float Left => (xfrm?.GetFirstChild<A.Offset>()?.X ?? 0) / 12700f;

        public float Top => (xfrm?.GetFirstChild<A.Offset>()?.Y ?? 0) / 12700f;

        public float Width => (xfrm?.GetFirstChild<A.Extents>()?.Cx ?? 0) / 12700f;

        public float Height => (xfrm?.GetFirstChild<A.Extents>()?.Cy ?? 0) / 12700f;

        /// <summary>In degrees.</summary>
        public float Rotation
        {
            set
            {
                if (xfrm is A.Transform2D transform) transform.Rotation = (int)(value * 60000);
                if (xfrm is A.TransformGroup group) group.Rotation = (int)(value * 60000);
            }
        }

        public void Delete()
        {
            (element.Parent is AlternateContentChoice ? element.Parent.Parent : element).Remove();
        }

        /// <summary>scaleWidth x scaleHeight is the size of the whole slide: the PNG holds the shape's share of it.</summary>
        public void Export(string fileName, PpShapeFormat filter, float scaleWidth, float scaleHeight, PpExportMode exportMode)
        {
            int width = Math.Max(1, (int)Math.Round(Width * scaleWidth / slide.Master.Width));
            int height = Math.Max(1, (int)Math.Round(Height * scaleHeight / slide.Master.Height));
            using (var bitmap = new Bitmap(width, height))
            {
                var blip = element is P.GroupShape ? null : element.Descendants<A.Blip>().FirstOrDefault(x => x.Embed != null);
                if (blip != null && slide.Part.GetPartById(blip.Embed) is ImagePart imagePart)
                {
                    using (var stream = imagePart.GetStream())
                    using (var image = Image.FromStream(stream))
                    using (var graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.DrawImage(image, 0, 0, width, height);
                    }
                }
                bitmap.Save(fileName, ImageFormat.Png);
            }
        }
    }
}

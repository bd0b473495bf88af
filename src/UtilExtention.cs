/*
 * Turns PowerPoint Open XML elements into JSON-ready values for an import step. Bind overloads
 * layer run, paragraph and body properties onto cloned defaults, and Get overloads read them out
 * as JObjects. DrawingML colors (HSL, preset, hex, percentage, scheme and system) are resolved to
 * System.Drawing colors, with scheme colors going through the theme and then lumMod and tint. EMU
 * sizes and positions are converted to pixels and scaled by the zoom factors and offset held in
 * the ExternInfo singleton. Hyperlinks become action objects using slide lists cached in static
 * fields on first use. Media parts and external files are written or referenced in a target
 * directory, some under MD5-of-content names.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Presentation;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using HslColor = DocumentFormat.OpenXml.Drawing.HslColor;
using ColorType = DocumentFormat.OpenXml.Drawing.ColorType;

namespace ImportPptx
{
    /// <summary>
    /// Static holder for all helpers; its only state is the three slide caches further down, shared
    /// by every caller in the process.
    /// </summary>
    public static class UtilExtention
    {
        /// <summary>
        /// Compares the serialized JSON text, so property order matters: {"a":1,"b":2} and
        /// {"b":2,"a":1} compare unequal even though they hold the same data.
        /// </summary>
        public static bool eq(this JObject o, JObject d)
        {
            string so = JsonConvert.SerializeObject(o);
            string ss = JsonConvert.SerializeObject(d);
            return so == ss;
        }

        /// <summary>
        /// Builds the style JSON of a Run or Field. The default run properties are deep-cloned so
        /// the caller's defaults stay untouched, and the element's own properties are overlaid by
        /// Bind, so only the attributes and children it actually sets win. The merged result is
        /// read out by the TextCharacterPropertiesType Get with the theme. Element types other than
        /// exactly Run or Field give an empty JObject.
        /// </summary>
        public static JObject Get(this OpenXmlElement runField, ThemePart theme, TextCharacterPropertiesType defaultRunProPerties)
        {
            JObject val = new JObject();
            var properties = (TextCharacterPropertiesType)defaultRunProPerties.CloneNode(true);
            if (runField.GetType() == typeof(Run))
            {
                var run = (Run)runField;
                // Bind ignores a null RunProperties, so a run without its own properties reports
                // the defaults.
                properties.Bind(run.RunProperties);
                val.appendAdd(properties.Get(theme));
            }
            if (runField.GetType() == typeof(Field))
            {
                var field = (Field)runField;
                // With no clone to overlay, the field's own properties are read directly, without
                // defaults.
                if (properties.IsNull())
                {
                    properties = field.RunProperties;
                }
                else
                {
                    // Field properties overlay the clone the same way as a run's do.
                    properties.Bind(field.RunProperties);
                }
                val.appendAdd(properties.Get(theme));
            }
            return val;
        }

        /// <summary>
        /// Returns the content of the Text child of a Run or Field; a missing Text child or any
        /// other element type gives an empty string.
        /// </summary>
        public static string GetText(this OpenXmlElement runField)
        {
            string text = string.Empty;
            if (runField.GetType() == typeof(Run))
            {
                var run = (Run)runField;
                if (run.Text.IsNotNull())
                {
                    text = run.Text.Text;
                }
            }
            if (runField.GetType() == typeof(Field))
            {
                var field = (Field)runField;
                if (field.Text.IsNotNull())
                {
                    text = field.Text.Text;
                }
            }
            return text;
        }

        /// <summary>
        /// Overlays a list style onto the caller's defaults in place: first the default-level
        /// paragraph properties, then level 1, so a value set at level 1 wins over the same value
        /// at the default level. Run defaults come from the first DefaultRunProperties child of
        /// each of those two levels, in the same order. Nothing is returned; both arguments are
        /// mutated.
        /// </summary>
        public static void applyStyle(this ListStyle style, DefaultParagraphProperties defaultProperties, DefaultRunProperties defaultRunProPerties)
        {
            if (style.DefaultParagraphProperties.IsNotNull())
            {
                defaultProperties.Bind(style.DefaultParagraphProperties);
                var runProperties = style.DefaultParagraphProperties.GetFirstChild<DefaultRunProperties>();
                if (runProperties.IsNotNull())
                {
                    defaultRunProPerties.Bind(runProperties);
                }
            }
            if (style.Level1ParagraphProperties.IsNotNull())
            {
                defaultProperties.Bind(style.Level1ParagraphProperties);
                var runProperties = style.Level1ParagraphProperties.GetFirstChild<DefaultRunProperties>();
                if (runProperties.IsNotNull())
                {
                    defaultRunProPerties.Bind(runProperties);
                }
            }
        }

        /// <summary>
        /// Same overlay as the ListStyle overload, for TextListStyleType, with the same
        /// default-then-level-1 order.
        /// </summary>
        public static void applyStyle(this TextListStyleType style, DefaultParagraphProperties defaultProperties, DefaultRunProperties defaultRunProPerties)
        {
            if (style.DefaultParagraphProperties.IsNotNull())
            {
                defaultProperties.Bind(style.DefaultParagraphProperties);
                var runProperties = style.DefaultParagraphProperties.GetFirstChild<DefaultRunProperties>();
                if (runProperties.IsNotNull())
                {
                    defaultRunProPerties.Bind(runProperties);
                }
            }
            if (style.Level1ParagraphProperties.IsNotNull())
            {
                defaultProperties.Bind(style.Level1ParagraphProperties);
                var runProperties = style.Level1ParagraphProperties.GetFirstChild<DefaultRunProperties>();
                if (runProperties.IsNotNull())
                {
                    defaultRunProPerties.Bind(runProperties);
                }
            }
        }

        /// <summary>
        /// Being an extension on object, this can be called on a null reference without throwing;
        /// value types are boxed and therefore never null.
        /// </summary>
        public static bool IsNull(this object obj)
        {
            return obj == null;
        }

        /// <summary>
        /// True when the geometry is null or its adjust value list has no children; a non-null
        /// geometry must carry an AdjustValueList for the count to be read.
        /// </summary>
        public static bool IsEmpty(this PresetGeometry geometry)
        {
            bool empty = true;
            if (geometry.IsNotNull())
            {
                empty = geometry.AdjustValueList.ChildElements.Count() == 0;
            }
            return empty;
        }

        /// <summary>
        /// Overlays other onto character in place and returns character. Only the attributes
        /// present on other (bold, size, italic, spacing, strike, underline) are copied, so unset
        /// ones keep their earlier value. For the first Latin font, East Asian font and solid fill,
        /// any existing one on character is removed and a deep clone of other's is appended, which
        /// places it at the end of the child list. A null on either side returns character
        /// unchanged.
        /// </summary>
        public static TextCharacterPropertiesType Bind(this TextCharacterPropertiesType character, TextCharacterPropertiesType other)
        {
            if (character.IsNotNull() && other.IsNotNull())
            {
                if (other.Bold.IsNotNull())
                {
                    character.Bold = other.Bold;
                }
                if (other.FontSize.IsNotNull())
                {
                    character.FontSize = other.FontSize;
                }
                if (other.Italic.IsNotNull())
                {
                    character.Italic = other.Italic;
                }
                if (other.Spacing.IsNotNull())
                {
                    character.Spacing = other.Spacing;
                }
                if (other.Strike.IsNotNull())
                {
                    character.Strike = other.Strike;
                }
                if (other.Underline.IsNotNull())
                {
                    character.Underline = other.Underline;
                }
                // The fill is looked up here but applied last, after both fonts.
                var otherFill = other.GetFirstChild<SolidFill>();
                var otherLatin = other.Descendants<LatinFont>().FirstOrDefault();
                if (otherLatin.IsNotNull())
                {
                    var latin = character.Descendants<LatinFont>().FirstOrDefault();
                    if (latin.IsNotNull())
                    {
                        character.RemoveChild(latin);
                    }
                    // A clone is appended because the SDK refuses to append a node that already
                    // has a parent.
                    character.AppendChild(otherLatin.CloneNode(true));
                }
                var otherEa = other.Descendants<EastAsianFont>().FirstOrDefault();
                if (otherEa.IsNotNull())
                {
                    var ea = character.Descendants<EastAsianFont>().FirstOrDefault();
                    if (ea.IsNotNull())
                    {
                        character.RemoveChild(ea);
                    }
                    character.AppendChild(otherEa.CloneNode(true));
                }
                if (otherFill.IsNotNull())
                {
                    var fill = character.GetFirstChild<SolidFill>();
                    if (fill.IsNotNull())
                    {
                        character.RemoveChild(fill);
                    }
                    var newFill = (SolidFill)otherFill.CloneNode(true);
                    character.AppendChild(newFill);
                }
            }
            return character;
        }

        /// <summary>
        /// Copies onto bodyproperties, in place, only the anchor, anchor-center and four inset
        /// attributes that are set on other; every other body attribute and child stays as it was.
        /// Returns bodyproperties; a null on either side changes nothing.
        /// </summary>
        public static BodyProperties Bind(this BodyProperties bodyproperties, BodyProperties other)
        {
            if (bodyproperties.IsNotNull() && other.IsNotNull())
            {
                if (other.Anchor.IsNotNull())
                {
                    bodyproperties.Anchor = other.Anchor;
                }
                if (other.AnchorCenter.IsNotNull())
                {
                    bodyproperties.AnchorCenter = other.AnchorCenter;
                }
                if (other.TopInset.IsNotNull())
                {
                    bodyproperties.TopInset = other.TopInset;
                }
                if (other.LeftInset.IsNotNull())
                {
                    bodyproperties.LeftInset = other.LeftInset;
                }
                if (other.RightInset.IsNotNull())
                {
                    bodyproperties.RightInset = other.RightInset;
                }
                if (other.BottomInset.IsNotNull())
                {
                    bodyproperties.BottomInset = other.BottomInset;
                }
            }
            return bodyproperties;
        }

        /// <summary>
        /// Overlays the paragraph attributes that other sets, deep-cloning the line and space child
        /// elements so other's tree is not shared. Bullets are matched by SDK class name ending in
        /// "Bullet" (CharacterBullet, AutoNumberedBullet, PictureBullet, NoBullet), so a bullet of
        /// one kind replaces a bullet of another kind. Bullet color, font and size elements do not
        /// match that suffix and are not copied.
        /// </summary>
        public static TextParagraphPropertiesType Bind(this TextParagraphPropertiesType text, TextParagraphPropertiesType other)
        {
            if (text.IsNotNull() && other.IsNotNull())
            {
                if (other.Alignment.IsNotNull())
                {
                    text.Alignment = other.Alignment;
                }
                if (other.Height.IsNotNull())
                {
                    text.Height = other.Height;
                }
                if (other.LeftMargin.IsNotNull())
                {
                    text.LeftMargin = other.LeftMargin;
                }
                if (other.Level.IsNotNull())
                {
                    text.Level = other.Level;
                }
                if (other.LineSpacing.IsNotNull())
                {
                    text.LineSpacing = (LineSpacing)other.LineSpacing.CloneNode(true);
                }
                if (other.RightMargin.IsNotNull())
                {
                    text.RightMargin = other.RightMargin;
                }
                if (other.SpaceAfter.IsNotNull())
                {
                    text.SpaceAfter = (SpaceAfter)other.SpaceAfter.CloneNode(true);
                }
                if (other.SpaceBefore.IsNotNull())
                {
                    text.SpaceBefore = (SpaceBefore)other.SpaceBefore.CloneNode(true);
                }
                var otherBullet = other.ChildElements.Where(x => x.GetType().Name.EndsWith("Bullet")).FirstOrDefault();
                if (otherBullet.IsNotNull())
                {
                    var bullet = text.ChildElements.Where(x => x.GetType().Name.EndsWith("Bullet")).FirstOrDefault();
                    if (bullet.IsNotNull())
                    {
                        text.RemoveChild(bullet);
                    }
                    text.AppendChild(otherBullet.CloneNode(true));
                }
            }
            return text;
        }

        /// <summary>
        /// Maps slide part URI to the slide's Id from the presentation's slide list; built on first
        /// use and reused for the rest of the process.
        /// </summary>
        private static Dictionary<string, string> g_slideUrlSlideIdDict = null;
        /// <summary>
        /// Slide part URIs in presentation order; the index in this list is the slide's position,
        /// used for relative jumps.
        /// </summary>
        private static List<string> g_slideUrlList = null;
        /// <summary>
        /// Last resolved position of the current slide: -1 until a slide is found, and kept when a
        /// later call passes no slide.
        /// </summary>
        private static int g_curSlideIndex = -1;

        /// <summary>
        /// Builds the URI-to-Id map from the first document passed; later calls return the cached
        /// map whatever document they pass. A null document on the first call caches an empty map.
        /// </summary>
        private static Dictionary<string, string> GetSlideUrlSlideIdDict(PresentationDocument openXmlDoc)
        {
            if (g_slideUrlSlideIdDict == null)
            {
                g_slideUrlSlideIdDict = new Dictionary<string, string>();
                if (openXmlDoc != null)
                {
                    foreach (var item in openXmlDoc.PresentationPart.Presentation.SlideIdList)
                    {
                        var si = (DocumentFormat.OpenXml.Presentation.SlideId)item;
                        // The slide Id's relationship Id names the slide part within the
                        // presentation part; that part's URI is the key shared by both caches and
                        // by the hyperlink code.
                        var slidePart = (SlidePart)openXmlDoc.PresentationPart.GetPartById(si.RelationshipId);
                        var suri = slidePart.Uri.ToString();
                        g_slideUrlSlideIdDict.Add(suri, si.Id);
                    }
                }
            }
            return g_slideUrlSlideIdDict;
        }

        /// <summary>
        /// Same first-call caching as the map, in slide list order, so index 0 is the first slide
        /// of the show.
        /// </summary>
        private static List<string> GetSlideUrlList(PresentationDocument openXmlDoc)
        {
            if (g_slideUrlList == null)
            {
                g_slideUrlList = new List<string>();
                if (openXmlDoc != null)
                {
                    foreach (var item in openXmlDoc.PresentationPart.Presentation.SlideIdList)
                    {
                        var si = (DocumentFormat.OpenXml.Presentation.SlideId)item;
                        var slidePart = (SlidePart)openXmlDoc.PresentationPart.GetPartById(si.RelationshipId);
                        var suri = slidePart.Uri.ToString();
                        g_slideUrlList.Add(suri);
                    }
                }
            }
            return g_slideUrlList;
        }

        /// <summary>
        /// Finds the slide's position by URI; IndexOf yields -1 when the URI is not in the cached
        /// list. With a null slide, the previously stored position is returned.
        /// </summary>
        private static int GetCurSlideIndex(PresentationDocument openXmlDoc, SlidePart curSlide)
        {
            if (curSlide != null)
            {
                g_curSlideIndex = GetSlideUrlList(openXmlDoc).IndexOf(curSlide.Uri.ToString());
            }
            return g_curSlideIndex;
        }

        /// <summary>
        /// Resolves a relative jump keyword to a slide Id. previous and next clamp at the ends:
        /// with five slides, index 0 gives 0 for previous, index 4 gives 4 for next, and index 2
        /// gives 1 and 3. first and last give 0 and Count-1, or -1 for an empty list. An unknown
        /// keyword or an out-of-range index falls back to the current slide's URI.
        /// </summary>
        private static string GetTargetSlideId(PresentationDocument openXmlDoc, SlidePart curSlide, string targetSlide)
        {
            var slideUrlList = GetSlideUrlList(openXmlDoc);
            var slideUrlSlideIdDict = GetSlideUrlSlideIdDict(openXmlDoc);
            var curSlideIndex = GetCurSlideIndex(openXmlDoc, curSlide);

            int targetSlideIndex = -1;
            if ("previousslide".Equals(targetSlide))
            {
                // When the current index is -1, this gives -2, which the range check below turns
                // into the current-slide fallback.
                targetSlideIndex = (curSlideIndex == 0 ? curSlideIndex : (curSlideIndex - 1));
            }
            else if ("nextslide".Equals(targetSlide))
            {
                // Compared against the cached list length; with one slide, next from index 0 stays
                // 0.
                targetSlideIndex = (curSlideIndex == (slideUrlList.Count - 1) ? curSlideIndex : (curSlideIndex + 1));
            }
            else if ("firstslide".Equals(targetSlide))
            {
                targetSlideIndex = slideUrlList.Count > 0 ? 0 : -1;
            }
            else if ("lastslide".Equals(targetSlide))
            {
                targetSlideIndex = slideUrlList.Count > 0 ? (slideUrlList.Count - 1) : -1;
            }

            // Index validity is checked once here rather than in each branch.
            var target_url =
                (targetSlideIndex >= 0 && targetSlideIndex < slideUrlList.Count) ?
                    slideUrlList[targetSlideIndex] :
                    (curSlide != null ? curSlide.Uri.ToString() : "");

            // The dictionary indexer throws KeyNotFoundException when the chosen URI, such as the
            // empty fallback, is not a key.
            return slideUrlSlideIdDict[target_url];
        }

        /// <summary>
        /// Converts a hyperlink to {InteractiveType, InteractiveValue}. With an action: a jump by
        /// relationship gives ACTION_GOTOSLIDE with the target slide's Id, a show jump gives
        /// ACTION_GOTOSLIDE with a relative target, and a file link gives ACTION_OPENFILE with a
        /// local path. Without an action, an external, absolute, non-file relationship gives
        /// ACTION_OPENWEB with the absolute URI. Anything else returns an empty JObject.
        /// </summary>
        public static JObject Get(this HyperlinkType hyperlink, SlidePart slide, PresentationDocument openXmlDoc)
        {
            JObject jo = new JObject();

            if (hyperlink != null && hyperlink.Action != null && hyperlink.Action.Value != null)
            {
                // The relationship Id points from this slide to the target slide part, whose URI
                // is mapped to the slide Id through the cached map.
                if (hyperlink.Action.Value == "ppaction://hlinksldjump")
                {
                    var slideUrlSlideIdDict = GetSlideUrlSlideIdDict(openXmlDoc);
                    var sp = (SlidePart)slide.GetPartById(hyperlink.Id);
                    // A target slide missing from the cached map makes this lookup throw
                    // KeyNotFoundException.
                    var sid = slideUrlSlideIdDict[sp.Uri.ToString()];

                    jo["InteractiveType"] = "ACTION_GOTOSLIDE";
                    jo["InteractiveValue"] = sid;
                }
                // The suffix after jump= selects the relative target; any suffix other than the
                // four handled leaves the value as an empty string.
                if (hyperlink.Action.Value.StartsWith("ppaction://hlinkshowjump?jump="))
                {
                    var target_sid = "";
                    if (hyperlink.Action.Value.EndsWith("previousslide"))
                    {
                        target_sid = GetTargetSlideId(openXmlDoc, slide, "previousslide");
                    }
                    else if (hyperlink.Action.Value.EndsWith("nextslide"))
                    {
                        target_sid = GetTargetSlideId(openXmlDoc, slide, "nextslide");
                    }
                    else if (hyperlink.Action.Value.EndsWith("firstslide"))
                    {
                        target_sid = GetTargetSlideId(openXmlDoc, slide, "firstslide");
                    }
                    else if (hyperlink.Action.Value.EndsWith("lastslide"))
                    {
                        target_sid = GetTargetSlideId(openXmlDoc, slide, "lastslide");
                    }

                    jo["InteractiveType"] = "ACTION_GOTOSLIDE";
                    jo["InteractiveValue"] = target_sid;
                }

                // StringValue converts to string for this comparison.
                if ((string)(hyperlink.Action) == "ppaction://hlinkfile")
                {
                    jo["InteractiveType"] = "ACTION_OPENFILE";

                    HyperlinkRelationship er = (HyperlinkRelationship)slide.GetReferenceRelationship(hyperlink.Id);
                    string href = string.Empty;
                    // Absolute file URIs are used as their local path. Other URIs are taken as
                    // relative to the directory of ExternInfo's externFile, with forward slashes
                    // turned into backslashes: media/a.mp4 with an externFile of C:\x\deck.pptx
                    // gives C:\x\media\a.mp4.
                    if (er.Uri.IsAbsoluteUri && er.Uri.IsFile)
                    {
                        href = er.Uri.LocalPath;
                    }
                    else
                    {
                        href = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(ExternInfo.CreateInstance().externFile), er.Uri.OriginalString.Replace("/", "\\"));
                    }
                    jo["InteractiveValue"] = href;
                }
            }
            else
            {
                // Only the relationship Id is consulted; internal relationships and file URIs
                // produce no entry.
                if (hyperlink != null && hyperlink.Id != null)
                {
                    HyperlinkRelationship href = (HyperlinkRelationship)slide.GetReferenceRelationship(hyperlink.Id);
                    if (href != null)
                    {
                        // IsFile is tested only after IsAbsoluteUri, since it throws on relative
                        // URIs.
                        if (href.IsExternal && href.Uri.IsAbsoluteUri && !href.Uri.IsFile)
                        {

                            jo["InteractiveType"] = "ACTION_OPENWEB";
                            jo["InteractiveValue"] = href.Uri.AbsoluteUri;
                        }
                    }
                }
            }
            return jo;
        }

        /// <summary>
        /// External relationships go through Uri.CopyFileTo. Internal ones are handled as data part
        /// relationships, whose part stream is saved into desDir under its own file name, or under
        /// name plus the original extension. Returns an empty resourceInfo when nothing was
        /// produced.
        /// </summary>
        public static resourceInfo CopyTo(this ReferenceRelationship ship, string desDir, string name = "")
        {
            resourceInfo ri = new resourceInfo();
            if (ship.IsExternal)
            {
                ri = ship.Uri.CopyFileTo(desDir);
            }
            else
            {
               ri= ((DataPartReferenceRelationship)ship).DataPart.CopyStreamTo(desDir,name);
            }
            return ri;
        }

        public static bool IsNotNull(this object obj)
        {
            return obj != null;
        }

        /// <summary>
        /// True only when all four insets are set explicitly; the anchor is not considered.
        /// </summary>
        public static bool IsOk(this BodyProperties properties)
        {
            return properties.LeftInset.IsNotNull() && properties.RightInset.IsNotNull() && properties.TopInset.IsNotNull() && properties.BottomInset.IsNotNull();
        }

        /// <summary>
        /// Returns the four text insets in zoomed pixels. Insets are EMUs: dividing by 360000 (EMUs
        /// per centimetre) and multiplying by 37.795277 (pixels per centimetre at 96 per inch)
        /// gives pixels. An absent inset and an explicit 0 both read as 0, and both fall back to
        /// 90000 for left and right or 46800 for top and bottom. Worked: 90000 / 360000 * 37.795277
        /// ≈ 9.449 px, and 46800 gives ≈ 4.913 px before zoom.
        /// </summary>
        public static JObject Get(this BodyProperties properties)
        {
            JObject val=new JObject();
            float d = 360000;
            float s = 37.795277f;
            float leftInset = 90000;
            float rightInset = 90000;
            float topInset = 46800;
            float bottomInset = 46800;
            if (properties.IsNotNull())
            {
                leftInset = properties.LeftInset.Get() == 0 ? 90000 : properties.LeftInset.Get();
                rightInset = properties.RightInset.Get() == 0 ? 90000 : properties.RightInset.Get();
                topInset = properties.TopInset.Get() == 0 ? 46800 : properties.TopInset.Get();
                bottomInset = properties.BottomInset.Get() == 0 ? 46800 : properties.BottomInset.Get();
            }
            leftInset = (leftInset / d) * s;
            rightInset = (rightInset / d) * s;
            topInset = (topInset / d) * s;
            bottomInset = (bottomInset / d) * s;

            // Uniform zoom uses the smaller of the X and Y factors, so insets scale like font
            // sizes rather than like widths.
            leftInset = leftInset.Zoom();
            rightInset = rightInset.Zoom();
            topInset = topInset.Zoom();
            bottomInset = bottomInset.Zoom();

            val["left"] = leftInset;
            val["right"] = rightInset;
            val["top"] = topInset;
            val["bottom"] = bottomInset;
            return val;
        }

        /// <summary>
        /// Walks up the parent chain to the nearest ancestor whose type is exactly Slide and
        /// returns its SlidePart. A detached element, or one under a layout or master root, runs
        /// out of parents and yields null.
        /// </summary>
        public static SlidePart GetSlidePart(this OpenXmlCompositeElement shape)
        {
            if (shape == null)
            {
                return null;
            }
            SlidePart sp = null;
            DocumentFormat.OpenXml.OpenXmlElement ele = shape.Parent;
            while (ele != null && typeof(Slide) != ele.GetType())
            {
                ele = ele.Parent;
            }
            if (ele != null)
            {
                var sele = (Slide)ele;
                if (sele != null)
                {
                    sp = sele.SlidePart;
                }
            }
            return sp;
        }

        /// <summary>
        /// Formats spacing as "precent:&lt;n&gt;" or "point:&lt;n&gt;"; when both children are
        /// present, the point form wins because it is assigned last. The percent value is zoomed as
        /// a number, while the points value is first converted by GetPix and then zoomed. Null
        /// spacing gives an empty string.
        /// </summary>
        public static string Get(this TextSpacingType space)
        {
            string val=string.Empty;
            if (space.IsNotNull())
            {
                if (space.SpacingPercent.IsNotNull())
                {
                    val = string.Format("precent:{0}", space.SpacingPercent.Val.Get().Zoom());
                }
                if (space.SpacingPoints.IsNotNull())
                {
                    val = string.Format("point:{0}",space.SpacingPoints.Val.GetPix().Zoom());
                }
            }
            return val;
        }

        /// <summary>
        /// Strips double quotes and turns forward slashes into backslashes: "C:/a/b.pptx" in quotes
        /// becomes C:\a\b.pptx.
        /// </summary>
        public static string GetPptFile(this string file)
        {
            return file.Replace("\"", "").Replace("/", "\\");
        }

        /// <summary>
        /// Converts EMUs to pixels at 12700 EMUs per point, then 1.3333334 pixels per point
        /// (96/72). 914400 EMUs gives 72 pt, about 96 px. A null value reads as 0.
        /// </summary>
        public static float GetPix(this Int64Value value)
        {
            return value.Get() / 12700f * 1.3333334f;
        }
        /// <summary>
        /// Same conversion for 32-bit values.
        /// </summary>
        public static float GetPix(this Int32Value value)
        {
            return value.Get() / 12700f * 1.3333334f;
        }
        /// <summary>
        /// Scales by the smaller of the global X and Y zoom factors, keeping proportions for values
        /// with no axis, such as font sizes.
        /// </summary>
        public static float Zoom(this int value)
        {
            float r = Math.Min(ExternInfo.CreateInstance().zoomInOut.X(), ExternInfo.CreateInstance().zoomInOut.Y());
            return value * r;
        }
        public static float Zoom(this float value)
        {
            float r = Math.Min(ExternInfo.CreateInstance().zoomInOut.X(), ExternInfo.CreateInstance().zoomInOut.Y());
            return value * r;
        }

        /// <summary>
        /// Horizontal-only scale, for widths and x positions.
        /// </summary>
        public static float ZoomX(this float value)
        {
            float r = ExternInfo.CreateInstance().zoomInOut.X();
            return value * r;
        }

        /// <summary>
        /// Vertical-only scale, for heights and y positions.
        /// </summary>
        public static float ZoomY(this float value)
        {
            float r = ExternInfo.CreateInstance().zoomInOut.Y();
            return value * r;
        }

        /// <summary>
        /// Reads Width as the X component; used on the zoom factor pair.
        /// </summary>
        public static float X(this SizeF value)
        {
            return value.Width;
        }
        public static float Y(this SizeF value)
        {
            return value.Height;
        }

        /// <summary>
        /// Scales width by the X factor and height by the Y factor, so the aspect ratio follows the
        /// target rather than the slide.
        /// </summary>
        public static SizeF Zoom(this SizeF siz)
        {
            SizeF sr = siz;
            if (siz.IsNotNull())
            {
                sr = new SizeF(siz.Width.ZoomX(), siz.Height.ZoomY());
            }
            return sr;
        }
        /// <summary>
        /// Scales each coordinate by its axis factor, then adds ExternInfo's zoomOffset: x 100 with
        /// factor 2 and offset 10 gives 210. The offset is added after scaling, so it is in output
        /// pixels.
        /// </summary>
        public static PointF Zoom(this PointF pos)
        {
            PointF sr = pos;
            if (pos.IsNotNull())
            {
                var xOffset = ExternInfo.CreateInstance().zoomOffset.Width;
                var yOffset = ExternInfo.CreateInstance().zoomOffset.Height;
                sr = new PointF(pos.X.ZoomX()+xOffset, pos.Y.ZoomY()+yOffset);
            }
            return sr;
        }

        /// <summary>
        /// Copies a file into desDir under the MD5 of its content plus its lowercase extension, so
        /// identical content is stored once. Returns only the new file name, not the full path.
        /// </summary>
        public static string renameMd5(this string filename, string desDir)
        {
            string newFilename = filename.GetMd5FileName();
            string desfile = newFilename.GetOutterFile(desDir);
            // An existing file with the same hash name is left as it is.
            if (!File.Exists(desfile))
            {
                File.Copy(filename, desfile);
            }
            return newFilename;
        }

        /// <summary>
        /// Merges srcObj into desObj in place, with src keys replacing existing ones, and returns
        /// desObj. If either side is null, a new empty JObject is returned and desObj is left
        /// unchanged, so callers should use the return value.
        /// </summary>
        public static JObject appendAdd(this JObject desObj, JObject srcObj)
        {
            if (desObj == null || srcObj == null)
            {
                return new JObject();
            }
            var obj = desObj;
            if (obj != null && srcObj != null)
            {
                foreach (var d in srcObj)
                {
                    if (obj.ContainsKey(d.Key))
                    {
                        obj.Remove(d.Key);
                    }
                    obj[d.Key] = d.Value;
                }
            }
            return obj;
        }

        /// <summary>
        /// Creates the directory after making sure, recursively, that its parent exists; every path
        /// that completes returns true.
        /// </summary>
        public static bool MakePath(this string dir)
        {
            if (!Directory.Exists(dir))
            {
                // GetDirectoryName gives the parent; the recursion stops at the first ancestor
                // that already exists.
                if (System.IO.Path.GetDirectoryName(dir).MakePath())
                {
                    Directory.CreateDirectory(dir);
                }
            }
            else {
                return true;
            }
            return true;
        }

        /// <summary>
        /// Parses "width,height" from the first and last comma-separated parts: "800,600" gives
        /// 800×600, and a single value "5" gives 5×5. Convert.ToSingle follows the current
        /// culture's number format.
        /// </summary>
        public static SizeF GetSize(this string str)
        {
            var sizeParts = str.Split(',');
            return new SizeF(Convert.ToSingle( sizeParts.First()), Convert.ToSingle( sizeParts.Last()));
        }


        /// <summary>
        /// Reads merged run properties into JSON: latinFamily and eastAsianFamily with theme
        /// placeholders resolved, bold and italic (false when unset), and spacing (0 when unset).
        /// underline and strike are true for any value other than none. fontsize appears only when
        /// non-zero, and color only when a solid fill is present.
        /// </summary>
        public static JObject Get(this TextCharacterPropertiesType properties,ThemePart theme=null)
        {
            JObject val=new JObject();
            string latinFamily = "";
            string eaFamily = "";
            LatinFont latinFont = properties.Descendants<LatinFont>().FirstOrDefault();
            if (latinFont.IsNotNull())
            {
                latinFamily = latinFont.Typeface.Value;
            }
            EastAsianFont eaFont = properties.Descendants<EastAsianFont>().FirstOrDefault();
            if (eaFont.IsNotNull())
            {
                eaFamily = eaFont.Typeface.Value;
            }

            // The font scheme is taken only when the theme, its elements and its color scheme are
            // all present; otherwise placeholders stay as written.
            FontScheme fontScheme = null;
            if (theme.IsNotNull() && theme.Theme.IsNotNull() && theme.Theme.ThemeElements.IsNotNull() && theme.Theme.ThemeElements.ColorScheme.IsNotNull())
            {
                fontScheme = theme.Theme.ThemeElements.FontScheme;
            }

            // +mj-ea refers to the major font's East Asian typeface; when that typeface is empty,
            // the supplemental font for script "Hans" is used instead.
            if (eaFamily == "+mj-ea" && fontScheme.IsNotNull() && fontScheme.MajorFont.IsNotNull() && fontScheme.MajorFont.EastAsianFont.IsNotNull() && fontScheme.MajorFont.EastAsianFont.Typeface.IsNotNull()) {
                if (!fontScheme.MajorFont.EastAsianFont.Typeface.Value.IsNullOrEmpty())
                {
                    eaFamily = fontScheme.MajorFont.EastAsianFont.Typeface.Value;
                }
                else {
                    var sf = fontScheme.MajorFont.Descendants<SupplementalFont>().Where(x => x.Script == "Hans").FirstOrDefault();
                    if (sf != null && sf.Typeface != null) {
                        eaFamily = sf.Typeface.Value;
                    }
                }
            }

            // +mn-ea resolves the same way through the minor font.
            if (eaFamily == "+mn-ea" && fontScheme.IsNotNull() && fontScheme.MinorFont.IsNotNull() && fontScheme.MinorFont.EastAsianFont.IsNotNull() && fontScheme.MinorFont.EastAsianFont.Typeface.IsNotNull())
            {
                if (!fontScheme.MinorFont.EastAsianFont.Typeface.Value.IsNullOrEmpty())
                {
                    eaFamily = fontScheme.MinorFont.EastAsianFont.Typeface.Value;
                }
                else
                {
                    var sf = fontScheme.MinorFont.Descendants<SupplementalFont>().Where(x => x.Script == "Hans").FirstOrDefault();
                    if (sf != null && sf.Typeface != null)
                    {
                        eaFamily = sf.Typeface.Value;
                    }
                }
            }

            // +mj-lt and +mn-lt map to the major and minor Latin typefaces, with no supplemental
            // fallback.
            if (latinFamily == "+mj-lt" && fontScheme.IsNotNull() && fontScheme.MajorFont.IsNotNull() && fontScheme.MajorFont.LatinFont.IsNotNull() && fontScheme.MajorFont.LatinFont.Typeface.IsNotNull()) {
                latinFamily = fontScheme.MajorFont.LatinFont.Typeface.Value;
            }
            if (latinFamily == "+mn-lt" && fontScheme.IsNotNull() && fontScheme.MinorFont.IsNotNull() && fontScheme.MinorFont.LatinFont.IsNotNull() && fontScheme.MinorFont.LatinFont.Typeface.IsNotNull()) {
                latinFamily = fontScheme.MinorFont.LatinFont.Typeface.Value;
            }
            val["latinFamily"] = latinFamily;
            val["eastAsianFamily"] = eaFamily;
            val["bold"] = ((properties.Bold).IsTrue());
            val["italic"] = ((properties.Italic).IsTrue());
                
            val["spacing"] = (properties.Spacing.Get());
            // Any underline style other than none counts as on, so a double underline also gives
            // true.
            val["underline"] = (properties.Underline.IsNotNull() && properties.Underline.Value!=TextUnderlineValues.None);
            val["strike"] = (properties.Strike.IsNotNull() && properties.Strike.Value!=TextStrikeValues.NoStrike);

            // Font size is in hundredths of a point: 1800 becomes 18, which is then zoomed
            // uniformly.
            if (properties.FontSize.Get() != 0) {
                val["fontsize"] =  (properties.FontSize.Get()/100f).Zoom();
            }

            var fillStyle = properties.GetFirstChild<SolidFill>();
            if (fillStyle.IsNotNull()) {
                // The fill is resolved against the theme and written as #RRGGBB.
                val["color"] = (fillStyle.Get(theme).GetHtml());
            }

            return val;
        }
        public static bool IsNullOrEmpty(this string val)
        {
            return string.IsNullOrEmpty(val);
        }

        /// <summary>
        /// Returns "true" or "false" as text; null reads as false.
        /// </summary>
        public static string Get(this BooleanValue value)
        {
            string r = "false";
            if (!value.IsNull() && value)
            {
                r="true";
            }
            return r;
        }
        /// <summary>
        /// Null-tolerant truth test in which absent attributes count as false.
        /// </summary>
        public static bool IsTrue(this BooleanValue value)
        {
            bool r = false;
            if (!value.IsNull() && value)
            {
                r = true;
            }
            return r;
        }
        /// <summary>
        /// Null reads as 0, which callers such as the inset and font-size code treat as unset.
        /// </summary>
        public static int Get(this Int32Value value)
        {
            int r = 0;
            if (!value.IsNull())
            {
                r = value.Value;
            }
            return r;
        }
        /// <summary>
        /// Size from cx/cy in EMUs to unzoomed pixels.
        /// </summary>
        public static SizeF Get(this DocumentFormat.OpenXml.Presentation.PositiveSize2DType value)
        {
            return new SizeF { Width = value.Cx.GetPix(), Height = value.Cy.GetPix() };
        }
        /// <summary>
        /// Offset from x/y in EMUs to unzoomed pixels.
        /// </summary>
        public static PointF Get(this DocumentFormat.OpenXml.Presentation.Point2DType value)
        {
            return new PointF {X= value.X.GetPix(), Y=value.Y.GetPix() } ;
        }
        /// <summary>
        /// Null reads as 0.
        /// </summary>
        public static Int64 Get(this Int64Value value)
        {
            long r = 0;
            if (!value.IsNull())
            {
                r = value.Value;
            }
            return r;
        }
        /// <summary>
        /// Null reads as an empty string.
        /// </summary>
        public static string Get(this StringValue value)
        {
            string r = string.Empty;
            if (value.IsNotNull())
            {
                r = value.Value;
            }
            return r;
        }
        /// <summary>
        /// Null reads as 0.
        /// </summary>
        public static UInt32 Get(this UInt32Value value)
        {
            UInt32 r = 0;
            if (!value.IsNull())
            {
                r = value.Value;
            }
            return r;
        }

        /// <summary>
        /// Converts a DrawingML HSL color by first turning HSL into HSV, then applying the
        /// six-sector HSV-to-RGB step. Worked: hue 0, sat 100000 and lum 50000 give H 0, S 1 and L
        /// 0.5, so V is 1 and S is 1. Sector 0 with df 0 then gives p 0 and t 0, for RGB (255, 0,
        /// 0).
        /// </summary>
        public static Color Get(this HslColor color)
        {
            double red, green, blue;
            // Hue is in 60000ths of a degree, so 5400000 is 90; saturation and luminance are in
            // 100000ths, so 100000 is 1.0.
            double H = (int)color.HueValue / 60000d % 360, S = (int)color.SatValue / 100000d, L = (int)color.LumValue / 100000d;
            double V = L + S * Math.Min(L, 1 - L); // HSL as the value and saturation of the HSV form below
            // From here S and L hold HSV saturation and value; a V of 0 (black) forces saturation
            // to 0.
            S = V == 0 ? 0 : 2 * (1 - L / V);
            L = V;
            if (S == 0)
            {
                red = L;
                green = L;
                blue = L;
            }
            else
            {
                // dh counts 60-degree sectors: for hues in [0, 360), i runs 0 to 5 and df is the
                // position inside the sector.
                var dh = H / 60;
                int i = (int)Math.Floor(dh);
                var df = dh - i;
                var p = L * (1 - S);
                var q = L * (1 - S * df);
                var t = L * (1 - S * (1 - df));
                switch (i)
                {
                    case 0:
                        {
                            red = L;
                            green = t;
                            blue = p;
                            break;
                        }
                    case 1:
                        {
                            red = q;
                            green = L;
                            blue = p;
                            break;
                        }
                    case 2:
                        {
                            red = p;
                            green = L;
                            blue = t;
                            break;
                        }
                    case 3:
                        {
                            red = p;
                            green = q;
                            blue = L;
                            break;
                        }
                    case 4:
                        {
                            red = t;
                            green = p;
                            blue = L;
                            break;
                        }
                    case 5:
                        {
                            red = L;
                            green = p;
                            blue = q;
                            break;
                        }
                    default:
                        {
                            red = 0; green = 0; blue = 0;
                            break;
                        }
                }
            }
            // Channels are truncated, not rounded, so 0.999 becomes 254.
            return Color.FromArgb((int)(red * 255), (int)(green * 255), (int)(blue * 255));
        }
        /// <summary>
        /// Looks up a System.Drawing color by the name of the preset value; any exception leaves
        /// black.
        /// </summary>
        public static Color Get(this PresetColor color)
        {
            Color r = Color.Black;
            try
            {
                r = Color.FromName(Enum.GetName(typeof(PresetColorValues), color.Val.Value));
            }
            catch (Exception)
            {

            }
            return r;
        }
        /// <summary>
        /// Val holds six hex digits, so prefixing # lets ColorTranslator parse it.
        /// </summary>
        public static Color Get(this RgbColorModelHex color)
        {
            return ColorTranslator.FromHtml("#" + color.Val.Value);
        }

        /// <summary>
        /// Formats as uppercase #RRGGBB and drops alpha: Color(255, 0, 128) gives #FF0080.
        /// </summary>
        public static string GetHtml(this Color color)
        {
            return "#" + string.Format("{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }

        /// <summary>
        /// Percentages are in 100000ths; 50000 gives 50000 * 255 / 100000 = 127 by integer
        /// division.
        /// </summary>
        public static Color Get(this RgbColorModelPercentage color)
        {
            return Color.FromArgb((int)(color.RedPortion * 255L / 100000), (int)(color.GreenPortion * 255L / 100000), (int)(color.BluePortion * 255L / 100000));
        }
        /// <summary>
        /// Checks the HSL, preset, hex, percentage and system children in that order, each
        /// overwriting the previous result, so the last one present wins; none gives black.
        /// </summary>
        public static Color Get(this Color2Type color)
        {
            Color r=Color.Black;
            if(color.HslColor.IsNotNull()){
                r = color.HslColor.Get();
            }
            if(color.PresetColor.IsNotNull()){
                r = color.PresetColor.Get();
            }
            if (color.RgbColorModelHex.IsNotNull())
            {
                r = color.RgbColorModelHex.Get();
            }
            if (color.RgbColorModelPercentage.IsNotNull())
            {
                r = color.RgbColorModelPercentage.Get();
            }
            if (color.SystemColor.IsNotNull())
            {
                r = color.SystemColor.Get();
            }
            return r;
        }
        /// <summary>
        /// Resolves a scheme color through the theme, then applies lumMod and then tint. If an
        /// extra color scheme has the same name as the main scheme, its scheme and color map are
        /// used, and the map turns the requested name into a scheme slot. Otherwise names map to
        /// slots directly: Text1 and Dark1 to dark 1, Background1 and Light1 to light 1, Text2 to
        /// dark 2 and Background2 to light 2. Without a theme, the base color stays black before
        /// the modifiers.
        /// </summary>
        public static Color Get(this SchemeColor color, ThemePart theme)
        {
            Color r = Color.Black;
            if (theme.IsNotNull() && theme.Theme.IsNotNull())
            {
                IEnumerable<ExtraColorScheme> extraColorSchemes = new List<ExtraColorScheme>();
                if (theme.Theme.ExtraColorSchemeList.IsNotNull())
                {
                    extraColorSchemes = theme.Theme.ExtraColorSchemeList.Descendants<ExtraColorScheme>();
                }

                var colorScheme = theme.Theme.ThemeElements.ColorScheme;
                ColorSchemeIndexValues? value = null;
                
                // Only the first extra scheme whose name matches the main scheme is considered.
                var extraColorScheme = extraColorSchemes.Where(x => x.ColorScheme != null && x.ColorScheme.Name == colorScheme.Name).FirstOrDefault();
                if (extraColorScheme.IsNotNull())
                {
                    colorScheme = extraColorScheme.ColorScheme;
                    if (extraColorScheme.ColorMap.IsNotNull())
                    {
                        var colorMap = extraColorScheme.ColorMap;
                        switch (color.Val.Value)
                        {
                            case SchemeColorValues.Accent1:
                                {
                                    value = colorMap.Accent1.Value;
                                    break;
                                }
                            case SchemeColorValues.Accent2:
                                {
                                    value = colorMap.Accent2.Value;
                                    break;
                                }
                            case SchemeColorValues.Accent3:
                                {
                                    value = colorMap.Accent3.Value;
                                    break;
                                }
                            case SchemeColorValues.Accent4:
                                {
                                    value = colorMap.Accent4.Value;
                                    break;
                                }
                            case SchemeColorValues.Accent5:
                                {
                                    value = colorMap.Accent5.Value;
                                    break;
                                }
                            case SchemeColorValues.Accent6:
                                {
                                    value = colorMap.Accent6.Value;
                                    break;
                                }
                            case SchemeColorValues.Hyperlink:
                                {
                                    value = colorMap.Hyperlink.Value;
                                    break;
                                }
                            case SchemeColorValues.FollowedHyperlink:
                                {
                                    value = colorMap.FollowedHyperlink.Value;
                                    break;
                                }
                            case SchemeColorValues.Text1:
                                {
                                    value = colorMap.Text1.Value;
                                    break;
                                }
                            case SchemeColorValues.Background1:
                                {
                                    value = colorMap.Background1.Value;
                                    break;
                                }
                            case SchemeColorValues.Text2:
                                {
                                    value = colorMap.Text2.Value;
                                    break;
                                }
                            case SchemeColorValues.Background2:
                                {
                                    value = colorMap.Background2.Value;
                                    break;
                                }
                            // Light1/Light2 and Dark1/Dark2 read the map's Background and Text
                            // entries, the same entries used for the bg and tx names.
                            case SchemeColorValues.Light1:
                                {
                                    value = colorMap.Background1.Value;
                                    break;
                                }
                            case SchemeColorValues.Light2:
                                {
                                    value = colorMap.Background2.Value;
                                    break;
                                }
                            case SchemeColorValues.Dark1:
                                {
                                    value = colorMap.Text1.Value;
                                    break;
                                }
                            case SchemeColorValues.Dark2:
                                {
                                    value = colorMap.Text2.Value;
                                    break;
                                }
                            default:
                                {
                                    value = null;
                                    break;
                                }
                        }
                    }
                }
                try
                {
                    // Direct path, used when no color map supplied a slot.
                    if (!value.HasValue)
                    {
                        switch (color.Val.Value)
                        {
                            case SchemeColorValues.Accent1:
                                {
                                    r = colorScheme.Accent1Color.Get();
                                    break;
                                }
                            case SchemeColorValues.Accent2:
                                {
                                    r = colorScheme.Accent2Color.Get();
                                    break;
                                }
                            case SchemeColorValues.Accent3:
                                {
                                    r = colorScheme.Accent3Color.Get();
                                    break;
                                }
                            case SchemeColorValues.Accent4:
                                {
                                    r = colorScheme.Accent4Color.Get();
                                    break;
                                }
                            case SchemeColorValues.Accent5:
                                {
                                    r = colorScheme.Accent5Color.Get();
                                    break;
                                }
                            case SchemeColorValues.Accent6:
                                {
                                    r = colorScheme.Accent6Color.Get();
                                    break;
                                }
                            case SchemeColorValues.Hyperlink:
                                {
                                    r = colorScheme.Hyperlink.Get();
                                    break;
                                }
                            case SchemeColorValues.FollowedHyperlink:
                                {
                                    r = colorScheme.FollowedHyperlinkColor.Get();
                                    break;
                                }
                            case SchemeColorValues.Text1:
                                {
                                    r = colorScheme.Dark1Color.Get();
                                    break;
                                }
                            case SchemeColorValues.Background1:
                                {
                                    r = colorScheme.Light1Color.Get();
                                    break;
                                }
                            case SchemeColorValues.Text2:
                                {
                                    r = colorScheme.Dark2Color.Get();
                                    break;
                                }
                            case SchemeColorValues.Background2:
                                {
                                    r = colorScheme.Light2Color.Get();
                                    break;
                                }
                            case SchemeColorValues.Light1:
                                {
                                    r = colorScheme.Light1Color.Get();
                                    break;
                                }
                            case SchemeColorValues.Light2:
                                {
                                    r = colorScheme.Light2Color.Get();
                                    break;
                                }
                            case SchemeColorValues.Dark1:
                                {
                                    r = colorScheme.Dark1Color.Get();
                                    break;
                                }
                            case SchemeColorValues.Dark2:
                                {
                                    r = colorScheme.Dark2Color.Get();
                                    break;
                                }
                            default:
                                {
                                    break;
                                }
                        }
                    }
                    // Mapped path: the slot from the color map is looked up in the chosen scheme,
                    // so Text1 with a map entry of Dark2 yields the scheme's dark 2 color.
                    if (value.HasValue)
                    {
                        switch (value)
                        {
                            case ColorSchemeIndexValues.Accent1:
                                {
                                    r = colorScheme.Accent1Color.Get();
                                    break;
                                }
                            case ColorSchemeIndexValues.Accent2:
                                {
                                    r = colorScheme.Accent2Color.Get();
                                    break;
                                }
                            case ColorSchemeIndexValues.Accent3:
                                {
                                    r = colorScheme.Accent3Color.Get();
                                    break;
                                }
                            case ColorSchemeIndexValues.Accent4:
                                {
                                    r = colorScheme.Accent4Color.Get();
                                    break;
                                }
                            case ColorSchemeIndexValues.Accent5:
                                {
                                    r = colorScheme.Accent5Color.Get();
                                    break;
                                }
                            case ColorSchemeIndexValues.Accent6:
                                {
                                    r = colorScheme.Accent6Color.Get();
                                    break;
                                }
                            case ColorSchemeIndexValues.Dark1:
                                {
                                    r = colorScheme.Dark1Color.Get();
                                    break;
                                }
                            case ColorSchemeIndexValues.Dark2:
                                {
                                    r = colorScheme.Dark2Color.Get();
                                    break;
                                }
                            case ColorSchemeIndexValues.FollowedHyperlink:
                                {
                                    r = colorScheme.FollowedHyperlinkColor.Get();
                                    break;
                                }
                            case ColorSchemeIndexValues.Hyperlink:
                                {
                                    r = colorScheme.Hyperlink.Get();
                                    break;
                                }
                            case ColorSchemeIndexValues.Light1:
                                {
                                    r = colorScheme.Light1Color.Get();
                                    break;
                                }
                            case ColorSchemeIndexValues.Light2:
                                {
                                    r = colorScheme.Light2Color.Get();
                                    break;
                                }
                            default:
                                {
                                    break;
                                }
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure inside the lookup is logged, and r keeps whatever color it held at
                    // that point.
                    AppLogger.LogEx("SchemeColor.Get", e);
                }
            }

            // lumMod is applied through HslColorEx; only the first LuminanceModulation child
            // counts.
            var lum = color.GetFirstChild<LuminanceModulation>();
            if (lum.IsNotNull() && lum.Val.IsNotNull())
            {
                var lumval = lum.Val.Value;
                HslColorEx hs = new HslColorEx(r);
                hs.applyLumModulation(lumval);
                r = hs.Get();
            }

            var tint = color.GetFirstChild<DocumentFormat.OpenXml.Drawing.Tint>();
            if (tint.IsNotNull() && tint.Val.IsNotNull())
            {
                // Tint is in 100000ths and moves each channel toward white by 1 - tint. Val 75000
                // gives 0.75, so channel 0 becomes 0 + 255 * 0.25 = 63.75, rounded to 64; Val
                // 100000 leaves the color unchanged.
                double tintv = tint.Val.Value / 100000d;
                var R = r.R + (255 - r.R) * (1 - tintv);
                var G = r.G + (255 - r.G) * (1 - tintv);
                var B = r.B + (255 - r.B) * (1 - tintv);
                r = Color.FromArgb((int)Math.Round(R), (int)Math.Round(G), (int)Math.Round(B));
            }

            return r;
        }
        /// <summary>
        /// Maps DrawingML system color names to the SystemColors of the running machine, not to any
        /// color stored in the file. A few have no same-named counterpart and use a near one:
        /// ButtonText to ControlText, both 3D entries to Control, HotLight to Highlight, Background
        /// to Desktop and CaptionText to ActiveCaptionText. Unlisted names give black.
        /// </summary>
        public static Color Get(this SystemColor color)
        {
            Color r = Color.Black;
            switch (color.Val.Value)
            {
                case SystemColorValues.ActiveBorder:
                    {
                        r = SystemColors.ActiveBorder;
                        break;
                    }
                case SystemColorValues.ActiveCaption:
                    {
                        r = SystemColors.ActiveCaption;
                        break;
                    }
                case SystemColorValues.ApplicationWorkspace:
                    {
                        r = SystemColors.AppWorkspace;
                        break;
                    }
                case SystemColorValues.ScrollBar:
                    {
                        r = SystemColors.ScrollBar;
                        break;
                    }
                case SystemColorValues.InactiveCaption:
                    {
                        r = SystemColors.InactiveCaption;
                        break;
                    }
                case SystemColorValues.Menu:
                    {
                        r = SystemColors.Menu;
                        break;
                    }
                case SystemColorValues.Window:
                    {
                        r = SystemColors.Window;
                        break;
                    }
                case SystemColorValues.WindowFrame:
                    {
                        r = SystemColors.WindowFrame;
                        break;
                    }
                case SystemColorValues.MenuText:
                    {
                        r = SystemColors.MenuText;
                        break;
                    }
                case SystemColorValues.WindowText:
                    {
                        r = SystemColors.WindowText;
                        break;
                    }
                case SystemColorValues.CaptionText:
                    {
                        r = SystemColors.ActiveCaptionText;
                        break;
                    }
                case SystemColorValues.InactiveBorder:
                    {
                        r = SystemColors.InactiveBorder;
                        break;
                    }
                case SystemColorValues.Highlight:
                    {
                        r = SystemColors.Highlight;
                        break;
                    }
                case SystemColorValues.HighlightText:
                    {
                        r = SystemColors.HighlightText;
                        break;
                    }
                case SystemColorValues.ButtonFace:
                    {
                        r = SystemColors.ButtonFace;
                        break;
                    }
                case SystemColorValues.ButtonShadow:
                    {
                        r = SystemColors.ButtonShadow;
                        break;
                    }
                case SystemColorValues.GrayText:
                    {
                        r = SystemColors.GrayText;
                        break;
                    }
                case SystemColorValues.ButtonText:
                    {
                        r = SystemColors.ControlText;
                        break;
                    }
                case SystemColorValues.InactiveCaptionText:
                    {
                        r = SystemColors.InactiveCaptionText;
                        break;
                    }
                case SystemColorValues.ButtonHighlight:
                    {
                        r = SystemColors.ButtonHighlight;
                        break;
                    }
                case SystemColorValues.ThreeDDarkShadow:
                    {
                        r = SystemColors.Control;
                        break;
                    }
                case SystemColorValues.ThreeDLight:
                    {
                        r = SystemColors.Control;
                        break;
                    }
                case SystemColorValues.InfoText:
                    {
                        r = SystemColors.InfoText;
                        break;
                    }
                case SystemColorValues.InfoBack:
                    {
                        r = SystemColors.Info;
                        break;
                    }
                case SystemColorValues.HotLight:
                    {
                        r = SystemColors.Highlight;
                        break;
                    }
                case SystemColorValues.GradientActiveCaption:
                    {
                        r = SystemColors.GradientActiveCaption;
                        break;
                    }
                case SystemColorValues.GradientInactiveCaption:
                    {
                        r = SystemColors.GradientInactiveCaption;
                        break;
                    }
                case SystemColorValues.MenuHighlight:
                    {
                        r = SystemColors.MenuHighlight;
                        break;
                    }
                case SystemColorValues.MenuBar:
                    {
                        r = SystemColors.MenuBar;
                        break;
                    }
                case SystemColorValues.Background:
                    {
                        r = SystemColors.Desktop;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            return r;
        }

        /// <summary>
        /// Converts any value with Convert.ToString; a conversion exception is logged and an empty
        /// string returned.
        /// </summary>
        public static string GetStr<T>(this T value)
        {
            string r=string.Empty;
            try
            {
                r = Convert.ToString(value);
            }
            catch (Exception e)
            {
                AppLogger.LogEx("UtilExtention-T-GetStr",e);
            }
            return r;
        }

        /// <summary>
        /// Returns a resourceInfo for the file at the URI's local path when that file exists and
        /// desDir exists; no copy is written into desDir here. Otherwise an empty resourceInfo is
        /// returned.
        /// </summary>
        public static resourceInfo CopyFileTo(this Uri url, string desDir)
        {
            resourceInfo r=new resourceInfo();
            if (url.Exists()&& Directory.Exists(desDir))
            {
                r = new resourceInfo(url.LocalPath);
            }           
            return r;
        }

        /// <summary>
        /// Saves the part's stream into desDir under the part's own file name. When desDir is
        /// missing, GetOutterFile gives an empty path, the save fails and logs inside Save, and an
        /// empty resourceInfo is returned.
        /// </summary>
        public static resourceInfo CopyStreamTo(this OpenXmlPart stream, string desDir, string name = "") {
            resourceInfo r=new resourceInfo();
            try {
                var destfile = stream.GetFileName().GetOutterFile( desDir);
                using (var partStream = stream.GetStream())
                {
                    if (partStream.Save(destfile))
                    {
                        r = new resourceInfo(destfile);
                    }
                }
            } catch (Exception e)
            {
                AppLogger.LogEx("UtilExtention.CopyStreamTo", e);
            }
            return r;
        }

        /// <summary>
        /// Same as the part overload, except that a non-empty name replaces the base file name
        /// while keeping the original extension.
        /// </summary>
        public static resourceInfo CopyStreamTo(this DataPart stream, string desDir, string name="")
        {
            resourceInfo r =new resourceInfo();
            try
            {
                var md5file = stream.GetFileName(name);
                var destfile =md5file.GetOutterFile( desDir);
                using (var partStream = stream.GetStream())
                {
                    if (partStream.Save(destfile))
                    {
                        r = new resourceInfo(destfile);
                    }
                }
            }
            catch (Exception e) {
                AppLogger.LogEx("UtilExtention.CopyStreamTo", e);
            }
            return r;
        }

        /// <summary>
        /// Only external relationships yield a name, the last segment of their URI.
        /// </summary>
        public static string GetFileName(this ExternalRelationship ship)
        {
            var filename = string.Empty;
            if (ship.IsExternal)
            {
                filename = ship.Uri.GetFileName();
            }
            return filename;
        }

        public static string GetFileName(this DataPart stream, string name="")
        {
            return stream.Uri.GetFileName( name);
        }

        public static string GetFileName(this OpenXmlPart imagepart)
        {
            return imagepart.Uri.GetFileName( "");
        }

        /// <summary>
        /// Absolute URIs use the file name of the local path; relative ones, as package part URIs
        /// are, use the text after the last slash. A non-empty name, trimmed, replaces the base
        /// while keeping the lowercase extension: /ppt/media/image3.PNG with name " logo " gives
        /// logo.png, and without a name gives image3.PNG. A null URI gives an empty string.
        /// </summary>
        public static string GetFileName(this Uri url, string name = "")
        {
            var filename = string.Empty;
            if (url.IsNotNull())
            {
                if (url.IsAbsoluteUri)
                {
                    filename = System.IO.Path.GetFileName(url.LocalPath);
                }
                else {
                    // LastIndexOf gives -1 when there is no slash, so the whole string is used.
                    filename = url.OriginalString.Substring(url.OriginalString.LastIndexOf("/") + 1);
                }
                var ext = filename.GetExt();
                if (!string.IsNullOrEmpty(name))
                {
                    filename = name.Trim() + ext;
                }
            }
            return filename;
        }
        /// <summary>
        /// Names the part by the MD5 of its content plus the extension from its URI, case kept, so
        /// identical media share one name.
        /// </summary>
        public static string GetMd5FileName(this DataPart stream)
        {
            using (var partStream = stream.GetStream())
            {
                return partStream.GetMd5() + stream.Uri.GetExt();
            }
        }

        /// <summary>
        /// Same content-hash naming for an image part.
        /// </summary>
        public static string GetMd5FileName(this ImagePart imagepart) {
            using (var partStream = imagepart.GetStream())
            {
                return partStream.GetMd5() + imagepart.Uri.GetExt();
            }
        }

        /// <summary>
        /// Hash of the local file's content plus the URI's extension; a missing file leaves only
        /// the extension.
        /// </summary>
        public static string GetMd5FileName(this Uri url)
        {
            return url.GetMd5() + url.GetExt();
        }

        /// <summary>
        /// Hash of the file's content plus its lowercase extension. A file with no extension gets
        /// the bare hash, and a missing file gets no hash, leaving just the extension.
        /// </summary>
        public static string GetMd5FileName(this string filename)
        {
            var ext = filename.GetExt();
            var md5file = filename.GetMd5();
            if (!string.IsNullOrEmpty(ext.Trim()))
            {
                md5file = md5file + ext;
            }
            return md5file;
        }

        /// <summary>
        /// Joins dir and the file name only when dir exists; otherwise returns an empty string,
        /// which later file operations on it reject.
        /// </summary>
        public static string GetOutterFile(this string fileName,string dir)
        {
            var filename =string.Empty;
            if (Directory.Exists(dir))
            {
                filename = System.IO.Path.Combine(dir, fileName);
            }
            return filename;
        }

        /// <summary>
        /// Returns everything from the last dot in the URI text, case kept, or an empty string when
        /// there is no dot; unlike the string overload, it does not lowercase.
        /// </summary>
        public static string GetExt(this Uri url)
        {
            string ext = string.Empty;
            int lid = url.OriginalString.LastIndexOf(".");
            if (lid != -1)
            {
                ext = url.OriginalString.Substring(lid);
            }
            return ext;
        }

        /// <summary>
        /// Returns the extension including the dot, lowercased: a.PNG gives .png.
        /// </summary>
        public static string GetExt(this string file)
        {
            return System.IO.Path.GetExtension(file).ToLower();
        }

        /// <summary>
        /// Content hash of an existing file; a missing file gives an empty string.
        /// </summary>
        public static string GetMd5(this string filename)
        {
            var md5 = string.Empty;
            if (File.Exists(filename))
            {
                md5 = filename.MD5();
            }
            return md5;
        }

        /// <summary>
        /// Content hash of the file behind a file URI, or an empty string when that file does not
        /// exist.
        /// </summary>
        public static string GetMd5(this Uri url)
        {
            var md5 = string.Empty;
            if (url.Exists())
            {
                md5 = url.LocalPath.MD5();
            }
            return md5;
        }

        /// <summary>
        /// Takes a path and hashes the file's bytes, read whole into memory, not the path text.
        /// Returns 32 lowercase hex characters.
        /// </summary>
        public static string MD5(this string filename)
        {
            string md5 = string.Empty;
            using (System.Security.Cryptography.MD5CryptoServiceProvider md5Provider = new MD5CryptoServiceProvider())
            {
                md5Provider.ComputeHash(filename.GetByteContent());
                var databytes = md5Provider.Hash;
                md5Provider.Clear();
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < databytes.Length; i++)
                {
                    sb.Append(databytes[i].ToString("x2"));
                }
                md5 = sb.ToString();
            }
            return md5;
        }

        /// <summary>
        /// True only for file URIs whose local file exists. A relative URI makes IsFile throw
        /// InvalidOperationException, which is swallowed and reads as false.
        /// </summary>
        public static bool Exists(this Uri file)
        {
            var exists = false;
            try
            {
                exists = file.IsFile && File.Exists(file.LocalPath);
            }catch(Exception e)
            {
            }
            return exists;
        }

        /// <summary>
        /// Reads the whole file into memory.
        /// </summary>
        public static byte[] GetByteContent(this string file)
        {
            return File.ReadAllBytes(file);
        }
        
        /// <summary>
        /// Same cascade as Color2Type plus scheme colors resolved through the theme; the last child
        /// present, in the order HSL, preset, hex, percentage, scheme, system, wins. A null or
        /// empty color gives white.
        /// </summary>
        public static Color Get(this ColorType color,ThemePart theme)
        {
            var r = Color.White;
            if (!color.IsNull())
            {
                if (!color.HslColor.IsNull())
                {
                    r = color.HslColor.Get();
                }
                if (!color.PresetColor.IsNull())
                {
                    r = color.PresetColor.Get();
                }
                if (!color.RgbColorModelHex.IsNull())
                {
                    r = color.RgbColorModelHex.Get();
                }
                if (!color.RgbColorModelPercentage.IsNull())
                {
                    r = color.RgbColorModelPercentage.Get();
                }
                if (!color.SchemeColor.IsNull())
                {
                    r = color.SchemeColor.Get(theme);
                }
                if (!color.SystemColor.IsNull())
                {
                    r = color.SystemColor.Get();
                }
            }
            return r;
        }
        /// <summary>
        /// Same cascade for a solid fill, but falling back to black; this is the overload used for
        /// text color.
        /// </summary>
        public static Color Get(this SolidFill color, ThemePart theme)
        {
            var r = Color.Black;
            if (!color.IsNull())
            {
                if (!color.HslColor.IsNull())
                {
                    r = color.HslColor.Get();
                }
                if (!color.PresetColor.IsNull())
                {
                    r = color.PresetColor.Get();
                }
                if (!color.RgbColorModelHex.IsNull())
                {
                    r = color.RgbColorModelHex.Get();
                }
                if (!color.RgbColorModelPercentage.IsNull())
                {
                    r = color.RgbColorModelPercentage.Get();
                }
                if (!color.SchemeColor.IsNull())
                {
                    r = color.SchemeColor.Get(theme);
                }
                if (!color.SystemColor.IsNull())
                {
                    r = color.SystemColor.Get();
                }
            }
            return r;
        }
        /// <summary>
        /// Same cascade for a style matrix reference, with white as the fallback.
        /// </summary>
        public static Color Get(this StyleMatrixReferenceType color, ThemePart theme)
        {
            var r = Color.White;
            if (!color.IsNull())
            {
                if (!color.HslColor.IsNull())
                {
                    r = color.HslColor.Get();
                }
                if (!color.PresetColor.IsNull())
                {
                    r = color.PresetColor.Get();
                }
                if (!color.RgbColorModelHex.IsNull())
                {
                    r = color.RgbColorModelHex.Get();
                }
                if (!color.RgbColorModelPercentage.IsNull())
                {
                    r = color.RgbColorModelPercentage.Get();
                }
                if (!color.SchemeColor.IsNull())
                {
                    r = color.SchemeColor.Get(theme);
                }
                if (!color.SystemColor.IsNull())
                {
                    r = color.SystemColor.Get();
                }
            }
            return r;
        }
        /// <summary>
        /// Same cascade for a background style reference, with white as the fallback.
        /// </summary>
        public static Color Get(this BackgroundStyleReference color, ThemePart theme)
        {
            var r = Color.White;
            if (!color.IsNull())
            {
                if (!color.HslColor.IsNull())
                {
                    r = color.HslColor.Get();
                }
                if (!color.PresetColor.IsNull())
                {
                    r = color.PresetColor.Get();
                }
                if (!color.RgbColorModelHex.IsNull())
                {
                    r = color.RgbColorModelHex.Get();
                }
                if (!color.RgbColorModelPercentage.IsNull())
                {
                    r = color.RgbColorModelPercentage.Get();
                }
                if (!color.SchemeColor.IsNull())
                {
                    r = color.SchemeColor.Get(theme);
                }
                if (!color.SystemColor.IsNull())
                {
                    r = color.SystemColor.Get();
                }
            }
            return r;
        }

        /// <summary>
        /// Computes one uniform scale that fits the slide (SlideWidth and SlideHeight in obj) into
        /// width by height, returned in both fields so ZoomX, ZoomY and Zoom agree. A 960×540 slide
        /// in 1920×1200 gives 2 and about 2.22, so both fields become 2.
        /// </summary>
        public static SizeF ZoomInOut(this JObject obj,float width,float height) {
            SizeF sf = new SizeF();
            var tempSlideWidth = Convert.ToSingle(obj["SlideWidth"]);
            var tempSlideHeight = Convert.ToSingle(obj["SlideHeight"]);

            // A SlideWidth or SlideHeight of 0 gives an infinite factor here.
            sf.Width = (width) / tempSlideWidth;
            sf.Height = (height) / tempSlideHeight;
            var min = Math.Min(sf.Width, sf.Height);
            sf.Width = min;
            sf.Height = min;

            return sf;
        }
        /// <summary>
        /// Hashes from the stream's current position to its end and leaves the stream there, so
        /// each caller opens a fresh stream. Null gives an empty string.
        /// </summary>
        public static string GetMd5(this Stream stream)
        {
            var md5 = string.Empty;
            if (!stream.IsNull())
            {
                using (MD5CryptoServiceProvider md5Provider = new MD5CryptoServiceProvider())
                {
                    md5Provider.ComputeHash(stream);
                    var databytes = md5Provider.Hash;
                    md5Provider.Clear();
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < databytes.Length; i++)
                    {
                        sb.Append(databytes[i].ToString("x2"));
                    }
                    md5 = sb.ToString();
                }
            }
            return md5;
        }

        /// <summary>
        /// Writes the stream from its current position into filename in 1024-byte chunks, replacing
        /// any existing file. Returns true only when the copy finished; any exception, including
        /// one from an empty or invalid path, is logged and gives false.
        /// </summary>
        public static bool Save(this Stream stream, string filename)
        {
            var result = false;
            try {
                // Deleting first lets CreateNew below succeed when the file already existed.
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }

                using (FileStream fs = new FileStream(filename, FileMode.CreateNew))
                {
                    byte[] buffer = new byte[1024];
                    int j = stream.Read(buffer, 0, buffer.Length);
                    while (j > 0)
                    {
                        fs.Write(buffer, 0, j);
                        j = stream.Read(buffer, 0, buffer.Length);
                    }
                    fs.Flush();
                    fs.Close();
                    result = true;
                }
            }
            catch (Exception e)
            {
                AppLogger.LogEx("UtilExtention.Save", e);
            }
            return result;
        }

        /// <summary>
        /// Splits text into alternating runs of characters in U+0000–U+00FF and runs of other
        /// characters, keeping their order. For "ab中文cd", matches sit at 0 (ab) and 4 (cd): ab is
        /// added and index moves to 2. The next match starts at 4, so the gap 中文 is added, then cd,
        /// giving [ab, 中文, cd]. Text with no such characters, including empty text, comes back as a
        /// single element.
        /// </summary>
        public static List<string> splitByEn(this string value) {
            List<string> lstr = new List<string>();
            string pattern = @"[\u0000-\u00FF]+";
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(pattern);
            var mc = r.Matches(value).Get();
            if (mc.Count > 0)
            {
                int index = 0;
                while (index < value.Length)
                {
                    if (mc.Count > 0)
                    {
                        // Matches are consumed front to back, so the first remaining one is always
                        // the next match at or after index.
                        var m = mc.Take(1).First();
                        if (m.Index == index)
                        {
                            lstr.Add(m.Value);
                            index += m.Length;
                            mc.Remove(m);
                        }
                        else {
                            // The gap between index and the next match is a run of wider
                            // characters.
                            var nstr = value.Substring(index, m.Index - index);
                            lstr.Add(nstr);
                            index += nstr.Length;
                        }
                    }
                    else
                    {
                        // After the last match, the rest of the text forms one run.
                        var nChina = value.Substring(index);
                        lstr.Add(nChina);
                        index += nChina.Length;
                    }
                }
            }
            else
            {
                lstr.Add(value);
            }
            return lstr;
        }
        /// <summary>
        /// Copies the matches into a mutable list of MatchInfo so splitByEn can remove consumed
        /// ones; null gives an empty list.
        /// </summary>
        public static List<MatchInfo> Get(this System.Text.RegularExpressions.MatchCollection mc)
        {
            List<MatchInfo> matches = new List<MatchInfo>();
            if (mc != null)
            {
                foreach (System.Text.RegularExpressions.Match item in mc)
                {
                    MatchInfo match = new MatchInfo();
                    match.Index = item.Index;
                    match.Length = item.Length;
                    match.Value = item.Value;
                    matches.Add(match);
                }
            }
            return matches;
        }
    }


}

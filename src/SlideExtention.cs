/*
 * Converts one slide of an OpenXML presentation into JSON fragments for the importer: its
 * background, its page transition, its list of entrance, exit and motion-path animations, and its
 * shape list. GetBackGround first checks the slide's layout and master for any drawn,
 * non-placeholder shape; if one exists the page is exported as an image through
 * PresentationExtention.ExportSlide, otherwise the background is looked up on the slide, then the
 * layout, then the master. Background results are cached per layout part URI in a static
 * dictionary shared by all calls. Export paths and image copies read presentation and resourceDir
 * from ExternInfo.CreateInstance(), so those must be in place before GetBackGround runs. GetEffect
 * and GetAnimationList only read the slide XML and map OpenXML enums and preset numbers to fixed
 * effect strings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using A = DocumentFormat.OpenXml.Drawing;
using Ap14 = DocumentFormat.OpenXml.Office2010.Drawing;
using Newtonsoft.Json.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Office.CustomUI;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Presentation;
using Drawing = System.Drawing;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Drawing.Charts;
using DocumentFormat.OpenXml.Drawing.Diagrams;
using P = DocumentFormat.OpenXml.Presentation;

namespace ImportPptx
{
    /// <summary>
    /// Stateless apart from the background cache, so every method can be called on any SlidePart in
    /// any order; GetBackGround is the only one that touches the cache or writes files.
    /// </summary>
    public static class SlideExtention
    {
        
        #region 模板背景
        /// <summary>
        /// Key is the slide layout part's Uri.OriginalString, so every slide built on the same
        /// layout gets the first computed result. The stored value is the same JObject instance
        /// that GetBackGround returns, so a caller that adds keys to a returned object also changes
        /// what later slides receive.
        /// </summary>
        private static Dictionary<string, JObject> g_layoutMasterBackgroundDict = new Dictionary<string, JObject>();

        /// <summary>
        /// 获取幻灯片背景，如果幻灯片版式或母版中含有背景形状，则将整页导出成一幅图片作为背景。
        /// </summary>
        /// <param name="slide"></param>
        /// <param name="slideId"></param>
        /// <returns></returns>
        public static JObject GetBackGround(this SlidePart slide, UInt32 slideId)
        {
            // Filled with either "document" (path of an image file under the resource directory)
            // or "color" (an HTML colour string); the presence of either key is what the checks
            // below treat as "background found".
            JObject backgroundJson = new JObject();

            // A shape drawn on the layout or master cannot be expressed as a single colour or
            // picture, so in that case the whole page is rendered to an image instead of reading
            // the background element.
            if ( isSlideLayoutMasterHasBackgroundShape(slide, slideId) )
            {
                // Because the cache key is the layout and not the slide, the first slide rendered
                // on a layout supplies the background image for all later slides on that layout.
                var slideLayoutMasterNo = slide.SlideLayoutPart.Uri.OriginalString;
                if ( g_layoutMasterBackgroundDict.ContainsKey(slideLayoutMasterNo) )
                {
                    // Returns the shared cached instance rather than a copy.
                    backgroundJson = g_layoutMasterBackgroundDict[slideLayoutMasterNo];
                }
                else
                {
                    // slideId picks which page of the presentation is rendered; the output goes to
                    // the resource directory from ExternInfo.
                    var backGround = PresentationExtention.ExportSlide(ExternInfo.CreateInstance().presentation, ExternInfo.CreateInstance().resourceDir, slideId);
                    backgroundJson["document"] = backGround.resourceFile;

                    // Only a non-empty file name is cached, so if the export yields nothing the
                    // next slide on this layout retries the export. The "document" key is still
                    // set here, so for this slide the check below is false and no colour or
                    // picture fallback is tried.
                    if ( !string.IsNullOrEmpty(backGround.resourceFile) )
                    {
                        g_layoutMasterBackgroundDict[slideLayoutMasterNo] = backgroundJson;
                    }
                }                
            }

            // Reached when no layout or master shape forced a page render, or when the cached or
            // fresh render is used (then this test is false and the method returns it).
            if ( !( backgroundJson.ContainsKey("document") || backgroundJson.ContainsKey("color") ) )
            {
                // true selects the slide's own background element; a slide background is never
                // cached because it belongs to this slide only.
                getSlideLayoutMasterBackgroundJson(slide, slideId, backgroundJson, true);

                if ( !( backgroundJson.ContainsKey("document") || backgroundJson.ContainsKey("color") ) )
                {
                    // The same cache and key are used as for rendered pages, so a layout that was
                    // rendered earlier returns that render here too.
                    var slideLayoutMasterNo = slide.SlideLayoutPart.Uri.OriginalString;
                    if ( g_layoutMasterBackgroundDict.ContainsKey(slideLayoutMasterNo) )
                    {
                        backgroundJson = g_layoutMasterBackgroundDict[slideLayoutMasterNo];
                    }
                    else
                    {
                        // false makes the helper look at the layout first and the master second.
                        getSlideLayoutMasterBackgroundJson(slide, slideId, backgroundJson, false);
                        if ( !( backgroundJson.ContainsKey("document") || backgroundJson.ContainsKey("color") ) )
                        {
                            // An empty "document" marks "no background anywhere", so the result
                            // can be cached and later slides on this layout skip the search.
                            backgroundJson["document"] = "";
                        }

                        // Cached even when empty, so the layout and master are read at most once
                        // per layout URI for this path.
                        g_layoutMasterBackgroundDict[slideLayoutMasterNo] = backgroundJson;
                    }
                }
            }

            return backgroundJson;
        }

        /// <summary>
        /// Fills backgroundJson in place and returns nothing. With isGetSlideBackground true it
        /// reads the slide's own background; otherwise the layout's, falling back to the master
        /// only when the layout has no background element. backgroundResourcePart remembers which
        /// part owns the chosen XML, because relationship ids in a background are local to that
        /// part.
        /// </summary>
        private static void getSlideLayoutMasterBackgroundJson(SlidePart slide, UInt32 slideId, JObject backgroundJson, bool isGetSlideBackground)
        {
            if ( slide == null ) return;
            OpenXmlPart backgroundResourcePart = null;
            P.Background background = null;
            if ( isGetSlideBackground )
            {
                background = slide.Slide.CommonSlideData.Background;
                // Relationship ids such as r:embed resolve only against the part whose XML
                // contains them, so the owning part is stored with the background.
                backgroundResourcePart = slide;
            }
            else
            {
                SlideLayout slideLayoutPart = null;
                SlideMaster slideMaster = null;
                if ( slide.SlideLayoutPart != null )
                {
                    slideLayoutPart = slide.SlideLayoutPart.SlideLayout;
                    if ( slide.SlideLayoutPart.SlideMasterPart != null )
                        slideMaster = slide.SlideLayoutPart.SlideMasterPart.SlideMaster;
                }

                // Layout wins over master; if the layout has a background element at all, the
                // master is not consulted, even when that element has neither properties nor a
                // style reference.
                if ( slideLayoutPart != null && slideLayoutPart.CommonSlideData != null )
                {
                    background = slideLayoutPart.CommonSlideData.Background;
                    backgroundResourcePart = slide.SlideLayoutPart;
                }
                if ( background == null && slideMaster != null && slideMaster.CommonSlideData != null )
                {
                    background = slideMaster.CommonSlideData.Background;
                    // The master's own part is used for relationship lookups, since a master image
                    // id would not resolve against the layout part.
                    backgroundResourcePart = slide.SlideLayoutPart.SlideMasterPart;
                }
            }

            if ( background != null && background.BackgroundProperties != null )
            {
                //图片类型背景
                A.BlipFill backgroundBlipFill = background.BackgroundProperties.GetFirstChild<A.BlipFill>();
                // Picture fill. Several checks below can each match; each writes its key, so a
                // later match overwrites "document" set by an earlier one.
                if ( backgroundBlipFill != null )
                {
                    // Embed points at an image part inside the package; it is copied out to the
                    // resource directory and the resulting file name is stored.
                    if ( backgroundBlipFill.Blip.Embed != null )
                    {
                        var resourcePart = backgroundResourcePart.GetPartById(backgroundBlipFill.Blip.Embed);
                        var resourceInfo = (resourcePart as ImagePart).CopyStreamTo(ExternInfo.CreateInstance().resourceDir);
                        backgroundJson["document"] = resourceInfo.resourceFile;
                    }
                    // Link points at an external file through a reference relationship; checked
                    // after Embed, so when both are present the linked file is the one kept.
                    if ( backgroundBlipFill.Blip.Link != null )
                    {
                        var resourcePart = backgroundResourcePart.GetReferenceRelationship(backgroundBlipFill.Blip.Link);
                        var resourceInfo = (resourcePart as ExternalRelationship).CopyTo(ExternInfo.CreateInstance().resourceDir);
                        backgroundJson["document"] = resourceInfo.resourceFile;
                    }
                }

                //纯色填充背景
                SolidFill backgroundSolidFill = background.BackgroundProperties.GetFirstChild<SolidFill>();
                // Solid fill is turned into a colour string; scheme colours can only be resolved
                // with the theme, which hangs off the master part.
                if ( backgroundSolidFill != null )
                {
                    //主题色信息存储于幻灯片版式对应的SlideMasterPart中.
                    ThemePart themepart = null;
                    // With no layout or master the theme stays null and the fill is resolved
                    // without a theme.
                    if ( slide.SlideLayoutPart != null && slide.SlideLayoutPart.SlideMasterPart != null )
                    {
                        themepart = slide.SlideLayoutPart.SlideMasterPart.ThemePart;
                    }
                    backgroundJson["color"] = backgroundSolidFill.Get(themepart).GetHtml();
                }

                //渐变填充的背景
                if ( background.BackgroundProperties.GetFirstChild<GradientFill>() != null )
                {
                    // A gradient has no single colour equivalent, so the whole page is rendered to
                    // an image. This runs for the slide, layout or master alike, and when reached
                    // from the layout/master path the result is cached by the caller.
                    var resourceInfo = PresentationExtention.ExportSlide(ExternInfo.CreateInstance().presentation, ExternInfo.CreateInstance().resourceDir, slideId);
                    backgroundJson["document"] = resourceInfo.resourceFile;
                }

                //图案填充的背景
                if ( background.BackgroundProperties.GetFirstChild<PatternFill>() != null )
                {
                    // Pattern fills take the same page-render route as gradients.
                    var resourceInfo = PresentationExtention.ExportSlide(ExternInfo.CreateInstance().presentation, ExternInfo.CreateInstance().resourceDir, slideId);
                    backgroundJson["document"] = resourceInfo.resourceFile;
                }
            }


            //纯色背景
            if ( background != null && background.BackgroundStyleReference != null && background.BackgroundStyleReference.SchemeColor != null )
            {
                // Style-reference backgrounds name a theme colour instead of holding fill
                // properties; this runs after the fill checks, so it overwrites any "color"
                // written above.
                ThemePart themepart = null;
                if ( slide.SlideLayoutPart != null && slide.SlideLayoutPart.SlideMasterPart != null )
                {
                    themepart = slide.SlideLayoutPart.SlideMasterPart.ThemePart;
                }
                Color color = background.BackgroundStyleReference.SchemeColor.Get(themepart);
                // Rebuilding from R, G and B alone drops alpha and produces an unnamed colour, so
                // ToHtml returns hex; for example R=31, G=78, B=121 gives "#1F4E79", stored
                // lowercased as "#1f4e79".
                Color bkColor = Color.FromArgb(color.R, color.G, color.B);
                backgroundJson["color"] = ColorTranslator.ToHtml(bkColor).ToLower();
            }
        }

        /// <summary>
        /// 判断slidelayout和slidemaster母版中是否有非占位符的背景形状，返回true则需要生成背景的图片
        /// </summary>
        /// <param name="slide"></param>
        /// <param name="slideId"></param>
        /// <returns></returns>
        private static bool isSlideLayoutMasterHasBackgroundShape(SlidePart slide, UInt32 slideId)
        {
            // slideId is not used in this check; the answer depends only on the layout and master
            // XML.
            if ( slide == null ) return false;

            bool result = false;

            SlideLayout slideLayoutPart = null;
            SlideMaster slideMaster = null;
            if ( slide.SlideLayoutPart != null )
            {
                slideLayoutPart = slide.SlideLayoutPart.SlideLayout;
                if ( slide.SlideLayoutPart.SlideMasterPart != null )
                    slideMaster = slide.SlideLayoutPart.SlideMasterPart.SlideMaster;
            }

            if ( !result && slideLayoutPart != null )
            {
                // GetShapes is an extension on the descendant sequence that picks out the shape
                // elements; each is then tested for a placeholder marker.
                List<OpenXmlElement> shapeEles = slideLayoutPart.Descendants().GetShapes();
                foreach ( var ele in shapeEles )
                {                    
                    // One non-placeholder element is enough to force a page render, so the scan
                    // stops at the first one.
                    if ( !isPlaceHolderShape(ele) )
                    {                        
                        result = true;
                        break;
                    }
                }
            }

            // The master is scanned only when the layout had no such shape; with no layout or
            // master part the result stays false.
            if ( !result && slideMaster != null )
            {
                List<OpenXmlElement> shapeEles = slideMaster.Descendants().GetShapes();
                foreach ( var ele in shapeEles )
                {                  
                    if ( !isPlaceHolderShape(ele) )
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true only for the five element types tested below, and only when their
        /// application non-visual properties carry a placeholder element. Types are compared
        /// exactly with GetType, so any other element type, or a listed one without a placeholder,
        /// returns false and counts as a drawn background shape in the caller.
        /// </summary>
        private static bool isPlaceHolderShape(OpenXmlElement shape)
        {
            if ( shape == null ) return false;
            bool result = false;

            // Each branch walks the same chain, non-visual properties, then application non-visual
            // properties, then placeholder, checking for null at every step because any level may
            // be absent in the XML.
            if ( shape.GetType() == typeof(P.GroupShape) )
            {
                P.GroupShape groupShape = (P.GroupShape)shape;
                if ( groupShape.NonVisualGroupShapeProperties != null && groupShape.NonVisualGroupShapeProperties.ApplicationNonVisualDrawingProperties != null
                        && groupShape.NonVisualGroupShapeProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape != null )
                {
                    result = true;
                }
            }
            else if ( shape.GetType() == typeof(P.ConnectionShape) )
            {
                P.ConnectionShape CNShape = (P.ConnectionShape)shape;
                if ( CNShape.NonVisualConnectionShapeProperties != null && CNShape.NonVisualConnectionShapeProperties.ApplicationNonVisualDrawingProperties != null
                        && CNShape.NonVisualConnectionShapeProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape != null )
                {
                    result = true;
                }
            }
            else if ( shape.GetType() == typeof(P.GraphicFrame) )
            {
                P.GraphicFrame grFrShape = (P.GraphicFrame)shape;
                if ( grFrShape.NonVisualGraphicFrameProperties != null && grFrShape.NonVisualGraphicFrameProperties.ApplicationNonVisualDrawingProperties != null
                        && grFrShape.NonVisualGraphicFrameProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape != null )
                {
                    result = true;
                }
            }
            else if ( shape.GetType() == typeof(P.Picture) )
            {
                P.Picture pictureShape = (P.Picture)shape;
                if ( pictureShape.NonVisualPictureProperties != null && pictureShape.NonVisualPictureProperties.ApplicationNonVisualDrawingProperties != null
                        && pictureShape.NonVisualPictureProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape != null )
                {
                    result = true;
                }
            }
            else if ( shape.GetType() == typeof(P.Shape) )
            {
                P.Shape defShape = (P.Shape)shape;
                if ( defShape.NonVisualShapeProperties != null && defShape.NonVisualShapeProperties.ApplicationNonVisualDrawingProperties != null
                        && defShape.NonVisualShapeProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape != null )
                {
                    result = true;
                }
            }

            return result;
        }
        #endregion End 模板背景

        #region 幻灯片页的切换动画和动作动画

        #region 切换动画
        /// <summary>
        /// Reads the first transition element in the slide and turns it into effect_type,
        /// effect_direction and effect_time strings. Without a transition the result is only
        /// EFFECT_NO with an empty direction and no effect_time key.
        /// </summary>
        public static JObject GetEffect(this SlidePart slide)
        {
            JObject effectJson = new JObject();

            DocumentFormat.OpenXml.Presentation.Transition transition = slide.Slide.Descendants<DocumentFormat.OpenXml.Presentation.Transition>().FirstOrDefault();
            
            effectJson["effect_type"] = "EFFECT_NO";
            effectJson["effect_direction"] = "";
            if ( UtilExtention.IsNotNull(transition) )
            {                
                double effectTime = 0;
                if ( UtilExtention.IsNotNull(transition.Duration) )
                {
                    // Duration is in milliseconds and is converted to seconds; for example "1500"
                    // becomes 1.5.
                    effectTime = Convert.ToDouble(transition.Duration.Value) / 1000;
                }
                else if ( transition.Speed != null )
                {
                    // Without an explicit duration the speed attribute decides: slow 1 s, medium
                    // 0.75 s, anything else 0.5 s.
                    if ( transition.Speed == TransitionSpeedValues.Slow ) //0-慢
                    {
                        effectTime = 1;
                    }
                    else if ( transition.Speed == TransitionSpeedValues.Medium ) //1-中
                    {
                        effectTime = 0.75;
                    }
                    else
                    {
                        effectTime = 0.5; //2-快
                    }
                }
                else
                {
                    // Neither duration nor speed set: treated like the fast speed.
                    effectTime = 0.5; //2-快
                }
                // Formats with at most three decimals: 0.75 becomes "0.75", 1 becomes "1", and
                // 1.2345 becomes "1.235".
                effectJson["effect_time"] = string.Format("{0:0.###}", effectTime);

                // Default for any transition type not recognised below. The checks that follow run
                // one after another, so when several child elements are present the last matching
                // block decides the type.
                effectJson["effect_type"] = "EFFECT_FADEOUT";
                effectJson["effect_direction"] = "SMOOTH";

                DocumentFormat.OpenXml.Office2010.PowerPoint.WarpTransition warpTransition = transition.GetFirstChild<DocumentFormat.OpenXml.Office2010.PowerPoint.WarpTransition>();
                if ( UtilExtention.IsNotNull(warpTransition) )
                {
                    effectJson["effect_type"] = "EFFECT_SCALE";
                    // Only the literal "in" gives ENLARGE; any other or missing direction gives
                    // NARROW.
                    if ( UtilExtention.IsNotNull(warpTransition.Direction) && warpTransition.Direction == "in" )
                        effectJson["effect_direction"] = "ENLARGE";
                    else
                        effectJson["effect_direction"] = "NARROW";
                }

                CoverTransition coverTransition = transition.GetFirstChild<CoverTransition>();
                if ( UtilExtention.IsNotNull(coverTransition) )
                {
                    effectJson["effect_type"] = "EFFECT_COVER";
                    if ( UtilExtention.IsNotNull(coverTransition.Direction) )
                    {
                        // Maps the eight compass codes to direction names. A value outside these
                        // eight leaves the direction set earlier, which is "SMOOTH" from the
                        // default above.
                        switch ( coverTransition.Direction.Value )
                        {
                            case "d":
                            effectJson["effect_direction"] = "DOWN";
                            break;
                            case "r":
                            effectJson["effect_direction"] = "RIGHT";
                            break;
                            case "u":
                            effectJson["effect_direction"] = "UP";
                            break;
                            case "l":
                            effectJson["effect_direction"] = "LEFT";
                            break;
                            case "ld":
                            effectJson["effect_direction"] = "LEFTDOWN";
                            break;
                            case "lu":
                            effectJson["effect_direction"] = "LEFTUP";
                            break;
                            case "rd":
                            effectJson["effect_direction"] = "RIGHTDOWN";
                            break;
                            case "ru":
                            effectJson["effect_direction"] = "RIGHTUP";
                            break;
                        }
                    }
                    else
                    {
                        // A cover transition without a direction attribute is exported as coming
                        // from the left.
                        effectJson["effect_direction"] = "LEFT";
                    }
                }

                FadeTransition fadeTransition = transition.GetFirstChild<FadeTransition>();
                if ( UtilExtention.IsNotNull(fadeTransition) )
                {
                    // Both outcomes keep EFFECT_FADEOUT; only the direction differs between fading
                    // through black and a smooth fade.
                    if ( UtilExtention.IsTrue(fadeTransition.ThroughBlack) )
                    {
                        effectJson["effect_type"] = "EFFECT_FADEOUT";
                        effectJson["effect_direction"] = "BLACKMID";
                    }
                    else
                    {
                        effectJson["effect_type"] = "EFFECT_FADEOUT";
                        effectJson["effect_direction"] = "SMOOTH";
                    }
                }

                PullTransition pullTransition = transition.GetFirstChild<PullTransition>();
                if ( UtilExtention.IsNotNull(pullTransition) )
                {
                    // Pull transitions become EFFECT_UNCOVER and use the same direction table and
                    // LEFT default as cover.
                    effectJson["effect_type"] = "EFFECT_UNCOVER";
                    if ( UtilExtention.IsNotNull(pullTransition.Direction) )
                    {
                        switch ( pullTransition.Direction.Value )
                        {
                            case "d":
                            effectJson["effect_direction"] = "DOWN";
                            break;
                            case "r":
                            effectJson["effect_direction"] = "RIGHT";
                            break;
                            case "u":
                            effectJson["effect_direction"] = "UP";
                            break;
                            case "l":
                            effectJson["effect_direction"] = "LEFT";
                            break;
                            case "ld":
                            effectJson["effect_direction"] = "LEFTDOWN";
                            break;
                            case "lu":
                            effectJson["effect_direction"] = "LEFTUP";
                            break;
                            case "rd":
                            effectJson["effect_direction"] = "RIGHTDOWN";
                            break;
                            case "ru":
                            effectJson["effect_direction"] = "RIGHTUP";
                            break;
                        }
                    }
                    else
                    {
                        effectJson["effect_direction"] = "LEFT";
                    }
                }

                StripsTransition stripsTransition = transition.GetFirstChild<StripsTransition>();
                if ( UtilExtention.IsNotNull(stripsTransition) )
                {
                    // Strips are exported as a cover with no direction of their own, so the
                    // direction remains whatever was set before, normally "SMOOTH".
                    effectJson["effect_type"] = "EFFECT_COVER";
                }


                PushTransition pushTransition = transition.GetFirstChild<PushTransition>();
                if ( UtilExtention.IsNotNull(pushTransition) )
                {
                    effectJson["effect_type"] = "EFFECT_PROMOTE";
                    if ( UtilExtention.IsNotNull(pushTransition.Direction) )
                    {
                        // Push directions are typed enum values with only four sides, so there are
                        // no diagonal cases here; an absent direction falls back to LEFT.
                        switch ( pushTransition.Direction.Value )
                        {
                            case TransitionSlideDirectionValues.Down:
                            effectJson["effect_direction"] = "DOWN";
                            break;
                            case TransitionSlideDirectionValues.Up:
                            effectJson["effect_direction"] = "UP";
                            break;
                            case TransitionSlideDirectionValues.Left:
                            effectJson["effect_direction"] = "LEFT";
                            break;
                            case TransitionSlideDirectionValues.Right:
                            effectJson["effect_direction"] = "RIGHT";
                            break;
                        }
                    }
                    else
                    {
                        effectJson["effect_direction"] = "LEFT";
                    }
                }
            }

            return effectJson;
        }
        #endregion //切换动画

        #region 动作动画
        

        /// <summary>
        /// Builds one JSON object per exported animation effect in the slide's timing tree. Any
        /// exception is logged and the array is returned with the items added before the failure,
        /// so a bad node truncates the list rather than failing the import.
        /// </summary>
        public static JArray GetAnimationList(this SlidePart slide)
        {
            JArray resultArray = new JArray();

            try
            {

            // A slide without a timing element has no animations and yields an empty array.
            if ( UtilExtention.IsNotNull(slide.Slide.Timing) )
            {
                
                /*
                页面动画是按照以下顺序嵌套的：P.Timing-->P.TimeNodeList-->P.ParallelTimeNode-->P.CommonTimeNode-->P.ChildTimeNodeList       -->P.ParallelTimeNode-->P.CommonTimeNode(内容做效果)
                                                                                                                -->P.SequenceTimeNode-->P.ChildTimeNodeList-->P.ParallelTimeNodeList-->P.CommonTimeNode-->P.ChildTimeNodeList       -->P.ParallelTimeNode-->P.CommonTimeNode(内容做效果)
                任意的页面动画的节点都会由一个一个的SequenceTimeNode嵌套，而单个页面动画里的最小的执行节点就是CommonTimeNode，     对应于PPT动画格式化窗口里面，一个列表项的动画事件。
                 */
                foreach ( var sequenceTimeNode in slide.Slide.Timing.Descendants<DocumentFormat.OpenXml.Presentation.SequenceTimeNode>() )
                {
                    //触发的形状
                    string triggerSource = getTriggerSource(sequenceTimeNode);

                    // Step counter for this sequence only; it restarts at zero for every sequence
                    // node.
                    var ani_count = 0;
                    // Only time nodes carrying a preset class are effect nodes; grouping and
                    // timing containers have none and are skipped.
                    foreach ( var ctn in sequenceTimeNode.Descendants<DocumentFormat.OpenXml.Presentation.CommonTimeNode>().Where(x => !String.IsNullOrEmpty(x.PresetClass)).ToList() )
                    {
                        //动画的目标
                        string targetShape = "";
                        // The first shape target found under the effect is taken as the animated
                        // shape; without one the target stays empty.
                        DocumentFormat.OpenXml.Presentation.ShapeTarget shapeTarget = ctn.Descendants<DocumentFormat.OpenXml.Presentation.ShapeTarget>().FirstOrDefault();
                        if ( UtilExtention.IsNotNull(shapeTarget) )
                        {
                            targetShape = shapeTarget.ShapeId;
                        }

                        DocumentFormat.OpenXml.Presentation.TimeNodePresetClassValues pptAnimationCategory = (DocumentFormat.OpenXml.Presentation.TimeNodePresetClassValues)ctn.PresetClass;
                        int pptAnimationType = (int)ctn.PresetId;
                        int pptAnimationDirection = (int)ctn.PresetSubtype;
                        DocumentFormat.OpenXml.Presentation.TimeNodeValues pptAnimationTrigger = (DocumentFormat.OpenXml.Presentation.TimeNodeValues)ctn.NodeType;
                        double delayTime = 0;     //动画的延时
                        // The start condition delay is in milliseconds; a value that does not
                        // parse as a number, such as "indefinite", leaves delayTime at 0 because
                        // TryParse sets it to 0 on failure.
                        var delayCondition = ctn.StartConditionList.GetFirstChild<DocumentFormat.OpenXml.Presentation.Condition>();
                        if ( UtilExtention.IsNotNull(delayCondition) )
                        {
                            Double.TryParse(delayCondition.Delay, out delayTime);
                        }

                        // The 1000 here is always replaced at the end of the loop: the result is
                        // the longest child duration, and with no child time nodes it becomes 0.
                        double durationTime = 1000; //动画的持续时间
                        var timeNodelist = ctn.ChildTimeNodeList.Descendants<DocumentFormat.OpenXml.Presentation.CommonTimeNode>();
                        double maxDura = 0;
                        for ( int j = 0; j < timeNodelist.Count(); j++ )
                        {
                            try
                            {
                                // Missing or non-numeric durations are caught and count as 0; for
                                // child durations "500", "indefinite" and "750" the result is 750.
                                durationTime = Double.Parse(timeNodelist.ElementAt(j).Duration);
                            }
                            catch ( Exception )
                            {
                                durationTime = 0;
                            }
                            if ( durationTime > maxDura )
                            {
                                maxDura = durationTime;
                            }
                        }
                        durationTime = maxDura;

                        //动画类别：进入、退出、动作路径
                        string category = "";
                        // Motion paths are labelled EMPHASIS, while true emphasis, verb and media
                        // effects get an empty category and are dropped by the check before
                        // output.
                        switch ( pptAnimationCategory )
                        {
                            case DocumentFormat.OpenXml.Presentation.TimeNodePresetClassValues.Entrance:
                            category = "APPEARANCE";
                            break;
                            case DocumentFormat.OpenXml.Presentation.TimeNodePresetClassValues.Exit:
                            category = "DISAPPEARANCE";
                            break;
                            case DocumentFormat.OpenXml.Presentation.TimeNodePresetClassValues.Path:
                            category = "EMPHASIS";
                            break;
                            case DocumentFormat.OpenXml.Presentation.TimeNodePresetClassValues.Emphasis:
                            case DocumentFormat.OpenXml.Presentation.TimeNodePresetClassValues.Verb:
                            case DocumentFormat.OpenXml.Presentation.TimeNodePresetClassValues.MediaCall:
                            category = "";
                            break;
                        }

                        //触发类型，CLICK、以上一步开始时、以上一步完成后
                        string trigger = "";
                        // WITH is exported as BEFORE and AFTER as AFTER; container node types fall
                        // back to CLICK.
                        switch ( pptAnimationTrigger )
                        {
                            case DocumentFormat.OpenXml.Presentation.TimeNodeValues.ClickEffect:
                            trigger = "CLICK";
                            break;
                            case DocumentFormat.OpenXml.Presentation.TimeNodeValues.WithEffect: //以上一步开始时
                            trigger = "BEFORE"; 
                            break;
                            case DocumentFormat.OpenXml.Presentation.TimeNodeValues.AfterEffect: //以上一步完成后
                            trigger = "AFTER";
                            break;
                            case DocumentFormat.OpenXml.Presentation.TimeNodeValues.MainSequence:
                            case DocumentFormat.OpenXml.Presentation.TimeNodeValues.InteractiveSequence:
                            case DocumentFormat.OpenXml.Presentation.TimeNodeValues.ClickParagraph:
                            case DocumentFormat.OpenXml.Presentation.TimeNodeValues.WithGroup:
                            case DocumentFormat.OpenXml.Presentation.TimeNodeValues.AfterGroup:
                            case DocumentFormat.OpenXml.Presentation.TimeNodeValues.TmingRoot:
                            trigger = "CLICK";
                            break;
                        }


                        Console.WriteLine("pptAnimationtype:"+pptAnimationType+","+pptAnimationDirection);
                        string bravevioAnimationDirection = ""; //动画方向
                        string bravevioAnimationType = ""; //动画类型

                        //动画动作效果
                        string path = "";
                        if ( category.Equals("EMPHASIS") )
                        {
                            // Motion paths skip the preset conversion; the path string from the
                            // first animateMotion element is passed through as "info".
                            bravevioAnimationType = "EFFECT_PATH_CUSTOM";
                            bravevioAnimationDirection = "";
                            var animateMotion = ctn.Descendants<DocumentFormat.OpenXml.Presentation.AnimateMotion>().FirstOrDefault();
                            if ( UtilExtention.IsNotNull(animateMotion) )
                            {
                                path = animateMotion.Path;
                            }                            
                        } //动画入场和退出效果
                        else if ( category.Equals("APPEARANCE") || category.Equals("DISAPPEARANCE") )
                        {
                            // Entrance and exit presets are mapped by number; the helper always
                            // returns a non-empty type, so every entrance and exit effect is
                            // exported.
                            convertPptAnimationToBravevio(pptAnimationType,
                            pptAnimationDirection, category,
                            out bravevioAnimationType,
                            out bravevioAnimationDirection);
                        }
                        else
                        {
                            bravevioAnimationType = "EFFECT_NO";
                            bravevioAnimationDirection = "";
                        }

                        // Effects mapped to nothing or to EFFECT_NO produce no JSON entry.
                        if ( !"".Equals(bravevioAnimationType) && !"EFFECT_NO".Equals(bravevioAnimationType) )
                        {
                            JObject aniJson = new JObject();
                            aniJson["target"] = targetShape;
                            aniJson["id"] = ctn.Id.Value + "";
                            aniJson["type"] = bravevioAnimationType; //动画类型
                            aniJson["direction"] = bravevioAnimationDirection; //动画方向
                            aniJson["category"] = category; //动画的进入和退出效果，或者路径动画
                            aniJson["trigger"] = trigger; //动画的触发类型 CLICK  BEFORE   AFTER
                            // Milliseconds are converted to seconds and stored as strings; a 500
                            // ms duration becomes "0.5".
                            aniJson["duration"] = durationTime / 1000 + ""; //动画的持续时间
                            aniJson["delay"] = delayTime / 1000 + ""; //动画的延时                        
                            //动画触发源
                            aniJson["trigger_source"] = triggerSource;
                            // In the page sequence a WITH effect reuses the previous step number;
                            // CLICK and AFTER advance it. For CLICK, WITH, AFTER the numbers are
                            // 1, 1, 2, and a sequence that starts with a WITH effect numbers it 0.
                            if ( triggerSource.Equals("PAGEKEY") )
                            {
                                if ( !"BEFORE".Equals(trigger) )
                                {
                                    ani_count++;
                                }                                
                                aniJson["number"] = Convert.ToString(ani_count);
                            }
                            else
                            {
                                // Effects in shape-triggered sequences carry no step number and
                                // are marked "-1".
                                aniJson["number"] = "-1";
                            }                            
                            //路径动画信息
                            aniJson["info"] = path;
                            resultArray.Add(aniJson);
                        }


                    }
                }
            }
            }
            catch (Exception ex)
            {
                // Logged both to the console and to AppLogger; the exception is not rethrown.
                Console.WriteLine("GetAniList-ex:"+ex.Message);
                AppLogger.LogEx("GetAniList", ex);
            }


            return resultArray;
        }

        /// <summary>
        /// 动画的触发条件结构是这样：順延-->条件-->on click，在on click下面会有一个属性是ShapeTarget，这是触发源
        /// </summary>
        /// <param name="sequenceTimeNode"></param>
        /// <returns></returns>
        private static String getTriggerSource(DocumentFormat.OpenXml.Presentation.SequenceTimeNode sequenceTimeNode)
        {
            // Returned unchanged unless the sequence's first next-condition is an onClick event
            // that names a target shape.
            string triggerShape = "PAGEKEY";
            var nextConditionList = sequenceTimeNode.NextConditionList;
            if ( nextConditionList != null )
            {
                var condition = (DocumentFormat.OpenXml.Presentation.Condition)nextConditionList.FirstOrDefault();
                if ( condition != null && ((string)condition.Event).Equals("onClick") )
                {
                    var targetElement = condition.TargetElement;
                    if ( targetElement != null )
                    {
                        var shapeTarget = targetElement.ShapeTarget;
                        if ( shapeTarget != null )
                        {
                            // The shape id becomes the trigger source, which also switches the
                            // caller's numbering to "-1".
                            triggerShape = shapeTarget.ShapeId;
                        }
                    }
                }
            }

            return triggerShape;
        }
        

        /// <summary>
        /// OOXML 2006动画编号转换为目标动画类型和方向
        /// </summary>
        /// <param name="presetId"></param>
        /// <param name="presetSubtype"></param>
        /// <param name="enterExitTypeStr"></param>
        /// <param name="bravevioAnimationType"></param>
        /// <param name="bravevioAnimationDirection"></param>
        private static void convertPptAnimationToBravevio(int presetId, int presetSubtype, string enterExitTypeStr, out string bravevioAnimationType, out string bravevioAnimationDirection)
        {
            // Defaults, also returned for an empty category and for any preset id not listed
            // below.
            bravevioAnimationType = "EFFECT_FADE";
            bravevioAnimationDirection = "";
            if ( String.IsNullOrEmpty(enterExitTypeStr))
            {
                return;
            }

            // Cases map preset ids to effect names; directions come from the subtype or from
            // whether the effect enters or exits.
            switch ( presetId )
            {
                case 3:
                bravevioAnimationType = "EFFECT_BLINDS";
                // Subtype 10 gives HORIZONTAL; every other subtype, including unlisted ones, gives
                // VERTICAL.
                if ( presetSubtype == 10 )
                {
                    bravevioAnimationDirection = "HORIZONTAL";
                }
                else
                {
                    bravevioAnimationDirection = "VERTICAL";
                }
                break;
                case 10:
                bravevioAnimationType = "EFFECT_FADE";
                bravevioAnimationDirection = "";
                break;
                case 53:
                bravevioAnimationType = "EFFECT_ZOOM";
                // Subtypes 16 and 32 zoom the object; any other subtype is exported as a page
                // zoom.
                if ( ( presetSubtype == 16 || presetSubtype == 32 ) )
                {
                    bravevioAnimationDirection = "OBJECT";
                }
                else
                {
                    bravevioAnimationDirection = "PAGE";
                }

                break;
                case 42:
                bravevioAnimationType = "EFFECT_EMERGE";
                // Presets 42 and 47 both give EFFECT_EMERGE with opposite directions: 42 enters UP
                // and exits DOWN, 47 enters DOWN and exits UP.
                if ( "APPEARANCE".Equals(enterExitTypeStr) )
                {
                    bravevioAnimationDirection = "UP";
                }
                else
                {
                    bravevioAnimationDirection = "DOWN";
                }
                
                break;
                case 47:
                bravevioAnimationType = "EFFECT_EMERGE";
                if ( "APPEARANCE".Equals(enterExitTypeStr) )
                {
                    bravevioAnimationDirection = "DOWN";
                }
                else
                {
                    bravevioAnimationDirection = "UP";
                }
                
                break;
                case 2:
                // Only entrances become EFFECT_FLY; an exit with preset 2 keeps the default
                // EFFECT_FADE. For example, preset 2 with subtype 8 on entrance gives EFFECT_FLY
                // and RIGHT, while a subtype not in the table gives EFFECT_FLY with an empty
                // direction.
                if ( "APPEARANCE".Equals(enterExitTypeStr) )
                {
                    bravevioAnimationType = "EFFECT_FLY";
                    switch ( presetSubtype )
                    {
                        case 4:
                        bravevioAnimationDirection = "UP";
                        break;
                        case 12:
                        bravevioAnimationDirection = "RIGHTUP";
                        break;
                        case 8:
                        bravevioAnimationDirection = "RIGHT";
                        break;
                        case 9:
                        bravevioAnimationDirection = "RIGHTDOWN";
                        break;
                        case 1:
                        bravevioAnimationDirection = "DOWN";
                        break;
                        case 3:
                        bravevioAnimationDirection = "LEFTDOWN";
                        break;
                        case 2:
                        bravevioAnimationDirection = "LEFT";
                        break;
                        case 6:
                        bravevioAnimationDirection = "LEFTUP";
                        break;
                        default:
                        break;
                    }
                }
                break;
                case 22:
                // The reverse of preset 2: only exits become EFFECT_ERASURE with one of four
                // directions, and entrances fall back to a plain fade.
                if ( "DISAPPEARANCE".Equals(enterExitTypeStr) )
                {
                    bravevioAnimationType = "EFFECT_ERASURE";
                    switch ( presetSubtype )
                    {
                        case 4:
                        bravevioAnimationDirection = "UP";
                        break;
                        case 1:
                        bravevioAnimationDirection = "DOWN";
                        break;
                        case 2:
                        bravevioAnimationDirection = "LEFT";
                        break;
                        case 8:
                        bravevioAnimationDirection = "RIGHT";
                        break;
                        default:
                        break;
                    }   
                }
                else
                {
                    bravevioAnimationType = "EFFECT_FADE";
                    bravevioAnimationDirection = "";
                }
                
                break;
                case 45:
                bravevioAnimationType = "EFFECT_CIRCLE";
                bravevioAnimationDirection = "";
                break;
                case 16:
                bravevioAnimationType = "EFFECT_CLEAVE";
                // Four subtypes choose the cleave direction; any other subtype leaves the
                // direction empty.
                switch ( presetSubtype )
                {
                    case 21:
                    bravevioAnimationDirection = "HORZ_IN";
                    break;
                    case 37:
                    bravevioAnimationDirection = "HORZ_OUT";
                    break;
                    case 26:
                    bravevioAnimationDirection = "VERT_IN";
                    break;
                    case 42:
                    bravevioAnimationDirection = "VERT_OUT";
                    break;
                    default:
                    break;
                }
                break;
                case 26:
                bravevioAnimationType = "EFFECT_BOUNCE";
                bravevioAnimationDirection = "";
                break;
                default:
                bravevioAnimationType = "EFFECT_FADE";
                bravevioAnimationDirection = "";
                break;
            }
        }
        #endregion //动作动画
        #endregion End 幻灯片页的切换动画和动作动画

        #region shape8种类型节点
        /// <summary>
        /// Collects the slide's shape elements and converts them with GetShapeObjects, passing
        /// slideId and the open document so the conversion can reach parts outside this slide.
        /// </summary>
        public static JArray GetShapes(this SlidePart slide, UInt32 slideId, PresentationDocument openXmlDoc)
        {
            List<OpenXmlElement> shapeEles = slide.Slide.Descendants().GetShapes();
            return shapeEles.GetShapeObjects(slideId, openXmlDoc);
        }
        #endregion
    }
}

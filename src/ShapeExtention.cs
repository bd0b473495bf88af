/*
 * Turns the drawing elements of a PresentationML slide into JSON objects for export.
 * GetShapeObjects narrows a slide's elements to top-level shapes, skips hidden ones and hands each
 * to the GetObject overload for its type. GetObject merges an Info object (bounding box, rotation,
 * flips, visibility, hyperlink) with one of three things: a resource from ExportShape on the
 * shared ExternInfo instance, media copied from the package, or text JSON built by GetShapeText. A
 * placeholder that lacks its own geometry inherits it from the layout or master shape that Filter
 * matches. GetShapeText layers master, layout, theme and shape styles, then walks paragraphs and
 * runs, filling only fields that are still empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Presentation;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Drawing;
using System.Drawing;
using NetOffice.PowerPointApi;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using NetOffice;
using Shape = DocumentFormat.OpenXml.Presentation.Shape;
using Picture = DocumentFormat.OpenXml.Presentation.Picture;
using GroupShape = DocumentFormat.OpenXml.Presentation.GroupShape;
using ConnectionShape = DocumentFormat.OpenXml.Presentation.ConnectionShape;
using GraphicFrame = DocumentFormat.OpenXml.Presentation.GraphicFrame;

namespace ImportPptx
{
    /// <summary>
    /// Holds no state of its own: everything comes from the OpenXML tree passed in and from
    /// ExternInfo.CreateInstance(), whose presentation and resourceDir feed every export. Most
    /// export paths call presentation without a null check, so it must be set before
    /// GetShapeObjects runs; only the Picture overload falls back to the package when presentation
    /// is null.
    /// </summary>
    public static class ShapeExtention
    {

        /// <summary>
        /// Returns the elements of childs that can be exported as one object each: shapes,
        /// pictures, graphic frames, connectors and groups. It excludes the shape tree itself,
        /// anything nested inside a group and anything placed in an mc:Fallback branch. Every
        /// element must have a non-null Parent, because the parent's type is read.
        /// </summary>
        public static List<OpenXmlElement> GetShapes(this IEnumerable<OpenXmlElement> childs)
        {
            // Types are matched by reflection on property names rather than by class: any element
            // whose type exposes one of these five properties passes. ShapeTree also exposes
            // GroupShapeProperties, hence the next filter. Children of a GroupShape are dropped
            // because the group is exported as a single image. Children of
            // AlternateContentFallback are dropped, so a picture kept in a fallback branch is not
            // returned on its own.
            return childs.ToList().Where(x => x.GetType().GetProperties().Where(y => y.Name == "NonVisualGraphicFrameProperties" || y.Name == "NonVisualPictureProperties" || y.Name == "NonVisualShapeProperties" || y.Name == "GroupShapeProperties" || y.Name == "NonVisualConnectionShapeProperties").Count() > 0)
                .Where(x => x.GetType() != typeof(ShapeTree))
                .Where(x => x.Parent.GetType() != typeof(GroupShape))
                .Where(x => x.Parent.GetType() != typeof(AlternateContentFallback)).ToList();
        }
        /// <summary>
        /// 获取幻灯片中最底层的形状集合
        /// </summary>
        /// <param name="childs">包含形状的集合</param>
        /// <param name="slideId">幻灯片ID</param>
        /// <param name="openXmlDoc">presention 解压的openxml文档</param>
        /// <returns>幻灯片中最底层的形状集合</returns>
        public static JArray GetShapeObjects(this IEnumerable<OpenXmlElement> childs, uint slideId, PresentationDocument openXmlDoc)
        {
            // Collects one JObject per exported element, in the order GetShapes returns them.
            // Elements that are hidden, that throw, or whose ID serializes to "0" leave no entry.
            JArray sp = new JArray();
            // Each element below matches exactly one branch, because the branches compare the
            // exact runtime type and an element has only one.
            var shapes = childs.GetShapes();
            foreach (var item in shapes)
            {
                if (item == null)
                {
                    continue;
                }
                //获取数值  group shape
                if (item.GetType() == typeof(GroupShape))
                {
                    GroupShape shapeX = (GroupShape)item;
                    var tnvDPr = shapeX.NonVisualGroupShapeProperties;
                    // Hidden is an optional attribute, so it is read only when present. A hidden
                    // group is skipped completely: no JSON and no ExportShape call.
                    if (tnvDPr != null && tnvDPr.NonVisualDrawingProperties != null && tnvDPr.NonVisualDrawingProperties.Hidden != null && tnvDPr.NonVisualDrawingProperties.Hidden)
                    {
                        continue;
                    }
                    // Each element is exported inside its own try, so a failure is logged and the
                    // loop continues with the next element instead of losing the whole slide.
                    try
                    {
                        var temp = shapeX.GetObject(slideId, openXmlDoc);
                        // Entries whose ID reads as "0" are not added. GetShapeId returns 0 for a
                        // shape without drawing properties, which is one way this value arises.
                        if (!("0").Equals(temp["ID"].ToString()))
                        {
                            sp.Add(temp);
                        }
                    }
                    catch (Exception ex)
                    {
                        AppLogger.LogEx("GetShapeObjects-GroupShape", ex);
                    }
                }
                // Connectors follow the same hidden check, try and ID filter as groups, and are
                // handed to the ConnectionShape overload.
                if (item.GetType() == typeof(ConnectionShape))
                {
                    ConnectionShape shapeX = (ConnectionShape)item;
                    var tnvDPr = shapeX.NonVisualConnectionShapeProperties;
                    if (tnvDPr != null && tnvDPr.NonVisualDrawingProperties != null && tnvDPr.NonVisualDrawingProperties.Hidden != null && tnvDPr.NonVisualDrawingProperties.Hidden)
                    {
                        continue;
                    }
                    try
                    {
                        var temp = shapeX.GetObject(slideId, openXmlDoc);
                        if (!("0").Equals(temp["ID"].ToString()))
                        {
                            sp.Add(temp);
                        }
                    }
                    catch (Exception ex)
                    {
                        AppLogger.LogEx("GetShapeObjects-ConnectionShape", ex);
                    }
                }

                //Graphic Frame 处理的较为特殊 有可能是图片            
                if (item.GetType() == typeof(GraphicFrame))
                {
                    // Graphic frames need an extra test first, because a frame can wrap a picture
                    // inside mc:AlternateContent.
                    GraphicFrame shapeX = (GraphicFrame)item;

                    // isPicture becomes true only when the first Picture found anywhere below the
                    // frame carries the same drawing id as the frame. Such a frame produces
                    // nothing in this loop. Example: frame id 5 with an inner picture id 5 is
                    // skipped; with an inner picture id 6 it is exported normally.
                    var isPicture = false;
                    //为了解决有些Graphic Frame下是图片的情况,而他下面就没法再生成json,因为本质上他是一个Graphic Frame,只处理以下情况
                    //<p:graphicFrame>
                    //   <p:xfrm>
                    //     <a:off x="1219200" y="1828800" />
                    //     <a:ext cx="1663700" cy="1308100" />
                    //   </p:xfrm>
                    //   <a:graphic>
                    //     <a:graphicData uri="http://schemas.openxmlformats.org/presentationml/2006/ole">
                    //       <mc:AlternateContent xmlns:mc="http://schemas.openxmlformats.org/markup-compatibility/2006">
                    //         <mc:Choice Requires="asvg">
                    //           <p:sp>
                    //             <p:nvSpPr>
                    //               <p:cNvPr name="鍥剧墖 1" />
                    //               <p:cNvSpPr />
                    //               <p:nvPr />
                    //             </p:nvSpPr>
                    //             <p:spPr>
                    //               <a:xfrm>
                    //                 <a:off x="1219200" y="1828800" />
                    //                 <a:ext cx="1663700" cy="1308100" />
                    //               </a:xfrm>
                    //               <a:blipFill dpi="0">
                    //                 <a:blip xmlns:r="http://schemas.openxmlformats.org/officeDocument/2006/relationships" xmlns:asvg="http://schemas.microsoft.com/office/drawing/2016/SVG/main" r:link="rId6">
                    //                   <a:extLst>
                    //                     <a:ext uri="{96DAC541-7B7A-43D3-8B79-37D633B846F1}">
                    //                       <asvg:svgBlip r:link="rId7" r:embed="rId8" />
                    //                     </a:ext>
                    //                   </a:extLst>
                    //                 </a:blip>
                    //                 <a:stretch>
                    //                   <a:fillRect />
                    //                 </a:stretch>
                    //               </a:blipFill>
                    //               <a:ln>
                    //                 <a:noFill />
                    //               </a:ln>
                    //             </p:spPr>
                    //             <p:style>
                    //               <a:lnRef idx="2">
                    //                 <a:schemeClr val="accent1">
                    //                   <a:shade val="50000" />
                    //                 </a:schemeClr>
                    //               </a:lnRef>
                    //               <a:fillRef idx="1">
                    //                 <a:schemeClr val="accent1" />
                    //               </a:fillRef>
                    //               <a:effectRef idx="0">
                    //                 <a:schemeClr val="accent1" />
                    //               </a:effectRef>
                    //               <a:fontRef idx="minor">
                    //                 <a:schemeClr val="lt1" />
                    //               </a:fontRef>
                    //             </p:style>
                    //           </p:sp>
                    //         </mc:Choice>
                    //         <mc:Fallback>
                    //           <p:pic>
                    //             <p:nvPicPr>
                    //               <p:cNvPr name="鍥剧墖 1" />
                    //               <p:cNvPicPr />
                    //               <p:nvPr />
                    //             </p:nvPicPr>
                    //             <p:blipFill dpi="0">
                    //               <a:blip r:embed="rId9" xmlns:r="http://schemas.openxmlformats.org/officeDocument/2006/relationships">
                    //                 <a:extLst>
                    //                   <a:ext uri="{28A0092B-C50C-407E-A947-70E740481C1C}">
                    //                     <a14:useLocalDpi xmlns:a14="http://schemas.microsoft.com/office/drawing/2010/main" val="0" />
                    //                   </a:ext>
                    //                 </a:extLst>
                    //               </a:blip>
                    //               <a:stretch>
                    //                 <a:fillRect />
                    //               </a:stretch>
                    //             </p:blipFill>
                    //             <p:spPr>
                    //               <a:xfrm>
                    //                 <a:off x="0" y="0" />
                    //                 <a:ext cx="1779134" cy="1350178" />
                    //               </a:xfrm>
                    //               <a:prstGeom prst="rect">
                    //                 <a:avLst />
                    //               </a:prstGeom>
                    //             </p:spPr>
                    //           </p:pic>
                    //         </mc:Fallback>
                    //       </mc:AlternateContent>
                    //     </a:graphicData>
                    //   </a:graphic>
                    // </p:graphicFrame>

                    var picture = shapeX.Descendants<DocumentFormat.OpenXml.Presentation.Picture>().FirstOrDefault();
                    // pictId stays 0 when there is no inner Picture or it lacks cNvPr. A 0 id
                    // never triggers the skip, because the frame id is compared only when pictId
                    // is nonzero.
                    uint pictId = 0;
                    if (picture != null && picture.NonVisualPictureProperties != null && picture.NonVisualPictureProperties.NonVisualDrawingProperties != null)
                    {
                        pictId = (uint)picture.NonVisualPictureProperties.NonVisualDrawingProperties.Id;
                    }
                    if (pictId != 0)
                    {
                        uint graphId = 0;
                        if (shapeX != null && shapeX.NonVisualGraphicFrameProperties != null && shapeX.NonVisualGraphicFrameProperties.NonVisualDrawingProperties != null)
                        {
                            graphId = (uint)shapeX.NonVisualGraphicFrameProperties.NonVisualDrawingProperties.Id;
                        }
                        if (graphId == pictId)
                        {
                            isPicture = true;
                        }
                    }
                    // Only frames that are not picture wrappers go through the hidden check and
                    // GraphicFrame.GetObject.
                    if (!isPicture)
                    {
                        var tnvDPr = shapeX.NonVisualGraphicFrameProperties;
                        if (tnvDPr != null && tnvDPr.NonVisualDrawingProperties != null && tnvDPr.NonVisualDrawingProperties.Hidden != null && tnvDPr.NonVisualDrawingProperties.Hidden)
                        {
                            continue;
                        }
                        try
                        {
                            var temp = shapeX.GetObject(slideId, openXmlDoc);
                            if (!("0").Equals(temp["ID"].ToString()))
                            {
                                sp.Add(temp);
                            }
                        }
                        catch (Exception ex)
                        {
                            AppLogger.LogEx("GetShapeObjects-GraphicFrame", ex);
                        }
                    }
                }
                if (item.GetType() == typeof(Picture))
                {
                    // A Picture reaches this branch only when its parent is not an mc:Fallback,
                    // because GetShapes has already removed those.
                    Picture shapeX = (Picture)item;
                    //父元素是AlternateContentFallback是为了应对如下情况,在Fallback中会保存
                    //<mc:AlternateContent xmlns:mc="http://schemas.openxmlformats.org/markup-compatibility/2006">
                    //  <mc:Choice Requires="asvg">
                    //    <p:sp>
                    //      <p:nvSpPr>
                    //        <p:cNvPr name="鍥剧墖 1" />
                    //        <p:cNvSpPr />
                    //        <p:nvPr />
                    //      </p:nvSpPr>
                    //      <p:spPr>
                    //        <a:xfrm>
                    //          <a:off x="8475070" y="2141220" />
                    //          <a:ext cx="1779134" cy="1350178" />
                    //        </a:xfrm>
                    //        <a:blipFill dpi="0">
                    //          <a:blip xmlns:r="http://schemas.openxmlformats.org/officeDocument/2006/relationships" xmlns:asvg="http://schemas.microsoft.com/office/drawing/2016/SVG/main" r:link="rId3">
                    //            <a:extLst>
                    //              <a:ext uri="{96DAC541-7B7A-43D3-8B79-37D633B846F1}">
                    //                <asvg:svgBlip r:link="rId4" r:embed="rId5" />
                    //              </a:ext>
                    //            </a:extLst>
                    //          </a:blip>
                    //          <a:stretch>
                    //            <a:fillRect />
                    //          </a:stretch>
                    //        </a:blipFill>
                    //        <a:ln>
                    //          <a:noFill />
                    //        </a:ln>
                    //      </p:spPr>
                    //      <p:style>
                    //        <a:lnRef idx="2">
                    //          <a:schemeClr val="accent1">
                    //            <a:shade val="50000" />
                    //          </a:schemeClr>
                    //        </a:lnRef>
                    //        <a:fillRef idx="1">
                    //          <a:schemeClr val="accent1" />
                    //        </a:fillRef>
                    //        <a:effectRef idx="0">
                    //          <a:schemeClr val="accent1" />
                    //        </a:effectRef>
                    //        <a:fontRef idx="minor">
                    //          <a:schemeClr val="lt1" />
                    //        </a:fontRef>
                    //      </p:style>
                    //    </p:sp>
                    //  </mc:Choice>
                    //  <mc:Fallback>
                    //    <p:pic>
                    //      <p:nvPicPr>
                    //        <p:cNvPr name="鍥剧墖 1" />
                    //        <p:cNvPicPr />
                    //        <p:nvPr />
                    //      </p:nvPicPr>
                    //      <p:blipFill dpi="0">
                    //        <a:blip r:embed="rId6" xmlns:r="http://schemas.openxmlformats.org/officeDocument/2006/relationships">
                    //          <a:extLst>
                    //            <a:ext uri="{28A0092B-C50C-407E-A947-70E740481C1C}">
                    //              <a14:useLocalDpi xmlns:a14="http://schemas.microsoft.com/office/drawing/2010/main" val="0" />
                    //            </a:ext>
                    //          </a:extLst>
                    //        </a:blip>
                    //        <a:stretch>
                    //          <a:fillRect />
                    //        </a:stretch>
                    //      </p:blipFill>
                    //      <p:spPr>
                    //        <a:xfrm>
                    //          <a:off x="8475070" y="2141220" />
                    //          <a:ext cx="1779134" cy="1350178" />
                    //        </a:xfrm>
                    //        <a:prstGeom prst="rect">
                    //          <a:avLst />
                    //        </a:prstGeom>
                    //      </p:spPr>
                    //    </p:pic>
                    //  </mc:Fallback>
                    //</mc:AlternateContent>
                    var tnvDPr = shapeX.NonVisualPictureProperties;
                    if (tnvDPr != null && tnvDPr.NonVisualDrawingProperties != null && tnvDPr.NonVisualDrawingProperties.Hidden != null && tnvDPr.NonVisualDrawingProperties.Hidden)
                    {
                        continue;
                    }
                    try
                    {
                        var temp = shapeX.GetObject(slideId, openXmlDoc);
                        if (!("0").Equals(temp["ID"].ToString()))
                        {
                            sp.Add(temp);
                        }
                    }
                    catch (Exception ex)
                    {
                        AppLogger.LogEx("GetShapeObjiects-Picture", ex);
                    }
                }
                // Plain shapes go through the same hidden check, try and ID filter. An empty
                // JObject returned for a null shape has no ID key.
                if (item.GetType() == typeof(Shape))
                {
                    Shape shapeX = (Shape)item;
                    var tnvDPr = shapeX.NonVisualShapeProperties;
                    if (tnvDPr != null && tnvDPr.NonVisualDrawingProperties != null && tnvDPr.NonVisualDrawingProperties.Hidden != null && tnvDPr.NonVisualDrawingProperties.Hidden)
                    {
                        continue;
                    }
                    try
                    {
                        var temp = shapeX.GetObject(slideId, openXmlDoc);
                        if (!("0").Equals(temp["ID"].ToString()))
                        {
                            sp.Add(temp);
                        }
                    }
                    catch (Exception ex)
                    {
                        AppLogger.LogEx("GetShapeObjects-Shape", ex);
                    }
                }
            }
            return sp;
        }
        /// <summary>
        /// 将一个GroupShape转换为一个对象,相当于是把组合视作一张图片(当然进去之后可以解组)
        /// </summary>
        /// <param name="shapeX"></param>
        /// <param name="slideId"></param>
        /// <param name="openXmlDoc"></param>
        /// <returns></returns>
        public static JObject GetObject(this GroupShape shapeX, uint slideId, PresentationDocument openXmlDoc)
        {
            // The group is exported as a single resource. The ID written here, and the id passed
            // to ExportShape, are both the group's own cNvPr id. transparent is fixed to "0" for
            // every group.
            JObject sp = new JObject();
            sp["ID"] = ShapeExtention.GetGroupId(shapeX).GetStr();
            JObject spInfo = shapeX.GetGroupInfo(openXmlDoc);
            // The object returned by appendAdd is carried forward as the result from here on.
            var newSp = sp.appendAdd(spInfo);
            newSp["transparent"] = "0";
            // ExportShape on the ExternInfo presentation, writing into its resourceDir, produces
            // the image of the whole group. GetJson positions it with the zoomed offset and extent
            // from grpSpPr's xfrm, so the group must have a TransformGroup.
            resourceInfo res = ExternInfo.CreateInstance().presentation.ExportShape(ExternInfo.CreateInstance().resourceDir, slideId, ShapeExtention.GetGroupId(shapeX));
            return newSp.appendAdd(res.GetJson(shapeX.GetGroupOffset().Zoom(), shapeX.GetGroupExtent().Zoom()));
        }
        /// <summary>
        /// 同理,把连接元素视作一张图片
        /// </summary>
        /// <param name="shapeX"></param>
        /// <param name="slideId"></param>
        /// <param name="openXmlDoc"></param>
        /// <returns></returns>
        public static JObject GetObject(this ConnectionShape shapeX, uint slideId, PresentationDocument openXmlDoc)
        {
            // Connectors use the same pattern as groups. The size comes from GetConnectionExtent,
            // which replaces a zero height with the outline width, so a straight horizontal line
            // still gets a non-flat extent.
            JObject sp = new JObject();
            sp["ID"] = ShapeExtention.GetConnectId(shapeX).GetStr();
            JObject spInfo = shapeX.GetConnectionInfo(openXmlDoc);
            var newSp = sp.appendAdd(spInfo);
            newSp["transparent"] = "0";
            resourceInfo res = ExternInfo.CreateInstance().presentation.ExportShape(ExternInfo.CreateInstance().resourceDir, slideId, ShapeExtention.GetConnectId(shapeX));
            return newSp.appendAdd(res.GetJson(shapeX.GetConnectionOffset().Zoom(), shapeX.GetConnectionExtent().Zoom()));
        }
        /// <summary>
        /// 将一个Shape转换为对象
        /// </summary>
        /// <param name="shapeX"></param>
        /// <param name="slideId"></param>
        /// <param name="openXmlDoc"></param>
        /// <returns></returns>
        public static JObject GetObject(this Shape shapeX, uint slideId, PresentationDocument openXmlDoc)
        {
            // A null shape yields an empty object with no ID. GetShapeObjects then fails on the
            // missing ID and logs it, so no entry is added.
            if (shapeX == null)
            {
                return new JObject();
            }
            JObject sp = new JObject();
            sp["ID"] = shapeX.GetShapeId().GetStr();
            JObject spInfo = shapeX.GetShapeInfo(openXmlDoc);
            sp = sp.appendAdd(spInfo);
            sp["transparent"] = "0";
            // Without a ph element the shape is ordinary, and its content decides how it is
            // rendered; with one, the placeholder type decides. nvSpPr and nvPr must exist, since
            // they are dereferenced unchecked. An ordinary shape without a TextBody gets no
            // resource and no Type, only ID, Info and transparent.
            if (shapeX.NonVisualShapeProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape.IsNull())
            {
                //非占位符的情况
                if (shapeX.TextBody.IsNotNull())
                {
                    // A TextMath element anywhere in the text body means an equation. The whole
                    // shape is then exported as an image, positioned by GetShapeOffset and
                    // GetShapeExtent.
                    var mathTexts = shapeX.TextBody.Descendants<DocumentFormat.OpenXml.Office2010.Drawing.TextMath>();
                    if (mathTexts.IsNotNull() && mathTexts.Count() > 0)
                    {
                        //含有公式
                        resourceInfo res = ExternInfo.CreateInstance().presentation.ExportShape(ExternInfo.CreateInstance().resourceDir, slideId, shapeX.GetShapeId());
                        sp = sp.appendAdd(res.GetJson(shapeX.GetShapeOffset().Zoom(), shapeX.GetShapeExtent().Zoom()));
                    }
                    else if (shapeX.ShapeProperties.GetFirstChild<CustomGeometry>().IsNotNull())
                    {
                        //自定义形状
                        resourceInfo res = ExternInfo.CreateInstance().presentation.ExportShape(ExternInfo.CreateInstance().resourceDir, slideId, shapeX.GetShapeId());
                        // For custom geometry the image still comes from ExportShape, but its
                        // offset and extent come from the live NetOffice shape through GetOffset
                        // and GetExtent, not from the OpenXML xfrm. ShapeProperties must be
                        // non-null for this test.
                        NetOffice.PowerPointApi.Shape pptShape = ExternInfo.CreateInstance().presentation.GetShape(slideId, shapeX.GetShapeId());
                        sp = sp.appendAdd(res.GetJson(pptShape.GetOffset().Zoom(), pptShape.GetExtent().Zoom()));
                    }
                    else if (shapeX.ShapeProperties.GetFirstChild<PresetGeometry>().IsNotNull() && !((shapeX.ShapeProperties.GetFirstChild<PresetGeometry>().Preset == ShapeTypeValues.Rectangle) && (!string.IsNullOrEmpty(shapeX.InnerText))))
                    {
                        // Preset geometry is exported as an image unless it is a rectangle with
                        // text. Example: an ellipse holding "A" lands here; a rect holding "A"
                        // falls through to the text board branch; a rect with empty InnerText also
                        // lands here.
                        resourceInfo res = ExternInfo.CreateInstance().presentation.ExportShape(ExternInfo.CreateInstance().resourceDir, slideId, shapeX.GetShapeId());
                        NetOffice.PowerPointApi.Shape pptShape = ExternInfo.CreateInstance().presentation.GetShape(slideId, shapeX.GetShapeId());
                        sp = sp.appendAdd(res.GetJson(pptShape.GetOffset().Zoom(), pptShape.GetExtent().Zoom()));
                    }
                    else if (!string.IsNullOrEmpty(shapeX.InnerText))
                    {
                        // HHTextBoard marks the shape as editable text built by GetShapeText. This
                        // branch is reached by a rectangle with text, or by text in a shape whose
                        // spPr has neither custGeom nor prstGeom.
                        sp["Type"] = "HHTextBoard";
                        sp["txt"] = shapeX.GetShapeText();
                    }
                    else
                    {
                        // Reached only when there is no equation, no custom or preset geometry and
                        // no text. The shape is exported as an image, positioned from the
                        // NetOffice shape.
                        resourceInfo res = ExternInfo.CreateInstance().presentation.ExportShape(ExternInfo.CreateInstance().resourceDir, slideId, shapeX.GetShapeId());
                        NetOffice.PowerPointApi.Shape pptShape = ExternInfo.CreateInstance().presentation.GetShape(slideId, shapeX.GetShapeId());
                        sp = sp.appendAdd(res.GetJson(pptShape.GetOffset().Zoom(), pptShape.GetExtent().Zoom()));
                    }
                }
            }
            else
            {
                // A typed placeholder is handled by type. Text-like types become text boards.
                // Content types are exported as images positioned by GetTransform2D, which may
                // take the position from the layout or master. Any other type leaves only ID, Info
                // and transparent.
                if (shapeX.NonVisualShapeProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape.Type.IsNotNull())
                {
                    var slidePart = shapeX.GetSlidePart();
                    switch (shapeX.NonVisualShapeProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape.Type.Value)
                    {
                        case PlaceholderValues.Title:
                        case PlaceholderValues.CenteredTitle:
                        case PlaceholderValues.SubTitle:
                        case PlaceholderValues.Body:
                        case PlaceholderValues.Header:
                        case PlaceholderValues.DateAndTime:
                        case PlaceholderValues.Footer:
                        case PlaceholderValues.SlideNumber:
                            sp["Type"] = "HHTextBoard";
                            sp["txt"] = shapeX.GetShapeText();
                            break;

                        case PlaceholderValues.Object:
                        case PlaceholderValues.Chart:
                        case PlaceholderValues.Table:
                        case PlaceholderValues.ClipArt:
                        case PlaceholderValues.Diagram:
                        case PlaceholderValues.Media:
                        case PlaceholderValues.SlideImage:
                        case PlaceholderValues.Picture:
                            // The position comes from OpenXML through GetShapeOffset and
                            // GetShapeExtent, so an empty content placeholder without its own xfrm
                            // is placed where the layout or master puts it.
                            resourceInfo res = ExternInfo.CreateInstance().presentation.ExportShape(ExternInfo.CreateInstance().resourceDir, slideId, shapeX.GetShapeId());
                            sp = sp.appendAdd(res.GetJson(shapeX.GetShapeOffset().Zoom(), shapeX.GetShapeExtent().Zoom()));
                            break;

                        default:

                            break;
                    }
                }
                else
                {
                    // A placeholder with no type attribute is treated as text when it has a
                    // TextBody; otherwise nothing is added beyond Info.
                    if (shapeX.TextBody.IsNotNull())
                    {
                        sp["Type"] = "HHTextBoard";
                        sp["txt"] = shapeX.GetShapeText();
                    }
                }
            }

            return sp;
        }
        /// <summary>
        /// 把picture视为一张图片
        /// </summary>
        /// <param name="shapeX"></param>
        /// <param name="slideId"></param>
        /// <param name="openXmlDoc"></param>
        /// <returns></returns>
        public static JObject GetObject(this Picture shapeX, uint slideId, PresentationDocument openXmlDoc)
        {
            JObject sp = new JObject();
            sp["ID"] = shapeX.GetPictureId().GetStr();
            // Here transparent is written before the Info merge, while the other overloads write
            // it after.
            sp["transparent"] = "0";
            JObject spInfo = shapeX.GetPictureInfo(openXmlDoc);
            sp = sp.appendAdd(spInfo);
            // Media is detected by videoFile or audioFile in nvPr. Each one resolves its r:link to
            // a reference relationship on the slide part and copies it into resourceDir with
            // CopyTo. Video passes the picture's cNvPr name to CopyTo; audio passes an empty name.
            var videoFromFile = shapeX.NonVisualPictureProperties.ApplicationNonVisualDrawingProperties.GetFirstChild<VideoFromFile>();
            var slidePart = shapeX.GetSlidePart();
            if (!videoFromFile.IsNull())
            {
                //视频
                var relationship = slidePart.GetReferenceRelationship(videoFromFile.Link.Value);
                StringValue name = shapeX.NonVisualPictureProperties.NonVisualDrawingProperties.Name;
                resourceInfo res = relationship.CopyTo(ExternInfo.CreateInstance().resourceDir, name);
                sp = sp.appendAdd(res.GetJson(shapeX.GetPictureOffset().Zoom(), shapeX.GetPictureExtent().Zoom()));
            }
            var audioFromFile = shapeX.NonVisualPictureProperties.ApplicationNonVisualDrawingProperties.GetFirstChild<AudioFromFile>();
            if (!audioFromFile.IsNull())
            {
                //音频
                var relationship = slidePart.GetReferenceRelationship(audioFromFile.Link.Value);
                resourceInfo res = relationship.CopyTo(ExternInfo.CreateInstance().resourceDir, "");
                sp = sp.appendAdd(res.GetJson(shapeX.GetPictureOffset().Zoom(), shapeX.GetPictureExtent().Zoom()));
            }
            // The image paths below run only when nothing merged so far has put a Type key into
            // sp. A plain picture, with no media merged, always reaches them.
            if (!sp.ContainsKey("Type"))
            {
                // When a NetOffice presentation is open, the picture is exported from it and
                // positioned by the live shape. Otherwise the image is taken directly from the
                // package.
                if (ExternInfo.CreateInstance().presentation != null)
                {
                    //如果有NetOffice版本的presentation则会取用过来			
                    resourceInfo res = ExternInfo.CreateInstance().presentation.ExportShape(ExternInfo.CreateInstance().resourceDir, slideId, ShapeExtention.GetPictureId(shapeX));
                    NetOffice.PowerPointApi.Shape pptShape = ExternInfo.CreateInstance().presentation.GetShape(slideId, ShapeExtention.GetPictureId(shapeX));
                    sp = sp.appendAdd(res.GetJson(pptShape.GetOffset().Zoom(), pptShape.GetExtent().Zoom()));
                }
                else
                {
                    // An r:embed id resolves to a package part, which is copied only when it is an
                    // ImagePart. An r:link id resolves to a reference relationship, which is
                    // copied with CopyTo. A blip carrying both ids merges both results, one after
                    // the other. blipFill and blip must exist here.
                    if (!shapeX.BlipFill.Blip.Embed.IsNull())
                    {
                        var part = slidePart.GetPartById(shapeX.BlipFill.Blip.Embed);
                        if (part.GetType() == typeof(ImagePart))
                        {
                            resourceInfo res = ((ImagePart)part).CopyStreamTo(ExternInfo.CreateInstance().resourceDir, "");
                            sp = sp.appendAdd(res.GetJson(shapeX.GetPictureOffset().Zoom(), shapeX.GetPictureExtent().Zoom()));
                        }
                    }
                    if (!shapeX.BlipFill.Blip.Link.IsNull())
                    {
                        var relationship = slidePart.GetReferenceRelationship(shapeX.BlipFill.Blip.Link);
                        resourceInfo res = relationship.CopyTo(ExternInfo.CreateInstance().resourceDir, "");
                        sp = sp.appendAdd(res.GetJson(shapeX.GetPictureOffset().Zoom(), shapeX.GetPictureExtent().Zoom()));
                    }
                }
            }
            return sp;
        }
        /// <summary>
        /// 把graphicFrame视为一张图片
        /// </summary>
        /// <param name="shapeX"></param>
        /// <param name="slideId"></param>
        /// <param name="openXmlDoc"></param>
        /// <returns></returns>
        public static JObject GetObject(this GraphicFrame shapeX, uint slideId, PresentationDocument openXmlDoc)
        {
            JObject sp = new JObject();
            sp["ID"] = shapeX.GetGraphicId().GetStr();
            JObject spInfo = shapeX.GetGraphicInfo(openXmlDoc);
            sp = sp.appendAdd(spInfo);
            // The slide part is needed to resolve the OLE object's r:id, either to an embedded
            // part or to an external relationship.
            var slidePart = shapeX.GetSlidePart();
            // Only an mc:AlternateContent that is a direct child of graphicData is searched. The
            // first OleObject found anywhere inside it is used.
            var newOleNode = shapeX.Graphic.GraphicData.GetFirstChild<DocumentFormat.OpenXml.AlternateContent>();
            if (!newOleNode.IsNull())
            {
                var oleObjNode = newOleNode.Descendants<OleObject>().FirstOrDefault();
                if (!oleObjNode.IsNull())
                {
                    try
                    {
                        var oleData = oleObjNode.GetFirstChild<OleObjectEmbed>();
                        // An OleObject with an embed child keeps its data in a package part found
                        // by r:id, and that stream is copied. Without one, the same r:id names a
                        // reference relationship, which is copied instead. An exception is logged
                        // and leaves sp as it was before the try, so the export below still runs.
                        resourceInfo res = oleData.IsNotNull() ? slidePart.GetPartById(oleObjNode.Id).CopyStreamTo(ExternInfo.CreateInstance().resourceDir) : slidePart.GetReferenceRelationship(oleObjNode.Id).CopyTo(ExternInfo.CreateInstance().resourceDir, "");
                        sp = sp.appendAdd(res.GetJson(shapeX.GetGraphicOffset().Zoom(), shapeX.GetGraphicExtent().Zoom()));
                    }
                    catch (Exception e)
                    {
                        AppLogger.LogEx("GetObject-GraphicFrame", e);
                    }
                }
            }
            // Any frame that gained no Type key is exported whole as an image from NetOffice. This
            // covers frames with no OLE object and frames whose OLE copy failed. It is positioned
            // by the frame's own p:xfrm, which must therefore exist.
            if (!sp.ContainsKey("Type"))
            {
                resourceInfo res = ExternInfo.CreateInstance().presentation.ExportShape(ExternInfo.CreateInstance().resourceDir, slideId, ShapeExtention.GetGraphicId(shapeX));
                sp = sp.appendAdd(res.GetJson(shapeX.GetGraphicOffset().Zoom(), shapeX.GetGraphicExtent().Zoom()));
            }
            return sp;
        }
        /// <summary>
        /// 过滤Shape,获得继承而来的Shape
        /// 先基于Type进行筛选
        /// 然后基于index,再基于size进行筛选
        /// </summary>
        /// <param name="treeShape"></param>
        /// <param name="shape"></param>
        /// <returns></returns>
        public static IEnumerable<Shape> Filter(this IEnumerable<Shape> treeShape, Shape shape)
        {
            //可能查找到的结果也不止一个

            var findATreeShape = new List<Shape>();
            Shape parentShape = null;
            if (parentShape.IsNotNull())
            {
                findATreeShape.Add(parentShape);
                return findATreeShape;
            }
            // Step one: when the target has a placeholder type, the candidates are the tree shapes
            // with the same type. Example: a target of type body with idx 1, against tree shapes
            // {title, body idx 1, body idx 2}, gives two candidates.
            if (shape.IsPlaceholderOk("Type"))
            {
                //Filter Type
                findATreeShape = treeShape.Where(x => x.IsPlaceholderOk("Type")).ToList().Where(x => x.NonVisualShapeProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape.Type.Value == shape.NonVisualShapeProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape.Type.Value).ToList();
            }
            //Filter Index
            if (shape.IsPlaceholderOk("Index"))
            {
                // The index step either searches the whole tree by idx, when the type step found
                // nothing or was skipped, or narrows an ambiguous list of several candidates. A
                // single candidate is kept unchanged. Continuing the example, idx 1 leaves only
                // the body shape with idx 1.
                if (findATreeShape.Count() == 0)
                {
                    findATreeShape = treeShape.Where(x => x.IsPlaceholderOk("Index")).ToList();
                    findATreeShape = findATreeShape.Where(x => x.NonVisualShapeProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape.Index.Value == shape.NonVisualShapeProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape.Index.Value).ToList();
                }
                else if (findATreeShape.Count() > 1)
                {
                    findATreeShape = findATreeShape.Where(x => x.IsPlaceholderOk("Index") && x.NonVisualShapeProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape.Index.Value == shape.NonVisualShapeProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape.Index.Value).ToList();
                }
            }
            //Filter Size
            if (shape.IsPlaceholderOk("Size"))
            {
                // Size follows the same rule as Index. The result can still hold several shapes or
                // none, and every caller in this file takes FirstOrDefault.
                if (findATreeShape.Count() == 0)
                {
                    findATreeShape = treeShape.Where(x => x.IsPlaceholderOk("Size")).ToList();
                    findATreeShape = findATreeShape.Where(x => x.NonVisualShapeProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape.Size.Value == shape.NonVisualShapeProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape.Size.Value).ToList();
                }
                else if (findATreeShape.Count() > 1)
                {
                    findATreeShape = findATreeShape.Where(x => x.IsPlaceholderOk("Size") && x.NonVisualShapeProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape.Size.Value == shape.NonVisualShapeProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape.Size.Value).ToList();
                }
            }

            return findATreeShape;
        }
        /// <summary>
        /// 过滤Picture
        /// </summary>
        /// <param name="treeShape"></param>
        /// <param name="shape"></param>
        /// <returns></returns>
        public static IEnumerable<Shape> Filter(this IEnumerable<Shape> treeShape, Picture shape)
        {
            // Uses the same three-step narrowing as the Shape overload: type, then idx, then size.
            // It compares each tree Shape's ph with the picture's ph in nvPicPr.
            IEnumerable<Shape> findATreeShape = new List<Shape>();
            if (shape.IsPlaceholderOk("Type"))
            {
                findATreeShape = treeShape.Where(x => x.IsPlaceholderOk("Type")).ToList().Where(x => x.NonVisualShapeProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape.Type.Value == shape.NonVisualPictureProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape.Type.Value).ToList();
            }
            if (shape.IsPlaceholderOk("Index"))
            {
                if (findATreeShape.Count() == 0)
                {
                    findATreeShape = treeShape.Where(x => x.IsPlaceholderOk("Index")).ToList();
                    findATreeShape = findATreeShape.Where(x => x.NonVisualShapeProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape.Index.Value == shape.NonVisualPictureProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape.Index.Value).ToList();
                }
                else if (findATreeShape.Count() > 1)
                {
                    findATreeShape = findATreeShape.Where(x => x.IsPlaceholderOk("Index") && x.NonVisualShapeProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape.Index.Value == shape.NonVisualPictureProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape.Index.Value).ToList();
                }
            }
            if (shape.IsPlaceholderOk("Size"))
            {
                if (findATreeShape.Count() == 0)
                {
                    findATreeShape = treeShape.Where(x => x.IsPlaceholderOk("Size")).ToList();
                    findATreeShape = findATreeShape.Where(x => x.NonVisualShapeProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape.Size.Value == shape.NonVisualPictureProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape.Size.Value).ToList();
                }
                else if (findATreeShape.Count() > 1)
                {
                    findATreeShape = findATreeShape.Where(x => x.IsPlaceholderOk("Size") && x.NonVisualShapeProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape.Size.Value == shape.NonVisualPictureProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape.Size.Value).ToList();
                }
            }
            return findATreeShape;
        }

        /// <summary>
        /// 获得占位符
        /// </summary>
        /// <param name="holder"></param>
        /// <returns></returns>
        public static PlaceholderShape GetPlaceholderShape(this Shape holder)
        {
            // Returns null for a null holder. A non-null holder must have nvSpPr and nvPr, which
            // are read unchecked.
            PlaceholderShape res = null;
            if (holder.IsNotNull())
            {
                res = holder.NonVisualShapeProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape;
            }
            return res;
        }
        /// <summary>
        /// 获得picture的占位符
        /// </summary>
        /// <param name="holder"></param>
        /// <returns></returns>
        public static PlaceholderShape GetPlaceholderShape(this Picture holder)
        {
            // The picture counterpart reads the ph from nvPicPr and returns null for a null
            // holder.
            PlaceholderShape res = null;
            if (holder.IsNotNull())
            {
                res = holder.NonVisualPictureProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape;
            }
            return res;
        }
        /// <summary>
        /// 判断是否是占位符
        /// </summary>
        /// <param name="holder"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsPlaceholderOk(this Shape holder, string value = "")
        {
            // With an empty value the result is true whenever a ph element exists. With a name
            // such as Type, Index or Size, that PlaceholderShape property is read by reflection,
            // and the result is true only when the attribute is present. Example: a ph with only
            // type="title" gives true for "Type" and false for "Index".
            var res = holder.NonVisualShapeProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape.IsNotNull();
            if (res && (!string.IsNullOrEmpty(value)))
            {
                res = typeof(PlaceholderShape).GetProperty(value).GetValue(holder.NonVisualShapeProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape, null).IsNotNull();
            }
            return res;
        }
        /// <summary>
        /// This is the picture overload of the same test. It reads the ph from nvPicPr, so Filter
        /// can match a picture placeholder against layout and master shapes.
        /// </summary>
        public static bool IsPlaceholderOk(this Picture holder, string value = "")
        {
            var res = holder.NonVisualPictureProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape.IsNotNull();
            if (res && (!string.IsNullOrEmpty(value)))
            {
                res = typeof(PlaceholderShape).GetProperty(value).GetValue(holder.NonVisualPictureProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape, null).IsNotNull();
            }
            return res;
        }
        /// <summary>
        /// Converts one paragraph's merged properties to JSON with keys aligen, linespacing,
        /// spacebefore, spaceafter and bullet. The key is spelled aligen here and in
        /// AddLevelPropertiesToJson. A null textType gives an empty object.
        /// </summary>
        public static JObject GetJson(this TextParagraphPropertiesType textType, BodyProperties bodyProperties)
        {
            JObject res = new JObject();
            if (textType.IsNotNull())
            {
                //先找aligen以及align属性
                res["aligen"] = "left";
                // An explicit algn wins: right, center and justified map to words, and any other
                // value stays left. Only when algn is absent can a bodyPr anchor of ctr turn the
                // paragraph to center. That is how a CenteredTitle placeholder gets centered text,
                // since GetShapeText sets its anchor to Center.
                if (textType.Alignment.IsNotNull())
                {
                    switch (textType.Alignment.Value)
                    {
                        case TextAlignmentTypeValues.Right:
                            res["aligen"] = "right";
                            break;
                        case TextAlignmentTypeValues.Center:
                            res["aligen"] = "center";
                            break;
                        case TextAlignmentTypeValues.Justified:
                            res["aligen"] = "justified";
                            break;
                        default:
                            break;
                    }
                }
                else if (bodyProperties.IsNotNull() && bodyProperties.Anchor.IsNotNull() && bodyProperties.Anchor.Value == TextAnchoringTypeValues.Center)
                {
                    res["aligen"] = "center";
                }
                res["linespacing"] = textType.LineSpacing.Get();
                res["spacebefore"] = textType.SpaceBefore.Get();
                res["spaceafter"] = textType.SpaceAfter.Get();
                //获取项目符号
                if (textType.IsNotNull())
                {
                    JObject bullet = new JObject();
                    bullet["type"] = "none";
                    var autoNumberBullet = textType.GetFirstChild<AutoNumberedBullet>();
                    if (autoNumberBullet.IsNotNull())
                    {
                        bullet["type"] = "number";
                    }
                    var characterBullet = textType.GetFirstChild<CharacterBullet>();
                    if (characterBullet.IsNotNull())
                    {
                        bullet["type"] = "character";
                        // Only the first character of buChar's char attribute is inspected. Code
                        // 110 or 112 gives value -3 and any other character gives -1; a picture
                        // bullet also reports character with -1.
                        var charHex = System.Convert.ToInt32((characterBullet.Char.Value).ToCharArray()[0]);
                        var number = -1;
                        if (charHex == 110 || charHex == 112)
                        {
                            number = -3;
                        }
                        bullet["value"] = number;
                    }
                    var pictureBullet = textType.GetFirstChild<PictureBullet>();
                    if (pictureBullet.IsNotNull())
                    {
                        bullet["type"] = "character";
                        bullet["value"] = -1;
                    }
                    res["bullet"] = bullet;
                }
            }
            return res;
        }
        /// <summary>
        /// A null offset gives (0,0). Both coordinates are converted with GetPix.
        /// </summary>
        public static PointF Get(this Offset offset)
        {
            PointF res = new PointF();
            if (offset.IsNotNull())
            {
                res.X = offset.X.GetPix();
                res.Y = offset.Y.GetPix();
            }
            return res;
        }
        /// <summary>
        /// Returns (0,0) when grpSpPr has no xfrm, while GetGroupOffset dereferences the xfrm
        /// directly.
        /// </summary>
        public static PointF GetGroupShapeOffset(this GroupShape shapeX)
        {
            PointF res = new PointF();
            if (!shapeX.GroupShapeProperties.TransformGroup.IsNull())
            {
                res = shapeX.GroupShapeProperties.TransformGroup.Offset.Get();
            }
            return res;
        }
        /// <summary>
        /// Returns an object with bodyProperties and content. content holds one entry per
        /// paragraph, each with properties and a line array of text pieces. All inherited styles
        /// are gathered before any paragraph is read: the master text style chosen by placeholder
        /// type, then for placeholders the matching master and layout shapes, then the shape's own
        /// bodyPr.
        /// </summary>
        public static JObject GetShapeText(this Shape shape)
        {
            JObject sp = new JObject();
            JArray cons = new JArray();
            var slidePart = shape.GetSlidePart();
            // An empty argument makes IsPlaceholderOk test only whether a ph element exists.
            // Master and layout matching below happens only when it does.
            var isPlaceholderShape = shape.IsPlaceholderOk("");//非占位符则又不同的处理方式
            //在各级中查询Shape

            BodyProperties sourceBodyProperties = new BodyProperties();
            // These defaults accumulate the inherited paragraph and run properties. Each paragraph
            // later starts from a clone of them, so they must hold only inherited values, never
            // one paragraph's own.
            DocumentFormat.OpenXml.Drawing.DefaultParagraphProperties defparaProperties = new DocumentFormat.OpenXml.Drawing.DefaultParagraphProperties();
            DocumentFormat.OpenXml.Drawing.DefaultRunProperties defRunProperties = new DocumentFormat.OpenXml.Drawing.DefaultRunProperties();

            ThemePart theme = null;
            //处理不同的属性信息
            DocumentFormat.OpenXml.Presentation.SlideMaster slideMaster = null;
            SlideLayout slideLayout = null;
            //shape所储存的属性信息
            if (slidePart.IsNotNull())
            {
                // Layout and master are reached through the slide part, and each stays null if
                // that chain is broken. Every later use checks for null before reading them.
                if (slidePart.SlideLayoutPart.IsNotNull())
                {
                    slideLayout = slidePart.SlideLayoutPart.SlideLayout;
                    if (slidePart.SlideLayoutPart.SlideMasterPart.IsNotNull() &&
                    slidePart.SlideLayoutPart.SlideMasterPart.SlideMaster.IsNotNull())
                    {
                        slideMaster = slidePart.SlideLayoutPart.SlideMasterPart.SlideMaster;
                    }

                }
            }
            // theme is set only here, so a shape with no master gets no theme, and theme defaults
            // and scheme colors are skipped. For a typed placeholder, the master's text style for
            // the slide shape's type is applied first; a CenteredTitle also gets anchor ctr.
            if (slideMaster.IsNotNull())
            {
                theme = slidePart.SlideLayoutPart.SlideMasterPart.ThemePart;
                if (shape.IsPlaceholderOk("Type"))
                {
                    //首先找母版中的Style
                    if (shape.NonVisualShapeProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape.Type.Value == PlaceholderValues.CenteredTitle)
                    {
                        sourceBodyProperties.Anchor = new EnumValue<TextAnchoringTypeValues>(TextAnchoringTypeValues.Center);
                    }
                    //顺序是不一样的
                    if (slideMaster.TextStyles.IsNotNull())
                    {
                        // Title and CenteredTitle take titleStyle, Body and SubTitle take
                        // bodyStyle, and every other type takes otherStyle.
                        switch (shape.NonVisualShapeProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape.Type.Value)
                        {
                            case PlaceholderValues.Title:
                            case PlaceholderValues.CenteredTitle:
                                if (slideMaster.TextStyles.TitleStyle.IsNotNull())
                                {
                                    slideMaster.TextStyles.TitleStyle.applyStyle(defparaProperties, defRunProperties);
                                }
                                break;
                            case PlaceholderValues.Body:
                            case PlaceholderValues.SubTitle:
                                if (slideMaster.TextStyles.BodyStyle.IsNotNull())
                                {
                                    slideMaster.TextStyles.BodyStyle.applyStyle(defparaProperties, defRunProperties);
                                }
                                break;
                            default:
                                if (slideMaster.TextStyles.OtherStyle.IsNotNull())
                                {
                                    slideMaster.TextStyles.OtherStyle.applyStyle(defparaProperties, defRunProperties);
                                }
                                break;
                        }
                    }
                }
            }

            // Placeholders also inherit from the matching master shape and then the matching
            // layout shape. The layout's bodyPr and lstStyle are therefore bound or applied after
            // the master's.
            if (isPlaceholderShape)
            {
                if (slideMaster.IsNotNull())
                {
                    //     在母版中查找一样结构的元素
                    var masterShape = slideMaster.CommonSlideData.ShapeTree.Descendants<Shape>().Filter(shape).FirstOrDefault();
                    // The master shape is matched by type, idx and size. Its text style is chosen
                    // by the master shape's type, which can differ from the slide shape's when the
                    // match came from idx, and is applied on top of the earlier one. Then the
                    // master shape's bodyPr is bound and its lstStyle applied.
                    if (masterShape.IsNotNull() && slideMaster.TextStyles.IsNotNull())
                    {
                        if (masterShape.IsPlaceholderOk("Type"))
                        {
                            switch (masterShape.NonVisualShapeProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape.Type.Value)
                            {
                                case PlaceholderValues.CenteredTitle:
                                case PlaceholderValues.Title:
                                    if (slideMaster.TextStyles.TitleStyle.IsNotNull())
                                    {
                                        slideMaster.TextStyles.TitleStyle.applyStyle(defparaProperties, defRunProperties);
                                    }
                                    if (masterShape.TextBody.IsNotNull() && masterShape.TextBody.BodyProperties.IsNotNull())
                                    {
                                        sourceBodyProperties = sourceBodyProperties.Bind(masterShape.TextBody.BodyProperties);
                                    }
                                    if (masterShape.TextBody.IsNotNull() && masterShape.TextBody.ListStyle.IsNotNull())
                                    {
                                        masterShape.TextBody.ListStyle.applyStyle(defparaProperties, defRunProperties);
                                    }
                                    break;
                                case PlaceholderValues.Body:
                                case PlaceholderValues.SubTitle:
                                    if (slideMaster.TextStyles.BodyStyle.IsNotNull())
                                    {
                                        slideMaster.TextStyles.BodyStyle.applyStyle(defparaProperties, defRunProperties);
                                    }
                                    if (masterShape.TextBody.IsNotNull() && masterShape.TextBody.BodyProperties.IsNotNull())
                                    {
                                        sourceBodyProperties = sourceBodyProperties.Bind(masterShape.TextBody.BodyProperties);
                                    }
                                    if (masterShape.TextBody.IsNotNull() && masterShape.TextBody.ListStyle.IsNotNull())
                                    {
                                        masterShape.TextBody.ListStyle.applyStyle(defparaProperties, defRunProperties);
                                    }
                                    break;
                                default:
                                    if (slideMaster.TextStyles.OtherStyle.IsNotNull())
                                    {
                                        slideMaster.TextStyles.OtherStyle.applyStyle(defparaProperties, defRunProperties);
                                    }
                                    if (masterShape.TextBody.IsNotNull() && masterShape.TextBody.BodyProperties.IsNotNull())
                                    {
                                        sourceBodyProperties = sourceBodyProperties.Bind(masterShape.TextBody.BodyProperties);
                                    }
                                    if (masterShape.TextBody.IsNotNull() && masterShape.TextBody.ListStyle.IsNotNull())
                                    {
                                        masterShape.TextBody.ListStyle.applyStyle(defparaProperties, defRunProperties);
                                    }
                                    break;
                            }
                        }

                    }

                }

                //在slideLayout中查询Shape
                if (slideLayout.IsNotNull())
                {
                    // The layout shape is matched the same way. Only its bodyPr and lstStyle are
                    // used, not a master text style.
                    var layoutshape = slideLayout.CommonSlideData.ShapeTree.Descendants<Shape>().Filter(shape).FirstOrDefault();

                    if (layoutshape.IsNotNull())
                    {

                        if (layoutshape.TextBody.IsNotNull() && layoutshape.TextBody.BodyProperties.IsNotNull())
                        {
                            sourceBodyProperties = sourceBodyProperties.Bind(layoutshape.TextBody.BodyProperties);
                        }
                        if (layoutshape.TextBody.IsNotNull() && layoutshape.TextBody.ListStyle.IsNotNull())
                        {
                            layoutshape.TextBody.ListStyle.applyStyle(defparaProperties, defRunProperties);
                        }
                    }
                }
            }
            // Without a TextBody nothing below runs, bodyProperties is not written and content is
            // an empty array.
            if (shape.TextBody.IsNotNull())
            {
                //在幻灯片中查找Shape
                sourceBodyProperties = sourceBodyProperties.Bind(shape.TextBody.BodyProperties);

                // bodyProperties is the merged bodyPr: master, then layout, then the shape's own.
                JObject mSourceBodyProperties = sourceBodyProperties.Get();
                sp["bodyProperties"] = mSourceBodyProperties;
                //取到段落渲染和字符渲染
                //渲染的流程是 统一走一层 再单独渲染第一个段落的第一个字符和最后一个段落的最后一个字符
                //多段落和多字符(GetShapeJson)
                //单段落和单字符(GetJson(BodyProperties bodyProperties))
                //渲染TextBody

                //添加TextShape中所有的段落级别的样式
                var defaultTextParagraphProperties = GetTextShapeListStyleLevelsJson(shape);
                //添加母版中TextShape中所有段落的样式
                var defaultMasterTextParagraphProperties = GetMasterOtherStyleLevelsJson(slideMaster);
                //逐段进行处理
                var ps = shape.TextBody.Descendants<Paragraph>();
                // Produces one content entry per a:p in document order. Each entry holds
                // properties (paragraph JSON) and line (the text pieces).
                for (int i = 0; i < ps.Count(); i++)
                {
                    //段落中的内容
                    TextParagraphPropertiesType shpTextParagraphProperties = (DefaultParagraphProperties)defparaProperties.Clone();
                    var pitem = ps.ElementAt(i);
                    //获取段落信息
                    if (pitem.ParagraphProperties.IsNotNull())
                    {
                        // Each paragraph starts from a fresh clone of the inherited defaults, so
                        // one paragraph's pPr cannot leak into the next.
                        shpTextParagraphProperties = shpTextParagraphProperties.Bind(pitem.ParagraphProperties);
                    }
                    //单段Json
                    JObject sptext = new JObject();
                    // GetJson receives the merged bodyPr, so a paragraph without algn can fall
                    // back to the anchor.
                    sptext["properties"] = GetJson(shpTextParagraphProperties, sourceBodyProperties);
                    JArray texts = new JArray();
                    //获取段落中最低层的txt
                    var pitems = pitem.Descendants().Where(x => x.GetType() == typeof(Run) || x.GetType() == typeof(Field)).ToList();

                    // Only Run and Field elements count as text. Line breaks and other children of
                    // the paragraph add nothing to line.
                    if (pitems.Count() > 0)
                    {
                        while (pitems.Count() > 0)
                        {
                            // Takes and removes the head of the list on each pass, so pieces are
                            // emitted in document order.
                            var first = pitems.Take(1).First();
                            pitems.Remove(first);
                            //每一个Paragraph都获得property
                            JObject textProperties = first.Get(theme, defRunProperties);
                            // After the run's own properties and baseline are read, empty fields
                            // are filled in this order, where the first source to fill a field
                            // wins: the shape's lstStyle level, the theme's objectDefaults, the
                            // master's otherStyle level, and finally the fixed values below.
                            ProcessSubscript(first, textProperties);
                            //处理TextShape样式
                            UpdateTextShapeLevelProperties(pitem, textProperties, defaultTextParagraphProperties);
                            //处理TextShape主题样式
                            UpdateTextShapeThemeDefaultProperties(textProperties, theme);
                            //处理母版中TextShape和Themes的样式
                            UpdateTextShapeLevelProperties(pitem, textProperties, defaultMasterTextParagraphProperties);

                            //如果还没有字号则默认为18
                            if (Convert.ToDouble(textProperties["fontsize"]) == 0)
                            {
                                // A size still 0 after all sources becomes 18, passed through Zoom
                                // like every other size.
                                float fontSize = 18;
                                textProperties["fontsize"] = fontSize.Zoom();
                            }

                            // The Latin family, East Asian family and color also get fixed
                            // fallbacks when every style source left them empty.
                            if (string.IsNullOrEmpty(Convert.ToString(textProperties["latinFamily"])))
                            {
                                textProperties["latinFamily"] = "Calibri";
                            }
                            if (string.IsNullOrEmpty(Convert.ToString(textProperties["eastAsianFamily"])))
                            {
                                textProperties["eastAsianFamily"] = "宋体";
                            }
                            if (string.IsNullOrEmpty(Convert.ToString(textProperties["color"])))
                            {
                                textProperties["color"] = "#000000";
                            }
                            // splitByEn breaks the run text into pieces. Each piece gets its own
                            // deep copy of the properties, so setting family on one piece does not
                            // change the others.
                            var textarr = first.GetText().splitByEn();
                            if (textarr.Count > 0)
                            {
                                foreach (var x in textarr)
                                {
                                    JObject text = new JObject();
                                    text["text"] = x;
                                    text["properties"] = textProperties.DeepClone();
                                    if (x.Length > 0)
                                    {
                                        bool isLatin = false;
                                        //En的范围0x0000~0x00FF
                                        //CN >0xff 
                                        char firstchar = x.ToCharArray()[0];
                                        // The family depends only on a piece's first character:
                                        // U+0000 to U+00FF uses latinFamily, anything above uses
                                        // eastAsianFamily. Example: "Hello" starts with U+0048 and
                                        // takes the Latin family; a piece starting with U+4F60
                                        // takes the East Asian one.
                                        if (firstchar >= '\u0000' && firstchar <= '\u00FF')
                                        {
                                            isLatin = true;
                                        }
                                        if (isLatin)
                                        {
                                            text["properties"]["family"] = text["properties"]["latinFamily"];
                                        }
                                        else
                                        {
                                            text["properties"]["family"] = text["properties"]["eastAsianFamily"];
                                        }
                                    }
                                    else
                                    {
                                        // An empty piece has no first character and uses the Latin
                                        // family.
                                        text["properties"]["family"] = text["properties"]["latinFamily"];
                                    }

                                    ((JObject)text["properties"]).Remove("latinFamily");
                                    ((JObject)text["properties"]).Remove("eastAsianFamily");

                                    // Once family is chosen, the two source keys have been
                                    // removed, so every text piece carries a single family key.
                                    texts.Add(text);
                                }
                            }
                        }
                    }
                    else if (i + 1 == ps.Count())
                    {
                        // An empty last paragraph, with no runs or fields, gets bullet type none,
                        // so a trailing empty line shows no bullet. Empty paragraphs earlier in
                        // the body keep their bullet.
                        sptext["properties"]["bullet"]["type"] = "none";
                    }
                    sptext["line"] = texts;
                    cons.Add(sptext);
                }
            }
            sp["content"] = cons;
            return sp;
        }

        /// <summary>
        /// 处理上标和下标
        /// </summary>
        /// <param name="runOrField"></param>
        /// <param name="propertiesJson"></param>
        private static void ProcessSubscript(OpenXmlElement runOrField, JObject propertiesJson)
        {
            if (runOrField == null)
            {
                return;
            }

            // runProperties comes from a Run's rPr, or from a Field's rPr when the element is a
            // field.
            RunProperties runProperties = null;
            if (runProperties == null)
            {
                //文本 有些行间公式字体也属于Run类型
                var txtRun = runOrField as Run;
                if (txtRun != null)
                {
                    runProperties = txtRun.RunProperties;
                }
            }
            if (runProperties == null)
            {
                //域
                var txtField = runOrField as Field;
                if (txtField != null)
                {
                    runProperties = txtField.RunProperties;
                }
            }

            if (runProperties != null)
            {
                // A positive baseline sets vertical-align to super and a negative one sets it to
                // sub; zero or absent leaves the key unset. Example: 30000 gives super and -25000
                // gives sub.
                if ((runProperties.Baseline) != null)
                {
                    if ((int)(runProperties.Baseline) > 0)
                    {
                        propertiesJson["vertical-align"] = "super";

                    }
                    else if ((int)(runProperties.Baseline) < 0)
                    {
                        propertiesJson["vertical-align"] = "sub";

                    }
                }
            }
        }
        /// <summary>
        /// Fills empty fields from the first defRPr under the theme's objectDefaults. A field that
        /// is already set is left alone, so values from the shape's list style keep priority.
        /// </summary>
        private static void UpdateTextShapeThemeDefaultProperties(JObject propertiesJson, ThemePart theme)
        {
            if (theme != null && theme.Theme != null && theme.Theme.ObjectDefaults != null)
            {
                //默认值
                var defaultRunProperties = theme.Theme.ObjectDefaults.Descendants<DefaultRunProperties>().FirstOrDefault();
                if (defaultRunProperties != null)
                {
                    var latinFont = defaultRunProperties.Descendants<LatinFont>().FirstOrDefault();
                    if (latinFont != null && string.IsNullOrEmpty(Convert.ToString(propertiesJson["latinFamily"])))
                    {
                        propertiesJson["latinFamily"] = latinFont.Typeface.Get();
                    }
                    var eastAsianFont = defaultRunProperties.Descendants<EastAsianFont>().FirstOrDefault();
                    if (eastAsianFont != null && string.IsNullOrEmpty(Convert.ToString(propertiesJson["eastAsianFamily"])))
                    {
                        propertiesJson["eastAsianFamily"] = eastAsianFont.Typeface.Get();
                    }
                    if (Convert.ToDouble(propertiesJson["fontsize"]) == 0)
                    {
                        // sz counts hundredths of a point, so 1800 becomes 18 before Zoom. A
                        // result of 0 leaves the field for the later fallbacks.
                        float fontSize = defaultRunProperties.FontSize.Get();
                        if (fontSize != 0)
                        {
                            propertiesJson["fontsize"] = (fontSize / 100).Zoom();
                        }
                    }
                    if (string.IsNullOrEmpty(Convert.ToString(propertiesJson["color"])))
                    {
                        // The color is taken from the first schemeClr under defRPr, resolved
                        // against the theme and written as an HTML color string.
                        var fillcolor = defaultRunProperties.Descendants<SchemeColor>().FirstOrDefault();
                        if (fillcolor != null)
                        {
                            propertiesJson["color"] = System.Drawing.ColorTranslator.ToHtml(fillcolor.Get(theme));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty object when there is no master. Otherwise it maps otherStyle lvl1pPr
        /// through lvl9pPr to keys "0" to "8", which match a paragraph's lvl attribute. A level
        /// without defRPr gets no key.
        /// </summary>
        private static JObject GetMasterOtherStyleLevelsJson(DocumentFormat.OpenXml.Presentation.SlideMaster slideMaster)
        {
            JObject result = new JObject();
            if (slideMaster == null)
            {
                return result;
            }

            if (slideMaster.TextStyles != null && slideMaster.TextStyles.OtherStyle != null && slideMaster.SlideMasterPart != null)
            {
                // The theme is taken from the master's own part, so theme font references in the
                // master's levels resolve against that theme.
                var theme = slideMaster.SlideMasterPart.ThemePart;


                var otherStyle = slideMaster.TextStyles.OtherStyle;
                AddLevelPropertiesToJson(otherStyle.Level1ParagraphProperties, "0", result, theme);
                AddLevelPropertiesToJson(otherStyle.Level2ParagraphProperties, "1", result, theme);
                AddLevelPropertiesToJson(otherStyle.Level3ParagraphProperties, "2", result, theme);
                AddLevelPropertiesToJson(otherStyle.Level4ParagraphProperties, "3", result, theme);
                AddLevelPropertiesToJson(otherStyle.Level5ParagraphProperties, "4", result, theme);
                AddLevelPropertiesToJson(otherStyle.Level6ParagraphProperties, "5", result, theme);
                AddLevelPropertiesToJson(otherStyle.Level7ParagraphProperties, "6", result, theme);
                AddLevelPropertiesToJson(otherStyle.Level8ParagraphProperties, "7", result, theme);
                AddLevelPropertiesToJson(otherStyle.Level9ParagraphProperties, "8", result, theme);
            }
            return result;
        }

        /// <summary>
        /// Resolves theme font references: +mj takes the major font and +mn the minor font; -lt
        /// takes the Latin typeface and -ea the East Asian one. Any other reference, a missing
        /// theme or font scheme, or a missing typeface yields an empty string.
        /// </summary>
        private static string GetFontFamilyFromTheme(string fontFamilyRef, ThemePart theme)
        {
            FontScheme fontScheme = null;
            if (theme != null && theme.Theme != null && theme.Theme.ThemeElements != null)
            {
                fontScheme = theme.Theme.ThemeElements.FontScheme;
            }
            if (fontScheme == null)
            {
                return "";
            }

            string result = "";

            if (fontFamilyRef == "+mj-ea" && fontScheme.MajorFont != null && fontScheme.MajorFont.EastAsianFont != null && fontScheme.MajorFont.EastAsianFont.Typeface != null)
            {
                // An empty East Asian typeface falls back to the first supplemental font whose
                // script is Hans. If there is none, the result stays empty.
                if (!fontScheme.MajorFont.EastAsianFont.Typeface.Value.IsNullOrEmpty())
                {
                    result = fontScheme.MajorFont.EastAsianFont.Typeface.Value;
                }
                else
                {
                    var suppFont = fontScheme.MajorFont.Descendants<DocumentFormat.OpenXml.Drawing.SupplementalFont>().Where(x => x.Script == "Hans").FirstOrDefault();
                    if (suppFont != null && suppFont.Typeface != null)
                    {
                        result = suppFont.Typeface.Value;
                    }
                }


            }

            if (fontFamilyRef == "+mn-ea" && fontScheme.MinorFont != null && fontScheme.MinorFont.EastAsianFont != null && fontScheme.MinorFont.EastAsianFont.Typeface != null)
            {
                if (!fontScheme.MinorFont.EastAsianFont.Typeface.Value.IsNullOrEmpty())
                {
                    result = fontScheme.MinorFont.EastAsianFont.Typeface.Value;
                }
                else
                {
                    var suppFont = fontScheme.MinorFont.Descendants<DocumentFormat.OpenXml.Drawing.SupplementalFont>().Where(x => x.Script == "Hans").FirstOrDefault();
                    if (suppFont != null && suppFont.Typeface != null)
                    {
                        result = suppFont.Typeface.Value;
                    }
                }
            }


            if (fontFamilyRef == "+mj-lt" && fontScheme.MajorFont != null && fontScheme.MajorFont.LatinFont != null && fontScheme.MajorFont.LatinFont.Typeface != null)
            {
                result = fontScheme.MajorFont.LatinFont.Typeface.Value;
            }
            if (fontFamilyRef == "+mn-lt" && fontScheme.MinorFont != null && fontScheme.MinorFont.LatinFont != null && fontScheme.MinorFont.LatinFont.Typeface != null)
            {
                result = fontScheme.MinorFont.LatinFont.Typeface.Value;
            }
            return result;
        }

        /// <summary>
        /// Writes a level entry only when the level has a defRPr. aligen is the lowercased algn
        /// string; fonts, size and color come from that defRPr.
        /// </summary>
        private static void AddLevelPropertiesToJson(DocumentFormat.OpenXml.Drawing.TextParagraphPropertiesType levelProperties, string levelKey, JObject levelsJson, DocumentFormat.OpenXml.Packaging.ThemePart theme)
        {
            if (levelProperties != null)
            {
                var defaultRunProperties = levelProperties.Descendants<DefaultRunProperties>().FirstOrDefault();

                if (defaultRunProperties != null)
                {
                    JObject temp = new JObject();
                    temp["aligen"] = (levelProperties.Alignment.GetStr()).ToLower();
                    var latinFont = defaultRunProperties.Descendants<LatinFont>().FirstOrDefault();
                    if (latinFont != null)
                    {
                        temp["latinFamily"] = latinFont.Typeface.Get();
                    }
                    var eastAsianFont = defaultRunProperties.Descendants<EastAsianFont>().FirstOrDefault();
                    if (eastAsianFont != null)
                    {
                        temp["eastAsianFamily"] = eastAsianFont.Typeface.Get();
                    }
                    //通过Theme
                    if (Convert.ToString(temp["latinFamily"]).Equals("+mj-lt") || Convert.ToString(temp["latinFamily"]).Equals("+mn-lt"))
                    {
                        // A theme reference is replaced by the concrete typeface. Example: +mn-lt
                        // becomes the minor Latin font name, or an empty string when the theme
                        // lacks one, and an empty string later counts as unset.
                        temp["latinFamily"] = GetFontFamilyFromTheme(Convert.ToString(temp["latinFamily"]), theme);
                    }
                    if (Convert.ToString(temp["eastAsianFamily"]).Equals("+mj-ea") || Convert.ToString(temp["eastAsianFamily"]).Equals("+mn-ea"))
                    {
                        temp["eastAsianFamily"] = GetFontFamilyFromTheme(Convert.ToString(temp["eastAsianFamily"]), theme);
                    }

                    if (defaultRunProperties != null)
                    {
                        temp["fontsize"] = System.Convert.ToString((defaultRunProperties.FontSize.Get() / 100f).Zoom());
                    }
                    var fillcolor = defaultRunProperties.Descendants<SchemeColor>().FirstOrDefault();
                    if (fillcolor != null)
                    {
                        temp["color"] = System.Drawing.ColorTranslator.ToHtml(fillcolor.Get(theme));
                    }
                    levelsJson[levelKey] = temp;
                }
            }
        }

        /// <summary>
        /// Copies a level's values into fields that are still empty. The level comes from the
        /// paragraph's lvl attribute, and a paragraph without pPr counts as level 0. Example: a
        /// paragraph with lvl 1 looks up key "1", which holds lvl2pPr's values.
        /// </summary>
        private static void UpdateTextShapeLevelProperties(DocumentFormat.OpenXml.Drawing.Paragraph paragraphItem, JObject propertiesJson, JObject textStyleLevelsJson)
        {
            var level = 0;
            if (paragraphItem.ParagraphProperties != null)
            {
                level = paragraphItem.ParagraphProperties.Level.Get();
            }
            var levelKey = System.Convert.ToString(level);

            if (textStyleLevelsJson.ContainsKey(levelKey))
            {
                var levelInfo = (JObject)textStyleLevelsJson[levelKey];
                if (levelInfo != null)
                {
                    if (string.IsNullOrEmpty(Convert.ToString(propertiesJson["latinFamily"])))
                    {
                        var latinFamilyTemp = Convert.ToString(levelInfo["latinFamily"]);
                        if (!string.IsNullOrEmpty(latinFamilyTemp))
                        {
                            propertiesJson["latinFamily"] = latinFamilyTemp;
                        }
                    }
                    if (string.IsNullOrEmpty(Convert.ToString(propertiesJson["eastAsianFamily"])))
                    {
                        var eastAsianTemp = Convert.ToString(levelInfo["eastAsianFamily"]);
                        if (!string.IsNullOrEmpty(eastAsianTemp))
                        {
                            propertiesJson["eastAsianFamily"] = eastAsianTemp;
                        }

                    }
                    if (Convert.ToDouble(propertiesJson["fontsize"]) == 0)
                    {
                        var fontsizeTemp = Convert.ToDouble(levelInfo["fontsize"]);
                        if (fontsizeTemp != 0)
                        {
                            propertiesJson["fontsize"] = fontsizeTemp;
                        }
                    }

                    if (string.IsNullOrEmpty(Convert.ToString(propertiesJson["color"])))
                    {
                        var colorTemp = Convert.ToString(levelInfo["color"]);
                        if (!string.IsNullOrEmpty(colorTemp))
                        {
                            propertiesJson["color"] = colorTemp;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 在获取Shape每个段落的信息时  需要使用TextBody中的样式信息  
        /// </summary>
        /// <param name="shape"></param>
        /// <returns></returns>
        public static JObject GetTextShapeListStyleLevelsJson(this Shape shape)
        {
            JObject result = new JObject();
            if (shape == null)
            {
                return result;
            }
            // The theme is reached through the slide, layout and master parts. The shape must sit
            // in a slide part with that full chain even when it has no lstStyle.
            var theme = (shape.GetSlidePart()).SlideLayoutPart.SlideMasterPart.ThemePart;
            if (shape.TextBody != null && shape.TextBody.ListStyle != null)
            {
                var styleLevels = shape.TextBody.ListStyle;
                AddLevelPropertiesToJson(styleLevels.Level1ParagraphProperties, "0", result, theme);
                AddLevelPropertiesToJson(styleLevels.Level2ParagraphProperties, "1", result, theme);
                AddLevelPropertiesToJson(styleLevels.Level3ParagraphProperties, "2", result, theme);
                AddLevelPropertiesToJson(styleLevels.Level4ParagraphProperties, "3", result, theme);
                AddLevelPropertiesToJson(styleLevels.Level5ParagraphProperties, "4", result, theme);
                AddLevelPropertiesToJson(styleLevels.Level6ParagraphProperties, "5", result, theme);
                AddLevelPropertiesToJson(styleLevels.Level7ParagraphProperties, "6", result, theme);
                AddLevelPropertiesToJson(styleLevels.Level8ParagraphProperties, "7", result, theme);
                AddLevelPropertiesToJson(styleLevels.Level9ParagraphProperties, "8", result, theme);
            }
            return result;
        }

        /// <summary>
        /// A null extents gives a zero size. cx and cy are converted with GetPix.
        /// </summary>
        public static SizeF Get(this Extents extents)
        {
            SizeF res = new SizeF();
            if (extents.IsNotNull())
            {
                res.Width = extents.Cx.GetPix();
                res.Height = extents.Cy.GetPix();

            }
            return res;
        }
        /// <summary>
        /// Returns a zero size when grpSpPr has no xfrm, while GetGroupExtent dereferences the xfrm
        /// directly.
        /// </summary>
        public static SizeF GetGroupShapeExtent(this GroupShape shapeX)
        {
            SizeF res = new SizeF();
            if (!shapeX.GroupShapeProperties.TransformGroup.IsNull())
            {
                res = shapeX.GroupShapeProperties.TransformGroup.Extents.Get();
            }
            return res;
        }
        /// <summary>
        /// The offset comes from GetTransform2D, so a placeholder without its own xfrm takes the
        /// layout or master position.
        /// </summary>
        public static PointF GetShapeOffset(this Shape shapeX)
        {
            return shapeX.GetTransform2D().Offset.Get();
        }
        /// <summary>
        /// Uses the picture's own spPr xfrm first. Otherwise it takes the layout Shape matched by
        /// Filter, and if that is missing or has no xfrm, the master match. Example: a pic
        /// placeholder with idx 13 and no xfrm gets the xfrm of the layout's pic placeholder with
        /// idx 13.
        /// </summary>
        public static Transform2D GetTransform2D(this Picture shapeX)
        {
            Transform2D result = null;
            if (shapeX.IsNotNull() && shapeX.ShapeProperties.Transform2D.IsNotNull())
            {
                result = shapeX.ShapeProperties.Transform2D;
            }
            else
            {
                var slidePart = shapeX.GetSlidePart();
                var shape = slidePart.SlideLayoutPart.SlideLayout.CommonSlideData.ShapeTree.Descendants<Shape>().Filter(shapeX).FirstOrDefault();
                if (shape.IsNull() || shape.ShapeProperties.Transform2D.IsNull())
                {
                    //母版
                    shape = slidePart.SlideLayoutPart.SlideMasterPart.SlideMaster.CommonSlideData.ShapeTree.Descendants<Shape>().Filter(shapeX).FirstOrDefault();
                }
                result = shape.ShapeProperties.Transform2D;
            }

            return result;
        }
        /// <summary>
        /// Uses the same lookup as the Picture overload, but also tolerates a missing spPr. It
        /// returns null when the shape does not belong to a slide part.
        /// </summary>
        public static Transform2D GetTransform2D(this Shape shapeX)
        {
            Transform2D result = null;
            if (shapeX != null && shapeX.ShapeProperties != null && shapeX.ShapeProperties.Transform2D.IsNotNull())
            {
                result = shapeX.ShapeProperties.Transform2D;
            }
            else
            {
                var slidePart = shapeX.GetSlidePart();
                if (slidePart != null)
                {
                    var shape = slidePart.SlideLayoutPart.SlideLayout.CommonSlideData.ShapeTree.Descendants<Shape>().Filter(shapeX).FirstOrDefault();
                    if (shape.IsNull() || shape.ShapeProperties.Transform2D.IsNull())
                    {
                        //母版
                        shape = slidePart.SlideLayoutPart.SlideMasterPart.SlideMaster.CommonSlideData.ShapeTree.Descendants<Shape>().Filter(shapeX).FirstOrDefault();
                    }
                    result = shape.ShapeProperties.Transform2D;
                }

            }

            return result;
        }
        /// <summary>
        /// The extent is inherited the same way as the offset, through GetTransform2D.
        /// </summary>
        public static SizeF GetShapeExtent(this Shape shapeX)
        {
            return shapeX.GetTransform2D().Extents.Get();
        }
        /// <summary>
        /// Builds the Info keys that every GetObject overload shares: hyperlink JSON, BoundingBox,
        /// Visible, Angle and the two flips. BoundingBox is left,top,right,bottom after Zoom, with
        /// up to three decimals. Example: a zoomed offset of (10,20) and size of (100,50) give
        /// "10,20,110,70".
        /// </summary>
        public static JObject GetShapeInfo(this Shape shapeX, PresentationDocument openXmlDoc)
        {
            if (shapeX == null)
            {
                return new JObject();
            }
            JObject result = new JObject();
            if (shapeX.NonVisualShapeProperties != null && shapeX.NonVisualShapeProperties.NonVisualDrawingProperties != null && shapeX.NonVisualShapeProperties.NonVisualDrawingProperties.HyperlinkOnClick != null)
            {
                JObject hyper = shapeX.NonVisualShapeProperties.NonVisualDrawingProperties.HyperlinkOnClick.Get(shapeX.GetSlidePart(), openXmlDoc);
                result.appendAdd(hyper);
            }
            var transform = shapeX.GetTransform2D();
            // When no transform is found, even through inheritance, only the hyperlink keys are
            // returned.
            if (!transform.IsNull())
            {
                SizeF size = transform.Extents.Get().Zoom();
                PointF offset = transform.Offset.Get().Zoom();
                result["BoundingBox"] = $"{offset.X:0.###},{offset.Y:0.###},{offset.X + size.Width:0.###},{offset.Y + size.Height:0.###}";

                int Angle = transform.Rotation.Get();
                string VerticalFlip = transform.VerticalFlip.Get();
                string HorizonFlip = transform.HorizontalFlip.Get();
                // Visible is "true" only when Hidden.Get() returns exactly "false".
                result["Visible"] = shapeX.NonVisualShapeProperties.NonVisualDrawingProperties.Hidden.Get() == "false" ? "true" : "false";
                // rot counts 60000ths of a degree: 5400000 / 60000 = 90 degrees = pi/2, about
                // 1.5708 radians.
                result["Angle"] = Angle / 60000d * Math.PI / 180;//角度在旋转之前就是整数的60000倍
                result["VerticalFlip"] = VerticalFlip;
                result["HorizonFlip"] = HorizonFlip;
            }
            return result;
        }
        /// <summary>
        /// Walks Parent links recursively and returns the root element, or the element itself when
        /// it has no parent.
        /// </summary>
        public static OpenXmlElement GetTopParent(this OpenXmlElement shapeX)
        {
            OpenXmlElement result = null;
            if (shapeX.Parent != null)
            {
                result = GetTopParent(shapeX.Parent);
            }
            else
            {
                return shapeX;
            }
            return result;
        }
        /// <summary>
        /// 获取Picture的Offset
        /// </summary>
        /// <param name="shapeX"></param>
        /// <returns></returns>
        public static PointF GetPictureOffset(this Picture shapeX)
        {
            return shapeX.GetTransform2D().Offset.Get();
        }
        /// <summary>
        /// Like GetPictureOffset, this uses GetTransform2D(Picture), so the size may come from the
        /// layout or master.
        /// </summary>
        public static SizeF GetPictureExtent(this Picture shapeX)
        {
            return shapeX.GetTransform2D().Extents.Get();
        }
        /// <summary>
        /// 获取Picture的Info部分
        /// </summary>
        /// <param name="shapeX"></param>
        /// <param name="openXmlDoc"></param>
        /// <returns></returns>
        public static JObject GetPictureInfo(this Picture shapeX, PresentationDocument openXmlDoc)
        {
            JObject result = new JObject();
            var hyper = shapeX.NonVisualPictureProperties.NonVisualDrawingProperties.HyperlinkOnClick.Get(shapeX.GetSlidePart(), openXmlDoc);
            result.appendAdd(hyper);
            // Produces the same key set as GetShapeInfo, but the transform may be inherited
            // through the Picture overload of GetTransform2D.
            var info = shapeX.GetTransform2D();
            if (info.IsNotNull())
            {
                SizeF size = info.Extents.Get().Zoom();
                PointF offset = info.Offset.Get().Zoom();
                result["BoundingBox"] = $"{offset.X:0.###},{offset.Y:0.###},{offset.X + size.Width:0.###},{offset.Y + size.Height:0.###}";

                int Angle = info.Rotation.Get();
                string VerticalFlip = info.VerticalFlip.Get();
                string HorizonFlip = info.HorizontalFlip.Get();
                result["Angle"] = Angle / 60000d * Math.PI / 180;
                result["VerticalFlip"] = VerticalFlip;
                result["HorizonFlip"] = HorizonFlip;
                result["Visible"] = shapeX.NonVisualPictureProperties.NonVisualDrawingProperties.Hidden.Get() == "false" ? "true" : "false"; ;
            }
            return result;
        }
        /// <summary>
        /// Reads the frame's own p:xfrm directly, with no layout or master lookup.
        /// </summary>
        public static PointF GetGraphicOffset(this GraphicFrame shapeX)
        {
            return shapeX.Transform.Offset.Get();
        }
        public static SizeF GetGraphicExtent(this GraphicFrame shapeX)
        {
            return shapeX.Transform.Extents.Get();
        }
        /// <summary>
        /// When the frame has its own xfrm, Info comes from it. Otherwise the first master shape
        /// whose ph type and idx both equal the frame's supplies position, rotation, flips and
        /// visibility. The null-conditional comparisons treat an absent value as null, so a frame
        /// ph with neither type nor idx also matches a master shape that has no ph.
        /// </summary>
        public static JObject GetGraphicInfo(this GraphicFrame shapeX, PresentationDocument openXmlDoc)
        {
            JObject result = new JObject();
            var hyper = shapeX.NonVisualGraphicFrameProperties.NonVisualDrawingProperties.HyperlinkOnClick.Get(shapeX.GetSlidePart(), openXmlDoc);
            result.appendAdd(hyper);
            if (shapeX.Transform.IsNotNull())
            {
                SizeF size = shapeX.Transform.Extents.Get().Zoom();
                PointF offset = shapeX.Transform.Offset.Get().Zoom();
                result["BoundingBox"] = $"{offset.X:0.###},{offset.Y:0.###},{offset.X + size.Width:0.###},{offset.Y + size.Height:0.###}";

                int Angle = shapeX.Transform.Rotation.Get();
                string VerticalFlip = shapeX.Transform.VerticalFlip.Get();
                string HorizonFlip = shapeX.Transform.HorizontalFlip.Get();
                result["Angle"] = Angle / 60000d * Math.PI / 180;
                result["VerticalFlip"] = VerticalFlip;
                result["HorizonFlip"] = HorizonFlip;
                result["Visible"] = shapeX.NonVisualGraphicFrameProperties.NonVisualDrawingProperties.Hidden.Get() == "false" ? "true" : "false";
            }
            else
            {
                var shape = ((((shapeX.GetSlidePart().SlideLayoutPart.SlideMasterPart.SlideMaster.GetFirstChild<CommonSlideData>()).ShapeTree))
                              .Descendants<Shape>().Where(x => x.NonVisualShapeProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape?.Type?.Value
                                            == shapeX.NonVisualGraphicFrameProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape.Type?.Value
                                            && x.NonVisualShapeProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape?.Index?.Value
                                            == shapeX.NonVisualGraphicFrameProperties.ApplicationNonVisualDrawingProperties.PlaceholderShape.Index?.Value)).FirstOrDefault();
                // Extent and offset go through GetShapeExtent and GetShapeOffset, which can
                // themselves inherit. Rotation and flips, however, are read straight from the
                // master shape's own xfrm, which must exist.
                SizeF size = shape.GetShapeExtent().Zoom();
                PointF offset = shape.GetShapeOffset().Zoom();
                result["BoundingBox"] = $"{offset.X:0.###},{offset.Y:0.###},{offset.X + size.Width:0.###},{offset.Y + size.Height:0.###}";

                int Angle = shape.ShapeProperties.Transform2D.Rotation.Get();
                string VerticalFlip = shape.ShapeProperties.Transform2D.VerticalFlip.Get();
                string HorizonFlip = shape.ShapeProperties.Transform2D.HorizontalFlip.Get();

                result["Visible"] = shape.NonVisualShapeProperties.NonVisualDrawingProperties.Hidden.Get() == "false" ? "true" : "false"; ;
                result["Angle"] = Angle / 60000d * Math.PI / 180;
                result["VerticalFlip"] = VerticalFlip;
                result["HorizonFlip"] = HorizonFlip;

            }


            return result;
        }

        /// <summary>
        /// 获取连接位置
        /// </summary>
        /// <param name="shapeX"></param>
        /// <returns></returns>
        public static PointF GetConnectionOffset(this ConnectionShape shapeX)
        {
            // Connectors are read only from their own spPr xfrm, with no layout or master lookup.
            return shapeX.ShapeProperties.Transform2D.Offset.Get();
        }
        /// <summary>
        /// 获取连接大小,如果Connection的Extents没有Height,那么需要把线条粗细考虑在内
        /// </summary>
        /// <param name="shapeX"></param>
        /// <returns></returns>
        public static SizeF GetConnectionExtent(this ConnectionShape shapeX)
        {
            //跟Function到这一步,没有再请求父元素,Extents要么存在要么自己计算.
            SizeF result = shapeX.ShapeProperties.Transform2D.Extents.Get();
            // A zero height, as on a horizontal line, is replaced by the first a:ln width
            // converted with GetPix, so the extent is not flat when an outline width exists.
            if (result.Height == 0)
            {
                if (shapeX.ShapeProperties != null)
                {
                    var outline = shapeX.ShapeProperties.Descendants<DocumentFormat.OpenXml.Drawing.Outline>().FirstOrDefault();
                    if (outline != null)
                    {
                        result.Height = outline.Width.GetPix();
                    }
                }

            }
            return result;
        }
        /// <summary>
        /// 获取ConnectionShape的Info信息
        /// </summary>
        /// <param name="shapeX"></param>
        /// <param name="openXmlDoc"></param>
        /// <returns></returns>
        public static JObject GetConnectionInfo(this ConnectionShape shapeX, PresentationDocument openXmlDoc)
        {
            JObject result = new JObject();
            var hyper = shapeX.NonVisualConnectionShapeProperties.NonVisualDrawingProperties.HyperlinkOnClick.Get(shapeX.GetSlidePart(), openXmlDoc);
            result.appendAdd(hyper);
            SizeF size = shapeX.ShapeProperties.Transform2D.Extents.Get().Zoom();
            PointF offset = shapeX.ShapeProperties.Transform2D.Offset.Get().Zoom();

            // The bounding box of a zero-height connector takes the outline width, after GetPix
            // and Zoom, as its height, or 1 when there is no outline. Example: a zoomed offset of
            // (10,20), width 100 and line width 2 give "10,20,110,22".
            if (size.Height > 0)
            {
                result["BoundingBox"] = $"{offset.X:0.###},{offset.Y:0.###},{offset.X + size.Width:0.###},{offset.Y + size.Height:0.###}";
            }
            else
            {
                float lineWidth = 1;
                if (shapeX.ShapeProperties != null)
                {
                    var outline = shapeX.ShapeProperties.Descendants<DocumentFormat.OpenXml.Drawing.Outline>().FirstOrDefault();
                    if (outline != null)
                    {
                        lineWidth = outline.Width.GetPix().Zoom();
                    }
                }
                result["BoundingBox"] = $"{offset.X:0.###},{offset.Y:0.###},{offset.X + size.Width:0.###},{offset.Y + lineWidth:0.###}";
            }
            int Angle = shapeX.ShapeProperties.Transform2D.Rotation.Get();
            string VerticalFlip = shapeX.ShapeProperties.Transform2D.VerticalFlip.Get();
            string HorizonFlip = shapeX.ShapeProperties.Transform2D.HorizontalFlip.Get();

            result["Angle"] = Angle / 60000d * Math.PI / 180;
            result["VerticalFlip"] = VerticalFlip;
            result["HorizonFlip"] = HorizonFlip;
            result["Visible"] = shapeX.NonVisualConnectionShapeProperties.NonVisualDrawingProperties.Hidden.Get() == "false" ? "true" : "false";
            return result;
        }
        /// <summary>
        /// 获取Group的Offset
        /// </summary>
        /// <param name="shapeX"></param>
        /// <returns></returns>
        public static PointF GetGroupOffset(this GroupShape shapeX)
        {
            // Requires grpSpPr to have an xfrm. GetGroupShapeOffset returns (0,0) instead when it
            // is missing.
            return shapeX.GroupShapeProperties.TransformGroup.Offset.Get();
        }
        /// <summary>
        /// 获取Group的Extent
        /// </summary>
        /// <param name="shapeX"></param>
        /// <returns></returns>
        public static SizeF GetGroupExtent(this GroupShape shapeX)
        {
            return shapeX.GroupShapeProperties.TransformGroup.Extents.Get();
        }
        /// <summary>
        /// 获取GroupShape的Info信息
        /// </summary>
        /// <param name="shapeX"></param>
        /// <param name="openXmlDoc"></param>
        /// <returns></returns>
        public static JObject GetGroupInfo(this GroupShape shapeX, PresentationDocument openXmlDoc)
        {
            // Group Info uses only the group's own xfrm and has the same keys as GetShapeInfo.
            JObject result = new JObject();
            var slidePart = shapeX.GetSlidePart();
            //获取超链接
            JObject hyper = shapeX.NonVisualGroupShapeProperties.NonVisualDrawingProperties.HyperlinkOnClick.Get(slidePart, openXmlDoc);
            result.appendAdd(hyper);
            SizeF size = shapeX.GetGroupExtent().Zoom();
            PointF offset = shapeX.GetGroupOffset().Zoom();
            result["BoundingBox"] = $"{offset.X:0.###},{offset.Y:0.###},{offset.X + size.Width:0.###},{offset.Y + size.Height:0.###}";

            int Angle = shapeX.GroupShapeProperties.TransformGroup.Rotation.Get();
            string VerticalFlip = shapeX.GroupShapeProperties.TransformGroup.VerticalFlip.Get();
            string HorizonFlip = shapeX.GroupShapeProperties.TransformGroup.HorizontalFlip.Get();
            result["Angle"] = Angle / 60000d * Math.PI / 180;
            result["VerticalFlip"] = VerticalFlip;
            result["HorizonFlip"] = HorizonFlip;
            result["Visible"] = shapeX.NonVisualGroupShapeProperties.NonVisualDrawingProperties.Hidden.Get() == "false" ? "true" : "false";

            return result;
        }
        //取ID
        public static uint GetGraphicId(this GraphicFrame shape)
        {
            // This is the cNvPr id. ExportShape and GetShape are called with this id together with
            // slideId.
            return (uint)shape.NonVisualGraphicFrameProperties.NonVisualDrawingProperties.Id;
        }
        public static uint GetShapeId(this Shape shape)
        {
            // Returns 0 when the shape, its nvSpPr or its cNvPr is missing. The other id getters
            // dereference cNvPr directly.
            uint result = 0;
            if (shape != null && shape.NonVisualShapeProperties != null && shape.NonVisualShapeProperties.NonVisualDrawingProperties != null)
            {
                result = (uint)shape.NonVisualShapeProperties.NonVisualDrawingProperties.Id;
            }
            return result;
        }
        public static uint GetConnectId(this ConnectionShape shape)
        {
            return (uint)shape.NonVisualConnectionShapeProperties.NonVisualDrawingProperties.Id;
        }
        public static uint GetPictureId(this Picture shape)
        {
            return (uint)shape.NonVisualPictureProperties.NonVisualDrawingProperties.Id;
        }
        public static uint GetGroupId(this GroupShape shape)
        {
            return (uint)shape.NonVisualGroupShapeProperties.NonVisualDrawingProperties.Id;
        }
    }

}

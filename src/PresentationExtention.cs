/*
 * Helpers on the NetOffice PowerPoint object model: converting shape positions and sizes from
 * points to pixels, finding a shape by slide ID and shape ID, and exporting one shape or a slide's
 * background as PNG. Slides and shapes are found by linear scans over 1-based collections. Errors
 * are logged and yield null or a default resourceInfo. Both export methods change the open
 * presentation: ExportShape resets the shape's rotation and ExportSlide deletes every shape on the
 * slide.
 */
using DocumentFormat.OpenXml.Presentation;
using Newtonsoft.Json.Linq;
using System;

namespace ImportPptx
{
    public static class PresentationExtention
    {
        /// <summary>
        /// 获取图形偏移离坐标
        /// </summary>
        public static System.Drawing.PointF GetOffset(this NetOffice.PowerPointApi.Shape shape)
        {
            // The factor 4/3 converts points to pixels at 96 pixels per inch, so a Left of 72
            // points gives 96. A null shape yields (0, 0).
            System.Drawing.PointF offset = default(System.Drawing.PointF);
            if (shape.IsNotNull())
            {
                offset = new System.Drawing.PointF(shape.Left * 4 / 3, shape.Top * 4 / 3);
            }
            return offset;
        }

        /// <summary>
        /// 获取图形偏移范围
        /// </summary>
        public static System.Drawing.SizeF GetExtent(this NetOffice.PowerPointApi.Shape shape)
        {
            // Applies the same point-to-pixel factor to Width and Height; a null shape yields an
            // empty size.
            System.Drawing.SizeF extent = default(System.Drawing.SizeF);
            if (shape.IsNotNull())
            {
                extent = new System.Drawing.SizeF(shape.Width * 4 / 3, shape.Height * 4 / 3);
            }
            return extent;
        }

        /// <summary>
        /// 获取指定ID的图形对象
        /// </summary>
        /// <param name="presentation">ppt文档对象</param>
        /// <param name="slideId">slidId</param>
        /// <param name="shapeId">图形ID</param>
        /// <returns>图形对象</returns>
        public static NetOffice.PowerPointApi.Shape GetShape(this NetOffice.PowerPointApi.Presentation presentation, uint slideId, uint shapeId)
        {
            // Stays null when the presentation is null, no slide has slideId, that slide has no
            // shape with shapeId, or a call throws.
            NetOffice.PowerPointApi.Shape shape = null;
            if (presentation.IsNotNull())
            {
                try
                {
                    //取所有Slide页面
                    var slides = presentation.Slides;
                    // The shape == null condition stops the slide scan once a match is found,
                    // since the inner break ends only the shape loop.
                    for (int i = 1; i <= slides.Count && shape == null; i++)
                    {
                        //取slide对象
                        var slide = slides[i];
                        //判断ID是否匹配
                        if (slide.SlideID == slideId)
                        {
                            //取Slide中所有的图形
                            var shapes = slide.Shapes;
                            for (int j = 1; j <= shapes.Count; j++)
                            {
                                var tempShape = shapes[j];
                                //判断ID是否匹配
                                if (tempShape.Id == shapeId)
                                {
                                    shape = tempShape;
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    AppLogger.LogEx("Presentationextention.GetShape", e);
                }
            }
            return shape;
        }

        /// <summary>
        /// 导出图形为PNG文件
        /// </summary>
        /// <param name="presentation">ppt文档对象</param>
        /// <param name="desDir">保存的PNG文件目录</param>
        /// <param name="slideId">slidId</param>
        /// <param name="shapeId">图形ID</param>
        /// <returns>图形文件信息</returns>
        public static resourceInfo ExportShape(this NetOffice.PowerPointApi.Presentation presentation, string desDir, uint slideId, uint shapeId)
        {
            // This default resourceInfo is returned when nothing matches or the export throws.
            resourceInfo rInfo = new resourceInfo();
            if (presentation.IsNotNull())
            {
                try
                {
                    //取所有Slide页面
                    var slides = presentation.Slides;
                    for (int i = 1; i <= slides.Count; i++)
                    {
                        //取slide对象
                        var slide = slides[i];
                        //判断ID是否匹配
                        if (slide.SlideID == slideId)
                        {
                            //取Slide中所有的图形
                            var shapes = slide.Shapes;
                            for (int j = 1; j <= shapes.Count; j++)
                            {
                                var tempShape = shapes[j];
                                //判断ID是否匹配
                                if (tempShape.Id == shapeId)
                                {
                                    // The file name is a new GUID in hex digits with a .png
                                    // extension, placed in desDir through
                                    // UtilExtention.GetOutterFile.
                                    string shapeFilename = Guid.NewGuid().ToString().Replace("{", "").Replace("}", "").Replace("-", "") + ".png";
                                    shapeFilename = UtilExtention.GetOutterFile(shapeFilename, desDir);
                                    try
                                    {
                                        // Rotation is set to 0 before export; a shape that rejects
                                        // the setting is exported as it is.
                                        tempShape.Rotation = 0f;
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    //根据Shape的大小生成Png文件
                                    var zoomInOut = ExternInfo.CreateInstance().zoomInOut;
                                    // The sizes passed are the master slide size in points × 4/3 ×
                                    // the shared zoom, given relative to the slide through
                                    // ppRelativeToSlide. A master width of 720 points with a zoom
                                    // width of 1.5 gives 1440.
                                    float pointToPixel = 4f / 3;
                                    tempShape.Export(shapeFilename, NetOffice.PowerPointApi.Enums.PpShapeFormat.ppShapeFormatPNG,
                                        slide.Master.Width * pointToPixel*zoomInOut.Width, slide.Master.Height * pointToPixel*zoomInOut.Height,
                                        NetOffice.PowerPointApi.Enums.PpExportMode.ppRelativeToSlide);
                                    rInfo = new resourceInfo(shapeFilename);
                                    // Ends only the shape loop; the slide loop goes on over the
                                    // remaining slides.
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    AppLogger.LogEx("Presentationextention.ExportShape", e);
                }
            }
            return rInfo;
        }

        /// <summary>
        /// 导出Slide页面为PNG文件
        /// </summary>
        /// <param name="presentation">ppt文档对象</param>
        /// <param name="desDir">保存的PNG文件目录</param>
        /// <param name="slideId">slidId</param>
        /// <returns>图片文件信息</returns>
        public static resourceInfo ExportSlide(this NetOffice.PowerPointApi.Presentation presentation, string desDir, uint slideId)
        {
            // This default resourceInfo is returned when nothing matches or the export throws.
            resourceInfo rInfo = new resourceInfo();
            if (presentation.IsNotNull())
            {
                try
                {

                    //取所有Slide页面
                    var slides = presentation.Slides;
                    for (int i = 1; i <= slides.Count; i++)
                    {
                        //取slide对象
                        var slide = slides[i];
                        //判断ID是否匹配
                        if (slide.SlideID == slideId)
                        {
                            //背景导出为一张图片，只导出背景部分，前景中删除所有内容
                            while (slide.Shapes.Count > 0)
                            {
                                // Always deletes index 1 because the collection renumbers after
                                // each delete. The loop ends when the slide has no shapes left.
                                slide.Shapes[1].Delete();
                            }
                            //根据slide的大小生成Png文件
                            string shapeFilename = Guid.NewGuid().ToString().Replace("{", "").Replace("}", "").Replace("-", "") + ".png";
                            shapeFilename = UtilExtention.GetOutterFile(shapeFilename, desDir);
                            // Exports at three times the master size in points, so a 720 × 540
                            // point master gives 2160 × 1620.
                            slide.Export(shapeFilename, "PNG", slide.Master.Width * 3, slide.Master.Height * 3);
                            rInfo = new resourceInfo(shapeFilename);
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    AppLogger.LogEx("Presentationextention.ExportSlide", e);
                }
            }
            return rInfo;
        }



    }
}

/*
 * Opens a presentation file for import, prepares it so the Open XML SDK can read it, and converts
 * its slides into one JSON document. The constructor picks the path step by step: a readable copy
 * when the file is locked, shadow and reflection removal through checkOrRemovePptxShadows, and the
 * path ExternInfo.Open returns. It ends by opening that path read-only, or by setting errorCode.
 * ToString stores zoom and offset values on the shared ExternInfo instance, builds each slide from
 * the GetEffect, GetShapes, GetBackGround and animation helpers, merges animations into shapes,
 * then replaces shape and slide IDs with values kept unique through two instance lists. Save
 * writes that JSON only while errorCode is still zero.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Presentation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace ImportPptx
{
    public class PptxDocument
    {
        /// <summary>
        /// Zero means no error so far. The constructor, ToString and Save all set it, and Save
        /// writes only while it is zero, so an error left by construction also blocks saving.
        /// </summary>
        public int errorCode { get; set; }

        /// <summary>
        /// Read-only Open XML handle opened at the end of the constructor. It stays null when the
        /// file could not be opened, which is what IsOk tests.
        /// </summary>
        private PresentationDocument document { get; set; }

        /// <summary>
        /// Every random shape ID that randomizeShapeId has handed out on this instance, so IDs stay
        /// unique across all slides and across repeated ToString calls.
        /// </summary>
        System.Collections.Generic.List<int> m_newShapeIdList = new System.Collections.Generic.List<int>();
        /// <summary>
        /// Every slide ID that randomizeSlideId has handed out on this instance, with the same
        /// uniqueness role as the shape list.
        /// </summary>
        System.Collections.Generic.List<long> m_newSlideIdList = new System.Collections.Generic.List<long>();

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="fileName">文档名称</param>
        public PptxDocument(string fileName)
        {
            // Each preparation step may replace filename. Failures in those steps are only logged,
            // so the last path that was set is the one checked and opened below.
            try
            {
                string filename = fileName;
                try
                {
                    filename = tryOpenPptFile(filename);
                    bool bpptUsed = false;
                    // Shadow removal opens the file as an Open XML package, so for files this
                    // check rejects it is postponed until ExternInfo.Open has returned a path.
                    bool isOldFormat = ExternInfo.isPptOldFormatOrEncrypted(filename);
                    if (!isOldFormat)
                    {
                        // false because the path may still be the caller's file, so RemoveShadows
                        // edits a random-named copy instead.
                        filename = RemoveShadows(filename, false);
                        bpptUsed = true;
                    }
                    string openName = ExternInfo.CreateInstance().Open(filename, isOldFormat);
                    if (!string.IsNullOrEmpty(openName))
                    {
                        // When Open returned a path other than the constructor argument, bNewFile
                        // lets RemoveShadows edit that path directly instead of copying it first.
                        bool bNewFile = !fileName.Equals(openName);
                        filename = openName;
                        try
                        {
                            if (!bpptUsed)
                            {
                                filename = RemoveShadows(filename, bNewFile);
                            }
                        }
                        catch (Exception ex)
                        {
                            AppLogger.LogEx("new-PptxDocument-RemoveShadows", ex);
                        }
                    }
                }
                catch (Exception e)
                {
                    AppLogger.LogEx("new-PptxDocument-Open&Remove", e);
                }
                // Checked again on the final path. If it still fails, nothing is opened, errorCode
                // becomes ID_FILE_IMPORT_ERR_OFFICE_NOT_INSTALLED and IsOk stays false.
                if (ExternInfo.isPptOldFormatOrEncrypted(filename))
                {
                    errorCode = Constants.ID_FILE_IMPORT_ERR_OFFICE_NOT_INSTALLED;
                }
                else
                {
                    try
                    {
                        // The package is opened read-only and stays open for ToString.
                        document = PresentationDocument.Open(filename, false);
                    }
                    catch (Exception e)
                    {
                        AppLogger.LogEx("new-PptxDocument-OpenXml.Open", e);
                        errorCode = Constants.ID_FILE_IMPORT_ERR_OPEN_EXCEPTION;
                    }
                }
            }
            catch (Exception e)
            {
                if (e.InnerException.IsNotNull() && e.InnerException.InnerException.IsNotNull() && e.InnerException.InnerException.GetType() == typeof(System.Runtime.InteropServices.COMException))
                {
                    errorCode = Constants.ID_FILE_IMPORT_ERR_OPEN_EXCEPTION;
                }
                else
                {
                    errorCode = Constants.ID_FILE_IMPORT_ERR_OPEN_EXCEPTION;
                }
                // Any exception that escapes the inner handlers ends construction with
                // ID_FILE_IMPORT_ERR_OPEN_EXCEPTION and a null document.
                AppLogger.LogEx("new PptxDocument", e);
            }
        }

        /// <summary>
        /// Probes whether the file can be opened for reading with read sharing, and closes the
        /// stream at once. On an IOException it returns the path from ExternInfo.genPptFileCopy;
        /// otherwise it returns the input path. Other exception types reach the constructor's outer
        /// catch.
        /// </summary>
        private string tryOpenPptFile(string pptFilename)
        {
            string newFilename = pptFilename;
            System.IO.FileStream stream = null;
            try
            {
                stream = new System.IO.FileStream(pptFilename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
            }
            catch (System.IO.IOException)
            {
                newFilename = ExternInfo.genPptFileCopy(pptFilename);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
            return newFilename;
        }

        private string RemoveShadows(string name, bool isPptxRandFilename)
        {
            // Runs the read-only check first. Only when that finds something does it close the
            // shared ExternInfo instance, run the remove mode, and reopen through ExternInfo.Open,
            // taking the returned path if it is non-empty. When nothing is found, or the check
            // throws, name comes back unchanged.
            bool bNeedRemove = false;
            try
            {
                bNeedRemove = checkOrRemovePptxShadows(name);
                if (bNeedRemove)
                {
                    ExternInfo.CreateInstance().Close();
                    // false means name may be the caller's file, so only a copy at a path from
                    // ExternInfo.getPptxRandFilename is modified. File.Copy throws if that path
                    // exists; the catch below then leaves name unchanged.
                    if (!isPptxRandFilename)
                    {
                        string rndFilename = ExternInfo.getPptxRandFilename();
                        System.IO.File.Copy(name, rndFilename);
                        name = rndFilename;
                    }
                    checkOrRemovePptxShadows(name, true);
                }
            }
            catch (Exception er)
            {
                AppLogger.LogEx("RemoveShadows-checkOrRemovePptxShadodws", er);
            }
            if (bNeedRemove)
            {
                string openName = ExternInfo.CreateInstance().Open(name, false);
                if (!string.IsNullOrEmpty(openName))
                {
                    name = openName;
                }
            }
            return name;
        }

        /// <summary>
        /// 特殊处理：PPT导出为PPTX并使用OpenXmlSDK打开时，如果原PPT中有图形指定了方向，则导出的PPTX打开会异常，需要删除对应的ShapeReflection效果
        /// </summary>
        private bool checkOrRemovePptxShadows(string pptxFilename, bool isNeedRemove = false)
        {
            // Two modes share one scan. With isNeedRemove false the package opens read-only, and
            // the method returns true at the first slide with a control list, a shape element
            // whose class name ends in "Shadow", or one ending in "Reflection". With isNeedRemove
            // true the package opens for editing, all such elements are removed from every slide,
            // and the result tells whether anything was removed and saved.
            bool needRemove = false;
            bool need2Save = false;
            using (PresentationDocument document = PresentationDocument.Open(pptxFilename, isNeedRemove))
            {
                var slideIds = document.GetAllSlide();
                if (slideIds.IsNotNull())
                {
                    foreach (var slide in slideIds)
                    {
                        try
                        {
                            // If one slide throws, for example because its part is not a
                            // SlidePart, the error is logged and the scan moves to the next slide.
                            SlidePart slidePart = document.PresentationPart.GetPartById(slide.RelationshipId) as SlidePart;
                            if(slidePart.Slide.CommonSlideData.ControlList != null)
                            {
                                if (isNeedRemove)
                                {
                                    slidePart.Slide.CommonSlideData.ControlList.Remove();
                                    need2Save = true;
                                }
                                else
                                {
                                    needRemove = true;
                                    break;
                                }
                            }
                            var shapeList = slidePart.Slide.Descendants().GetShapes();
                            foreach (var shape in shapeList)
                            {
                                // ToList fixes the set of matches before any of them is removed.
                                foreach (var shadow in shape.Descendants().Where(x => x.GetType().Name.EndsWith("Shadow")).ToList())
                                {
                                    if (shadow.Parent.IsNotNull())
                                    {
                                        if (isNeedRemove)
                                        {
                                            shadow.Parent.RemoveChild(shadow);
                                            need2Save = true;
                                        }
                                        else
                                        {
                                            needRemove = true;
                                            break;
                                        }

                                    }
                                }
                                // The breaks cascade in check mode: a hit leaves the shadow loop,
                                // then this shape loop, then the slide loop below.
                                if (needRemove)
                                {
                                    break;
                                }
                                foreach (var shadow in shape.Descendants().Where(x => x.GetType().Name.EndsWith("Reflection")).ToList())
                                {
                                    if (isNeedRemove)
                                    {
                                        shadow.Remove();
                                        need2Save = true;
                                    }
                                    else
                                    {
                                        needRemove = true;
                                        break;
                                    }
                                }
                                if (needRemove)
                                {
                                    break;
                                }
                            }
                            if (needRemove)
                            {
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            AppLogger.LogEx("checkOrRemovePptxShadows", ex);
                        }
                    }
                    // Saves only in remove mode and only when something was actually removed.
                    if ((isNeedRemove) & need2Save)
                    {
                        document.Save();
                    }
                }
                document.Close();
            }
            if (!isNeedRemove)
            {
                return needRemove;
            }
            return need2Save;
        }

        /// <summary>
        /// 判断对象是否有效
        /// </summary>
        /// <returns>是否有效标志</returns>
        public bool IsOk()
        {
            // True only when the constructor's Open XML open succeeded.
            return !document.IsNull();
        }

        /// <summary>
        /// 转换为JSON字符串
        /// </summary>
        /// <returns>JSON字符串</returns>
        public override string ToString()
        {
            // Returns an empty string when the document is not open, or when it has no slide list,
            // in which case errorCode becomes ID_FILE_IMPORT_ERR_FILE_IS_EMPTY. Otherwise it
            // returns compact JSON with the version, the slide size keys and a Slides array.
            string str = string.Empty;
            if (IsOk())
            {
                JObject pptxDocument = new JObject();

                var ids = document.GetAllSlide();
                pptxDocument["Version"] = "8.3.0";
                JObject size = document.GetSize();
                var extern_info = ExternInfo.CreateInstance();
                // Zoom and offset are stored on the shared ExternInfo instance before any slide is
                // converted. addEmphasisPathAnchorPoint and ExportShape read zoomInOut from there.
                extern_info.zoomInOut = size.ZoomInOut(extern_info.HhixSize.Width, extern_info.HhixSize.Height);
                float slideW = (float)Convert.ToDouble(size["SlideWidth"]);
                float slideH = (float)Convert.ToDouble(size["SlideHeight"]);
                // The offset centres the scaled slide in HhixSize. A width of 1920, a slide width
                // of 960 and a horizontal zoom of 1.5 give (1920 - 1440) / 2 = 240.
                double xO = (extern_info.HhixSize.Width - slideW * extern_info.zoomInOut.Width) / 2;
                double yO = (extern_info.HhixSize.Height - slideH * extern_info.zoomInOut.Height) / 2;
                extern_info.zoomOffset = new System.Drawing.SizeF((float)xO, (float)yO);

                pptxDocument.appendAdd(size);
                JArray slideArray = new JArray();
                if (ids.IsNotNull())
                {
                    foreach (var id in ids)
                    {
                        // A slide whose conversion throws is logged and left out of Slides; the
                        // remaining slides are still exported.
                        try
                        {
                            JObject slideObject = new JObject();
                            SlidePart slidePart = document.PresentationPart.GetPartById(id.RelationshipId) as SlidePart;
                            slideObject["ID"] = id.Id.Get();
                            var effect = slidePart.GetEffect();
                            slideObject.appendAdd(effect);

                            //取得当前slide的animation内容
                            JArray animationArray = slidePart.GetAnimationList();
                            
                            JArray shapeArray = slidePart.GetShapes(id.Id.Value, document);
                            JObject backGround = slidePart.GetBackGround(id.Id.Value);

                            slideObject.appendAdd(backGround);

                            slideObject["Items"] = shapeArray;
                            
                            //将animation内容 加到当前对象中
                            addShapeAnimationToSlide(pptxDocument, slideObject, animationArray);

                            randomizeShapeId(slideObject);
                            slideArray.Add(slideObject);
                        }
                        catch (Exception ex)
                        {
                            AppLogger.LogEx("PptDocument.ToString", ex);
                        }
                    }
                    pptxDocument["Slides"] = slideArray;
                    // Runs only after all slides are collected, because a go-to-slide link on one
                    // slide can point at any other slide.
                    randomizeSlideId(pptxDocument);
                    str = JsonConvert.SerializeObject(pptxDocument, Newtonsoft.Json.Formatting.None);
                }
                else
                {
                    errorCode = Constants.ID_FILE_IMPORT_ERR_FILE_IS_EMPTY;
                }
            }
            return str;
        }

        private float calcBravevioSlideZoomRate(float pptSlideWidth, float pptSlideHeight, float bravevioSlideWidth, float bravevioSlideHeight)
        {
            float zoomRate = 1f;
            if (pptSlideWidth != 0 && pptSlideHeight != 0)
            {
                float wZoom = bravevioSlideWidth / pptSlideWidth;
                float hZoom = bravevioSlideHeight / pptSlideHeight;
                zoomRate = Math.Min(wZoom, hZoom);
                if (zoomRate <= 0)
                {
                    zoomRate = 1f;
                }
            }
            return zoomRate;
        }
        /// <summary>
        /// 保存为JSON文件
        /// </summary>
        /// <param name="jsonDocument">JSON文件名</param>
        /// <returns>保存成功标志</returns>
        public bool Save(string jsonDocument)
        {
            // Creating the directory and deleting an old file are best effort. The JSON is written
            // as UTF-8 only while errorCode is zero, so an error left by the constructor or by
            // ToString means no file and a false result.
            bool ok = false;
            try
            {
                UtilExtention.MakePath(System.IO.Path.GetDirectoryName(jsonDocument));
            }
            catch (Exception e)
            {
                AppLogger.LogEx("PptxDocument-Save-GetDirectoryName&MakePath failed:", e);
            }
            try
            {
                System.IO.File.Delete(jsonDocument);
            }
            catch (Exception e)
            {
                AppLogger.LogEx("PptxDocument-Save-Delete failed:", e);
            }

            string json = "";
            try
            {
                json = ToString();
            }
            catch (Exception e)
            {
                AppLogger.LogEx("PptxDocument-Save-ToString failed:", e);
                errorCode = Constants.ID_FILE_IMPORT_ERR_OPEN_EXCEPTION;
            }
            if (errorCode == 0)
            {
                try
                {
                    System.IO.File.WriteAllText(jsonDocument, json, System.Text.Encoding.UTF8);
                    ok = true;
                }
                catch (Exception e)
                {
                    AppLogger.LogEx("PptxDocument-Save-WriteAllText failed:", e);
                    // A write failure returns false with errorCode set to -22.
                    errorCode = -22;
                }
            }
            else if (errorCode == 0)
            {
                errorCode = -22;
            }
            return ok;
        }


        /// <summary>
        /// 将Shape对应的Animation内容，搬到当前Object中
        /// </summary>
        private void addShapeAnimationToSlide(JObject presObj, JObject slideObj, JArray shapeAnimationArray)
        {
            //取该Slide中包含的Animation清单
            JArray animationList = new JArray();

            //将Slide中每个Shape的Animation内容，分类整理，将对应同一个Shape的Animation在一组
            System.Collections.Generic.Dictionary<string, 
                System.Collections.Generic.Dictionary<string, JObject>> shapeObjectEnterExitAnimationDict 
                = new System.Collections.Generic.Dictionary<string, 
                    System.Collections.Generic.Dictionary<string, JObject>>();
            //按id（图形的第几个animation效果），target（图形），category（disappearance；APPEARANCE;emphasis）
            foreach (JObject shapeAnimationObject in shapeAnimationArray)
            {
                // Every animation id is collected in source order, duplicates included, for the
                // slide-level animations object.
                animationList.Add(shapeAnimationObject["id"].ToString());
                string targetShape = shapeAnimationObject["target"].ToString();
                string enterExitState = shapeAnimationObject["category"].ToString();

                if (!shapeObjectEnterExitAnimationDict.ContainsKey(targetShape))
                {
                    System.Collections.Generic.Dictionary<string, JObject> enterExitAnimationObjectDict 
                        = new System.Collections.Generic.Dictionary<string, JObject>();
                    shapeObjectEnterExitAnimationDict[targetShape] = enterExitAnimationObjectDict;
                }
                // Entries are grouped by target shape, then by category. A later animation with
                // the same target and category replaces the earlier one, so each shape keeps at
                // most one animation per category.
                shapeObjectEnterExitAnimationDict[targetShape][enterExitState] = shapeAnimationObject;
            }

            //遍历整个slide中shape的内容，将每个Shape对应的Animation内容，加入到每个ShapeObject中
            foreach (JObject shapeObj in (JArray)(slideObj["Items"]))
            {
                //取shape对应的Animation
                string shapeId =shapeObj["ID"].ToString();
                // Only shapes that some animation targets get an animations object. Other shapes
                // keep none, which the ID rewriting in randomizeShapeId tolerates.
                if (shapeObjectEnterExitAnimationDict.ContainsKey(shapeId))
                {
                    if (!shapeObj.ContainsKey("animations"))
                    {
                        shapeObj["animations"] = new JObject();
                    }
                    JObject shapeAnimationObject = (JObject)shapeObj["animations"];
                    // All three categories are filled, with a default no-effect entry for any
                    // missing one. Keys match exactly, so a category is found only when spelled
                    // APPEARANCE, DISAPPEARANCE or EMPHASIS in upper case.
                    shapeAnimationObject["appearance"] = GetShapeAnimation(shapeObjectEnterExitAnimationDict, shapeId, "APPEARANCE");

                    shapeAnimationObject["disappearance"] = GetShapeAnimation(shapeObjectEnterExitAnimationDict, shapeId, "DISAPPEARANCE");

                    shapeAnimationObject["emphasis"] = GetShapeAnimation(shapeObjectEnterExitAnimationDict, shapeId, "EMPHASIS");

                    //将EMPHASIS中的路径信息抽出来
                    shapeAnimatePathToEmphasis(shapeObj, slideObj, presObj);
                }
            }

            //从slide中取出的Animation内容，加到Slide对象中
            JObject animation = new JObject();
            animation["animation"] = animationList;

            // The slide gets animations.animation, the plain list of ids collected above.
            slideObj["animations"] = animation;
        }

        /// <summary>
        /// 将强调动画中的路径信息转换为锚点列表，并保存为JSON
        /// </summary>
        private int shapeAnimatePathToEmphasis(JObject shapeObj, JObject slideObj, JObject presObj)
        {
            //命令实例：M 0 0 L 0.3431 0 C 0.37712 0.00231 0.40383 0.06111 L 2.00278 1.82431 C 2.02019 2.00671 2.02083 2.01671 2.00417 2.02292 L 2.01528 2.03399 C 2.02964 2.05657 2 2.07731 L 2 2 Z E 
            if (!shapeObj.ContainsKey("animations"))
            {
                // Negative results name the step where conversion stopped and leave the shape
                // unchanged; the only caller ignores the result.
                return -1;
            }
            JObject animObj = (JObject)shapeObj["animations"];
            if (!animObj.ContainsKey("emphasis"))
            {
                return -2;
            }
            JObject emphasisObj = (JObject)animObj["emphasis"];
            if (!emphasisObj.ContainsKey("info"))
            {
                return -3;
            }
            string info = (string)emphasisObj["info"];
            if (string.IsNullOrEmpty(info))
            {
                return -4;
            }
            // The leading "M 0 0" makes the shape's own base point the first anchor, ahead of the
            // path's commands.
            info = "M 0 0 " + info;
            string[] parms = info.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);

            // BoundingBox must hold four comma-separated numbers. double.Parse throws on anything
            // else, and the per-slide catch in ToString then drops the slide.
            string shapeBoundingBox = (string)shapeObj["BoundingBox"];
            if (string.IsNullOrEmpty(shapeBoundingBox))
            {
                return -6;
            }
            string[] boundingParms = shapeBoundingBox.Split(',');
            if (boundingParms.Length != 4)
            {
                return -7;
            }
            double shapeLeft = double.Parse(boundingParms[0]);
            double shapeTop = double.Parse(boundingParms[1]);
            double shapeWidth = double.Parse(boundingParms[2]);
            double shapeHeight = double.Parse(boundingParms[3]);
            double shapeCenterX = (shapeLeft + shapeWidth) / 2;
            double shapeCenterY = (shapeTop + shapeHeight) / 2;
            // Slide size is read from the presentation object, using the SlideWidth and
            // SlideHeight keys that GetSize produces.
            double slideWidth = double.Parse(presObj["SlideWidth"].ToString());
            double slideHeight = double.Parse(presObj["SlideHeight"].ToString());
            JArray anchorsArray = new JArray();

            // Tokens are consumed per command: M and L take one point, while C takes three and
            // each of them becomes an anchor. Z, E and unknown tokens are skipped, and a command
            // with too few tokens left ends the scan. For example, info "L 0.5 0" becomes "M 0 0 L
            // 0.5 0", giving one anchor at (shapeCenterX, shapeCenterY) and one 0.5 × slide width
            // × X zoom further along x.
            for (int i = 0, pc= parms.Length; i < pc; )
            {
                string parm = parms[i];
                if (parm.Equals("M") || parm.Equals("L"))
                {
                    if (i > pc - 3)
                    {
                        break;
                    }
                    addEmphasisPathAnchorPoint(double.Parse( parms[i + 1]), double.Parse( parms[i + 2]), anchorsArray, shapeCenterX, shapeCenterY, slideWidth, slideHeight);
                    i += 3;
                }
                else if (parm.Equals("C"))
                {
                    if (i > pc - 7)
                    {
                        break;
                    }
                    addEmphasisPathAnchorPoint(double.Parse(parms[i + 1]), double.Parse(parms[i + 2]), anchorsArray, shapeCenterX, shapeCenterY, slideWidth, slideHeight);
                    addEmphasisPathAnchorPoint(double.Parse(parms[i + 3]), double.Parse(parms[i + 4]), anchorsArray, shapeCenterX, shapeCenterY, slideWidth, slideHeight);
                    addEmphasisPathAnchorPoint(double.Parse(parms[i + 5]), double.Parse(parms[i + 6]), anchorsArray, shapeCenterX, shapeCenterY, slideWidth, slideHeight);
                    i += 7;
                }
                else if (parm.Equals("Z") || parm.Equals("E"))
                {
                    i++;
                }
                else {
                    i++;
                }
            }

            JObject anchorsObj = new JObject();
            anchorsObj["anchors"] = anchorsArray;
            // The path text in info is replaced by the JSON text of the anchors object, so it ends
            // up as a string nested inside the document JSON.
            emphasisObj["info"] = anchorsObj.ToString();

            return 0;
        }

        /// <summary>
        /// dx and dy are treated as fractions of the slide. Each is scaled by the slide size and
        /// the shared zoomInOut, then added to the base point. Coordinates keep at most three
        /// decimals in the current culture, and every other field is the same fixed value for all
        /// anchors. Always returns 0.
        /// </summary>
        private int addEmphasisPathAnchorPoint(double dx, double dy, JArray anchorsArray, double shapeCenterX, double shapeCenterY, double slideWidth, double slideHeight)
        {
            //目标坐标转换
            double x = shapeCenterX + dx * slideWidth * ExternInfo.CreateInstance().zoomInOut.X();
            double y = shapeCenterY + dy * slideHeight * ExternInfo.CreateInstance().zoomInOut.Y();

            JObject anchorObj = new JObject();
            anchorObj["anchorPoint"] = string.Format("{0:0.###},{1:0.###}", x, y);
            anchorObj["isSymmetrical"] = false;
            anchorObj["post_CtrlPoint"] = "-10000,-10000";
            anchorObj["post_Relation"] = false;
            anchorObj["pre_CtrlPoint"] = "-10000,-10000";
            anchorObj["pre_Relation"] = false;
            anchorObj["state"] = 1;

            anchorsArray.Add(anchorObj);

            return 0;
        }


        /// <summary>
        /// Returns the grouped animation for that shape and category, or a fresh default when
        /// either key is missing.
        /// </summary>
        private JObject GetShapeAnimation(System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, JObject>> shapeDict, string shapeId, string enterExitType)
        {
            if (shapeDict.ContainsKey(shapeId))
            {
                if (shapeDict[shapeId].ContainsKey(enterExitType))
                {
                    return shapeDict[shapeId][enterExitType];
                }
                return GetShapeDefaultAnimation(enterExitType);
            }
            return GetShapeDefaultAnimation(enterExitType);
        }

        /// <summary>
        /// 没有指定的Shape动画时，用此方法生成默认的Animation
        /// </summary>
        private JObject GetShapeDefaultAnimation(string enterExitType)
        {
            // Builds a new object on every call, so callers can edit it without affecting other
            // shapes. Its empty target and PAGEKEY trigger source are both skipped by the ID
            // rewriting in randomizeShapeId.
            return new JObject()
            {
                ["category"] = enterExitType,
                ["id"] = "",
                ["info"] = "",
                ["number"] = "0",
                ["trigger"] = "CLICK",
                ["trigger_source"] = "PAGEKEY",
                ["type"] = "EFFECT_NO"
            };
        }

        /// <summary>
        /// 随机生成新的SlideID
        /// 因为显示工具只认ID，原工具生成PPT时，有可能会导致ID重复，出现问题
        /// </summary>
        private void randomizeSlideId(JObject presObj)
        {
            // Each slide's new ID is the current DateTime tick count, retried until it is not yet
            // in m_newSlideIdList. Original IDs must differ from each other: Dictionary.Add throws
            // on a repeat, and that exception leaves ToString.
            System.Collections.Generic.Dictionary<string, string> oldNewSlideIdMap = new System.Collections.Generic.Dictionary<string, string>();
            JArray slideArray = (JArray)presObj["Slides"];
            foreach (JObject slideObj in slideArray)
            {
                string oldID = (string)slideObj["ID"];

                long rnd = DateTime.Now.Ticks;
                while (m_newSlideIdList.Contains(rnd))
                {
                    rnd = DateTime.Now.Ticks;
                }
                m_newSlideIdList.Add(rnd);
                string newId = Convert.ToString(rnd);
                slideObj["ID"] = newId;

                oldNewSlideIdMap.Add(oldID, newId);
            }

            // Second pass: an ACTION_GOTOSLIDE link whose value is an old slide ID is pointed at
            // the new one; any other value stays as it is.
            foreach (var slideToken in slideArray)
            {
                foreach (JObject shapeObj in (JArray)(((JObject)slideToken)["Items"]))
                {
                    if (shapeObj.ContainsKey("InteractiveType")
                        && shapeObj.ContainsKey("InteractiveValue")
                        && "ACTION_GOTOSLIDE".Equals(shapeObj["InteractiveType"].ToString())
                        && oldNewSlideIdMap.ContainsKey(shapeObj["InteractiveValue"].ToString()))
                    {
                        shapeObj["InteractiveValue"] = oldNewSlideIdMap[shapeObj["InteractiveValue"].ToString()];
                    }
                }
            }
        }

        /// <summary>
        /// PowerPoint导出的PNG图形ID重复，导致播放出错
        /// </summary>
        private void randomizeShapeId(JObject slideObj)
        {
            // Random is seeded from the truncated tick count. Each shape gets a non-negative int
            // not yet in m_newShapeIdList, which spans all slides of this instance. Targets get
            // the new ID in this first pass; trigger sources wait for the second pass because they
            // may name a shape later in the array.
            System.Collections.Generic.Dictionary<string, string> oldNewShapeIdMap = new System.Collections.Generic.Dictionary<string, string>();
            DateTime now = DateTime.Now;
            System.Random randomObject = new System.Random((int)now.Ticks);
            JArray shapeArray = (JArray)slideObj["Items"];
            foreach (JObject shapeObj in shapeArray)
            {
                string oldID = (string)shapeObj["ID"];

                int rnd = randomObject.Next();
                while (m_newShapeIdList.Contains(rnd))
                {
                    rnd = randomObject.Next();
                }
                m_newShapeIdList.Add(rnd);
                string newId = Convert.ToString(rnd);
                shapeObj["ID"] = newId;

                var animationsJson = (JObject)shapeObj["animations"];
                updateAnimationTargetShapeId(animationsJson, "appearance", newId);
                updateAnimationTargetShapeId(animationsJson, "disappearance", newId);
                updateAnimationTargetShapeId(animationsJson, "emphasis", newId);

                // The indexer is used rather than Add, so shapes sharing an old ID do not throw
                // and the last of them wins. Example: A has old ID "5", B has old ID "7", and A is
                // triggered by "7"; after both passes, A's trigger_source holds B's new ID.
                oldNewShapeIdMap[oldID] = newId;
            }

            foreach (JObject shapeObj in shapeArray)
            {
                var animationsJson = (JObject)shapeObj["animations"];

                updateAnimationTriggerSourceShapeId(animationsJson, "appearance", oldNewShapeIdMap);
                updateAnimationTriggerSourceShapeId(animationsJson, "disappearance", oldNewShapeIdMap);
                updateAnimationTriggerSourceShapeId(animationsJson, "emphasis", oldNewShapeIdMap);
            }
        }

        /// <summary>
        /// Rewrites trigger_source only when it names a shape on this slide; empty, PAGEKEY and
        /// unmapped values are left alone. Shapes without animations pass null and are skipped.
        /// </summary>
        private void updateAnimationTriggerSourceShapeId(JObject animationsJson, string animationType, System.Collections.Generic.Dictionary<string, string> oldNewShapeIdMap)
        {
            if (animationsJson != null && animationsJson[animationType] != null)
            {
                string triggerSourceShapeId = (string)((JObject)animationsJson[animationType])["trigger_source"];
                if (!string.IsNullOrEmpty(triggerSourceShapeId)
                    && !"PAGEKEY".Equals(triggerSourceShapeId)
                    && oldNewShapeIdMap.ContainsKey(triggerSourceShapeId))
                {
                    ((JObject)animationsJson[animationType])["trigger_source"] = oldNewShapeIdMap[triggerSourceShapeId];
                }
            }
        }

        /// <summary>
        /// Only a non-empty target is replaced, so the empty target of a default entry stays empty.
        /// </summary>
        private void updateAnimationTargetShapeId(JObject animationsJson, string animationType, string newShapeId)
        {
            if (animationsJson != null && animationsJson[animationType] != null
                && !string.IsNullOrEmpty((string)((JObject)animationsJson[animationType])["target"]))
            {
                ((JObject)animationsJson[animationType])["target"] = newShapeId;
            }
        }
    }

    public static class PptxDocumentExtention
    {
        /// <summary>
        /// 获取所有的SlideId
        /// </summary>
        /// <param name="document">文档对象</param>
        /// <returns>SlideId集合</returns>
        public static System.Collections.Generic.IEnumerable<DocumentFormat.OpenXml.Presentation.SlideId> GetAllSlide(this DocumentFormat.OpenXml.Packaging.PresentationDocument document)
        {
            // Returns null, not an empty sequence, when the document is null or has no slide ID
            // list; ToString reports that case as an empty file. The result is a lazy cast over
            // the list.
            System.Collections.Generic.IEnumerable<DocumentFormat.OpenXml.Presentation.SlideId> slideIds = null;
            if (!document.IsNull())
            {
                //获取文档Part
                PresentationPart presentationPart = document.PresentationPart;
                //获取SlideId集合
                if (presentationPart.Presentation.SlideIdList.IsNotNull())
                {
                    slideIds = presentationPart.Presentation.SlideIdList.Cast<SlideId>();
                }
            }
            return slideIds;
        }

        /// <summary>
        /// 获取文档大小
        /// </summary>
        /// <param name="document">文档对象</param>
        /// <returns>文档大小</returns>
        public static JObject GetSize(this PresentationDocument document)
        {
            // Converts the slide size with GetPix into SlideWidth and SlideHeight; a null document
            // gives an empty object.
            JObject jsonSize = new JObject();
            if (!document.IsNull())
            {
                var size = document.PresentationPart.Presentation.SlideSize;
                jsonSize["SlideWidth"] = size.Cx.GetPix();
                jsonSize["SlideHeight"] = size.Cy.GetPix();
            }
            return jsonSize;
        }
    }
}

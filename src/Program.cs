/*
 * Converts a presentation file into a JSON document from the command line and turns extracted
 * media files into JSON elements. Main reads five arguments and stores them on the shared
 * ExternInfo instance. It then builds a PptxDocument, saves it as JSON and maps each failure to a
 * process exit code. resourceInfo reads resourceDir and HhixSize from that same instance, so they
 * must be set before any resource is built. A resourceInfo renders WMF/EMF sources to PNG, records
 * name and extension, and GetJson emits an element whose fields depend on the extension's
 * category.
 */
using System;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ImportPptx
{
    class Program
    {
        /// <summary>
        /// Arguments are positional: source file, resource directory, JSON output path, size, start
        /// slide. Exit code is 0 on success, -11 when there are not exactly five arguments, -12
        /// when the source file is missing, the document's errorCode when loading or saving fails,
        /// and the exception constant for anything thrown.
        /// </summary>
        static void Main(string[] args)
        {
            int exitCode = 0; 
            try { 
                if ((!args.IsNull()) && args.Length == 5) 
                { 
                    var externFile = args.First().GetPptFile(); 
                    // Forward slashes become backslashes, so both separator styles are accepted on
                    // input.
                    var resourceDir = args.ElementAt(1).Replace("/", @"\"); 
                    var jsonDocument = args.ElementAt(2).Replace("/", @"\"); 
                    var HhixSize = args.ElementAt(3).GetSize(); 
                    // Convert.ToInt32 throws on non-numeric text; the catch below turns that into
                    // the exception exit code.
                    var startSlide = Convert.ToInt32(args.Last()); 
                    ExternInfo.CreateInstance().externFile = externFile; 
                    ExternInfo.CreateInstance().resourceDir = resourceDir; 
                    ExternInfo.CreateInstance().jsonDocument = jsonDocument; 
                    ExternInfo.CreateInstance().HhixSize = HhixSize;
                    ExternInfo.CreateInstance().startSlide = startSlide;
                    // The existence check uses the path as returned by GetPptFile, not the raw
                    // first argument.
                    if (File.Exists(ExternInfo.CreateInstance().externFile)) 
                    { 
                        var pptxdoc = new PptxDocument(externFile); 
                        if (pptxdoc.errorCode == 0) 
                        { 
                            // A failed Save leaves its reason in errorCode, which becomes the exit
                            // code.
                            if (!pptxdoc.Save(jsonDocument)) 
                            { 
                                exitCode = pptxdoc.errorCode; 
                            } 
                        } 
                        else 
                        { 
                            exitCode = pptxdoc.errorCode; 
                        } 
                    } 
                    else 
                    { 
                        exitCode = -12; 
                    } 
                } 
                else 
                { 
                        exitCode = -11; 
                } 
            } catch (Exception ex) {
                AppLogger.LogEx("Program.Main exception:", ex); 
                exitCode = Constants.ID_FILE_IMPORT_ERR_OPEN_EXCEPTION;
            }
            // Environment.Exit ends the process with the code, so nothing after Main runs.
            Environment.Exit(exitCode); 
        }

    }

    public class resourceInfo 
    {
        /// <summary>
        /// 源文件路径
        /// </summary>
        public String resourceFile { get; set; }
        /// <summary>
        /// 源文件名称
        /// </summary>
        public String resourceName { get; set; }
        /// <summary>
        ///  源文件扩展名
        /// </summary>
        public String resourceExt { get; set; }
        /// <summary>
        /// Entries carry no leading dot because resourceExt has its dot stripped. Contains compares
        /// case-sensitively, so an upper-case extension matches no list.
        /// </summary>
        public static string[] audioSuffix = { "mp3", "wma", "wav" };
        public static string[] videoSuffix = { "wmv", "avi", "mov", "mpeg", "mpg", "rm", "rmvb", "asf", "mp4", "flv", "mkv", "vob" };
        public static string[] pictureSuffix = { "bmp", "cur", "dib", "ico", "gif", "jpg", "jpeg", "jpe", "jiff", "png", "tif", "tiff" };
        public static string[] documentSuffix = { "pptx", "ppt", "pdf", "doc", "docx", "xlsx", "xls", "wps", "dps", "et", "kl" };
        public static string[] swfSuffix = { "swf" };
        public resourceInfo() 
        { 
            resourceFile = "";
        } 
        /// <summary>
        /// GetExt returns the extension with its dot, which is why ".wmf"/".emf" are compared and
        /// the dot is cut off later.
        /// </summary>
        public resourceInfo(String filename) 
        {
            String sourceFile = filename;
            String realFileName = Path.GetFileNameWithoutExtension(sourceFile);
            String ext = sourceFile.GetExt(); 
            if (ext==".wmf" || ext==".emf") 
            {
                String tmp = realFileName+ ".png";
                tmp = tmp.GetOutterFile(ExternInfo.CreateInstance().resourceDir); 
                using (Metafile metafile = new Metafile(sourceFile))
                {
                    MetafileHeader metafileHeader = metafile.GetMetafileHeader();
                    // dpiScale is the horizontal DPI relative to 96, e.g. DpiX 192 gives 2. Bitmap
                    // width is dpiScale*Width/DpiX*100, so DpiX 96 and Width 960 give 1*960/96*100
                    // = 1000 pixels.
                    float dpiScale = metafileHeader.DpiX / 96; 
                    using (Bitmap bitmap = new Bitmap((int)(dpiScale * metafile.Width / metafileHeader.DpiX * 100), (int)(dpiScale * metafile.Height / metafileHeader.DpiY * 100)))
                    {
                        using (Graphics graphics = Graphics.FromImage(bitmap))
                        {
                            // A new Bitmap starts transparent; clearing to white keeps unpainted
                            // metafile areas white in the PNG.
                            graphics.Clear(Color.White);
                            // Scaling by the same dpiScale used in the bitmap size keeps the
                            // drawing proportional to the enlarged canvas.
                            graphics.ScaleTransform(dpiScale, dpiScale);
                            graphics.DrawImage(metafile, 0, 0);
                        }
                        bitmap.Save(tmp, ImageFormat.Png); 
                        // From here on, name and extension describe the generated PNG rather than
                        // the metafile.
                        sourceFile = tmp;
                        ext=sourceFile.GetExt(); 
                    }
                }
            }
            // With no extension, resourceExt stays null, matches no suffix list, and GetJson
            // returns an empty object.
            if (!String.IsNullOrEmpty(ext)) 
            { 
                resourceExt = ext.Substring(1);
            }
            resourceName = Path.GetFileName(sourceFile); 
            // resourceName keeps the file name from before renameMd5, while resourceFile holds
            // what renameMd5 returns.
            resourceFile = sourceFile.renameMd5(ExternInfo.CreateInstance().resourceDir); 
        }

        /// <summary>
        /// Checks the extension against each category list in turn; the lists share no entry, so at
        /// most one block fills the object. BoundingBox is "left,top,right,bottom" with up to three
        /// decimals. Audio and Flash use -1,-1 for the far corner, and video sets no BoundingBox.
        /// </summary>
        public JObject GetJson(PointF offsets, SizeF extents) 
        {
            var obj = new JObject();
            //音频
            if (audioSuffix.Contains(resourceExt))
            {
                obj["Type"] = "HHMediaAudio";
                obj["BoundingBox"] = string.Format("{0:0.###},{1:0.###},{2:0.###},{3:0.###}", offsets.X, offsets.Y, -1, -1);
                obj["CoverLayer"] = "false";
                obj["InfiniteClone"] = "0";
                obj["LockIn"] = "0";
                obj["HorizonFlip"] = "0";
                obj["show_name"] = true;

                obj["name"] = this.resourceName;
                obj["document"] = this.resourceFile;
                obj["volume"] = "0.4";
            }
            //flash格式处理
            if (swfSuffix.Contains(resourceExt))
            {
                obj["Type"] = "HHMediaFlash";
                obj["BoundingBox"] = string.Format("{0:0.###},{1:0.###},{2:0.###},{3:0.###}", offsets.X, offsets.Y, -1, -1);
                obj["CoverLayer"] = "false";
                obj["HorizonFlip"] = "0";
                obj["VerticalFlip"] = "0";
                obj["InfiniteClone"] = "0";
                obj["span"] = "false";
                obj["auto"] = "false";
                obj["volume"] = "0.4";
                obj["mute"] = "false";

                obj["name"] = this.resourceName;
                obj["document"] = this.resourceFile;
                obj["auto"] = "false";
                obj["LockIn"] = "0";
                obj["loop"] = "false";
            }

            //视频
            if (videoSuffix.Contains(resourceExt))
            {
                obj["Type"] = "HHMediaVideo";
                obj["CoverLayer"] = "false";
                obj["HorizonFlip"] = "0";
                obj["VerticalFlip"] = "0";
                obj["InfiniteClone"] = "0";
                obj["span"] = "false";
                obj["auto"] = "false";
                obj["volume"] = "0.4";
                obj["mute"] = "false";

                obj["name"] = this.resourceName;
                obj["document"] = this.resourceFile;
                obj["auto"] = "false";
                obj["LockIn"] = "0";
                obj["loop"] = "false";
            }

            //图片
            if (pictureSuffix.Contains(resourceExt))
            {
                obj["Type"] = "HHImagePic";
                obj["filter"] = "no";
                // Offsets (10,20) with extents 200x100 give "10,20,210,120".
                obj["BoundingBox"] = string.Format("{0:0.###},{1:0.###},{2:0.###},{3:0.###}", offsets.X, offsets.Y, offsets.X + extents.Width, offsets.Y + extents.Height);

                obj["format"] = resourceExt;
                obj["filter"] = "no";

                obj["name"] = this.resourceName;
                obj["document"] = this.resourceFile;
                obj["outlinetype"] = "ID_IMAGE_NOTHING_OUTLINE";
                obj["transparent"] = "0";
               
                float width;
                float height;
                float heightOffset;
                // 修正图片宽度/高度
                if (fixImageWidthHeight(resourceFile.GetOutterFile(ExternInfo.CreateInstance().resourceDir), extents.Width, extents.Height, out width, out height, out heightOffset))
                {
                    // The corrected height is centred on the original box, then clamped to the
                    // range 0 to HhixSize.Height so the image stays within that height.
                    float topY = offsets.Y + heightOffset;
                    float bottomY = offsets.Y + height + heightOffset;
                    float ppdHeight = ExternInfo.CreateInstance().HhixSize.Height;
                    if (topY < 0)
                    {
                        topY = 0;
                    }
                    if (bottomY > ppdHeight)
                    {
                        bottomY = ppdHeight;
                    }
                    obj["BoundingBox"] = string.Format("{0:0.###},{1:0.###},{2:0.###},{3:0.###}", offsets.X, topY, offsets.X + width, bottomY);
                }
            }
            //文档
            if (documentSuffix.Contains(resourceExt))
            {
                obj["Type"] = "HHMediaDoc";
                obj["CoverLayer"] = "false";
                

                obj["name"] = this.resourceName;
                obj["document"] = this.resourceFile;
                obj["show_name"] = true;
            }
            return obj;
        }

        /// <summary>
        /// Corrects only a box that is wider, relative to its height, than the image. Width is
        /// kept, and height becomes round(width / image ratio), centred by half the difference.
        /// Example: a 400x400 image in a 200x100 box gives height 200 and offset (100-200)/2 = -50.
        /// A zero height counts as an infinitely wide box, so it is always corrected. A zero width
        /// returns false before the file is opened.
        /// </summary>
        private static bool fixImageWidthHeight(string imgFilename, float imgBoundingWidth, float imgBoundingHeight,
            out float newImgBoundingWidth, out float newImgBoundingHeight, out float newImgHeightOffset)
        {
            newImgBoundingWidth = imgBoundingWidth;
            newImgBoundingHeight = imgBoundingHeight;
            newImgHeightOffset = 0;

            if (imgBoundingWidth == 0)
            {
                return false;
            }

            bool fixed_required = false;
            var image = Image.FromFile(imgFilename);
            if (image != null)
            {
                //获取图片原始宽高比
                float originalWidthHeightRatio = image.Width / (float)image.Height;
                float boundingRatio = imgBoundingHeight == 0 ? float.MaxValue : imgBoundingWidth / imgBoundingHeight;
                // The small tolerance stops float rounding from flagging ratios that are
                // effectively equal.
                if (boundingRatio - originalWidthHeightRatio > 0.000001)
                {
                    newImgBoundingHeight = (float)Math.Round(newImgBoundingWidth/ originalWidthHeightRatio);
                    newImgHeightOffset = (imgBoundingHeight - newImgBoundingHeight)/2;
                    fixed_required = true;
                }
                // Image.FromFile holds the file open until disposal, so disposing releases it for
                // later use.
                image.Dispose();
            }

            return fixed_required;
        }
    }

    /// <summary>
    /// Pairs a JSON property object with its text. Both start non-null, so callers can append
    /// without null checks.
    /// </summary>
    public class RunPropertie
    {
        public RunPropertie()
        {
        }

        public JObject obj { get; set; } = new JObject();
        public string txt { get; set; } = String.Empty;
    }

}

/*
 * Holds one shared PowerPoint automation session for importing. The private constructor gets the
 * application and its presentations collection once, and CreateInstance returns that single
 * instance. Open closes any current presentation and tries several open calls in turn, falling
 * back to a repair open on a COMException. A file that is not a zip holding ppt/presentation.xml
 * is resaved as .pptx under a random temp name. The opened presentation stays in the presentation
 * property until Close or the finalizer runs, while the other public properties carry input,
 * output and size settings for callers.
 */
using ICSharpCode.SharpZipLib.Zip;
using ImportPptx.PowerPoint;
using NetOffice.PowerPointApi;
using NetOffice.PowerPointApi.Enums;
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
namespace ImportPptx
{
    public class ExternInfo
    {
        /// <summary>
        /// 输入文件
        /// </summary>
        public String externFile { get; set; }
        /// <summary>
        /// 输出资源文件的目录
        /// </summary>
        public String resourceDir { get; set; }
        /// <summary>
        /// 输出的Json文档
        /// </summary>
        public String jsonDocument { get; set; }
        /// <summary>
        /// 源大小
        /// </summary>
        public SizeF HhixSize { get; set; }
        /// <summary>
        /// 导入大小
        /// </summary>
        public SizeF zoomInOut { get; set; }
        /// <summary>
        /// 缩放后偏移
        /// </summary>
        public SizeF zoomOffset { get; set; }
        /// <summary>
        /// 起始页
        /// </summary>
        public int startSlide { get; set; }
        // 单实例模式
        private static ExternInfo _Singleton = new ExternInfo();

        #region API
        /// <summary>
        /// 应用程序
        /// </summary>
        private External external { get; set; }
        /// <summary>
        /// 演示文稿集合
        /// </summary>
        private Presentations presentations { get; set; }
        /// <summary>
        /// 演示文稿对象
        /// </summary>
        public Presentation presentation { get; set; }
        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        private ExternInfo()
        {
            this.external = new External();
            this.presentations = null;
            this.presentation = null;

            // If external.application is null, presentations stays null and every later Open
            // returns an empty string without trying anything.
            if (this.external.application != null)
            {
                this.presentations = this.external.GetPresentations();
            }
        }
        /// <summary>
        /// 析构函数
        /// </summary>
        ~ExternInfo()
        {
            Close();
        }

        public void Close()
        {
            // Closes only when both the collection and a presentation exist. It leaves external
            // untouched.
            if (UtilExtention.IsNotNull(this.presentations) && UtilExtention.IsNotNull(this.presentation))
            {
                this.presentation.Close();
                this.presentation = null;
            }
        }

        public string Open(string filename, bool renew = true)
        {
            // The previous presentation is released first, so each instance holds at most one open
            // presentation.
            this.Close();
            // An empty result means failure: either no presentations collection, or an exception
            // caught below, which is logged before the presentation is closed.
            string pptFilename = string.Empty;
            if (UtilExtention.IsNotNull(this.presentations))
            {
                try
                {
                    this.presentation = null;
                    try
                    {
                        //先用Open尝试打开
                        this.presentation = this.OpenWithNetOffice(filename);
                    }
                    catch (Exception ex)
                    {
                        //专门处理Open无法打开的文件(FileFormat无法识别)
                        if (ex.GetType() == typeof(COMException))
                        {
                            // Only a COMException leads to the repair open. Any other exception
                            // type is logged and rethrown to the outer catch, which makes Open
                            // return an empty string.
                            this.presentation = this.OpenAndFixWithNetOffice(filename);//Open无法打开的文件[错误无法识别根源]，修复后并打开
                        }
                        else
                        {
                            AppLogger.LogEx("ExternInfo.Open-OpenWithNetOffice-ex1", ex);
                            throw ex;
                        }
                    }

                    if (this.presentation != null)
                    {
                        // When renew is false, or the file is already a zip with the pptx entry,
                        // the input path is returned unchanged.
                        if (renew && ExternInfo.isPptOldFormatOrEncrypted(filename))
                        {
                            // 清除 pwd
                            presentation.Password = "";
                            // save properties
                            string newfilename = ExternInfo.getPptxRandFilename();
                            try
                            {
                                // Saving under a new temp .pptx name turns an old-format or
                                // password-protected file into Open XML, so callers must use the
                                // returned path rather than the input.
                                presentation.SaveAs(newfilename, (int)PpSaveAsFileType.ppSaveAsOpenXMLPresentation, -1);//保存为pptx格式
                                pptFilename = newfilename;
                            }
                            catch (Exception ex)
                            {
                                AppLogger.LogEx("pres.SaveAs", ex);
                                throw ex;
                            }
                        }
                        else
                        {
                            pptFilename = filename;
                        }
                    }
                }
                catch (Exception ex)
                {
                    AppLogger.LogEx("ExternInfo.Open", ex);
                    this.Close();
                }
            }
            return pptFilename;
        }

        // 生成extern库里面的副本, 读文件不加锁
        public static string genPptFileCopy(string filename)
        {
            // If the copy fails, the error is logged and rethrown, so the input path is never
            // handed back.
            string newfilename = ExternInfo.getPptxRandFilename();
            try
            {
                System.IO.File.Copy(filename, newfilename);
                filename = newfilename;
            }
            catch (Exception ex)
            {
                AppLogger.LogEx("ExternInfo-copyPptFile", ex);
                throw ex;
            }
            return filename;
        }

        private Presentation OpenWithNetOffice(string filename)
        {
            // Three open methods are tried in order, each only while presentation is still null.
            // Each failure is logged and remembered, and the later attempts run regardless.
            this.presentation = null;
            Exception exception = null;
            //部分PPT文档无法直接通过Open方法打开(内容与文件扩展类型不匹配 等错误)，原因是 PowerPointApplication.Open方法不会引起修复操作，致使一部分文件无法打开

            try
            {
                if (this.presentation == null)
                {
                    this.presentation = presentations.Open(filename, 1, 1, 0);
                }
            }
            catch (Exception ex1)
            {
                AppLogger.LogEx("PPT.Open", ex1);
                exception = ex1;
            }
            try
            {
                //以97-2003格式打开 pres.Open(filename) 无法自动判断文件格式
                if (this.presentation == null)
                {
                    this.presentation = presentations.OpenOld(filename, 1, 1, 0);
                }
            }
            catch (Exception ex2)
            {
                AppLogger.LogEx("PPT.OpenOld", ex2);
                exception = ex2;
            }
            try
            {
                if (this.presentation == null)
                {
                    this.presentation = presentations.Open2007(filename, 1, 1, 0);
                }
            }
            catch (Exception ex3)
            {
                AppLogger.LogEx("PPT.Open2007", ex3);
                exception = ex3;
            }
            // If no attempt produced a presentation, the most recently caught exception is thrown.
            // Null is returned only when nothing threw.
            if (this.presentation == null)
            {
                if (exception != null)
                {
                    throw exception;
                }
            }
            return this.presentation;
        }

        private Presentation OpenAndFixWithNetOffice(string filename)
        {
            try
            {
                // This runs after OpenWithNetOffice has thrown, which leaves presentation null, so
                // the repair open is attempted.
                if (this.presentation == null)
                {
                    this.presentation = presentations.Open2007(filename, 1, 1, 0, 1);
                }
            }
            catch (Exception ex)
            {
                AppLogger.LogEx("PPT.Open2007-fix", ex);
                throw ex;
            }
            return this.presentation;
        }

        public static string getPptxRandFilename()
        {
            // Stripping braces and hyphens from the GUID leaves 32 hex characters plus .pptx, and
            // that name is passed with the temp directory to UtilExtention.GetOutterFile.
            string filename = Guid.NewGuid().ToString().Replace("{", "").Replace("}", "").Replace("-", "") + ".pptx";
            return UtilExtention.GetOutterFile(filename, System.IO.Path.GetTempPath());
        }
        //判断是否为旧格式，(读取文件头标识)
        public static bool isPptOldFormatOrEncrypted(String pptFilename)
        {
            // Returns true for anything that is not a readable zip listing ppt/presentation.xml.
            // That covers a missing file, a stream whose first entry cannot be read (such as an
            // old binary or encrypted file), and a zip without that entry.
            string pptxEntryName = "ppt/presentation.xml";
            bool is_pptx = true;
            bool contain_pptxEntryName = false;//包是否包含 特定的入口文件
            if (System.IO.File.Exists(pptFilename))
            {
                using (FileStream fs = new System.IO.FileStream(pptFilename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (ZipInputStream zis = new ZipInputStream(fs))
                    {
                        ZipEntry ze = null;
                        try
                        {
                            //标识加密
                            ze = zis.GetNextEntry();//文件不正确，异常终止 Stream does not contain a valid “zip” archive.格式不对，Password protected archive is not supported.已加密文档
                        }
                        catch
                        {
                            is_pptx = false;
                        }

                        if (is_pptx)
                        {
                            // Scans entries until a name matches exactly or the stream runs out.
                            while (null != ze)
                            {
                                if (pptxEntryName.Equals(ze.Name))
                                {
                                    contain_pptxEntryName = true;
                                    break;
                                }
                                else
                                {
                                    ze = zis.GetNextEntry();
                                }
                            }
                        }
                        zis.Close();
                    }
                    fs.Close();
                }
            }
            return contain_pptxEntryName == false;
        }

        public static ExternInfo CreateInstance()
        {
            // Every caller shares the one instance built at type initialization, including its
            // open presentation.
            return ExternInfo._Singleton;
        }
    }
}

/*
 * Starts one PowerPoint application when constructed and exposes its presentation collection. If
 * startup throws, the error is logged and the application stays null, so GetPresentations returns
 * null and callers must check for that.
 */
using System;
using NetOffice.PowerPointApi;

namespace ImportPptx.PowerPoint
{
    /// <summary>
    /// PowerPoint应用程序
    /// </summary>
    public class External
    {
        /// <summary>
        /// PowerPoint应用程序对象，无法启动时为null
        /// </summary>
        public Application application { get; private set; }

        public External()
        {
            try
            {
                this.application = new Application();
            }
            catch (Exception ex)
            {
                // Catching every exception means construction itself never fails here.
                AppLogger.LogEx("External-new Application", ex);
                this.application = null;
            }
        }

        /// <summary>
        /// 获取演示文稿集合
        /// </summary>
        public Presentations GetPresentations()
        {
            return this.application.IsNotNull() ? this.application.Presentations : null;
        }
    }
}

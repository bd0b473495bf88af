namespace ImportPptx
{
    /// <summary>
    /// Import error codes are negative, from -13 to -18, with one distinct value per failure, so a
    /// caller can tell the cause from the number alone.
    /// </summary>
    class Constants
    {
        public Constants() { }
        #region Office错误码
        /// <summary>
        /// office未安装
        /// </summary>
        public static int ID_FILE_IMPORT_ERR_OFFICE_NOT_INSTALLED = -13;
        /// <summary>
        /// 上传pptx文件, 需要通过office2007以上编辑器才能打开
        /// </summary>
        public static int ID_FILE_IMPORT_ERR_PPTX_NEED_OFFICE_2007 = -14;
        /// <summary>
        /// presentations获取失败 
        /// </summary>
        public static int ID_FILE_IMPORT_ERR_PRESENTATIONS_FAILED = -15;
        /// <summary>
        /// ppt文件打开失败
        /// </summary>
        public static int ID_FILE_IMPORT_ERR_OPEN_FAILED = -16; 
        /// <summary>
        /// 文件为空
        /// </summary>
        public static int ID_FILE_IMPORT_ERR_FILE_IS_EMPTY = -17;
        /// <summary>
        /// ppt文件打开出现异常
        /// </summary>
        public static int ID_FILE_IMPORT_ERR_OPEN_EXCEPTION = -18; 
        #endregion
    }
}

using System;

namespace TelsaLin.Utils
{
    /// <summary>
    ///  要升级文件队列（主要用于列表显示）的单个对象
    /// </summary>
    public class UpdateFileItem
    {
        /// <summary>
        /// 文件名
        /// </summary>
        private string sName;
        /// <summary>
        /// 下载的进度（用于列表显示）
        /// </summary>
        private int iProgress = 0;
        /// <summary>
        /// 要下载的文件大小（用于列表显示）
        /// </summary>
        private long iSize;
        /// <summary>
        /// 位置
        /// </summary>
        private string sLocName;
        /// <summary>
        /// 版本
        /// </summary>
        private string sVersion;

        /// <summary>
        /// 文件名
        /// </summary>
        public string Name
        {
            set { sName = value; }
            get { return sName; }
        }

        /// <summary>
        /// 下载的进度
        /// </summary>
        public int Progress
        {
            // Starts at 0; CheckForUpdate never sets it.
            set { iProgress = value; }
            get { return iProgress; }
        }

        /// <summary>
        /// 要下载的文件大小
        /// </summary>
        public long Size
        {
            // Left at 0 by CheckForUpdate.
            set { iSize = value; }
            get { return iSize; }
        }
        /// <summary>
        /// 位置
        /// </summary>
        public string LocationName
        {
            set { sLocName=value; }
            get { return sLocName; }
        }
        /// <summary>
        /// 版本
        /// </summary>
        public string Version
        {
            // Kept as the trimmed text from the list file. Comparison happens in CheckForUpdate,
            // not here.
            set { sVersion=value; }
            get { return sVersion; }
        }

        public UpdateFileItem()
        {
        }
    }
}

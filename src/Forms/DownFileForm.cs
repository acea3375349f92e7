/*
 * Runs the download stage of an updater. On load it reads the local update config, fetches the
 * server's update list into the update directory, asks AppUpdater which components need updating,
 * lists them, and downloads them one by one on a BackgroundWorker. The worker reports each item's
 * index and byte count, and the progress handler turns these into list, label, progress bar and
 * tray updates. When every file arrives, the install button is enabled and a marker file is
 * created. bFinish, set on completion or forced exit, decides whether closing the form asks for
 * confirmation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.ComponentModel;

using TelsaLin.Utils;

namespace TelsaLin.Forms
{
    public partial class DownFileForm : Form
    {
        /// <summary>
        /// Base server URL read from the local config's Url node; the worker thread reads it to
        /// build each file's URL, with or without a joining slash.
        /// </summary>
        private string sUpdateUrl = "";
        /// <summary>
        /// Components that need updating; an item's index is also its list view row and the
        /// ProgressPercentage value the worker reports.
        /// </summary>
        private List<UpdateFileItem> lstUpdateItems;
        private XmlFile xmlUpdateFile;
        private AppUpdater appUpdater;

        /// <summary>
        /// Hooks Load here, so the whole check-and-download sequence starts when the form is first
        /// shown.
        /// </summary>
        public DownFileForm()
        {
            InitializeComponent();

            this.Load += new EventHandler(DownFileForm_Load);
        }

        /// <summary>
        /// Order matters: the local config supplies the server URL, the server list is downloaded
        /// next, and the two files are then compared. Any failure shows a message, logs it and
        /// exits through ExitApp before the worker starts.
        /// </summary>
        private void DownFileForm_Load(object sender, EventArgs e)
        {
            // 获取本地最新文件配置
            string sTmpFile = Application.StartupPath + @"\" + ConfigHelper.UpdateFileName;
            // 获取升级组件库文件（只读）
            string sFilePath = ConfigHelper.UpdatePath + @"\" + ConfigHelper.UpdateFileName;

            // 检查目录是否存在，不存在则新建
            if (!Directory.Exists(ConfigHelper.UpdatePath))
            {
                // Created before any download, because DownAutoUpdateFile and the worker both
                // write into this directory.
                Directory.CreateDirectory(ConfigHelper.UpdatePath);
            }

            // 读取本地配置文件
            try
            {
                // The local copy lives next to the executable, while the server copy goes to
                // UpdatePath; CheckForUpdate later receives both paths.
                xmlUpdateFile = new XmlFile(sTmpFile);
            }
            catch (Exception ex)
            {
                string sMsg = string.Format("读取本地配置文件出错，请联系管理员。原因为：{0}", ex.Message);
                MessageBox.Show(sMsg);
                ConfigHelper.WriteToLog(sMsg);
                // ExitApp sets bFinish first, so closing here skips the abort confirmation.
                ExitApp();
                return;
            }

            // 检查更新服务器文件
            sUpdateUrl = xmlUpdateFile.GetNodeText("//Url");
            appUpdater = new AppUpdater();
            if (sUpdateUrl.EndsWith("/"))
            {
                appUpdater.UpdaterUrl = sUpdateUrl + ConfigHelper.UpdateFileName;
            }
            else
            {
                appUpdater.UpdaterUrl = sUpdateUrl + "/" + ConfigHelper.UpdateFileName;
            }
            // Downloads the server's update list into UpdatePath, where the File.Exists check
            // below expects to find it.
            if (!appUpdater.DownAutoUpdateFile(ConfigHelper.UpdatePath))
            {
                string sMsg = string.Format("下载服务器配置文件出错，请联系管理员。");
                MessageBox.Show(sMsg);
                ConfigHelper.WriteToLog(sMsg);
                ExitApp();
                return;
            }
            if (!File.Exists(sFilePath))
            {
                string sMsg = string.Format("打开本地服务器配置文件出错，请联系管理员。");
                MessageBox.Show(sMsg);
                ConfigHelper.WriteToLog(sMsg);
                ExitApp();
                return;
            }

            // 开始取得需要的文件列表
            lstUpdateItems = appUpdater.CheckForUpdate(sFilePath, sTmpFile);
            // Null and an empty list are treated the same: nothing to update, so the program
            // exits.
            if (lstUpdateItems == null || lstUpdateItems.Count <= 0)
            {
                string sMsg = string.Format("没有需要更新的程序列表，将退出更新程序。");
                MessageBox.Show(sMsg);
                ConfigHelper.WriteToLog(sMsg);
                ExitApp();
                return;
            }

            // 开始下载文件
            this.niApp.Visible = true;
            // The tray icon stays visible for the whole download, so the form can be minimized and
            // restored from the tray.
            this.niApp.ShowBalloonTip(30000, ConfigHelper.UpdateAppName, "正在下载升级组件...", ToolTipIcon.Info);

            // 开始设置ListView
            for (int i = 0; i < lstUpdateItems.Count; i++)
            {
                // Rows are added in list order with "0%" in the third column, which the progress
                // handler later rewrites by index.
                lvUpdateList.Items.Add(new ListViewItem(new string[] { lstUpdateItems[i].Name, lstUpdateItems[i].Version, "0%" }));
            }
            DownloadFiles();
        }

        /// <summary>
        /// While bFinish is false a download may still be running, so the user must confirm;
        /// cancelling the dialog keeps the form open.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (!this.bFinish)
            {
                if (DialogResult.OK != MessageBox.Show("正在下载更新，确定要中止更新吗？", "系统提示", MessageBoxButtons.OKCancel, MessageBoxIcon.Question))
                {
                    e.Cancel = true;
                }
                else
                {
                    // Set once the user confirms, so a second close request during the same
                    // shutdown does not ask again.
                    this.bFinish = true;
                }
            }
            base.OnFormClosing(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // Hides the tray icon once the form is closed.
            this.niApp.Visible = false;
        }

        #region 用到的私有函数
        /// <summary>
        /// bFinish must be set before Close so OnFormClosing does not show the abort confirmation
        /// on error paths.
        /// </summary>
        private void ExitApp()
        {
            bFinish = true;
            this.Close();
            Application.Exit();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Close goes through OnFormClosing, so during a download the user is asked to confirm
            // before this handler goes on to exit the thread and the application.
            this.Close();
            Application.ExitThread();
            Application.Exit();
        }

        private void btnBackground_Click(object sender, EventArgs e)
        {
            // Minimizes only; the tray icon set visible in Load and its click handlers bring the
            // form back.
            this.WindowState = FormWindowState.Minimized;
        }

        private void btnFinish_Click(object sender, EventArgs e)
        {
            // Shown modally over this form and disposed when it closes.
            using (UpdateFileForm frmUpdateFile = new UpdateFileForm())
            {
                frmUpdateFile.StartPosition = FormStartPosition.CenterParent;
                frmUpdateFile.ShowDialog(this);
            }
        }

        /// <summary>
        /// Resolves both paths to full form and checks prefix containment, ignoring case. An empty
        /// UpdatePath means the current directory.
        /// </summary>
        private static bool IsInUpdatePath(string sFilePath)
        {
            try
            {
                string sBase = Path.GetFullPath(string.IsNullOrEmpty(ConfigHelper.UpdatePath) ? "." : ConfigHelper.UpdatePath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string sFull = Path.GetFullPath(sFilePath);
                return sFull.StartsWith(sBase, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Any path that GetFullPath cannot resolve counts as outside the directory.
                return false;
            }
        }

        /// <summary>
        /// Treats the text before the last backslash as the directory and creates it, including
        /// missing parents, so the FileStream in the worker can open the file.
        /// </summary>
        private void CheckPath(string sFilePath)
        {
            int iIndex = sFilePath.LastIndexOf(@"\");
            string sPath = sFilePath.Substring(0, iIndex);
            Console.WriteLine(sFilePath);
            if (!Directory.Exists(sPath))
            {
                Directory.CreateDirectory(sPath);
            }
        }
        #endregion

        #region 文件下载相关函数
        /// <summary>
        /// 实现下载文件功能，启动后台线程
        /// </summary>
        public void DownloadFiles()
        {
            // A second call while the worker is busy only logs and returns, so downloads never run
            // twice at once.
            if (null != requestGetWorker
                && requestGetWorker.IsBusy)
            {
                Console.WriteLine("正在加载，请等待...");
                return;
            }
            //设定后台工作线程
            if (null == requestGetWorker)
            {
                // Created once and reused on later calls, so the handlers are attached only one
                // time.
                requestGetWorker = new BackgroundWorker();
                requestGetWorker.DoWork += new DoWorkEventHandler(requestGetWorker_DoWork);
                requestGetWorker.WorkerReportsProgress = true;
                requestGetWorker.ProgressChanged += new ProgressChangedEventHandler(requestGetWorker_ProgressChanged);
                requestGetWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.requestGetWorker_RunWorkerCompleted);
            }

            //启动异步加载
            requestGetWorker.RunWorkerAsync(lstUpdateItems);
        }
        /// <summary>
        /// 支持断点续传
        /// </summary>
        /// <param name="sFilePath">文件保存路径</param>
        /// <param name="sUrl">下载文件地址</param>
        private static bool DownloadFile(BackgroundWorker bgWorker, string sFilePath, string sUrl, int iIndex)
        {
            // Resumes a partial file. Opening in Append mode makes fs.Length the number of bytes
            // already on disk, which becomes the range start. Returns false on any exception
            // instead of throwing.
            bool bRet = true;
            using (FileStream fs = new FileStream(sFilePath, System.IO.FileMode.Append, FileAccess.Write))
            {
                long startPosition = fs.Length;      // 取得当前已经下载的长度

                try
                {
                    HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(sUrl);   // 打开网络连接
                    httpReq.AddRange((int)startPosition);                               // 设置请求开始的位置，也就是实现断点续传的功能，关键
                    // Expected final size is bytes on disk plus the remaining bytes the server
                    // sends. For example, 30000 bytes on disk and a ContentLength of 70000 give
                    // 100000.
                    long totalDownloadedByte = startPosition + httpReq.GetResponse().ContentLength;
                    using (Stream stream = httpReq.GetResponse().GetResponseStream())     // 打开网络响应
                    {
                        // Only 206 Partial Content is accepted; a full 200 body appended after the
                        // existing bytes would corrupt the file.
                        if (((HttpWebResponse)httpReq.GetResponse()).StatusCode != HttpStatusCode.PartialContent)
                        {
                            throw new WebException("服务器不支持断点续传");   // 返回整个文件，不能接在已下载部分之后
                        }
                        byte[] btArray = new byte[10240];  // 每读取一块数据更新一次进度条
                        int contentSize = 0;                // 获取数据长度
                        while ((contentSize = stream.Read(btArray, 0, btArray.Length)) > 0)
                        {
                            startPosition += contentSize;   // 记录下载的长度
                            fs.Write(btArray, 0, contentSize);  // 写文件操作

                            // Reports the cumulative byte count for row iIndex, so the percentage
                            // covers the whole file rather than just this resumed part.
                            bgWorker.ReportProgress(iIndex, startPosition); // 更新进度条数据
                        }
                        // A stream that ends early is treated as a dropped connection and turned
                        // into a false return.
                        if (startPosition < totalDownloadedByte)
                        {
                            throw new IOException("连接已断开，文件未下载完整");
                        }
                        stream.Close();
                    }
                    fs.Close();
                    bRet = true;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                    bRet = false;
                }
            }

            return bRet;
        }
        /// <summary>
        /// 异步下载更新文件列表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void requestGetWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread. It downloads items in order and stops at the first
            // failure, so later rows keep "0%". e.Result is true only when every item is written.
            List<UpdateFileItem> lstUpdateItems = e.Argument as List<UpdateFileItem>;

            for (int i = 0; i < lstUpdateItems.Count; i++)
            {
                // Before the item's Size is known the handler ignores this zero; the report only
                // matters if Size was set on an earlier run.
                requestGetWorker.ReportProgress(i, 0L);

                string sUpdateUrl = "";
                if (this.sUpdateUrl.EndsWith("/"))
                {
                    sUpdateUrl = string.Format("{0}{1}", this.sUpdateUrl, lstUpdateItems[i].Name);
                }
                else
                {
                    sUpdateUrl = string.Format("{0}/{1}", this.sUpdateUrl, lstUpdateItems[i].Name);
                }

                string sLocationName = lstUpdateItems[i].LocationName;
                string sFilePath = "";
                // An empty LocationName stores the file directly in UpdatePath. Otherwise,
                // surrounding backslashes are trimmed so "\lib\" becomes UpdatePath\lib\Name.
                if (sLocationName == "")
                {
                    sFilePath = ConfigHelper.UpdatePath + @"\" + lstUpdateItems[i].Name;
                }
                else
                {
                    sLocationName = sLocationName.TrimStart('\\');
                    sLocationName = sLocationName.TrimEnd('\\');
                    sFilePath = string.Format(@"{0}\{1}\{2}", ConfigHelper.UpdatePath, sLocationName, lstUpdateItems[i].Name);
                }

                // 保存路径必须位于升级目录内
                if (!IsInUpdatePath(sFilePath))
                {
                    // A resolved path outside UpdatePath fails the item and stops the whole run.
                    Console.WriteLine(string.Format("文件路径不在升级目录内：{0}", sFilePath));
                    requestGetWorker.ReportProgress(i, -1L);
                    e.Result = false;
                    return;
                }

                // 先判断本地目录是否存在
                CheckPath(sFilePath);

                // Counts the bytes written by this attempt; the catch block uses it to choose
                // between giving up and resuming.
                long startPosition = 0;
                try
                {
                    // 取得文件大小
                    WebRequest webRequest = WebRequest.Create(sUpdateUrl);
                    WebResponse webResponse = webRequest.GetResponse();
                    // The server's ContentLength becomes the item's Size, the denominator the
                    // progress handler uses for percentages.
                    lstUpdateItems[i].Size = webResponse.ContentLength;

                    //打开网络连接
                    using (Stream stream = webResponse.GetResponseStream())
                    {
                        // 读取文件二进制内容
                        using (FileStream fs = new FileStream(sFilePath, FileMode.Create, FileAccess.Write))
                        {
                            byte[] btArray = new byte[4096];  // 每读取一块数据更新一次进度条
                            int contentSize = 0;                // 获取数据长度
                            while ((contentSize = stream.Read(btArray, 0, btArray.Length)) > 0)
                            {
                                startPosition += contentSize;   // 记录下载的长度
                                fs.Write(btArray, 0, contentSize);  // 写文件操作

                                requestGetWorker.ReportProgress(i, startPosition); // 更新进度条数据
                            }
                            // Fewer bytes than ContentLength becomes an IOException, which sends
                            // the item to the resume path below.
                            if (startPosition < lstUpdateItems[i].Size)
                            {
                                throw new IOException("连接已断开，文件未下载完整");
                            }

                            fs.Close();
                        }
                        stream.Close();
                    }
                    // Sent after an item finishes; values that reach 100% mark the row "完成".
                    requestGetWorker.ReportProgress(i, long.MaxValue);
                }
                catch (Exception se) when (se is SocketException || se is IOException || se is WebException)
                {
                    // Network or IO errors before any byte was written fail the item; after some
                    // bytes, DownloadFile continues from the current file length.
                    if (startPosition <= 0)
                    {
                        // 下载文件失败
                        Console.WriteLine(se.ToString());
                        requestGetWorker.ReportProgress(i, -1L);
                        e.Result = false;
                        return;
                    }
                    else
                    {
                        // 断点续传
                        if (DownloadFile(requestGetWorker, sFilePath, sUpdateUrl, i))
                        {
                            requestGetWorker.ReportProgress(i, long.MaxValue);
                        }
                        else
                        {
                            requestGetWorker.ReportProgress(i, -1L);
                            e.Result = false;
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any other exception fails the item and stops the run without trying to
                    // resume.
                    Console.WriteLine(ex.ToString());
                    requestGetWorker.ReportProgress(i, -1L);
                    e.Result = false;
                    return;
                }
            }

            e.Result = true;
        }
        /// <summary>
        /// 更新UI的进度状态,name 当前的进度 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void requestGetWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Reports can still arrive after the form is disposed; touching its controls then is
            // skipped.
            if (!this.IsDisposed)
            {
                UpdateFileItem updateItem = lstUpdateItems[e.ProgressPercentage];
                // Progress is drawn only once Size is known, but failures (negative values) are
                // always shown.
                if (updateItem.Size > 0 || (long)e.UserState < 0)
                {
                    long startPosition = (long)e.UserState;
                    if (startPosition < 0)
                    {
                        lblState.Text = string.Format("下载“{0}”失败，更新中止！", updateItem.Name);
                        lvUpdateList.Items[e.ProgressPercentage].SubItems[2].Text = "失败";
                        lvUpdateList.Items[e.ProgressPercentage].ForeColor = System.Drawing.Color.Red;
                        niApp.Text = lblState.Text;
                        niApp.ShowBalloonTip(60000, ConfigHelper.UpdateAppName, "升级失败，下载文件出错", ToolTipIcon.Error);
                    }
                    else
                    {
                        // Percentage from bytes over Size; 5120 of 10240 bytes gives 50.
                        // Math.Round keeps two decimals, and the int cast then drops them, so
                        // 12.35 becomes 12.
                        int iProgress = (int)Math.Round((float)startPosition / (float)updateItem.Size * 100, 2);
                        if (iProgress < 0)
                        {
                            iProgress = 0;
                        }
                        // The clamps keep the value inside the progress bar's 0–100 range.
                        if (iProgress > 100)
                        {
                            iProgress = 100;
                        }
                        this.pbDownFile.Value = iProgress;
                        
                        if (iProgress >= 100)
                        {
                            lblState.Text = string.Format("{0}下载完成！", updateItem.Name);
                            lvUpdateList.Items[e.ProgressPercentage].SubItems[2].Text = "完成";
                            niApp.Text = lblState.Text;
                        }
                        else
                        {
                            // Stops a late report from overwriting a row already marked finished.
                            if (!lvUpdateList.Items[e.ProgressPercentage].SubItems[2].Text.Equals("完成"))
                            {
                                lblState.Text = string.Format("正在下载 {0}，已下载{1}KB...", updateItem.Name, startPosition / 1024);
                                lvUpdateList.Items[e.ProgressPercentage].SubItems[2].Text = iProgress + "%";
                                niApp.Text = lblState.Text;
                            }
                        }
                    }

                    this.Invalidate();
                }
            }
        }
        /// <summary>
        /// 任务完成后提示开始安装。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void requestGetWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Set on every outcome, so closing after completion or failure no longer asks for
            // confirmation.
            bFinish = true;
            // e.Error only holds exceptions that escape DoWork; handled failures arrive as a false
            // Result and were already shown by the progress handler.
            if (e.Error != null)
            {
                lblState.Text = string.Format("下载升级组件出错，更新中止！原因：{0}", e.Error.Message);
                niApp.ShowBalloonTip(60000, ConfigHelper.UpdateAppName, "升级失败，下载文件出错", ToolTipIcon.Error);
            }
            else if ((bool)e.Result)
            {
                this.pbDownFile.Value = 100;
                lblState.Text = "所有组件已下载完毕，点击“安装”按钮开始安装！";
                niApp.Text = lblState.Text;
                niApp.ShowBalloonTip(60000, "CalsaTra升级程序", "文件下载完毕，点击“安装”按钮开始安装", ToolTipIcon.Info);
                btnFinish.Enabled = true;
                // An empty marker file at GetUpdateDoPath is created only after every file
                // downloads successfully.
                File.Create(ConfigHelper.GetUpdateDoPath()).Close();
            }
        }
        #endregion

        #region 托盘相关函数
        /// <summary>
        /// Click, double-click and balloon click all restore and activate the form.
        /// </summary>
        private void niApp_Click(object sender, EventArgs e)
        {
            this.WindowState = FormWindowState.Normal;
            this.Activate();
        }

        private void niApp_DoubleClick(object sender, EventArgs e)
        {
            this.WindowState = FormWindowState.Normal;
            this.Activate();
        }

        private void niApp_BalloonTipClicked(object sender, EventArgs e)
        {
            this.WindowState = FormWindowState.Normal;
            this.Activate();
        }
        #endregion

        /// <summary>
        /// 是否下载结束，如果结束则不提示是否马上退出
        /// </summary>
        private bool bFinish = false;
        /// <summary>
        /// Created lazily by DownloadFiles; its IsBusy state prevents overlapping runs.
        /// </summary>
        private BackgroundWorker requestGetWorker;

    }
}

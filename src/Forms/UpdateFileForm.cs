/*
 * Installs an update already staged in the Update folder, then offers to start the main program.
 * On load it reads the server update list there to show the description and version and to learn
 * the entry-point executable. It asks to kill that program if it is running, copies the folder
 * over the startup directory, and deletes the folder and the flag file. The bFinish field gates
 * closing until the load sets it, and closing the form ends the application.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Threading;

using System.Diagnostics;
using TelsaLin.Utils;
namespace TelsaLin.Forms
{
    public class UpdateFileForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Stays false while the load is installing; every exit path of the load sets it before
        /// calling Close, so the closing handler lets the form go.
        /// </summary>
        private bool bFinish = false;
        private System.Windows.Forms.PictureBox txtPicture;
        private System.Windows.Forms.Panel panelFill;
        private System.Windows.Forms.GroupBox grpTop;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label lblHint;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnFinish;
        private System.Windows.Forms.TextBox txtLog;
        private System.Windows.Forms.LinkLabel lnkAddress;
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;


        public UpdateFileForm()
        {
            //
            // Windows 窗体设计器支持所必需的
            //
            InitializeComponent();
        }

        private void UpdateFileForm_Load(object sender, EventArgs e)
        {
            
            try
            {
                // A missing or malformed update list, or a missing node, throws here and lands in
                // the catch below.
                XmlFile xmlFile = new XmlFile(ConfigHelper.GetSvrUpdateFile());
                this.txtLog.Text = xmlFile.GetNodeText("/AutoUpdater/Description");
                this.lblHint.Text = string.Format(this.lblHint.Text, xmlFile.GetNodeText("/AutoUpdater/Application/Version"));
                // Overwrites the default entry-point name; the running-process check and the start
                // button both read it later.
                ConfigHelper.MainAppName = xmlFile.GetNodeText("/AutoUpdater/Application/EntryPoint");
                
            }
            catch (Exception ex)
            {
                string sHint = string.Format("配置文件出错，请联系管理员。原因：{0}",ex.Message);
                MessageBox.Show(sHint);
                ConfigHelper.WriteToLog(sHint);
                // Removing the flag file makes the next start go to the download form rather than
                // retry a broken list.
                if (File.Exists(ConfigHelper.GetUpdateDoPath()))
                {
                    File.Delete(ConfigHelper.GetUpdateDoPath());
                }
                bFinish = true;
                this.Close();
                return;
            }
            //检测应用程序是否正在运行，如果是，询问是否强制关闭
            Process p = ConfigHelper.IsMainAppRun();
            if (p != null)
            {
                // OK kills the running program before installing; Cancel closes without copying,
                // leaving the flag and the Update folder for the next start.
                if (MessageBox.Show("主程序 " + ConfigHelper.MainAppName + " 正在运行，是否将其强制关闭？\n“确定”:强制关闭主程序，安装更新\n“取消”:下次启动时再安装", "升级程序", MessageBoxButtons.OKCancel, MessageBoxIcon.Question).Equals(DialogResult.OK))
                {
                    //如正在运行，直接杀死进程
                    while (!p.HasExited)
                    {
                        try
                        {
                            // Kill can throw if the process has already exited or cannot be ended;
                            // the error is ignored and the HasExited check that follows decides.
                            p.Kill();
                        }
                        catch (Exception) { }
                        // Gives the process three seconds to exit; if it still runs, the install
                        // is abandoned, so the loop body runs at most once.
                        System.Threading.Thread.Sleep(3000);
                        if (!p.HasExited)
                        {
                            MessageBox.Show("无法强制关闭" + ConfigHelper.MainAppName + "，请你手工关闭后，再来安装更新");
                            bFinish = true;
                            this.Close();
                            return;
                        }
                    }
                }
                else
                {
                    bFinish = true;
                    this.Close();
                    return;
                }
            }
            try
            {
                //copy新文件到相应的文件夹
                AppUpdater.CopyFile(ConfigHelper.UpdatePath, Application.StartupPath);
                //删除更新目录
                Directory.Delete(ConfigHelper.UpdatePath, true);
            }
            catch (Exception ex)
            {
                // 保留标识文件，下次启动时重新安装
                string sHint = string.Format("安装更新出错，下次启动时将重新安装。原因：{0}", ex.Message);
                // The copy may have stopped partway; keeping the flag is what makes the next start
                // retry the whole copy.
                MessageBox.Show(sHint);
                ConfigHelper.WriteToLog(sHint);
                bFinish = true;
                this.Close();
                return;
            }
            //删除标识文件
            if (File.Exists(ConfigHelper.GetUpdateDoPath()))
            {
                // Reached only after the copy and the folder removal succeeded, so the next start
                // goes to the download form.
                File.Delete(ConfigHelper.GetUpdateDoPath());
            }
            bFinish = true;
            this.btnFinish.Enabled = true;
            this.btnCancel.Enabled = true;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // Ends the message loop whichever way the form was closed, including the early closes
            // from the load.
            Application.Exit();
        }

        /// <summary>
        /// 处理窗口关闭事件
        /// </summary>
        private void UpdateFileForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            //如果正在安装，不允许退出
            if (bFinish == false)
            {
                MessageBox.Show("正在安装更新，不可以中断退出。");
                e.Cancel = true;
                return;
            }
        }

        /// <summary>
        /// 退出
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {

        }

        private void btnFinish_Click(object sender, EventArgs e)
        {
            try
            {
                // Starts the entry point from the update list, relative to the startup directory;
                // a start failure is only reported, and the form still closes.
                System.Diagnostics.Process.Start(Application.StartupPath + @"\" + ConfigHelper.MainAppName);
            }
            catch (Exception ex)
            {
                string sHint = string.Format("启动主程序出错，请联系管理员。原因：{0}", ex.Message);
                MessageBox.Show(sHint);
                ConfigHelper.WriteToLog(sHint);
            }
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码
        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdateFileForm));
            this.txtPicture = new System.Windows.Forms.PictureBox();
            this.panelFill = new System.Windows.Forms.Panel();
            this.txtLog = new System.Windows.Forms.TextBox();
            this.lblHint = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.grpTop = new System.Windows.Forms.GroupBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnFinish = new System.Windows.Forms.Button();
            this.lnkAddress = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.txtPicture)).BeginInit();
            this.panelFill.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtPicture
            // 
            this.txtPicture.Image = ((System.Drawing.Image)(resources.GetObject("txtPicture.Image")));
            this.txtPicture.Location = new System.Drawing.Point(8, 8);
            this.txtPicture.Name = "txtPicture";
            this.txtPicture.Size = new System.Drawing.Size(96, 240);
            this.txtPicture.TabIndex = 1;
            this.txtPicture.TabStop = false;
            // 
            // panelFill
            // 
            this.panelFill.Controls.Add(this.txtLog);
            this.panelFill.Controls.Add(this.lblHint);
            this.panelFill.Controls.Add(this.groupBox2);
            this.panelFill.Controls.Add(this.grpTop);
            this.panelFill.Location = new System.Drawing.Point(110, 8);
            this.panelFill.Name = "panelFill";
            this.panelFill.Size = new System.Drawing.Size(361, 240);
            this.panelFill.TabIndex = 2;
            // 
            // txtLog
            // 
            this.txtLog.Location = new System.Drawing.Point(3, 48);
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtLog.Size = new System.Drawing.Size(355, 184);
            this.txtLog.TabIndex = 15;
            // 
            // lblHint
            // 
            this.lblHint.Location = new System.Drawing.Point(9, 16);
            this.lblHint.Name = "lblHint";
            this.lblHint.Size = new System.Drawing.Size(310, 16);
            this.lblHint.TabIndex = 9;
            this.lblHint.Text = "感谢使用在线升级，成功更新到{0}，更新说明：";
            // 
            // groupBox2
            // 
            this.groupBox2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.groupBox2.Location = new System.Drawing.Point(0, 238);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(361, 2);
            this.groupBox2.TabIndex = 7;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "groupBox2";
            // 
            // grpTop
            // 
            this.grpTop.Location = new System.Drawing.Point(2, 32);
            this.grpTop.Name = "grpTop";
            this.grpTop.Size = new System.Drawing.Size(358, 10);
            this.grpTop.TabIndex = 1;
            this.grpTop.TabStop = false;
            // 
            // btnCancel
            // 
            this.btnCancel.Enabled = false;
            this.btnCancel.Location = new System.Drawing.Point(388, 265);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 24);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "退出(&C)";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnFinish
            // 
            this.btnFinish.Enabled = false;
            this.btnFinish.Location = new System.Drawing.Point(288, 266);
            this.btnFinish.Name = "btnFinish";
            this.btnFinish.Size = new System.Drawing.Size(80, 24);
            this.btnFinish.TabIndex = 3;
            this.btnFinish.Text = "启动应用(&R)";
            this.btnFinish.Click += new System.EventHandler(this.btnFinish_Click);
            // 
            // lnkAddress
            // 
            this.lnkAddress.AutoSize = true;
            this.lnkAddress.Location = new System.Drawing.Point(6, 273);
            this.lnkAddress.Name = "lnkAddress";
            this.lnkAddress.Size = new System.Drawing.Size(0, 12);
            this.lnkAddress.TabIndex = 16;
            this.lnkAddress.Visible = false;
            // 
            // UpdateFileForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.ClientSize = new System.Drawing.Size(483, 301);
            this.Controls.Add(this.lnkAddress);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.panelFill);
            this.Controls.Add(this.txtPicture);
            this.Controls.Add(this.btnFinish);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdateFileForm";
            this.Text = "速达扩展套件自动升级程序";
            this.Load += new System.EventHandler(this.UpdateFileForm_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UpdateFileForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.txtPicture)).EndInit();
            this.panelFill.ResumeLayout(false);
            this.panelFill.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

    }
}

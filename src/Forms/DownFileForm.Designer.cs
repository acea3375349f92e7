namespace TelsaLin.Forms
{
    partial class DownFileForm
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.PictureBox txtPicture;
        private System.Windows.Forms.Panel panelFill;
        private System.Windows.Forms.GroupBox grpTop;
        private System.Windows.Forms.GroupBox grpBottom;
        private System.Windows.Forms.Label lblUpdateFiles;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblState;
        private System.Windows.Forms.Button btnFinish;
        private System.Windows.Forms.NotifyIcon niApp;
        private System.Windows.Forms.Button btnBackground;
        private System.Windows.Forms.ListView lvUpdateList;
        private System.Windows.Forms.ColumnHeader chFileName;
        private System.Windows.Forms.ColumnHeader chVersion;
        private System.Windows.Forms.ColumnHeader chProgress;
        private System.Windows.Forms.ProgressBar pbDownFile;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DownFileForm));
            this.txtPicture = new System.Windows.Forms.PictureBox();
            this.panelFill = new System.Windows.Forms.Panel();
            this.pbDownFile = new System.Windows.Forms.ProgressBar();
            this.lvUpdateList = new System.Windows.Forms.ListView();
            this.chFileName = new System.Windows.Forms.ColumnHeader();
            this.chVersion = new System.Windows.Forms.ColumnHeader();
            this.chProgress = new System.Windows.Forms.ColumnHeader();
            this.lblUpdateFiles = new System.Windows.Forms.Label();
            this.grpBottom = new System.Windows.Forms.GroupBox();
            this.lblState = new System.Windows.Forms.Label();
            this.grpTop = new System.Windows.Forms.GroupBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnFinish = new System.Windows.Forms.Button();
            this.niApp = new System.Windows.Forms.NotifyIcon(this.components);
            this.btnBackground = new System.Windows.Forms.Button();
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
            this.panelFill.Controls.Add(this.pbDownFile);
            this.panelFill.Controls.Add(this.lvUpdateList);
            this.panelFill.Controls.Add(this.lblUpdateFiles);
            this.panelFill.Controls.Add(this.grpBottom);
            this.panelFill.Controls.Add(this.lblState);
            this.panelFill.Controls.Add(this.grpTop);
            this.panelFill.Location = new System.Drawing.Point(110, 8);
            this.panelFill.Name = "panelFill";
            this.panelFill.Size = new System.Drawing.Size(393, 240);
            this.panelFill.TabIndex = 2;
            // 
            // pbDownFile
            // 
            this.pbDownFile.Location = new System.Drawing.Point(2, 214);
            this.pbDownFile.Name = "pbDownFile";
            this.pbDownFile.Size = new System.Drawing.Size(374, 18);
            this.pbDownFile.TabIndex = 11;
            // 
            // lvUpdateList
            // 
            this.lvUpdateList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chFileName,
            this.chVersion,
            this.chProgress});
            this.lvUpdateList.Location = new System.Drawing.Point(2, 41);
            this.lvUpdateList.Name = "lvUpdateList";
            this.lvUpdateList.Size = new System.Drawing.Size(380, 144);
            this.lvUpdateList.TabIndex = 10;
            this.lvUpdateList.UseCompatibleStateImageBehavior = false;
            this.lvUpdateList.View = System.Windows.Forms.View.Details;
            // 
            // chFileName
            // 
            this.chFileName.Text = "组件名";
            this.chFileName.Width = 214;
            // 
            // chVersion
            // 
            this.chVersion.Text = "版本号";
            this.chVersion.Width = 98;
            // 
            // chProgress
            // 
            this.chProgress.Text = "进度";
            this.chProgress.Width = 47;
            // 
            // lblUpdateFiles
            // 
            this.lblUpdateFiles.Location = new System.Drawing.Point(6, 10);
            this.lblUpdateFiles.Name = "lblUpdateFiles";
            this.lblUpdateFiles.Size = new System.Drawing.Size(367, 16);
            this.lblUpdateFiles.TabIndex = 9;
            this.lblUpdateFiles.Text = "以下为更新文件列表";
            // 
            // grpBottom
            // 
            this.grpBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.grpBottom.Location = new System.Drawing.Point(0, 238);
            this.grpBottom.Name = "grpBottom";
            this.grpBottom.Size = new System.Drawing.Size(393, 2);
            this.grpBottom.TabIndex = 7;
            this.grpBottom.TabStop = false;
            this.grpBottom.Text = "groupBox2";
            // 
            // lblState
            // 
            this.lblState.Location = new System.Drawing.Point(6, 191);
            this.lblState.Name = "lblState";
            this.lblState.Size = new System.Drawing.Size(370, 16);
            this.lblState.TabIndex = 4;
            this.lblState.Text = "正在下载最新文件，请稍等...";
            // 
            // grpTop
            // 
            this.grpTop.Location = new System.Drawing.Point(2, 25);
            this.grpTop.Name = "grpTop";
            this.grpTop.Size = new System.Drawing.Size(377, 10);
            this.grpTop.TabIndex = 1;
            this.grpTop.TabStop = false;
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(406, 266);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 24);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "退出(&C)";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnFinish
            // 
            this.btnFinish.Enabled = false;
            this.btnFinish.Location = new System.Drawing.Point(213, 266);
            this.btnFinish.Name = "btnFinish";
            this.btnFinish.Size = new System.Drawing.Size(80, 24);
            this.btnFinish.TabIndex = 3;
            this.btnFinish.Text = "马上安装(&I)";
            this.btnFinish.Click += new System.EventHandler(this.btnFinish_Click);
            // 
            // niApp
            // 
            this.niApp.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.niApp.BalloonTipText = "CalsaTra自动升级程序";
            this.niApp.BalloonTipTitle = "正在下载升级文件...";
            this.niApp.Icon = ((System.Drawing.Icon)(resources.GetObject("niApp.Icon")));
            this.niApp.Text = "CalsaTra自动更新程序";
            this.niApp.BalloonTipClicked += new System.EventHandler(this.niApp_BalloonTipClicked);
            this.niApp.Click += new System.EventHandler(this.niApp_Click);
            this.niApp.DoubleClick += new System.EventHandler(this.niApp_DoubleClick);
            // 
            // btnBackground
            // 
            this.btnBackground.Location = new System.Drawing.Point(310, 266);
            this.btnBackground.Name = "btnBackground";
            this.btnBackground.Size = new System.Drawing.Size(80, 24);
            this.btnBackground.TabIndex = 10;
            this.btnBackground.Text = "转至后台(&B)";
            this.btnBackground.Click += new System.EventHandler(this.btnBackground_Click);
            // 
            // DownFileForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.ClientSize = new System.Drawing.Size(504, 303);
            this.Controls.Add(this.btnBackground);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.panelFill);
            this.Controls.Add(this.txtPicture);
            this.Controls.Add(this.btnFinish);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "DownFileForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "星海扩展套件自动升级程序";
            ((System.ComponentModel.ISupportInitialize)(this.txtPicture)).EndInit();
            this.panelFill.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}

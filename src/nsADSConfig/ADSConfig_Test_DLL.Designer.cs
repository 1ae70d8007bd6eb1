namespace nsADSConfig
{
    partial class ADSConfig_Test_DLL
    {
        private System.ComponentModel.IContainer components = null;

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
            System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ADSConfig_Test_DLL));
            this.listView_Result = new ListViewDoubleBuffered();
            this.columnHeader_DateTime = new System.Windows.Forms.ColumnHeader();
            this.columnHeader_Result = new System.Windows.Forms.ColumnHeader();
            this.imageList_SysLog = new System.Windows.Forms.ImageList(this.components);
            this.menuStrip_Test = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_TestOnce = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_TestContinous = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator_2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem_ReadSymbols = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator_4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem_Clear = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_AlwaysShowLast = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator_1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem_RemoteAMSPort = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator_3 = new System.Windows.Forms.ToolStripSeparator();
            this.timer_TestComms = new System.Windows.Forms.Timer(this.components);
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip_Test.SuspendLayout();
            this.SuspendLayout();
            // 
            // exitToolStripMenuItem
            // 
            exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            exitToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.F4)));
            exitToolStripMenuItem.Size = new System.Drawing.Size(356, 24);
            exitToolStripMenuItem.Tag = "Exit";
            exitToolStripMenuItem.Text = "&Exit";
            exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // listView_Result
            // 
            this.listView_Result.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader_DateTime,
            this.columnHeader_Result});
            this.listView_Result.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView_Result.FullRowSelect = true;
            this.listView_Result.GridLines = true;
            this.listView_Result.HideSelection = false;
            this.listView_Result.Location = new System.Drawing.Point(0, 28);
            this.listView_Result.MultiSelect = false;
            this.listView_Result.Name = "listView_Result";
            this.listView_Result.Size = new System.Drawing.Size(1072, 566);
            this.listView_Result.SmallImageList = this.imageList_SysLog;
            this.listView_Result.TabIndex = 0;
            this.listView_Result.UseCompatibleStateImageBehavior = false;
            this.listView_Result.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader_DateTime
            // 
            this.columnHeader_DateTime.Text = "Timestamp";
            this.columnHeader_DateTime.Width = 200;
            // 
            // columnHeader_Result
            // 
            this.columnHeader_Result.Text = "Result";
            this.columnHeader_Result.Width = 2000;
            // 
            // imageList_SysLog
            // 
            this.imageList_SysLog.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList_SysLog.ImageStream")));
            this.imageList_SysLog.TransparentColor = System.Drawing.Color.White;
            this.imageList_SysLog.Images.SetKeyName(0, "SysLog_Info.png");
            this.imageList_SysLog.Images.SetKeyName(1, "SysLog_Warning.png");
            this.imageList_SysLog.Images.SetKeyName(2, "SysLog_Error.png");
            // 
            // menuStrip_Test
            // 
            this.menuStrip_Test.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem});
            this.menuStrip_Test.Location = new System.Drawing.Point(0, 0);
            this.menuStrip_Test.Name = "menuStrip_Test";
            this.menuStrip_Test.Size = new System.Drawing.Size(1072, 28);
            this.menuStrip_Test.TabIndex = 1;
            this.menuStrip_Test.Text = "menuStrip_Test";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_TestOnce,
            this.toolStripMenuItem_TestContinous,
            this.toolStripSeparator_2,
            this.toolStripMenuItem_ReadSymbols,
            this.toolStripSeparator_4,
            this.toolStripMenuItem_Clear,
            this.toolStripMenuItem_AlwaysShowLast,
            this.toolStripSeparator_1,
            this.toolStripMenuItem_RemoteAMSPort,
            this.toolStripSeparator_3,
            exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(48, 24);
            this.fileToolStripMenuItem.Text = "&Test";
            // 
            // toolStripMenuItem_TestOnce
            // 
            this.toolStripMenuItem_TestOnce.Name = "toolStripMenuItem_TestOnce";
            this.toolStripMenuItem_TestOnce.Size = new System.Drawing.Size(356, 24);
            this.toolStripMenuItem_TestOnce.Text = "&Read device status and version";
            this.toolStripMenuItem_TestOnce.Click += new System.EventHandler(this.toolStripMenuItem_TestOnce_Click);
            // 
            // toolStripMenuItem_TestContinous
            // 
            this.toolStripMenuItem_TestContinous.Name = "toolStripMenuItem_TestContinous";
            this.toolStripMenuItem_TestContinous.Size = new System.Drawing.Size(356, 24);
            this.toolStripMenuItem_TestContinous.Text = "&Continous read device status and version";
            this.toolStripMenuItem_TestContinous.Click += new System.EventHandler(this.toolStripMenuItem_TestContinous_Click);
            // 
            // toolStripSeparator_2
            // 
            this.toolStripSeparator_2.Name = "toolStripSeparator_2";
            this.toolStripSeparator_2.Size = new System.Drawing.Size(353, 6);
            // 
            // toolStripMenuItem_ReadSymbols
            // 
            this.toolStripMenuItem_ReadSymbols.Name = "toolStripMenuItem_ReadSymbols";
            this.toolStripMenuItem_ReadSymbols.Size = new System.Drawing.Size(356, 24);
            this.toolStripMenuItem_ReadSymbols.Text = "Read all device S&ymbols and Data Types";
            this.toolStripMenuItem_ReadSymbols.Click += new System.EventHandler(this.toolStripMenuItem_ReadSymbols_Click);
            // 
            // toolStripSeparator_4
            // 
            this.toolStripSeparator_4.Name = "toolStripSeparator_4";
            this.toolStripSeparator_4.Size = new System.Drawing.Size(353, 6);
            // 
            // toolStripMenuItem_Clear
            // 
            this.toolStripMenuItem_Clear.Name = "toolStripMenuItem_Clear";
            this.toolStripMenuItem_Clear.Size = new System.Drawing.Size(356, 24);
            this.toolStripMenuItem_Clear.Text = "C&lear log list";
            this.toolStripMenuItem_Clear.Click += new System.EventHandler(this.toolStripMenuItem_Clear_Click);
            // 
            // toolStripMenuItem_AlwaysShowLast
            // 
            this.toolStripMenuItem_AlwaysShowLast.CheckOnClick = true;
            this.toolStripMenuItem_AlwaysShowLast.Name = "toolStripMenuItem_AlwaysShowLast";
            this.toolStripMenuItem_AlwaysShowLast.Size = new System.Drawing.Size(356, 24);
            this.toolStripMenuItem_AlwaysShowLast.Text = "&Always show last row";
            // 
            // toolStripSeparator_1
            // 
            this.toolStripSeparator_1.Name = "toolStripSeparator_1";
            this.toolStripSeparator_1.Size = new System.Drawing.Size(353, 6);
            // 
            // toolStripMenuItem_RemoteAMSPort
            // 
            this.toolStripMenuItem_RemoteAMSPort.Name = "toolStripMenuItem_RemoteAMSPort";
            this.toolStripMenuItem_RemoteAMSPort.Size = new System.Drawing.Size(356, 24);
            this.toolStripMenuItem_RemoteAMSPort.Text = "Select &Remote AMS Port (destination PLC)";
            // 
            // toolStripSeparator_3
            // 
            this.toolStripSeparator_3.Name = "toolStripSeparator_3";
            this.toolStripSeparator_3.Size = new System.Drawing.Size(353, 6);
            // 
            // timer_TestComms
            // 
            this.timer_TestComms.Interval = 1000;
            this.timer_TestComms.Tick += new System.EventHandler(this.timer_TestComms_Tick);
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.Filter = "ADS Driver files|*.adr|All files|*.*";
            // 
            // ADSConfig_Test_DLL
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1072, 594);
            this.Controls.Add(this.listView_Result);
            this.Controls.Add(this.menuStrip_Test);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip_Test;
            this.Name = "ADSConfig_Test_DLL";
            this.Text = "ADSConfig_Test";
            this.Load += new System.EventHandler(this.ADSConfig_Test_Load);
            this.Shown += new System.EventHandler(this.ADSConfig_Test_DLL_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ADSConfig_Test_FormClosing);
            this.menuStrip_Test.ResumeLayout(false);
            this.menuStrip_Test.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ColumnHeader columnHeader_DateTime;
        private System.Windows.Forms.ColumnHeader columnHeader_Result;
        private System.Windows.Forms.MenuStrip menuStrip_Test;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_TestContinous;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator_1;
        private System.Windows.Forms.Timer timer_TestComms;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_AlwaysShowLast;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_TestOnce;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator_2;
        private System.Windows.Forms.ImageList imageList_SysLog;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator_3;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Clear;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_ReadSymbols;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator_4;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_RemoteAMSPort;
        private ListViewDoubleBuffered listView_Result;
    }
}

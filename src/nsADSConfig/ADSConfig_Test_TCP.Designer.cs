using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;

namespace nsADSConfig
{
    partial class ADSConfig_Test_TCP
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ADSConfig_Test_TCP));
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
            this.toolStripMenuItem_Adapter = new System.Windows.Forms.ToolStripMenuItem();
            this.LocalEndPoint = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator_3 = new System.Windows.Forms.ToolStripSeparator();
            this.timer_TestComms = new System.Windows.Forms.Timer(this.components);
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip_Test.SuspendLayout();
            this.SuspendLayout();
            // 
            // exitToolStripMenuItem
            // 
            exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            exitToolStripMenuItem.ShortcutKeys = ((Keys)((Keys.Alt | Keys.F4)));
            exitToolStripMenuItem.Size = new System.Drawing.Size(296, 22);
            exitToolStripMenuItem.Tag = "Exit";
            exitToolStripMenuItem.Text = "&Exit";
            exitToolStripMenuItem.Click += new EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // listView_Result
            // 
            this.listView_Result.Columns.AddRange(new ColumnHeader[] {
            this.columnHeader_DateTime,
            this.columnHeader_Result});
            this.listView_Result.Dock = DockStyle.Fill;
            this.listView_Result.FullRowSelect = true;
            this.listView_Result.GridLines = true;
            this.listView_Result.HideSelection = false;
            this.listView_Result.Location = new Point(0, 24);
            this.listView_Result.Margin = new Padding(2);
            this.listView_Result.MultiSelect = false;
            this.listView_Result.Name = "listView_Result";
            this.listView_Result.Size = new Size(804, 459);
            this.listView_Result.SmallImageList = this.imageList_SysLog;
            this.listView_Result.TabIndex = 0;
            this.listView_Result.UseCompatibleStateImageBehavior = false;
            this.listView_Result.View = View.Details;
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
            this.imageList_SysLog.ImageStream = ((ImageListStreamer)(resources.GetObject("imageList_SysLog.ImageStream")));
            this.imageList_SysLog.TransparentColor = Color.White;
            this.imageList_SysLog.Images.SetKeyName(0, "SysLog_Info.png");
            this.imageList_SysLog.Images.SetKeyName(1, "SysLog_Warning.png");
            this.imageList_SysLog.Images.SetKeyName(2, "SysLog_Error.png");
            // 
            // menuStrip_Test
            // 
            this.menuStrip_Test.Items.AddRange(new ToolStripItem[] {
            this.fileToolStripMenuItem});
            this.menuStrip_Test.Location = new Point(0, 0);
            this.menuStrip_Test.Name = "menuStrip_Test";
            this.menuStrip_Test.Padding = new Padding(4, 2, 0, 2);
            this.menuStrip_Test.Size = new Size(804, 24);
            this.menuStrip_Test.TabIndex = 1;
            this.menuStrip_Test.Text = "menuStrip_Test";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.toolStripMenuItem_TestOnce,
            this.toolStripMenuItem_TestContinous,
            this.toolStripSeparator_2,
            this.toolStripMenuItem_ReadSymbols,
            this.toolStripSeparator_4,
            this.toolStripMenuItem_Clear,
            this.toolStripMenuItem_AlwaysShowLast,
            this.toolStripSeparator_1,
            this.toolStripMenuItem_RemoteAMSPort,
            this.toolStripMenuItem_Adapter,
            this.toolStripSeparator_3,
            exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new Size(41, 20);
            this.fileToolStripMenuItem.Text = "&Test";
            // 
            // toolStripMenuItem_TestOnce
            // 
            this.toolStripMenuItem_TestOnce.Name = "toolStripMenuItem_TestOnce";
            this.toolStripMenuItem_TestOnce.Size = new Size(296, 22);
            this.toolStripMenuItem_TestOnce.Text = "&Read device status and version";
            this.toolStripMenuItem_TestOnce.Click += new EventHandler(this.toolStripMenuItem_TestOnce_Click);
            // 
            // toolStripMenuItem_TestContinous
            // 
            this.toolStripMenuItem_TestContinous.Name = "toolStripMenuItem_TestContinous";
            this.toolStripMenuItem_TestContinous.Size = new Size(296, 22);
            this.toolStripMenuItem_TestContinous.Text = "&Continous read device status and version";
            this.toolStripMenuItem_TestContinous.Click += new EventHandler(this.toolStripMenuItem_TestContinous_Click);
            // 
            // toolStripSeparator_2
            // 
            this.toolStripSeparator_2.Name = "toolStripSeparator_2";
            this.toolStripSeparator_2.Size = new Size(293, 6);
            // 
            // toolStripMenuItem_ReadSymbols
            // 
            this.toolStripMenuItem_ReadSymbols.Name = "toolStripMenuItem_ReadSymbols";
            this.toolStripMenuItem_ReadSymbols.Size = new Size(296, 22);
            this.toolStripMenuItem_ReadSymbols.Text = "Read all device S&ymbols and Data Types";
            this.toolStripMenuItem_ReadSymbols.Click += new EventHandler(this.toolStripMenuItem_ReadSymbols_Click);
            // 
            // toolStripSeparator_4
            // 
            this.toolStripSeparator_4.Name = "toolStripSeparator_4";
            this.toolStripSeparator_4.Size = new Size(293, 6);
            // 
            // toolStripMenuItem_Clear
            // 
            this.toolStripMenuItem_Clear.Name = "toolStripMenuItem_Clear";
            this.toolStripMenuItem_Clear.Size = new Size(296, 22);
            this.toolStripMenuItem_Clear.Text = "C&lear log list";
            this.toolStripMenuItem_Clear.Click += new EventHandler(this.toolStripMenuItem_Clear_Click);
            // 
            // toolStripMenuItem_AlwaysShowLast
            // 
            this.toolStripMenuItem_AlwaysShowLast.CheckOnClick = true;
            this.toolStripMenuItem_AlwaysShowLast.Name = "toolStripMenuItem_AlwaysShowLast";
            this.toolStripMenuItem_AlwaysShowLast.Size = new Size(296, 22);
            this.toolStripMenuItem_AlwaysShowLast.Text = "&Always show last row";
            // 
            // toolStripSeparator_1
            // 
            this.toolStripSeparator_1.Name = "toolStripSeparator_1";
            this.toolStripSeparator_1.Size = new Size(293, 6);
            // 
            // toolStripMenuItem_RemoteAMSPort
            // 
            this.toolStripMenuItem_RemoteAMSPort.Name = "toolStripMenuItem_RemoteAMSPort";
            this.toolStripMenuItem_RemoteAMSPort.Size = new Size(296, 22);
            this.toolStripMenuItem_RemoteAMSPort.Text = "Select &Remote AMS Port (destination PLC)";
            // 
            // toolStripMenuItem_Adapter
            // 
            this.toolStripMenuItem_Adapter.DropDownItems.AddRange(new ToolStripItem[] {
            this.LocalEndPoint});
            this.toolStripMenuItem_Adapter.Name = "toolStripMenuItem_Adapter";
            this.toolStripMenuItem_Adapter.Size = new Size(296, 22);
            this.toolStripMenuItem_Adapter.Text = "&Select Local IP Endpoint";
            // 
            // LocalEndPoint
            // 
            this.LocalEndPoint.Name = "LocalEndPoint";
            this.LocalEndPoint.Size = new Size(119, 22);
            this.LocalEndPoint.Text = "(default)";
            this.LocalEndPoint.Click += new EventHandler(this.LocalEndPoint_Click);
            // 
            // toolStripSeparator_3
            // 
            this.toolStripSeparator_3.Name = "toolStripSeparator_3";
            this.toolStripSeparator_3.Size = new Size(293, 6);
            // 
            // timer_TestComms
            // 
            this.timer_TestComms.Interval = 1000;
            this.timer_TestComms.Tick += new EventHandler(this.timer_TestComms_Tick);
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.Filter = "ADS Driver files|*.adr|All files|*.*";
            // 
            // ADSConfig_Test
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(804, 483);
            this.Controls.Add(this.listView_Result);
            this.Controls.Add(this.menuStrip_Test);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip_Test;
            this.Margin = new Padding(2);
            this.Name = "ADSConfig_Test_TCP";
            this.Text = "ADSConfig_Test";
            this.FormClosing += new FormClosingEventHandler(this.ADSConfig_Test_FormClosing);
            this.Load += new EventHandler(this.ADSConfig_Test_Load);
            this.Shown += new EventHandler(this.ADSConfig_Test_TCP_Shown);
            this.menuStrip_Test.ResumeLayout(false);
            this.menuStrip_Test.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private ushort usLocalIPPort = (UInt16)Helper.IniFile.GetIniFileInt("General", "LocalIPPort", 0);
        private ushort usRemoteIPPort = (UInt16)Helper.IniFile.GetIniFileInt("General", "RemoteIPPort", 48898);

        private ushort usLocalAMSPort = (UInt16)Helper.IniFile.GetIniFileInt("General", "LocalAMSPort", 65534);
        private ushort usRemoteAMSPort = (UInt16)Helper.IniFile.GetIniFileInt("General", "RemoteAMSPort", 801);

        UInt32 ulInvokeId = 0;      // Inovek Id is simply up counting number of ADS messages sent by us

        Socket sTwinCAT;            // TCP socket for communicating with TwinCAT runtime (PLC)
        IPEndPoint ipepRemote;
        IPEndPoint ipepLocal;

        public String sLocalAMSAddress;
        public String sRemoteAMSAddress;
        public String sRemoteIPAddress;
        public String sLocalIPAddress;

        IPAddress ipRemoteAddress;  // TCP remote PLC IP address or DNS-name
        IPAddress ipLocalAddress;   // TCP local IP address

        private int iTestLoops = 0;

        private bool bIsInTimerProcAlready = false;

        private const UInt16 CMD_ADS_INVALID = 0;
        private const UInt16 CMD_ADS_READ_DEVICE_INFO = 1;
        private const UInt16 CMD_ADS_READ = 2;
        private const UInt16 CMD_ADS_WRITE = 3;
        private const UInt16 CMD_ADS_READ_STATE = 4;
        private const UInt16 CMD_ADS_WRITE_CONTROL = 5;
        private const UInt16 CMD_ADS_ADD_DEVICE_NOTIFICATION = 6;
        private const UInt16 CMD_ADS_DELETE_DEVICE_NOTIFICATION = 7;
        private const UInt16 CMD_ADS_DEVICE_NOTIFICATION = 8;
        private const UInt16 CMD_ADS_READ_WRITE = 9;

        private const UInt16 STATEFLAGS_REQUEST = 0x0000;
        private const UInt16 STATEFLAGS_RESPONSE = 0x0001;
        private const UInt16 STATEFLAGS_ADSCOMMAND = 0x0004;

        private const UInt16 ADSIGRP_SYM_HNDBYNAME = 0xF003;
        private const UInt16 ADSIGRP_SYM_VALBYNAME = 0xF004;
        private const UInt16 ADSIGRP_SYM_VALBYHND = 0xF005;
        private const UInt16 ADSIGRP_SYM_RELEASEHND = 0xF006;
        private const UInt16 ADSIGRP_SYM_INFOBYNAME = 0xF007;
        private const UInt16 ADSIGRP_SYM_VERSION = 0xF008;
        private const UInt16 ADSIGRP_SYM_INFOBYNAMEEX = 0xF009;
        private const UInt16 ADSIGRP_SYM_DT_UPLOAD = 0xF00E;
        private const UInt16 ADSIGRP_SYM_UPLOADINFO2 = 0xF00F;
        private const UInt16 ADSIGRP_SYM_DOWNLOAD = 0xF00A;
        private const UInt16 ADSIGRP_SYM_UPLOAD = 0xF00B;
        private const UInt16 ADSIGRP_SYM_UPLOADINFO = 0xF00C;
        
        public enum LogIcon
        {
            Info,
            Warning,
            Error
        }

        private ListView listView_Result;
        private ColumnHeader columnHeader_DateTime;
        private ColumnHeader columnHeader_Result;
        private MenuStrip menuStrip_Test;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem toolStripMenuItem_TestContinous;
        private ToolStripSeparator toolStripSeparator_1;
        private Timer timer_TestComms;
        private ToolStripMenuItem toolStripMenuItem_AlwaysShowLast;
        private ToolStripMenuItem toolStripMenuItem_TestOnce;
        private ToolStripSeparator toolStripSeparator_2;
        private ImageList imageList_SysLog;
        private ToolStripMenuItem toolStripMenuItem_Adapter;
        private ToolStripMenuItem LocalEndPoint;
        private ToolStripSeparator toolStripSeparator_3;
        private ToolStripMenuItem toolStripMenuItem_Clear;
        private ToolStripMenuItem toolStripMenuItem_ReadSymbols;
        private ToolStripSeparator toolStripSeparator_4;
        private SaveFileDialog saveFileDialog;
        private ToolStripMenuItem toolStripMenuItem_RemoteAMSPort;
    }

}

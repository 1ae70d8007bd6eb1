namespace nsADSConfig {
  partial class ADSConfig_Symbol {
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
    private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Exit;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ADSConfig_Symbol));
            this.columnHeader_DateTime = new System.Windows.Forms.ColumnHeader();
            this.columnHeader_Result = new System.Windows.Forms.ColumnHeader();
            this.imageList_SysLog = new System.Windows.Forms.ImageList(this.components);
            this.menuStrip_Test = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_OpenFile = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator_3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem_UseCitectArray = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_IgnoreIncompatibleDataTypes = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem_SelectColumns = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            toolStripMenuItem_Exit = new System.Windows.Forms.ToolStripMenuItem();
            this.timer_TestComms = new System.Windows.Forms.Timer(this.components);
            this.listView_Symbols = new nsADSConfig.ListViewDoubleBuffered();
            this.columnHeader_Symbols_FullName = new System.Windows.Forms.ColumnHeader();
            this.columnHeader_Symbols_Type = new System.Windows.Forms.ColumnHeader();
            this.columnHeader_Symbols_CitectAddress = new System.Windows.Forms.ColumnHeader();
            this.columnHeader_Symbols_DataType = new System.Windows.Forms.ColumnHeader();
            this.columnHeader_Symbols_CitectTagName = new System.Windows.Forms.ColumnHeader();
            this.columnHeader_Symbols_Comment = new System.Windows.Forms.ColumnHeader();
            this.columnHeader_Symbols_Group = new System.Windows.Forms.ColumnHeader();
            this.columnHeader_Symbols_Offset = new System.Windows.Forms.ColumnHeader();
            this.contextMenuStrip_Symbols = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem_SaveTo = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_CopyToClipBoard = new System.Windows.Forms.ToolStripMenuItem();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.menuStrip_Test.SuspendLayout();
            this.contextMenuStrip_Symbols.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStripMenuItem_Exit
            // 
            toolStripMenuItem_Exit.Name = "ToolStripMenuItem_Exit";
            toolStripMenuItem_Exit.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.F4 | System.Windows.Forms.Keys.Alt)));
            toolStripMenuItem_Exit.Size = new System.Drawing.Size(344, 24);
            toolStripMenuItem_Exit.Tag = "Exit";
            toolStripMenuItem_Exit.Text = "&Exit";
            toolStripMenuItem_Exit.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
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
            this.toolStripMenuItem_OpenFile,
            this.toolStripSeparator_3,
            this.toolStripMenuItem_UseCitectArray,
            this.toolStripMenuItem_IgnoreIncompatibleDataTypes,
            this.toolStripSeparator1,
            this.toolStripMenuItem_SelectColumns,
            this.toolStripSeparator2,
            toolStripMenuItem_Exit});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(44, 24);
            this.fileToolStripMenuItem.Text = "&File";
            // 
            // toolStripMenuItem_OpenFile
            // 
            this.toolStripMenuItem_OpenFile.Name = "toolStripMenuItem_OpenFile";
            this.toolStripMenuItem_OpenFile.Size = new System.Drawing.Size(344, 24);
            this.toolStripMenuItem_OpenFile.Text = "&Open binary Symbol and DataType file...";
            this.toolStripMenuItem_OpenFile.Click += new System.EventHandler(this.toolStripMenuItem_OpenFile_Click);
            // 
            // toolStripSeparator_3
            // 
            this.toolStripSeparator_3.Name = "toolStripSeparator_3";
            this.toolStripSeparator_3.Size = new System.Drawing.Size(341, 6);
            // 
            // toolStripMenuItem_UseCitectArray
            // 
            this.toolStripMenuItem_UseCitectArray.CheckOnClick = true;
            this.toolStripMenuItem_UseCitectArray.Name = "toolStripMenuItem_UseCitectArray";
            this.toolStripMenuItem_UseCitectArray.Size = new System.Drawing.Size(344, 24);
            this.toolStripMenuItem_UseCitectArray.Text = "Use Citect Arrays";
            // 
            // toolStripMenuItem_IgnoreIncompatibleDataTypes
            // 
            this.toolStripMenuItem_IgnoreIncompatibleDataTypes.CheckOnClick = true;
            this.toolStripMenuItem_IgnoreIncompatibleDataTypes.Name = "toolStripMenuItem_IgnoreIncompatibleDataTypes";
            this.toolStripMenuItem_IgnoreIncompatibleDataTypes.Size = new System.Drawing.Size(344, 24);
            this.toolStripMenuItem_IgnoreIncompatibleDataTypes.Text = "Ignore incompatible Data Types";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(341, 6);
            // 
            // toolStripMenuItem_SelectColumns
            // 
            this.toolStripMenuItem_SelectColumns.Name = "toolStripMenuItem_SelectColumns";
            this.toolStripMenuItem_SelectColumns.Size = new System.Drawing.Size(344, 24);
            this.toolStripMenuItem_SelectColumns.Text = "Select columns to export";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(341, 6);
            // 
            // timer_TestComms
            // 
            this.timer_TestComms.Interval = 1000;
            // 
            // listView_Symbols
            // 
            this.listView_Symbols.AllowColumnReorder = true;
            this.listView_Symbols.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader_Symbols_FullName,
            this.columnHeader_Symbols_Type,
            this.columnHeader_Symbols_CitectAddress,
            this.columnHeader_Symbols_DataType,
            this.columnHeader_Symbols_CitectTagName,
            this.columnHeader_Symbols_Comment,
            this.columnHeader_Symbols_Group,
            this.columnHeader_Symbols_Offset});
            this.listView_Symbols.ContextMenuStrip = this.contextMenuStrip_Symbols;
            this.listView_Symbols.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView_Symbols.FullRowSelect = true;
            this.listView_Symbols.GridLines = true;
            this.listView_Symbols.HideSelection = false;
            this.listView_Symbols.Location = new System.Drawing.Point(0, 28);
            this.listView_Symbols.Name = "listView_Symbols";
            this.listView_Symbols.Size = new System.Drawing.Size(1072, 566);
            this.listView_Symbols.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.listView_Symbols.TabIndex = 2;
            this.listView_Symbols.UseCompatibleStateImageBehavior = false;
            this.listView_Symbols.View = System.Windows.Forms.View.Details;
            this.listView_Symbols.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView_Symbols_ColumnClick);
            this.listView_Symbols.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listView_Symbols_KeyDown);
            // 
            // columnHeader_Symbols_FullName
            // 
            this.columnHeader_Symbols_FullName.Tag = "Symbols_FullName";
            this.columnHeader_Symbols_FullName.Text = "Variable Name";
            this.columnHeader_Symbols_FullName.Width = 300;
            // 
            // columnHeader_Symbols_Type
            // 
            this.columnHeader_Symbols_Type.Tag = "Symbols_Type";
            this.columnHeader_Symbols_Type.Text = "Variable Type";
            this.columnHeader_Symbols_Type.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeader_Symbols_Type.Width = 100;
            // 
            // columnHeader_Symbols_CitectAddress
            // 
            this.columnHeader_Symbols_CitectAddress.Tag = "Symbols_CitectAddress";
            this.columnHeader_Symbols_CitectAddress.Text = "Citect Address";
            this.columnHeader_Symbols_CitectAddress.Width = 300;
            // 
            // columnHeader_Symbols_DataType
            // 
            this.columnHeader_Symbols_DataType.Tag = "Symbols_DataType";
            this.columnHeader_Symbols_DataType.Text = "Citect Data Type";
            this.columnHeader_Symbols_DataType.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeader_Symbols_DataType.Width = 100;
            // 
            // columnHeader_Symbols_CitectTagName
            // 
            this.columnHeader_Symbols_CitectTagName.Tag = "Symbols_CitectTagName";
            this.columnHeader_Symbols_CitectTagName.Text = "Suggested Citect Tag Name";
            this.columnHeader_Symbols_CitectTagName.Width = 300;
            // 
            // columnHeader_Symbols_Comment
            // 
            this.columnHeader_Symbols_Comment.Tag = "Symbols_Comment";
            this.columnHeader_Symbols_Comment.Text = "Comment";
            this.columnHeader_Symbols_Comment.Width = 300;
            // 
            // columnHeader_Symbols_Group
            // 
            this.columnHeader_Symbols_Group.Tag = "Symbols_Group";
            this.columnHeader_Symbols_Group.Text = "Group";
            this.columnHeader_Symbols_Group.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // columnHeader_Symbols_Offset
            // 
            this.columnHeader_Symbols_Offset.Tag = "Symbols_Offset";
            this.columnHeader_Symbols_Offset.Text = "Index";
            this.columnHeader_Symbols_Offset.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // contextMenuStrip_Symbols
            // 
            this.contextMenuStrip_Symbols.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_SaveTo,
            this.toolStripMenuItem_CopyToClipBoard});
            this.contextMenuStrip_Symbols.Name = "contextMenuStrip_Symbols";
            this.contextMenuStrip_Symbols.Size = new System.Drawing.Size(201, 52);
            this.contextMenuStrip_Symbols.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip_Symbols_Opening);
            // 
            // toolStripMenuItem_SaveTo
            // 
            this.toolStripMenuItem_SaveTo.Name = "toolStripMenuItem_SaveTo";
            this.toolStripMenuItem_SaveTo.Size = new System.Drawing.Size(200, 24);
            this.toolStripMenuItem_SaveTo.Text = "Save to file...";
            this.toolStripMenuItem_SaveTo.Click += new System.EventHandler(this.toolStripMenuItem_SaveTo_Click);
            // 
            // toolStripMenuItem_CopyToClipBoard
            // 
            this.toolStripMenuItem_CopyToClipBoard.Name = "toolStripMenuItem_CopyToClipBoard";
            this.toolStripMenuItem_CopyToClipBoard.Size = new System.Drawing.Size(200, 24);
            this.toolStripMenuItem_CopyToClipBoard.Text = "Copy to ClipBoard";
            this.toolStripMenuItem_CopyToClipBoard.Click += new System.EventHandler(this.toolStripMenuItem_CopyToClipBoard_Click);
            // 
            // openFileDialog
            // 
            this.openFileDialog.Filter = "ADS Driver files|*.adr|All files|*.*";
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.DefaultExt = "txt";
            this.saveFileDialog.Filter = "Text files|*.txt|CSV files|*.csv|All files|*.*";
            // 
            // ADSConfig_Symbol
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1072, 594);
            this.Controls.Add(this.listView_Symbols);
            this.Controls.Add(this.menuStrip_Test);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip_Test;
            this.Name = "ADSConfig_Symbol";
            this.Text = "ADSConfig Symbols";
            this.Load += new System.EventHandler(this.ADSConfig_Symbol_Load);
            this.Shown += new System.EventHandler(this.ADSConfig_Symbol_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ADSConfig_Symbol_FormClosing);
            this.menuStrip_Test.ResumeLayout(false);
            this.menuStrip_Test.PerformLayout();
            this.contextMenuStrip_Symbols.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

    }



    #endregion
        private System.Windows.Forms.ColumnHeader columnHeader_DateTime;
        private System.Windows.Forms.ColumnHeader columnHeader_Result;
        private System.Windows.Forms.MenuStrip menuStrip_Test;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.Timer timer_TestComms;
    private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_OpenFile;
    private System.Windows.Forms.ImageList imageList_SysLog;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator_3;
    private ListViewDoubleBuffered listView_Symbols;
    private System.Windows.Forms.ColumnHeader columnHeader_Symbols_FullName;
    private System.Windows.Forms.ColumnHeader columnHeader_Symbols_Type;
    private System.Windows.Forms.ColumnHeader columnHeader_Symbols_CitectAddress;
    private System.Windows.Forms.ColumnHeader columnHeader_Symbols_DataType;
    private System.Windows.Forms.ColumnHeader columnHeader_Symbols_CitectTagName;
    private System.Windows.Forms.ColumnHeader columnHeader_Symbols_Group;
    private System.Windows.Forms.ColumnHeader columnHeader_Symbols_Offset;
    private System.Windows.Forms.ColumnHeader columnHeader_Symbols_Comment;
    private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_UseCitectArray;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
    private System.Windows.Forms.OpenFileDialog openFileDialog;
    private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_IgnoreIncompatibleDataTypes;
    private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_SelectColumns;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
    private System.Windows.Forms.SaveFileDialog saveFileDialog;
    private System.Windows.Forms.ContextMenuStrip contextMenuStrip_Symbols;
    private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_SaveTo;
    private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_CopyToClipBoard;
  }
}

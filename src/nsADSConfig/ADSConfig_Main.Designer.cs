namespace nsADSConfig
{
    partial class ADSConfig_Main
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox groupBox_Find;
        private ListViewDoubleBuffered listView_Devices;
        private System.Windows.Forms.ColumnHeader HostName;
        private System.Windows.Forms.ColumnHeader Address;
        private System.Windows.Forms.ColumnHeader AMSNetId;
        private System.Windows.Forms.ColumnHeader TwinCatVersion;
        private System.Windows.Forms.Button button_Broadcast;
        private System.Windows.Forms.Button button_FindDevice;
        private System.Windows.Forms.TextBox textBox_DeviceAddress;
        private System.Windows.Forms.GroupBox groupBox_AddRoute;
        private System.Windows.Forms.TextBox textBox_RouteName;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textBox_IPAddressOrHostName;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button button_AddRoute;
        private System.Windows.Forms.TextBox textBox_Password;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox textBox_UserName;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.GroupBox groupBox_RouteType;
        private System.Windows.Forms.RadioButton radioButton_RouteTemporary;
        private System.Windows.Forms.RadioButton radioButton_RouteStatic;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel;
        private System.Windows.Forms.TextBox textBox_LocalAMSAddress;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox checkBox_ShowTooltip;
        private System.Windows.Forms.Button button_Test_TCP;
        private System.Windows.Forms.Button button_Test_DLL;
        private System.Windows.Forms.Button button_Symbols;
        private System.Windows.Forms.MenuStrip menuStrip1;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ADSConfig_Main));
            this.groupBox_Find = new System.Windows.Forms.GroupBox();
            this.button_Symbols = new System.Windows.Forms.Button();
            this.button_Test_DLL = new System.Windows.Forms.Button();
            this.button_Test_TCP = new System.Windows.Forms.Button();
            this.checkBox_ShowTooltip = new System.Windows.Forms.CheckBox();
            this.textBox_LocalAMSAddress = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox_AddRoute = new System.Windows.Forms.GroupBox();
            this.groupBox_RouteType = new System.Windows.Forms.GroupBox();
            this.radioButton_RouteTemporary = new System.Windows.Forms.RadioButton();
            this.radioButton_RouteStatic = new System.Windows.Forms.RadioButton();
            this.button_AddRoute = new System.Windows.Forms.Button();
            this.textBox_Password = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.textBox_UserName = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.textBox_IPAddressOrHostName = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.textBox_RouteName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.button_Broadcast = new System.Windows.Forms.Button();
            this.button_FindDevice = new System.Windows.Forms.Button();
            this.textBox_DeviceAddress = new System.Windows.Forms.TextBox();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.toolStripProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.toolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.listView_Devices = new nsADSConfig.ListViewDoubleBuffered();
            this.HostName = new System.Windows.Forms.ColumnHeader();
            this.Address = new System.Windows.Forms.ColumnHeader();
            this.AMSNetId = new System.Windows.Forms.ColumnHeader();
            this.TwinCatVersion = new System.Windows.Forms.ColumnHeader();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.groupBox_Find.SuspendLayout();
            this.groupBox_AddRoute.SuspendLayout();
            this.groupBox_RouteType.SuspendLayout();
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox_Find
            // 
            this.groupBox_Find.Controls.Add(this.button_Symbols);
            this.groupBox_Find.Controls.Add(this.button_Test_DLL);
            this.groupBox_Find.Controls.Add(this.button_Test_TCP);
            this.groupBox_Find.Controls.Add(this.checkBox_ShowTooltip);
            this.groupBox_Find.Controls.Add(this.textBox_LocalAMSAddress);
            this.groupBox_Find.Controls.Add(this.label1);
            this.groupBox_Find.Controls.Add(this.groupBox_AddRoute);
            this.groupBox_Find.Controls.Add(this.button_Broadcast);
            this.groupBox_Find.Controls.Add(this.button_FindDevice);
            this.groupBox_Find.Controls.Add(this.textBox_DeviceAddress);
            this.groupBox_Find.Controls.Add(this.listView_Devices);
            this.groupBox_Find.Controls.Add(this.menuStrip1);
            this.groupBox_Find.Location = new System.Drawing.Point(12, 11);
            this.groupBox_Find.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox_Find.Name = "groupBox_Find";
            this.groupBox_Find.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox_Find.Size = new System.Drawing.Size(825, 638);
            this.groupBox_Find.TabIndex = 0;
            this.groupBox_Find.TabStop = false;
            this.groupBox_Find.Text = "&Find TwinCAT devices";
            // 
            // button_Symbols
            // 
            this.button_Symbols.Location = new System.Drawing.Point(155, 377);
            this.button_Symbols.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.button_Symbols.Name = "button_Symbols";
            this.button_Symbols.Size = new System.Drawing.Size(282, 27);
            this.button_Symbols.TabIndex = 15;
            this.button_Symbols.Text = "Open Symbol Address form";
            this.button_Symbols.UseVisualStyleBackColor = true;
            this.button_Symbols.Click += new System.EventHandler(this.button_Symbols_Click);
            // 
            // button_Test_DLL
            // 
            this.button_Test_DLL.Enabled = false;
            this.button_Test_DLL.Location = new System.Drawing.Point(516, 377);
            this.button_Test_DLL.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.button_Test_DLL.Name = "button_Test_DLL";
            this.button_Test_DLL.Size = new System.Drawing.Size(281, 27);
            this.button_Test_DLL.TabIndex = 14;
            this.button_Test_DLL.Text = "Open test form (TwinCAT DLL comms)";
            this.button_Test_DLL.UseVisualStyleBackColor = true;
            this.button_Test_DLL.Click += new System.EventHandler(this.button_Test_DLL_Click);
            // 
            // button_Test_TCP
            // 
            this.button_Test_TCP.Enabled = false;
            this.button_Test_TCP.Location = new System.Drawing.Point(516, 346);
            this.button_Test_TCP.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.button_Test_TCP.Name = "button_Test_TCP";
            this.button_Test_TCP.Size = new System.Drawing.Size(281, 27);
            this.button_Test_TCP.TabIndex = 13;
            this.button_Test_TCP.Text = "Open test form (TCP communication)";
            this.button_Test_TCP.UseVisualStyleBackColor = true;
            this.button_Test_TCP.Click += new System.EventHandler(this.button_Test_Click);
            // 
            // checkBox_ShowTooltip
            // 
            this.checkBox_ShowTooltip.AutoSize = true;
            this.checkBox_ShowTooltip.Location = new System.Drawing.Point(34, 602);
            this.checkBox_ShowTooltip.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.checkBox_ShowTooltip.Name = "checkBox_ShowTooltip";
            this.checkBox_ShowTooltip.Size = new System.Drawing.Size(113, 21);
            this.checkBox_ShowTooltip.TabIndex = 9;
            this.checkBox_ShowTooltip.Text = "Show tooltips";
            this.checkBox_ShowTooltip.UseVisualStyleBackColor = true;
            this.checkBox_ShowTooltip.CheckedChanged += new System.EventHandler(this.checkBox_ShowTooltip_CheckedChanged);
            // 
            // textBox_LocalAMSAddress
            // 
            this.textBox_LocalAMSAddress.Location = new System.Drawing.Point(221, 346);
            this.textBox_LocalAMSAddress.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.textBox_LocalAMSAddress.Name = "textBox_LocalAMSAddress";
            this.textBox_LocalAMSAddress.Size = new System.Drawing.Size(215, 22);
            this.textBox_LocalAMSAddress.TabIndex = 7;
            this.textBox_LocalAMSAddress.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.textBox_LocalAMSAddress.TextChanged += new System.EventHandler(this.textBox_LocalAMSAddress_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(76, 348);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(135, 17);
            this.label1.TabIndex = 6;
            this.label1.Text = "Local AMS Address:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // groupBox_AddRoute
            // 
            this.groupBox_AddRoute.Controls.Add(this.groupBox_RouteType);
            this.groupBox_AddRoute.Controls.Add(this.button_AddRoute);
            this.groupBox_AddRoute.Controls.Add(this.textBox_Password);
            this.groupBox_AddRoute.Controls.Add(this.label5);
            this.groupBox_AddRoute.Controls.Add(this.textBox_UserName);
            this.groupBox_AddRoute.Controls.Add(this.label4);
            this.groupBox_AddRoute.Controls.Add(this.textBox_IPAddressOrHostName);
            this.groupBox_AddRoute.Controls.Add(this.label3);
            this.groupBox_AddRoute.Controls.Add(this.textBox_RouteName);
            this.groupBox_AddRoute.Controls.Add(this.label2);
            this.groupBox_AddRoute.Location = new System.Drawing.Point(23, 417);
            this.groupBox_AddRoute.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox_AddRoute.Name = "groupBox_AddRoute";
            this.groupBox_AddRoute.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox_AddRoute.Size = new System.Drawing.Size(785, 167);
            this.groupBox_AddRoute.TabIndex = 5;
            this.groupBox_AddRoute.TabStop = false;
            this.groupBox_AddRoute.Text = "&Add route in remote device";
            // 
            // groupBox_RouteType
            // 
            this.groupBox_RouteType.Controls.Add(this.radioButton_RouteTemporary);
            this.groupBox_RouteType.Controls.Add(this.radioButton_RouteStatic);
            this.groupBox_RouteType.Location = new System.Drawing.Point(428, 39);
            this.groupBox_RouteType.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox_RouteType.Name = "groupBox_RouteType";
            this.groupBox_RouteType.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox_RouteType.Size = new System.Drawing.Size(296, 66);
            this.groupBox_RouteType.TabIndex = 11;
            this.groupBox_RouteType.TabStop = false;
            this.groupBox_RouteType.Text = "&Route type";
            // 
            // radioButton_RouteTemporary
            // 
            this.radioButton_RouteTemporary.AutoSize = true;
            this.radioButton_RouteTemporary.Location = new System.Drawing.Point(125, 30);
            this.radioButton_RouteTemporary.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.radioButton_RouteTemporary.Name = "radioButton_RouteTemporary";
            this.radioButton_RouteTemporary.Size = new System.Drawing.Size(98, 21);
            this.radioButton_RouteTemporary.TabIndex = 1;
            this.radioButton_RouteTemporary.TabStop = true;
            this.radioButton_RouteTemporary.Text = "Temporary";
            this.radioButton_RouteTemporary.UseVisualStyleBackColor = true;
            // 
            // radioButton_RouteStatic
            // 
            this.radioButton_RouteStatic.AutoSize = true;
            this.radioButton_RouteStatic.Location = new System.Drawing.Point(20, 30);
            this.radioButton_RouteStatic.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.radioButton_RouteStatic.Name = "radioButton_RouteStatic";
            this.radioButton_RouteStatic.Size = new System.Drawing.Size(64, 21);
            this.radioButton_RouteStatic.TabIndex = 0;
            this.radioButton_RouteStatic.TabStop = true;
            this.radioButton_RouteStatic.Text = "Static";
            this.radioButton_RouteStatic.UseVisualStyleBackColor = true;
            // 
            // button_AddRoute
            // 
            this.button_AddRoute.Location = new System.Drawing.Point(493, 121);
            this.button_AddRoute.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.button_AddRoute.Name = "button_AddRoute";
            this.button_AddRoute.Size = new System.Drawing.Size(171, 27);
            this.button_AddRoute.TabIndex = 10;
            this.button_AddRoute.Text = "Add route";
            this.button_AddRoute.UseVisualStyleBackColor = true;
            this.button_AddRoute.Click += new System.EventHandler(this.button_AddRoute_Click);
            // 
            // textBox_Password
            // 
            this.textBox_Password.Location = new System.Drawing.Point(199, 117);
            this.textBox_Password.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.textBox_Password.Name = "textBox_Password";
            this.textBox_Password.PasswordChar = '*';
            this.textBox_Password.Size = new System.Drawing.Size(215, 22);
            this.textBox_Password.TabIndex = 9;
            this.textBox_Password.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(115, 121);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(73, 17);
            this.label5.TabIndex = 8;
            this.label5.Text = "Password:";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textBox_UserName
            // 
            this.textBox_UserName.Location = new System.Drawing.Point(199, 91);
            this.textBox_UserName.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.textBox_UserName.Name = "textBox_UserName";
            this.textBox_UserName.Size = new System.Drawing.Size(215, 22);
            this.textBox_UserName.TabIndex = 7;
            this.textBox_UserName.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(107, 94);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(81, 17);
            this.label4.TabIndex = 6;
            this.label4.Text = "User name:";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textBox_IPAddressOrHostName
            // 
            this.textBox_IPAddressOrHostName.Location = new System.Drawing.Point(199, 65);
            this.textBox_IPAddressOrHostName.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.textBox_IPAddressOrHostName.Name = "textBox_IPAddressOrHostName";
            this.textBox_IPAddressOrHostName.Size = new System.Drawing.Size(215, 22);
            this.textBox_IPAddressOrHostName.TabIndex = 5;
            this.textBox_IPAddressOrHostName.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(19, 68);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(169, 17);
            this.label3.TabIndex = 4;
            this.label3.Text = "IP Address or Host name:";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textBox_RouteName
            // 
            this.textBox_RouteName.Location = new System.Drawing.Point(199, 39);
            this.textBox_RouteName.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.textBox_RouteName.Name = "textBox_RouteName";
            this.textBox_RouteName.Size = new System.Drawing.Size(215, 22);
            this.textBox_RouteName.TabIndex = 3;
            this.textBox_RouteName.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(99, 42);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(89, 17);
            this.label2.TabIndex = 2;
            this.label2.Text = "Route name:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // button_Broadcast
            // 
            this.button_Broadcast.Location = new System.Drawing.Point(451, 32);
            this.button_Broadcast.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.button_Broadcast.Name = "button_Broadcast";
            this.button_Broadcast.Size = new System.Drawing.Size(347, 27);
            this.button_Broadcast.TabIndex = 4;
            this.button_Broadcast.Text = "Broadcast search (local subnet on all adapters)";
            this.button_Broadcast.UseVisualStyleBackColor = true;
            this.button_Broadcast.Click += new System.EventHandler(this.button_Broadcast_Click);
            // 
            // button_FindDevice
            // 
            this.button_FindDevice.Enabled = false;
            this.button_FindDevice.Location = new System.Drawing.Point(23, 32);
            this.button_FindDevice.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.button_FindDevice.Name = "button_FindDevice";
            this.button_FindDevice.Size = new System.Drawing.Size(171, 27);
            this.button_FindDevice.TabIndex = 3;
            this.button_FindDevice.Text = "Find this device ->";
            this.button_FindDevice.UseVisualStyleBackColor = true;
            this.button_FindDevice.Click += new System.EventHandler(this.button_FindDevice_Click);
            // 
            // textBox_DeviceAddress
            // 
            this.textBox_DeviceAddress.Location = new System.Drawing.Point(200, 34);
            this.textBox_DeviceAddress.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.textBox_DeviceAddress.Name = "textBox_DeviceAddress";
            this.textBox_DeviceAddress.Size = new System.Drawing.Size(236, 22);
            this.textBox_DeviceAddress.TabIndex = 2;
            this.textBox_DeviceAddress.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.textBox_DeviceAddress.TextChanged += new System.EventHandler(this.textBox_DeviceAddress_TextChanged);
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripProgressBar,
            this.toolStripStatusLabel});
            this.statusStrip.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
            this.statusStrip.Location = new System.Drawing.Point(0, 663);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Padding = new System.Windows.Forms.Padding(1, 0, 13, 0);
            this.statusStrip.Size = new System.Drawing.Size(860, 26);
            this.statusStrip.TabIndex = 3;
            // 
            // toolStripProgressBar
            // 
            this.toolStripProgressBar.Name = "toolStripProgressBar";
            this.toolStripProgressBar.Size = new System.Drawing.Size(300, 20);
            // 
            // toolStripStatusLabel
            // 
            this.toolStripStatusLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripStatusLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F);
            this.toolStripStatusLabel.Name = "toolStripStatusLabel";
            this.toolStripStatusLabel.Size = new System.Drawing.Size(0, 0);
            this.toolStripStatusLabel.Spring = true;
            this.toolStripStatusLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // listView_Devices
            // 
            this.listView_Devices.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.HostName,
            this.Address,
            this.AMSNetId,
            this.TwinCatVersion});
            this.listView_Devices.FullRowSelect = true;
            this.listView_Devices.GridLines = true;
            this.listView_Devices.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listView_Devices.Location = new System.Drawing.Point(23, 80);
            this.listView_Devices.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.listView_Devices.MultiSelect = false;
            this.listView_Devices.Name = "listView_Devices";
            this.listView_Devices.Size = new System.Drawing.Size(785, 246);
            this.listView_Devices.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.listView_Devices.TabIndex = 0;
            this.listView_Devices.UseCompatibleStateImageBehavior = false;
            this.listView_Devices.View = System.Windows.Forms.View.Details;
            this.listView_Devices.SelectedIndexChanged += new System.EventHandler(this.listView_Devices_SelectedIndexChanged);
            // 
            // HostName
            // 
            this.HostName.Text = "Host name";
            this.HostName.Width = 94;
            // 
            // Address
            // 
            this.Address.Text = "Address";
            this.Address.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.Address.Width = 148;
            // 
            // AMSNetId
            // 
            this.AMSNetId.Text = "AMSNetId";
            this.AMSNetId.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.AMSNetId.Width = 138;
            // 
            // TwinCatVersion
            // 
            this.TwinCatVersion.Text = "TwinCat vers";
            this.TwinCatVersion.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.TwinCatVersion.Width = 113;
            // 
            // menuStrip1
            // 
            this.menuStrip1.Location = new System.Drawing.Point(3, 17);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(819, 24);
            this.menuStrip1.TabIndex = 16;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // ADSConfig_Main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(860, 689);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.groupBox_Find);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ADSConfig_Main";
            this.Text = "ADS Config - EvreBex AB © 2015-2018";
            this.Load += new System.EventHandler(this.ADSConfig_Main_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ADSConfig_Main_FormClosing);
            this.groupBox_Find.ResumeLayout(false);
            this.groupBox_Find.PerformLayout();
            this.groupBox_AddRoute.ResumeLayout(false);
            this.groupBox_AddRoute.PerformLayout();
            this.groupBox_RouteType.ResumeLayout(false);
            this.groupBox_RouteType.PerformLayout();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}

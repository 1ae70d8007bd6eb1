using System;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace nsADSConfig
{
    public partial class ADSConfig_Test_DLL : Form
    {
        public string sLocalAMSAddress;
        public string sRemoteAMSAddress;
        /// <summary>
        /// The default of 801 is used when no port was saved. The value is written back when the
        /// form closes.
        /// </summary>
        private ushort usRemoteAMSPort = (ushort)Helper.IniFile.GetIniFileInt("General", "RemoteAMSPortDLL", 801);

        public cTCADSDLL TCADSDLL = new cTCADSDLL();

        int iTestLoops;
        bool bIsInTimerProcAlready;

        // Master list of local AMS port commands we support
        const UInt16 CMD_ADS_INVALID = 0;
        const UInt16 CMD_ADS_READ_DEVICE_INFO = 1;
        const UInt16 CMD_ADS_READ = 2;
        const UInt16 CMD_ADS_WRITE = 3;
        const UInt16 CMD_ADS_READ_STATE = 4;
        const UInt16 CMD_ADS_WRITE_CONTROL = 5;
        const UInt16 CMD_ADS_ADD_DEVICE_NOTIFICATION = 6;
        const UInt16 CMD_ADS_DELETE_DEVICE_NOTIFICATION = 7;
        const UInt16 CMD_ADS_DEVICE_NOTIFICATION = 8;
        const UInt16 CMD_ADS_READ_WRITE = 9;

        // Master list of local AMS port command flags we support
        const UInt16 STATEFLAGS_REQUEST = 0x0000;
        const UInt16 STATEFLAGS_RESPONSE = 0x0001;
        const UInt16 STATEFLAGS_ADSCOMMAND = 0x0004;

        const UInt16 ADSIGRP_SYM_HNDBYNAME = 0xF003;
        const UInt16 ADSIGRP_SYM_VALBYNAME = 0xF004;
        const UInt16 ADSIGRP_SYM_VALBYHND = 0xF005;
        const UInt16 ADSIGRP_SYM_RELEASEHND = 0xF006;
        const UInt16 ADSIGRP_SYM_INFOBYNAME = 0xF007;
        const UInt16 ADSIGRP_SYM_VERSION = 0xF008;
        const UInt16 ADSIGRP_SYM_INFOBYNAMEEX = 0xF009;
        const UInt16 ADSIGRP_SYM_DT_UPLOAD = 0xF00E;
        const UInt16 ADSIGRP_SYM_UPLOADINFO2 = 0xF00F;
        const UInt16 ADSIGRP_SYM_DOWNLOAD = 0xF00A;
        const UInt16 ADSIGRP_SYM_UPLOAD = 0xF00B;
        const UInt16 ADSIGRP_SYM_UPLOADINFO = 0xF00C;

        public ADSConfig_Test_DLL()
        {
            InitializeComponent();
        }


        private void ADSConfig_Test_Load(object sender, EventArgs e)
        {
            // Load last user test settings
            toolStripMenuItem_AlwaysShowLast.Checked = (Helper.IniFile.GetIniFileInt("General", "AlwaysShowLastDLL", 1) == 0 ? false : true);

            // Build the list of old AMS port numbers we suport from settings file
            try
            {
                // The default list is used when the settings file has no RemoteAMSPorts entry.
                // Entries that do not parse as UInt16, such as " 802" with a space or "70000", are
                // skipped silently.
                string sAMSPortsList = Helper.IniFile.GetIniFileString("General", "RemoteAMSPorts", "801,802,803,804,851,852,853,854");
                string[] sAMSPorts = sAMSPortsList.Split(',');
                bool bFound = false;

                // check each item to add a popup menu option
                foreach (string s in sAMSPorts)
                {
                    UInt16 us;

                    // Valid number?
                    if (UInt16.TryParse(s, out us))
                    {
                        // Add menu item
                        ToolStripMenuItem tsmi;
                        tsmi = (ToolStripMenuItem)toolStripMenuItem_RemoteAMSPort.DropDownItems.Add(us.ToString());
                        tsmi.Click += new EventHandler(RemoteAMSPort_Click);

                        // Is this the selected menu item?
                        if ((us == usRemoteAMSPort))
                        {
                            tsmi.Checked = true;
                            bFound = true;
                        }
                    }
                }

                // Found already in menu items?
                if (!bFound)
                {
                    // Add menu item for this command
                    ToolStripMenuItem tsmi;
                    tsmi = (ToolStripMenuItem)toolStripMenuItem_RemoteAMSPort.DropDownItems.Add(usRemoteAMSPort.ToString());
                    tsmi.Click += new EventHandler(RemoteAMSPort_Click);
                    tsmi.Checked = true;
                }
            }
            catch
            {
            }
        }


        private void ADSConfig_Test_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The port is closed before Uninitialize, so the port is released while the DLL is
            // still loaded.
            TCADSDLL.AdsPortCloseEx();
            TCADSDLL.Uninitialize();

            // Save last user settings
            Helper.IniFile.WriteIniFileInt("General", "AlwaysShowLastDLL", (toolStripMenuItem_AlwaysShowLast.Checked ? 1 : 0));
            // Settings are saved on every close, including when the DLL failed to initialise.
            Helper.IniFile.WriteIniFileInt("General", "RemoteAMSPortDLL", usRemoteAMSPort);
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// This menu item toggles. The first click opens the port and starts the timer, and the
        /// second click stops the timer and closes the port. If the port fails to open, the item
        /// stays unchecked.
        /// </summary>
        private void toolStripMenuItem_TestContinous_Click(object sender, EventArgs e)
        {
            // Already running? Stop the tests
            if (toolStripMenuItem_TestContinous.Checked == true)
            {
                // Kill any active tests
                timer_TestComms.Enabled = false;
                TCADSDLL.AdsPortCloseEx();
                toolStripMenuItem_TestContinous.Checked = false;
                return;

            }

            // Need to open port
            if (TCADSDLL.AdsPortOpenEx())
            {
                // Start continuous tests
                timer_TestComms.Enabled = true;
                toolStripMenuItem_TestContinous.Checked = true;
            }
        }


        /// <summary>
        /// The port is opened and closed around each single test, so nothing stays open between
        /// clicks.
        /// </summary>
        private void toolStripMenuItem_TestOnce_Click(object sender, EventArgs e)
        {
            // Need to open port
            if (TCADSDLL.AdsPortOpenEx())
            {
                // Do a test now
                TestComms_Once();

                // Close port
                TCADSDLL.AdsPortCloseEx();
            }
        }


        private void toolStripMenuItem_ReadSymbols_Click(object sender, EventArgs e)
        {
            // Need to open port
            if (TCADSDLL.AdsPortOpenEx())
            {
                // Do read symbol table now
                GetAdsSymbolTableAndDataTypes();

                // Close port
                TCADSDLL.AdsPortCloseEx();
            }
        }


        // Change the remote AMS ID to destination equipment
        private void RemoteAMSPort_Click(object sender, EventArgs e)
        {
            // Clear all items
            foreach (ToolStripMenuItem tsmi in toolStripMenuItem_RemoteAMSPort.DropDownItems)
                tsmi.Checked = false;

            // Set selected item
            ToolStripMenuItem tsmiClicked = (ToolStripMenuItem)sender;
            tsmiClicked.Checked = true;
            // Menu item text always comes from UInt16.ToString, so this parse accepts every item
            // added in Load.
            usRemoteAMSPort = UInt16.Parse(tsmiClicked.Text);
        }


        // Clear the contents of the log list window
        private void toolStripMenuItem_Clear_Click(object sender, EventArgs e)
        {
            listView_Result.Items.Clear();
        }


        /// <summary>
        /// The timer fires every 1000 ms on the UI thread. bIsInTimerProcAlready skips a tick that
        /// arrives while a test is still running, for example when the log list pumps messages
        /// during a slow device call.
        /// </summary>
        private void timer_TestComms_Tick(object sender, EventArgs e)
        {
            // Return if already in timer proc, the thread was not finished last time
            if (bIsInTimerProcAlready == true)
                return;

            // We are now busy in here
            bIsInTimerProcAlready = true;

            // Port is already open?
            if (TCADSDLL.IsConnected())
            {
                iTestLoops++;

                // Log next request
                SysLog(LogIcon.Info, "Running continous test #" + iTestLoops.ToString());

                // Start test and if failed, stop continous tests
                if (TestComms_Once() == false)
                {
                    timer_TestComms.Enabled = false;
                    toolStripMenuItem_TestContinous.Checked = false;
                }
            }
            else
            {
                // Port closed down
                timer_TestComms.Enabled = false;
                toolStripMenuItem_TestContinous.Checked = false;
            }

            // Finish 
            bIsInTimerProcAlready = false;
        }


        public enum LogIcon
        {
            Info = 0,
            Warning = 1,
            Error = 2,
        }


        private void SysLog(LogIcon liLogIcon, string sLogMessage)
        {
            // Add new item to rear of list of the time, level and the message
            ListViewItem lvi = listView_Result.Items.Add(String.Format("{0:yyyy-MM-dd HH:mm:ss.fff}", DateTime.Now));
            lvi.SubItems.Add(sLogMessage);
            // The image index follows the LogIcon values 0, 1 and 2, which match the order of the
            // images in imageList_SysLog.
            lvi.ImageIndex = (int)liLogIcon;

            // Don't let list get too big
            if (listView_Result.Items.Count > 200)
            {
                // Remove old items from front of list
                listView_Result.Items.RemoveAt(0);
            }

            // Always selected the last item?
            if (toolStripMenuItem_AlwaysShowLast.Checked == true)
            {
                // Highlight last item in the list
                listView_Result.Items[listView_Result.Items.Count - 1].Selected = true;
                listView_Result.Items[listView_Result.Items.Count - 1].EnsureVisible();
            }
        }


        /// <summary>
        /// Returns true only when both the state read and the device info read succeed. iErrorCode
        /// holds the code from whichever call ran last, so a failure with a non-zero code is logged
        /// as a warning and one with no code as an error.
        /// </summary>
        private bool TestComms_Once()
        {
            // Is the test active after this routine?
            bool bIsActive = false;

            // Get the error code back
            int iErrorCode = 0;

            // Get unit version, firmware and device name
            string sPLCVersion = "";
            string sDeviceName = "";
            cAdsVersion cadsversion = null;

            // Get device status
            string sADSState = "unknown";

            // Get the device status
            UInt16 usAdsState = 0;
            UInt16 usDeviceState = 0;

            // Log our message
            SysLog(LogIcon.Info, "Reading device status and version from device " + sRemoteAMSAddress + " (AMS port " + usRemoteAMSPort + ")");

            // Run AdsSyncReadStateReq()        
            bIsActive = TCADSDLL.AdsSyncReadStateReq(sRemoteAMSAddress, usRemoteAMSPort, ref usAdsState, ref usDeviceState, ref iErrorCode);         // Change the slave AMS part to suit

            // Good response message back from slave?
            if (bIsActive)
            {
                sADSState = ADSHelper.GetPLCStateAsString(usAdsState);

                // Version is filled in by the call
                cadsversion = null;

                // Attempt to get the device version
                bIsActive = TCADSDLL.AdsSyncReadDeviceInfoReqEx(sRemoteAMSAddress, usRemoteAMSPort, ref sDeviceName, ref cadsversion, ref iErrorCode);         // Change the slave AMS part to suit
                if (bIsActive)
                {
                    // Version text is built as version.revision.build, for example 3.1.4024.
                    sPLCVersion = (cadsversion.bVersion + "." + cadsversion.bRevision + "." + cadsversion.iBuild);
                    // The device name comes back padded with NUL characters, which are trimmed
                    // before logging.
                    sDeviceName = sDeviceName.TrimEnd('\0');
                }
            }

            // Display our result
            if (bIsActive)
            {
                // This branch only runs when both reads succeeded, and sPLCVersion is then always
                // set, so the warning message below is not reached from here.
                if (sPLCVersion == "")
                {
                    SysLog(LogIcon.Warning, "Device did respond but we cannot read PLC version (system may be in Config mode or using another AMS port), ADS Status: " + sADSState + " (router setup seems to be ok anyway)");
                }
                else
                {
                    SysLog(LogIcon.Info, "Device did respond ok, PLC version " + sPLCVersion + ", PLC name '" + sDeviceName + "', ADS Status: " + sADSState + " (router setup seems to be ok)");
                }
            }
            else if (iErrorCode != 0)
            {
                SysLog(LogIcon.Warning, "Device did respond but we got an error code when reading version and status, error: " + iErrorCode);
            }
            else
            {
                SysLog(LogIcon.Error, "We did not get any valid response from device");
            }


            return bIsActive;
        }


        private void GetAdsSymbolTableAndDataTypes()
        {
            // Get the error code back
            int iErrorCode = 0;
            // The result of this call is not assigned to anything.
            Helper.IniFile.GetIniFileInt("General", "GetSymbolsTimeout", 3000);

            // Log our message
            SysLog(LogIcon.Info, "Reading upload info from " + sRemoteAMSAddress + " (AMS port " + usRemoteAMSPort + ")");

            //
            // Get symbol version number from remote device
            //
            byte[] bDataVersion = new byte[1];
            // The four reads are nested so each one runs only after the one before it succeeds.
            // Each else branch logs which step failed, a warning when the device returned an error
            // code, or an error when nothing came back.
            if (TCADSDLL.AdsSyncReadReqEx2(sRemoteAMSAddress, usRemoteAMSPort, ADSIGRP_SYM_VERSION, 0, sizeof(byte), ref bDataVersion, ref iErrorCode))        // Change the slave AMS part to suit
            {
                // Get version number
                int iDownloadedSymbolTableVersion = bDataVersion[0];
                SysLog(LogIcon.Info, "Downloaded Symbol Table version is " + iDownloadedSymbolTableVersion.ToString());


                //
                // Get upload info
                //
                cAdsSymbolUploadInfo2 cAdsSymUploadInfo2 = null;
                // The buffer must be exactly cAdsSymbolUploadInfo2.SizeOf bytes, because the same
                // bytes are parsed at offset 0 here and written unchanged to the save file.
                byte[] cAdsSymUploadInfo2_array = new byte[cAdsSymbolUploadInfo2.SizeOf];
                if (TCADSDLL.AdsSyncReadReqEx2(sRemoteAMSAddress, usRemoteAMSPort, ADSIGRP_SYM_UPLOADINFO2, 0, (uint)cAdsSymbolUploadInfo2.SizeOf, ref cAdsSymUploadInfo2_array, ref iErrorCode))        // Change the slave AMS part to suit
                {
                    // Convert to more usable type
                    cAdsSymUploadInfo2 = new cAdsSymbolUploadInfo2(cAdsSymUploadInfo2_array, 0);
                    SysLog(LogIcon.Info, "Reading " + cAdsSymUploadInfo2.nSymbols + " symbols (" + cAdsSymUploadInfo2.nSymSize + " bytes)");

                    //
                    // Get symbol table
                    //
                    byte[] byteADSSymbolTable_array = new byte[(int)cAdsSymUploadInfo2.nSymSize];
                    if (TCADSDLL.AdsSyncReadReqEx2(sRemoteAMSAddress, usRemoteAMSPort, ADSIGRP_SYM_UPLOAD, 0, (uint)cAdsSymUploadInfo2.nSymSize, ref byteADSSymbolTable_array, ref iErrorCode))        // Change the slave AMS part to suit
                    {
                        SysLog(LogIcon.Info, "Reading " + cAdsSymUploadInfo2.nDatatypes + " datatypes (" + cAdsSymUploadInfo2.nDatatypeSize + " bytes)");

                        //
                        // Get data type table
                        //
                        byte[] byteADSDataTypeTable_array = new byte[(int)cAdsSymUploadInfo2.nDatatypeSize];
                        if (TCADSDLL.AdsSyncReadReqEx2(sRemoteAMSAddress, usRemoteAMSPort, ADSIGRP_SYM_DT_UPLOAD, 0, (uint)cAdsSymUploadInfo2.nDatatypeSize, ref byteADSDataTypeTable_array, ref iErrorCode))        // Change the slave AMS part to suit
                        {
                            SysLog(LogIcon.Info, "We uploaded " + cAdsSymUploadInfo2.nSymbols + " symbols and " + cAdsSymUploadInfo2.nDatatypes + " datatypes");

                            // Ask user if they want to save to disk
                            if (MessageBox.Show("Do you wish to save the symbol table to a binary format file readable by the Citect driver?", "Symbol Table Upload", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                            {
                                // Display save file dialog
                                saveFileDialog.InitialDirectory = Helper.IniFile.GetIniFileString("General", "InitialDirectory", saveFileDialog.InitialDirectory);
                                // The suggested file name is the remote address and port, for
                                // example "5.1.2.3.1.1_851".
                                saveFileDialog.FileName = sRemoteAMSAddress + "_" + usRemoteAMSPort.ToString();
                                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                                {
                                    // Save new folder for next time
                                    Helper.IniFile.WriteIniFileString("General", "InitialDirectory", Path.GetDirectoryName(saveFileDialog.FileName));

                                    // Create the new file
                                    try
                                    {
                                        // File layout: a 4-byte format version (1), the 1-byte
                                        // symbol table version, the upload info block
                                        // (cAdsSymbolUploadInfo2.SizeOf bytes), then nSymSize
                                        // bytes of symbols and nDatatypeSize bytes of data types.
                                        // Anything reading the file relies on this order and these
                                        // sizes.
                                        using (BinaryWriter bw = new BinaryWriter(new FileStream(saveFileDialog.FileName, FileMode.Create)))
                                        {
                                            // We save a file format version as a long at the start
                                            UInt32 uiFileFormat = 1;
                                            bw.Write(uiFileFormat);

                                            // Save symbol table version
                                            bw.Write(bDataVersion, 0, 1);

                                            // Save cAdsSymUploadInfo2
                                            bw.Write(cAdsSymUploadInfo2_array, 0, cAdsSymbolUploadInfo2.SizeOf);

                                            // Save symbols
                                            bw.Write(byteADSSymbolTable_array, 0, (int)cAdsSymUploadInfo2.nSymSize);

                                            // Save data types
                                            bw.Write(byteADSDataTypeTable_array, 0, (int)cAdsSymUploadInfo2.nDatatypeSize);
                                        }

                                        SysLog(LogIcon.Info, "Saved symbol table to '" + saveFileDialog.FileName + "'");
                                    }
                                    catch (Exception)
                                    {
                                        SysLog(LogIcon.Error, "Failed to create file '" + saveFileDialog.FileName + "'");
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Check error response
                            if (iErrorCode != 0)
                            {
                                SysLog(LogIcon.Warning, "Device did respond but we got an error code when reading datatypes, error: 0x" + iErrorCode.ToString("x4"));
                            }
                            else
                            {
                                SysLog(LogIcon.Error, "We did not get any valid response from device");
                            }
                        }
                    }
                    else
                    {
                        // Check error response
                        if (iErrorCode != 0)
                        {
                            SysLog(LogIcon.Warning, "Device did respond but we got an error code when reading symbols, error: 0x" + iErrorCode.ToString("x4"));
                        }
                        else
                        {
                            SysLog(LogIcon.Error, "We did not get any valid response from device");
                        }
                    }
                }
                else
                {
                    // Check error response
                    if (iErrorCode != 0)
                    {
                        SysLog(LogIcon.Warning, "Device did respond but we got an error code when reading upload info, error: 0x" + iErrorCode.ToString("x4"));
                    }
                    else
                    {
                        SysLog(LogIcon.Error, "We did not get any valid response from device");
                    }
                }
            }
            else
            {
                // Check error response
                if (iErrorCode != 0)
                {
                    SysLog(LogIcon.Warning, "Device did respond but we got an error code when reading symbol table version, error: 0x" + iErrorCode.ToString("x4"));
                }
                else
                {
                    SysLog(LogIcon.Error, "We did not get any valid response from device");
                }
            }
        }


        /// <summary>
        /// Initialisation happens in Shown, not Load, so the form is already visible when a failure
        /// message box appears.
        /// </summary>
        private void ADSConfig_Test_DLL_Shown(object sender, EventArgs e)
        {
            // Attempt to init the DLL
            string sErrorMessage = "";
            if (TCADSDLL.Initialize(ref sErrorMessage) == false)
            {
                MessageBox.Show(sErrorMessage + "\n\r\n\rFunctions will be disabled", "TCAdsDll failed", MessageBoxButtons.OK, MessageBoxIcon.Error);

                // Turn off all menu options except exit
                foreach (ToolStripItem tsmi in fileToolStripMenuItem.DropDownItems)
                {
                    if (tsmi.GetType() == typeof(ToolStripMenuItem))
                    {
                        if (tsmi.Tag == null)
                        {
                            // Control with not tag, disable it
                            tsmi.Enabled = false;
                            continue;
                        }

                        if (tsmi.Tag.ToString().Equals("Exit", StringComparison.OrdinalIgnoreCase) == false)
                        {
                            // Turn off all controls but exit
                            tsmi.Enabled = false;
                            continue;
                        }
                    }
                }
            }
            else
            {
                // Attempt to get the LocalAMSAddress just to see if DLL is working
                String sLocalAMSAddress;
                Int32 iErrorCode;
                UInt16 nPort;
                sLocalAMSAddress = "";
                iErrorCode = 0;
                nPort = 0;
                // This call is only a check that the DLL works, and the address it returns is not
                // kept. The local variable hides the sLocalAMSAddress field, so the field is not
                // changed here.
                if (TCADSDLL.AdsGetLocalAddressEx(ref sLocalAMSAddress, ref nPort, ref iErrorCode))
                {
                    SysLog(LogIcon.Info, "Successfully issued AdsPortOpenEx (returned port number " + TCADSDLL.iPortNumber + ")");
                    SysLog(LogIcon.Info, "The TwinCAT system has local AMS NetId " + sLocalAMSAddress + ", ensure this address is in the target device's router.");
                }
                else
                {
                    SysLog(LogIcon.Error, "Failed to get the TwinCAT system has local AMS NetId using AdsGetLocalAddressEx, error: 0x" + iErrorCode.ToString("x4"));
                }
            }
        }
    }
}

/*
 * Runs a hand-built AMS/ADS exchange with a device over one TCP socket and writes every step to a
 * capped log list. Load fills the local endpoint and remote AMS port menus from the ini file and
 * this PC's addresses. The menu handlers and the timer then call ConnectDevice, then
 * TestComms_Once or GetAdsSymbolTableAndDataTypes, then DisconnectDevice. Every request passes
 * through SendPacketAndGetResponse, which frames the payload, reads the response headers and then
 * the payload into a buffer sized by the caller, and disconnects when the exchange fails. The
 * socket, endpoints, invoke id and selected addresses and ports are form fields shared by all of
 * these, so a connect must come before any send.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.IO;

namespace nsADSConfig
{
    public partial class ADSConfig_Test_TCP : Form
    {

        #region miscellaneous subroutines

        /* ---------------------------------------------------------------------
        // Create a Form & Init
        // -------------------------------------------------------------------*/
        public ADSConfig_Test_TCP()
        {
            // Only creates the controls and wires their handlers; the adapter and AMS port
            // submenus stay nearly empty until the Load handler runs.
            InitializeComponent();
        }

        /// <summary>
        /// Each of the two try blocks swallows its exceptions, so a failure partway through leaves
        /// that menu partly built but still lets the form open.
        /// </summary>
        private void ADSConfig_Test_Load(object sender, EventArgs e)
        {
            // A missing ini key gives the default 1, so auto-scrolling is on unless it was saved
            // as 0.
            toolStripMenuItem_AlwaysShowLast.Checked = (Helper.IniFile.GetIniFileInt("General", "AlwaysShowLast", 1) != 0);

            // With this value ConnectDevice binds to IPAddress.Any; it is replaced below only when
            // a saved adapter address is found among this PC's addresses.
            sLocalIPAddress = "(default)";

            try
            {
                // Get local IP address and prepare list of endpoints

                List<IPAddress> myIPaddresses = Helper.IPStuff.GetMyIPAddresses();

                ((ToolStripMenuItem)toolStripMenuItem_Adapter.DropDownItems[0]).Checked = true;
                // Each address gets a menu item that shares LocalEndPoint_Click with the
                // "(default)" item, which is item 0 of the submenu.
                foreach (IPAddress ip in myIPaddresses)
                {
                    ToolStripMenuItem MenuItem = (ToolStripMenuItem)toolStripMenuItem_Adapter.DropDownItems.Add(ip.ToString());
                    MenuItem.Click += new EventHandler(this.LocalEndPoint_Click);
                    // An exact string match against the saved value moves the check mark from
                    // "(default)" to this address. If the saved adapter is no longer present,
                    // "(default)" stays checked and is written back to the ini file on close.
                    if (ip.ToString() == Helper.IniFile.GetIniFileString("General", "LocalEndPointAdapter", "(default)"))
                    {
                        ((ToolStripMenuItem)toolStripMenuItem_Adapter.DropDownItems[0]).Checked = false;
                        MenuItem.Checked = true;
                        sLocalIPAddress = ip.ToString();
                    }
                }
            }
            catch { }

            try
            {
                // Prepare list of remote AMS ports
                string[] asAMSPorts = Helper.IniFile.GetIniFileString("General", "RemoteAMSPorts", "801,802,803,804,851,852,853,854").Split(',');
                ushort usPort;
                bool bFoundIt = false;
                foreach (string sPort in asAMSPorts)
                {
                    // Entries that do not parse as a ushort, such as "abc" or "70000", are skipped
                    // without a log line. If a port appears twice in the list, both of its items
                    // get checked.
                    if (ushort.TryParse(sPort, out usPort))
                    {
                        ToolStripMenuItem MenuItem = (ToolStripMenuItem)toolStripMenuItem_RemoteAMSPort.DropDownItems.Add(usPort.ToString());
                        MenuItem.Click += new EventHandler(this.RemoteAMSPort_Click);
                        // usRemoteAMSPort already holds the ini value (or its default) from the
                        // field initializer, so it is the port marked here.
                        if (usPort == usRemoteAMSPort)
                        {
                            MenuItem.Checked = true;
                            bFoundIt = true;
                        }
                    }
                }
                // The port in use must always appear in the menu. For example, with the default
                // list and a saved port of 811, no entry matches, so an item "811" is appended at
                // the end and checked.
                if (!(bFoundIt))
                {
                    ToolStripMenuItem MenuItem = (ToolStripMenuItem)toolStripMenuItem_RemoteAMSPort.DropDownItems.Add(usRemoteAMSPort.ToString());
                    MenuItem.Click += new EventHandler(this.RemoteAMSPort_Click);
                    MenuItem.Checked = true;
                }
            }
            catch {}
        }

        /// <summary>
        /// Closing the socket first means no open connection outlives the form. The three settings
        /// saved here are read again by Load and the field initializers at the next start.
        /// </summary>
        private void ADSConfig_Test_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Disconnect TCP connection with TwinCAT router
            DisconnectDevice();

            // Write settings to ini file
            Helper.IniFile.WriteIniFileInt("General", "AlwaysShowLast", (toolStripMenuItem_AlwaysShowLast.Checked) ? 1 : 0);
            Helper.IniFile.WriteIniFileString("General", "LocalEndPointAdapter", sLocalIPAddress);
            Helper.IniFile.WriteIniFileInt("General", "RemoteAMSPort", usRemoteAMSPort);
        }

        #endregion

        #region Menu event handlers

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Close the application
            Close();
        }

        /// <summary>
        /// The menu check mark is the only record of whether the continuous test is running.
        /// Stopping turns the timer off before disconnecting, so no later tick works on a closing
        /// socket. Starting arms the 1000 ms timer only after a successful connect; a failed
        /// connect leaves it unchecked and stopped.
        /// </summary>
        private void toolStripMenuItem_TestContinous_Click(object sender, EventArgs e)
        {
            // Toggle logged continous screening test of the device
            if (toolStripMenuItem_TestContinous.Checked)
            {
                // Stop test
                timer_TestComms.Enabled = false;
                DisconnectDevice();
                toolStripMenuItem_TestContinous.Checked = false;
                return;
            }

            // Start test

            if (ConnectDevice())
            {
                // Connected, now start screening
                timer_TestComms.Enabled = true;
                toolStripMenuItem_TestContinous.Checked = true;
            }
        }

        /// <summary>
        /// When the test fails, SendPacketAndGetResponse has already disconnected, so this
        /// DisconnectDevice call only clears the endpoints.
        /// </summary>
        private void toolStripMenuItem_TestOnce_Click(object sender, EventArgs e)
        {
            // Once testing of the device
            if (ConnectDevice())
            {
                TestComms_Once();
                DisconnectDevice();
            }
        }

        /// <summary>
        /// Connecting here first closes any socket the continuous test holds, and the timer's next
        /// tick then finds no socket and stops that test.
        /// </summary>
        private void toolStripMenuItem_ReadSymbols_Click(object sender, EventArgs e)
        {
            // Reading symbol table of the device
            if (ConnectDevice())
            {
                GetAdsSymbolTableAndDataTypes();
                DisconnectDevice();
            }
        }

        /// <summary>
        /// Item 0 keeps the text "(default)", which ConnectDevice recognises as "bind to any
        /// address". The choice applies at the next ConnectDevice; an open connection keeps its
        /// binding.
        /// </summary>
        private void LocalEndPoint_Click(object sender, EventArgs e)
        {
            // Select local IP endpoint (if this PC has multiple adapters)
            foreach (ToolStripMenuItem MenuItem in toolStripMenuItem_Adapter.DropDownItems)
            {
                MenuItem.Checked = false;
            }
            ToolStripMenuItem SelectedMenuItem = (ToolStripMenuItem)sender;
            SelectedMenuItem.Checked = true;
            sLocalIPAddress = SelectedMenuItem.Text;
        }

        /// <summary>
        /// Item texts come only from values that already parsed as ushort in Load, so Parse
        /// succeeds here. Every packet header reads usRemoteAMSPort when it is built, so a change
        /// applies from the next request, even while the continuous test is running.
        /// </summary>
        private void RemoteAMSPort_Click(object sender, EventArgs e)
        {
            // Setup remote AMS port (destination PLC of the messages we transmit)
            foreach (ToolStripMenuItem MenuItem in toolStripMenuItem_RemoteAMSPort.DropDownItems)
            {
                MenuItem.Checked = false;
            }
            ToolStripMenuItem SelectedMenuItem = (ToolStripMenuItem)sender;
            SelectedMenuItem.Checked = true;
            usRemoteAMSPort = ushort.Parse(SelectedMenuItem.Text);
        }

        private void toolStripMenuItem_Clear_Click(object sender, EventArgs e)
        {
            // Only the list is cleared; the test counter and connection state are not touched.
            listView_Result.Items.Clear();
        }

        /// <summary>
        /// The flag is set before any work and cleared at the end, so a tick that arrives while an
        /// earlier one is still running returns without doing anything.
        /// </summary>
        private void timer_TestComms_Tick(object sender, EventArgs e)
        {
            // Continous test timer event procedure, issue test once

            if (bIsInTimerProcAlready == true)
            {
                // Don't make reentrant calls to the timer event procedure (Timer event interval is shorter than it takes to execute the timer procedure)
                return;
            }
            bIsInTimerProcAlready = true;

            // A missing socket usually means a failed exchange already disconnected. This check,
            // the Connected check and the test result each stop the timer and clear the menu
            // check, so the next menu click starts a fresh run.
            if (sTwinCAT != null)
            {
                if (sTwinCAT.Connected == true)
                {
                    // iTestLoops is never reset, so the numbering carries on across stopped and
                    // restarted runs.
                    iTestLoops += 1;
                    SysLog(LogIcon.Info, "Running continous test #" + iTestLoops);
                    if (!(TestComms_Once()))
                    {
                        // Stop test
                        timer_TestComms.Enabled = false;
                        toolStripMenuItem_TestContinous.Checked = false;
                    }
                }
                else
                {
                    // Stop test
                    timer_TestComms.Enabled = false;
                    toolStripMenuItem_TestContinous.Checked = false;
                }
            }
            else
            {
                // Stop test
                timer_TestComms.Enabled = false;
                toolStripMenuItem_TestContinous.Checked = false;
            }

            bIsInTimerProcAlready = false;

        }

        #endregion

        #region TCP/IP communication ADS router related subroutines

        /// <summary>
        /// sRemoteIPAddress and sLocalIPAddress must be set before the call. Any existing socket is
        /// closed first, and true is returned only when both bind and connect succeed; every
        /// failure is logged and returns false.
        /// </summary>
        public bool ConnectDevice()
        {
            // Establish TCP connection with device
            bool bSuccess = false;

            DisconnectDevice();

            try
            {
                // A literal address parses without a lookup. Only the first resolved address is
                // used. GetHostEntry is tried only when this call throws, or when it returns no
                // addresses and the index throws.
                ipRemoteAddress = Dns.GetHostAddresses(sRemoteIPAddress)[0];
            }
            catch
            {
                try
                {
                    ipRemoteAddress = Dns.GetHostEntry(sRemoteIPAddress).AddressList[0];
                }
                catch
                {
                    SysLog(LogIcon.Error, "Invalid remote IP address or DNS name '" + sRemoteIPAddress + "'");
                    return (bSuccess);
                }
            }

            // The check ignores case; IPAddress.Any lets the operating system pick the adapter for
            // the connection.
            if (sLocalIPAddress.Equals("(default)", StringComparison.OrdinalIgnoreCase))
            {
                ipLocalAddress = IPAddress.Any;
            }
            else
            {
                try
                {
                    ipLocalAddress = Dns.GetHostAddresses(sLocalIPAddress)[0];
                }
                catch
                {
                    try
                    {
                        ipLocalAddress = Dns.GetHostEntry(sLocalIPAddress).AddressList[0];
                    }
                    catch
                    {
                        SysLog(LogIcon.Error, "Invalid local IP address or DNS name '" + sLocalIPAddress + "'");
                        return (bSuccess);
                    }
                }
            }

            // The form is disabled during the blocking connect so no second menu action can start.
            // Both catch blocks fall through, so it is always re-enabled below.
            this.Enabled = false;

            try
            {
                // A new IPv4 TCP socket is made for each connect. With the default local port of
                // 0, Bind lets the system choose a free port.
                sTwinCAT = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                ipepRemote = new System.Net.IPEndPoint(ipRemoteAddress, usRemoteIPPort);
                ipepLocal = new System.Net.IPEndPoint(ipLocalAddress, usLocalIPPort);
                
                SysLog(LogIcon.Info, "Connecting to device " + ipRemoteAddress.ToString() + ":" + usRemoteIPPort.ToString());

                // Repaints now, so the "Connecting" line is visible before Connect blocks the UI
                // thread.
                this.Update();

                // Binding before connecting fixes which local adapter the connection leaves from.
                sTwinCAT.Bind(ipepLocal);
                sTwinCAT.Connect(ipepRemote);

                SysLog(LogIcon.Info, "Device was connected successfully");

                bSuccess = true;

            }
            catch (System.Net.Sockets.SocketException err)
            {
                // ErrorCode is the Winsock error number. Known numbers get a hint for the user and
                // all others get the exception text. After a failure sTwinCAT stays assigned but
                // not connected, so the next DisconnectDevice closes it.
                switch (err.ErrorCode)
                {
                    case 10060:
                        // WSAETIMEDOUT The connection has been dropped, because of a network failure or because the system on the other end went down without notice.

                        SysLog(LogIcon.Error, "Could not connect (10060 - WSAETIMEDOUT) - bad remote device IP or Host address?");

                        break;

                    case 10051:
                        // WSAENETUNREACH The network cannot be reached from this host.
                        
                        SysLog(LogIcon.Error, " (10053 - WSAENETUNREACH) - unreachable network - are you using the correct Local IP endpoint? Try change it to default.");

                        break;

                    case 10053:
                        // WSAECONNABORTED Software caused connection abort. An established connection was aborted by the software in your host machine, possibly due to a data transmission time-out or protocol error.
                        
                        SysLog(LogIcon.Error, "Connection was forcefully closed by the remote device (10053 - WSAECONNABORTED) - this indicates the router table does not accepts us as client");

                        break;

                    default:

                        SysLog(LogIcon.Error, "SocketException occured while connecting: " + err.Message);

                        break;
                }
            }
            catch (Exception err)
            {
                SysLog(LogIcon.Error, "Exception occured while connecting: " + err.Message);
            }

            this.Enabled = true;

            return (bSuccess);
        }

        /// <summary>
        /// Calling this again with no socket does nothing except clear the endpoints, so every
        /// caller can call it without checking the state first.
        /// </summary>
        public void DisconnectDevice()
        {
            // Disconnect TCP connection with device

            try
            {
                // The socket and the endpoints are cleared in every case, but only a connected
                // socket logs its close.
                if ((sTwinCAT != null) && (sTwinCAT.Connected))
                {
                    sTwinCAT.Close();
                    sTwinCAT = null;

                    SysLog(LogIcon.Info, "Connection was closed");
                }
                else if (sTwinCAT != null)
                {
                    sTwinCAT.Close();
                    sTwinCAT = null;
                }
                ipepRemote = null;
                ipepLocal = null;
            }
            catch (Exception err)
            {
                SysLog(LogIcon.Error, "Exception occured while closing connection: " + err.Message);
            }
        }

        /// <summary>
        /// The timestamp has millisecond precision. The icon index comes from the enum order
        /// Info=0, Warning=1, Error=2, which matches the order of the images in the list.
        /// </summary>
        private void SysLog(LogIcon liLogIcon, String sLogMessage)
        {
            // Write log message to log window
            ListViewItem lvItem = listView_Result.Items.Add(String.Format("{0:yyyy-MM-dd HH:mm:ss.fff}", System.DateTime.Now));
            // Removing one item per add keeps the count at 200 or below: the 201st entry pushes
            // out the oldest one.
            lvItem.SubItems.Add(sLogMessage);
            lvItem.ImageIndex = (int)liLogIcon;

            // Only maintain 200 log entries in the log window
            if (listView_Result.Items.Count > 200)
                listView_Result.Items.RemoveAt(0);


            // After the trim, the last item is always the entry just added, so that entry is
            // selected and scrolled into view.
            if (toolStripMenuItem_AlwaysShowLast.Checked)
            {
                // Always make LogWindow select and display the last line
                listView_Result.Items[listView_Result.Items.Count - 1].Selected = true;
                listView_Result.Items[listView_Result.Items.Count - 1].EnsureVisible();
            }
        }

        /// <summary>
        /// Returns the outcome of the state read only. A failed device-info read still returns
        /// true, but SendPacketAndGetResponse has already closed the socket, so the continuous test
        /// stops on its next tick. The timeout comes from the ini file, with 1500 ms by default.
        /// </summary>
        private bool TestComms_Once()
        {
            // Ask the device for status and version information
            bool bSuccess = false;

            int iADSErrorCode = 0;
            int iCommTestTimeout = Helper.IniFile.GetIniFileInt("General", "CommTestTimeout", 1500);
            
            String sVersion = "";
            String sPLCName = "";
            String sADSStatus = "unknown";

            // Bytes 0 to 3 of each response hold the command result, checked in
            // SendPacketAndGetResponse; the state is the UInt16 at offset 4. The 24-byte info
            // buffer holds the result, two version bytes, a UInt16 build number and a 16-byte
            // name.
            Byte[] bResponseData = new Byte[8];
            // Neither command sends any request data, so an empty array keeps the frame down to
            // the two headers.
            Byte[] bDummy = new Byte[0];

            SysLog(LogIcon.Info, "Reading device status and version from device " + sRemoteAMSAddress + " (AMS port " + usRemoteAMSPort.ToString() + ")");

            // Read PLC State
            bSuccess = SendPacketAndGetResponse(CMD_ADS_READ_STATE, STATEFLAGS_ADSCOMMAND, bDummy, ref bResponseData, ref iADSErrorCode, iCommTestTimeout);
            if (bSuccess)
            {
                sADSStatus = ADSHelper.GetPLCStateAsString(BitConverter.ToUInt16(bResponseData, 4));

                // Read PLC version
                bResponseData = new Byte[24];
                if (SendPacketAndGetResponse(CMD_ADS_READ_DEVICE_INFO, STATEFLAGS_ADSCOMMAND, bDummy, ref bResponseData, ref iADSErrorCode, iCommTestTimeout))
                {
                    // For example, bytes 4 to 7 = 03 01 A0 0F give "3.1.4000", with the build read
                    // as a little-endian UInt16.
                    sVersion = Convert.ToString(bResponseData[4]) + "." + Convert.ToString(bResponseData[5]) + "." + BitConverter.ToUInt16(bResponseData, 6);
                    // Trailing NUL padding is removed, so a name shorter than 16 bytes shows
                    // without filler.
                    sPLCName = Encoding.UTF8.GetString(bResponseData, 8, 16).TrimEnd(new char[] { '\0' });
                }
            }

            // An empty sVersion here means the state read succeeded and the info read did not.
            if (bSuccess)
            {
                if (sVersion == "")
                    SysLog(LogIcon.Warning, "Device did respond but we cannot read PLC version (system may be in Config mode or using another AMS port), ADS Status: " + sADSStatus + " (router setup seems to be ok anyway)");
                else
                    SysLog(LogIcon.Info, "Device did respond ok, PLC version " + sVersion + ", PLC name '" + sPLCName + "', ADS Status: " + sADSStatus + " (router setup seems to be ok)");
            }
            else
            {
                // iADSErrorCode holds the code from the failed state read; a nonzero value means
                // the device answered, only with an error.
                if (iADSErrorCode != 0)
                    SysLog(LogIcon.Warning, "Device did respond but we got an error code when reading version and status, error: " + iADSErrorCode);
                else
                    SysLog(LogIcon.Error, "We did not get any valid response from device");
            }

            return (bSuccess);

        }

        /// <summary>
        /// bRxData's length is the exact number of payload bytes expected; the array is filled in
        /// place and never replaced. The method returns true only when both response headers are
        /// parsed and exactly that many bytes have arrived. It reports any AMS or command error
        /// through iADSErrorCode and disconnects on failure.
        /// </summary>
        private bool SendPacketAndGetResponse(ushort usCommandId, ushort StateFlags, Byte[] bTxData, ref Byte[] bRxData, ref int iADSErrorCode, int iTimeout)
        {
            // Send ADS packet and get back response (over TCP/IP stream)
            bool bSuccess = false;
            
            int iTotalRxHeaderBytes = 0;

            int iTotalRxPacketBytes = 0;

            int iTotalRxDataBytes = 0;

            int iBytesToRead;
            int iBytesRead;

            // Sized to hold exactly the two headers, so the header reads never take payload bytes.
            Byte[] bRxArray = new Byte[cAMSTcpHeader.SizeOf + cAMSHeader.SizeOf];
            Byte[] bTxArray = new Byte[cAMSTcpHeader.SizeOf + cAMSHeader.SizeOf + bTxData.GetLength(0)];

            cAMSTcpHeader TCPHeader = new cAMSTcpHeader();
            cAMSHeader ADSHeader = new cAMSHeader();

            cAMSTcpHeader TCPHeader_Rx = null;
            cAMSHeader ADSHeader_Rx = null;

            iADSErrorCode = 0;
            // The id is masked to 16 bits, so after 0xFFFF the increment gives 0x10000, which
            // masks to 0.
            ulInvokeId++; ulInvokeId &= 0xFFFF;

            // Setup header parameters
            ADSHeader.TargetAmsNetId = sRemoteAMSAddress;
            ADSHeader.TargetPort = usRemoteAMSPort;
            ADSHeader.SourceAmsNetId = sLocalAMSAddress;
            ADSHeader.SourcePort = usLocalAMSPort;
            ADSHeader.CommandId = usCommandId;
            ADSHeader.StateFlags = StateFlags;
            ADSHeader.Length = (ulong)bTxData.GetLength(0);
            ADSHeader.ErrorCode = 0;
            ADSHeader.InvokeId = ulInvokeId;

            TCPHeader.Length = (ulong)(cAMSHeader.SizeOf + bTxData.GetLength(0));

            // Setup TCP/IP & ADS packet buffer
            Buffer.BlockCopy(TCPHeader.GetBytes(), 0, bTxArray, 0, cAMSTcpHeader.SizeOf);
            Buffer.BlockCopy(ADSHeader.GetBytes(), 0, bTxArray, cAMSTcpHeader.SizeOf, cAMSHeader.SizeOf);
            Buffer.BlockCopy(bTxData, 0, bTxArray, cAMSTcpHeader.SizeOf + cAMSHeader.SizeOf, bTxData.GetLength(0));


            try
            {
                // Send TCP packet
                sTwinCAT.SendTo(bTxArray, bTxArray.GetLength(0), SocketFlags.None, ipepRemote);
                // The log shows at most 40 bytes of the frame, followed by a count of the bytes
                // left out.
                SysLog(LogIcon.Info, "We sent some data (" + bTxArray.GetLength(0) + " bytes): " + ShowDataInHex(bTxArray, 0, bTxArray.GetLength(0), 40));
              
                // The deadline slides. Each received chunk adds the full timeout to the current
                // deadline, not to the current time: with 1500 ms and two header chunks, it ends
                // up 4500 ms after the send.
                DateTime Timeout = DateTime.Now;
                Timeout = Timeout.AddMilliseconds(iTimeout);

                // Poll waits up to 250 ms each time. The outer loop keeps polling until both
                // headers are parsed or the deadline passes, even after the inner loop ends on an
                // empty read.
                while ((Timeout > DateTime.Now) && ((TCPHeader_Rx == null) || (ADSHeader_Rx == null)))
                {
                    // Wait until response is available
                    while ((sTwinCAT.Poll(250, SelectMode.SelectRead)) && (iADSErrorCode == 0))
                    {
                        // Read AMS/TCP and ADS header of response
                        iBytesToRead = bRxArray.GetLength(0) - iTotalRxHeaderBytes;
                        // Breaks once the header buffer is full; both headers are parsed by then,
                        // so the outer loop ends as well.
                        if (iBytesToRead <= 0)
                            break;

                        // A closed connection makes Poll report readable and Receive return 0,
                        // which ends this inner loop.
                        iBytesRead = sTwinCAT.Receive(bRxArray, iTotalRxHeaderBytes, iBytesToRead, SocketFlags.None);
                        if (iBytesRead <= 0)
                            break;

                        SysLog(LogIcon.Info, "We received some header data (" + iBytesRead + " bytes): " + ShowDataInHex(bRxArray, iTotalRxHeaderBytes, iBytesRead, 40));
                        Timeout = Timeout.AddMilliseconds(iTimeout);

                        iTotalRxHeaderBytes += iBytesRead;
                        // iTotalRxPacketBytes counts every byte received after the send. The drain
                        // step later compares it against the length announced in the AMS/TCP
                        // header.
                        iTotalRxPacketBytes += iBytesRead;
                        // Each header is parsed once, as soon as enough bytes have arrived;
                        // partial reads simply continue filling the buffer.
                        if (iTotalRxHeaderBytes >= cAMSTcpHeader.SizeOf)
                        {
                            if (TCPHeader_Rx == null)
                                TCPHeader_Rx = new cAMSTcpHeader(bRxArray, 0);
                        }
                        if (iTotalRxHeaderBytes >= (cAMSTcpHeader.SizeOf + cAMSHeader.SizeOf))
                        {
                            if (ADSHeader_Rx == null)
                            {
                                ADSHeader_Rx = new cAMSHeader(bRxArray, cAMSTcpHeader.SizeOf);
                                // An AMS-level error stops the header read, and the error code
                                // then also blocks the payload loop below, so no payload is read.
                                if (ADSHeader_Rx.ErrorCode != 0)
                                {
                                    // Got AMS/ADS error code from ADS header
                                    iADSErrorCode = (int)ADSHeader_Rx.ErrorCode;
                                    break;
                                }
                            }
                        }
                    }
                }

                // Process TCP response when we got valid TCP response

                if ((TCPHeader_Rx != null) && (ADSHeader_Rx != null))
                {
                    // An empty reply counts as an error only when the caller expected payload
                    // bytes and the AMS header carried no error code of its own. A caller passing
                    // a zero-length buffer takes an empty reply as success.
                    if (ADSHeader_Rx.Length == 0)
                    {
                        // Device sent empty response, we assume this is due to us sending an illegal message
                        if (bRxData.GetLength(0) > 0 && iADSErrorCode == 0)
                            iADSErrorCode = cTCADSDLL.ADSERR_DEVICE_ERROR; // This response is due to exception in the Device - PROBABLY ILLEGAL ADS MESSAGE!
                    }
                    else
                    {
                        // Read command response
                        while ((Timeout > DateTime.Now) && (iADSErrorCode == 0) && (iTotalRxDataBytes < bRxData.GetLength(0)))
                        {
                            // Wait until response is available
                            while ((sTwinCAT.Poll(250, SelectMode.SelectRead)) && (iADSErrorCode == 0))
                            {
                                // This is supposed to be the command response
                                iBytesToRead = bRxData.GetLength(0) - iTotalRxDataBytes;
                                // The payload buffer is full, but the AMS/TCP length may announce
                                // more bytes. iTotalRxPacketBytes counts every byte after the send,
                                // so these bytes are drained here and cannot be read as the start
                                // of the next response.
                                if (iBytesToRead <= 0)
                                {
                                    // Check for additional unexpected response
                                    while ((Timeout > DateTime.Now) && (iADSErrorCode == 0) && ((ulong)(iTotalRxPacketBytes - cAMSTcpHeader.SizeOf) < TCPHeader_Rx.Length))
                                    {
                                        // Extra bytes go into a throwaway 1 KB buffer until the
                                        // counted bytes, minus the AMS/TCP header, reach the
                                        // announced length or the deadline passes. If the
                                        // announced length is already covered, this body never
                                        // runs.
                                        while (sTwinCAT.Poll(250, SelectMode.SelectRead))
                                        {
                                            Byte[] bRxUnexpected = new Byte[1024];
                                            iBytesRead = sTwinCAT.Receive(bRxUnexpected);
                                            if (iBytesRead <= 0)
                                            {
                                                // An empty read here means the peer closed the
                                                // connection, and the whole exchange is marked as a
                                                // device error.
                                                iADSErrorCode = cTCADSDLL.ADSERR_DEVICE_ERROR; // We got a response, but we could'nt parse it, thus we treat it as response error regarding last command
                                                break;
                                            }
                                            iTotalRxPacketBytes += iBytesRead;
                                            SysLog(LogIcon.Info, "We received unexpected data (" + iBytesRead + " bytes): " + ShowDataInHex(bRxUnexpected, 0, iBytesRead, 40));
                                        }
                                    }
                                    // Leaves the poll loop; the outer payload loop also ends,
                                    // because the buffer is full.
                                    break;
                                }

                                // Bytes are read straight into the caller's buffer at the current
                                // fill offset, and never beyond its length.
                                iBytesRead = sTwinCAT.Receive(bRxData, iTotalRxDataBytes, iBytesToRead, SocketFlags.None);
                                if (iBytesRead <= 0)
                                    break;

                                SysLog(LogIcon.Info, "We received some data (" + iBytesRead + " bytes): " + ShowDataInHex(bRxData, iTotalRxDataBytes, iBytesRead, 40));
                                // Extends the deadline the same way as during the header read.
                                Timeout = Timeout.AddMilliseconds(iTimeout);

                                iTotalRxDataBytes += iBytesRead;
                                iTotalRxPacketBytes += iBytesRead;

                                // The result field at the start of the payload is checked as soon
                                // as its bytes are in; a nonzero result ends the read with that
                                // code.
                                if (iTotalRxDataBytes >= 4)
                                {
                                    // Check command response ADS error code
                                    UInt32 lErrorCode = BitConverter.ToUInt16(bRxData, 0);
                                    if (lErrorCode != 0)
                                    {
                                        iADSErrorCode = (int)lErrorCode;
                                        break;
                                    }
                                }

                                // A 1 ms sleep yields between reads while the device is still
                                // sending.
                                System.Threading.Thread.Sleep(1);
                            }
                        }
                    }

                }

            }
            catch (SocketException err)
            {
                // A connection abort gets the same router-table hint as in ConnectDevice; other
                // codes show the exception text.
                switch (err.ErrorCode)
                {
                    case 10053:
                        // WSAECONNABORTED Software caused connection abort. An established connection was aborted by the software in your host machine, possibly due to a data transmission time-out or protocol error.
                        SysLog(LogIcon.Error, "Connection was forcefully closed by the remote device (10053 - WSAECONNABORTED) - this indicates the router table does not accepts us as client");
                        break;
                    default:
                        SysLog(LogIcon.Error, "SocketException occured while communicating with device: " + err.Message);
                        break;
                }
            }
            catch (Exception err)
            {
                SysLog(LogIcon.Error, "Exception occured while communicating with device: " + err.Message);
            }

            // Success depends only on the parsed headers and an exact byte count; iADSErrorCode
            // only selects which failure message is logged.
            bSuccess = ((TCPHeader_Rx != null) && (ADSHeader_Rx != null) && (iTotalRxDataBytes == bRxData.GetLength(0)));

            if (bSuccess)
            {
                SysLog(LogIcon.Info, "We got all data we expected (" + iTotalRxHeaderBytes + "/" + iTotalRxDataBytes + " of " + bRxArray.GetLength(0) + "/" + bRxData.GetLength(0) + " bytes)");
            }
            else
            {
                if (iADSErrorCode != 0)
                    SysLog(LogIcon.Error, "We got an AMS/ADS error code in the response: 0x" + iADSErrorCode.ToString("x4"));
                else
                    SysLog(LogIcon.Error, "We failed to get all data we expected (" + iTotalRxHeaderBytes + "/" + iTotalRxDataBytes + " of " + bRxArray.GetLength(0) + "/" + bRxData.GetLength(0) + " bytes)");
                // A failed exchange closes the socket, so the timer or the calling chain sees no
                // connection afterwards.
                DisconnectDevice();
            }

            return (bSuccess);
        }

        /// <summary>
        /// Formats min(iMaxNumberOfBytes, iDesiredNumberOfBytes) bytes as space-separated hex
        /// pairs. For example, 50 bytes with a limit of 40 give 40 pairs followed by "...(+10 more
        /// bytes)"; zero bytes give an empty string.
        /// </summary>
        private String ShowDataInHex(Byte[] bBuffer, int iStartIndex, int iMaxNumberOfBytes, int iDesiredNumberOfBytes)
        {
            // Format desired number of bytes in byte buffer as hex codes
            String sBuf = "";

            int iDesiredBytes = (iMaxNumberOfBytes > iDesiredNumberOfBytes) ? iDesiredNumberOfBytes : iMaxNumberOfBytes;

            while (iDesiredBytes > 0)
            {
                sBuf += BitConverter.ToString(bBuffer, iStartIndex, 1);
                sBuf += " ";
                iDesiredBytes--;
                iStartIndex++;
            }

            sBuf = sBuf.Trim();
            if (iDesiredNumberOfBytes < iMaxNumberOfBytes)
            {
                sBuf += "...(+" + (iMaxNumberOfBytes - iDesiredNumberOfBytes) + " more bytes)";
            }


            return (sBuf);
        }

        /// <summary>
        /// Four reads are chained, each needing the one before: the symbol version byte, the upload
        /// info with table sizes, the symbol table, then the datatype table. Each buffer is the
        /// read response header plus the expected data. The first failure logs a message and stops
        /// the chain, with the connection already closed by SendPacketAndGetResponse. The timeout
        /// comes from the ini file, with 3000 ms by default.
        /// </summary>
        private void GetAdsSymbolTableAndDataTypes()
        {
            int iADSErrorCode = 0;
            int iTimeout = Helper.IniFile.GetIniFileInt("General", "GetSymbolsTimeout", 3000);

            // Read upload version
            SysLog(LogIcon.Info, "Reading upload info from " + sRemoteAMSAddress + " (AMS port " + usRemoteAMSPort.ToString() + ")");

            cAdsReadRequest AdsReadRequest = new cAdsReadRequest(ADSIGRP_SYM_VERSION, 0, 1);
            // The response header is followed by one data byte, matching the length of 1 passed in
            // the request.
            Byte[] bRxDataVersion = new Byte[cAdsReadResponse.SizeOf + 1];
            if (SendPacketAndGetResponse(CMD_ADS_READ, STATEFLAGS_ADSCOMMAND, AdsReadRequest.GetBytes(), ref bRxDataVersion, ref iADSErrorCode, iTimeout))
            {
                Byte bSymbolVersion = bRxDataVersion[cAdsReadResponse.SizeOf];
                SysLog(LogIcon.Info, "Downloaded Symbol Table version is " + bSymbolVersion);

                // Read upload info structure
                AdsReadRequest = new cAdsReadRequest(ADSIGRP_SYM_UPLOADINFO2, 0, (ulong)cAdsSymbolUploadInfo2.SizeOf);
                Byte[] bRxDataUploadInfo2 = new Byte[cAdsReadResponse.SizeOf + cAdsSymbolUploadInfo2.SizeOf];
                if (SendPacketAndGetResponse(CMD_ADS_READ, STATEFLAGS_ADSCOMMAND, AdsReadRequest.GetBytes(), ref bRxDataUploadInfo2, ref iADSErrorCode, iTimeout))
                {
                    // The upload info is parsed from just after the read response header; its
                    // sizes set the lengths of the next two reads.
                    cAdsSymbolUploadInfo2 AdsSymbolUploadInfo2 = new cAdsSymbolUploadInfo2(bRxDataUploadInfo2, cAdsReadResponse.SizeOf);

                    // Read symbol table
                    SysLog(LogIcon.Info, "Reading " + AdsSymbolUploadInfo2.nSymbols + " symbols (" + AdsSymbolUploadInfo2.nSymSize + " bytes)");

                    // Keeps the int casts and the buffer sizes below from overflowing. For
                    // example, an nSymSize of 0xFFFFFFFF is rejected here instead of producing a
                    // negative array length.
                    if ((AdsSymbolUploadInfo2.nSymSize > (ulong)(int.MaxValue - cAdsReadResponse.SizeOf)) ||
                        (AdsSymbolUploadInfo2.nDatatypeSize > (ulong)(int.MaxValue - cAdsReadResponse.SizeOf)))
                    {
                        SysLog(LogIcon.Error, "Device reported an invalid symbol or datatype table size (" + AdsSymbolUploadInfo2.nSymSize + "/" + AdsSymbolUploadInfo2.nDatatypeSize + " bytes)");
                        return;
                    }

                    AdsReadRequest = new cAdsReadRequest(ADSIGRP_SYM_UPLOAD, 0, AdsSymbolUploadInfo2.nSymSize);
                    Byte[] bRxDataSymbols = new Byte[cAdsReadResponse.SizeOf + (int)AdsSymbolUploadInfo2.nSymSize];
                    if (SendPacketAndGetResponse(CMD_ADS_READ, STATEFLAGS_ADSCOMMAND, AdsReadRequest.GetBytes(), ref bRxDataSymbols, ref iADSErrorCode, iTimeout))
                    {
                        // Read data type table
                        SysLog(LogIcon.Info, "Reading " + AdsSymbolUploadInfo2.nDatatypes + " datatypes (" + AdsSymbolUploadInfo2.nDatatypeSize + " bytes)");

                        AdsReadRequest = new cAdsReadRequest(ADSIGRP_SYM_DT_UPLOAD, 0, AdsSymbolUploadInfo2.nDatatypeSize);
                        Byte[] bRxDataDatatypes = new Byte[cAdsReadResponse.SizeOf + (int)AdsSymbolUploadInfo2.nDatatypeSize];
                        if (SendPacketAndGetResponse(CMD_ADS_READ, STATEFLAGS_ADSCOMMAND, AdsReadRequest.GetBytes(), ref bRxDataDatatypes, ref iADSErrorCode, iTimeout))
                        {

                            SysLog(LogIcon.Info, "We uploaded " + AdsSymbolUploadInfo2.nSymbols + " symbols and " + AdsSymbolUploadInfo2.nDatatypes + " datatypes");

                            // The connection is closed before the modal prompt, so the caller's
                            // later DisconnectDevice only clears the endpoints.
                            DisconnectDevice();

                            // Save binary driver?
                            if (MessageBox.Show("Do you wish to save the symbol table to a binary format file readable by the Citect driver?", "Symbol Table Upload", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                            {
                                // Browse to desired save location & filename
                                saveFileDialog.InitialDirectory = Helper.IniFile.GetIniFileString("General", "InitialDirectory", saveFileDialog.InitialDirectory);
                                // The suggested file name is the remote AMS NetId and port, and
                                // the start folder is the last saved directory from the ini file,
                                // or the dialog's current folder.
                                saveFileDialog.FileName = sRemoteAMSAddress + "_" + usRemoteAMSPort.ToString();
                                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                                {
                                    // The directory is remembered only when the user confirms the
                                    // dialog.
                                    Helper.IniFile.WriteIniFileString("General", "InitialDirectory", Path.GetDirectoryName(saveFileDialog.FileName));

                                    // Write data to binary data file format (see manual)..
                                    try
                                    {

                                        // FileMode.Create replaces any existing file. The layout
                                        // is a little-endian UInt32 format version of 1, the
                                        // symbol version byte, the upload info structure, the
                                        // symbol table, then the datatype table, each copied
                                        // without its read response header.
                                        using (BinaryWriter writer = new BinaryWriter(File.Open(saveFileDialog.FileName, FileMode.Create)))
                                        {
                                            UInt32 ulVersion = 0x0001;
                                            writer.Write(ulVersion);
                                            writer.Write(bRxDataVersion, cAdsReadResponse.SizeOf, 1);
                                            writer.Write(bRxDataUploadInfo2, cAdsReadResponse.SizeOf, cAdsSymbolUploadInfo2.SizeOf);
                                            writer.Write(bRxDataSymbols, cAdsReadResponse.SizeOf, (int)AdsSymbolUploadInfo2.nSymSize);
                                            writer.Write(bRxDataDatatypes, cAdsReadResponse.SizeOf, (int)AdsSymbolUploadInfo2.nDatatypeSize);
                                        }
                                        SysLog(LogIcon.Info, "Saved symbol table to '" + saveFileDialog.FileName + "'");

                                    }
                                    catch (Exception)
                                    {
                                        // Any exception from opening or writing the file ends
                                        // here, with only the file name logged.
                                        SysLog(LogIcon.Error, "Failed to create file '" + saveFileDialog.FileName + "'");
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The "x4" format pads the code to at least four hex digits, so 1798
                            // is logged as 0x0706.
                            if (iADSErrorCode != 0)
                                SysLog(LogIcon.Warning, "Device did respond but we got an error code when reading datatypes, error: 0x" + iADSErrorCode.ToString("x4"));
                            else
                                SysLog(LogIcon.Error, "We did not get any valid response from device");
                        }

                    }
                    else
                    {
                        if (iADSErrorCode != 0)
                            SysLog(LogIcon.Warning, "Device did respond but we got an error code when reading symbols, error: 0x" + iADSErrorCode.ToString("x4"));
                        else
                            SysLog(LogIcon.Error, "We did not get any valid response from device");
                    }

                }
                else
                {
                    if (iADSErrorCode != 0)
                        SysLog(LogIcon.Warning, "Device did respond but we got an error code when reading upload info, error: 0x" + iADSErrorCode.ToString("x4"));
                    else
                        SysLog(LogIcon.Error, "We did not get any valid response from device");
                }

            }
            else
            {
                if (iADSErrorCode != 0)
                    SysLog(LogIcon.Warning, "Device did respond but we got an error code when reading symbol table version, error: 0x" + iADSErrorCode.ToString("x4"));
                else
                    SysLog(LogIcon.Error, "We did not get any valid response from device");
            }


        }

        #endregion


        /// <summary>
        /// Runs once the form is visible, after Load has filled the menus. sLocalAMSAddress is a
        /// public field read as it stands; if it is null, the message shows empty text where the
        /// address would be.
        /// </summary>
        private void ADSConfig_Test_TCP_Shown(object sender, EventArgs e)
        {
            // Display log message
            SysLog(LogIcon.Info, "We will use the local AMS NetId " + sLocalAMSAddress + ", ensure this address is in the target device's router.");

        }
    }
}

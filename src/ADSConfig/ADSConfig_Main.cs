/*
 * Finds devices by sending a UDP search datagram to port 48899 on every local IPv4 subnet, or to
 * one resolved address, and lists each valid reply in the device list. It can also ask the chosen
 * device, over the same port, to add a route back to this machine, and it opens a test dialog for
 * the selected row. Text box values are read from an ini file on load and written back on closing,
 * so each run starts with the previous session's entries. Network work runs on the UI thread: a
 * handler disables the form, sleeps in 50 ms ticks while polling a socket, and moves the status
 * strip progress bar through SetProgressNoAnimation. Selecting a row fills the device address box,
 * and CalcEnabledButtons then sets which of the Find and Test buttons are enabled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using Helper;

namespace ADSConfig
{
    public partial class ADSConfig_Main : Form
    {
        /// <summary>
        /// One tooltip serves every input control, so turning its Active flag off with the Show
        /// tooltips checkbox hides all tips at once.
        /// </summary>
        private ToolTip toolTip = new ToolTip();
        
        public ADSConfig_Main()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs once the designer controls exist, so it can fill them from saved settings and
        /// attach tooltip texts.
        /// </summary>
        private void ADSConfig_Main_Load(object sender, EventArgs e)
        {
            toolTip.IsBalloon = true;
            toolTip.InitialDelay = 1;
            // Setting AutomaticDelay also overwrites InitialDelay, ReshowDelay and AutoPopDelay,
            // so ReshowDelay and AutoPopDelay must be assigned after it or their values would be
            // lost.
            toolTip.AutomaticDelay = 1;
            toolTip.ReshowDelay = 1;
            toolTip.AutoPopDelay = 10000;
            toolTip.ShowAlways = true;

            String sLocalIPAddress;
            try
            {
                List<System.Net.IPAddress> aMyIPAddresses = Helper.IPStuff.GetMyIPAddresses();

                sLocalIPAddress = aMyIPAddresses[0].ToString() + ".1.1";
            }
            catch
            {
                // Indexing an empty list throws, so with no local address the default simply
                // becomes empty and the user has to type the local AMS address.
                sLocalIPAddress = "";
            }

            toolTip.SetToolTip(this.textBox_DeviceAddress, "");
            toolTip.SetToolTip(this.textBox_LocalAMSAddress, "This is the AMS address to the Citect machine (reflects the parameter [ADS]LocalAMSAddress in Citect.ini)");
            toolTip.SetToolTip(this.textBox_RouteName, "The route name as it will appear in the remote TwinCAT device route table, ex 'Citect-Server'");
            toolTip.SetToolTip(this.textBox_IPAddressOrHostName, "This is the Host name or IP address to the Citect I/O server (preferably the IP address)");
            toolTip.SetToolTip(this.textBox_DeviceAddress, "Enter device IP address or host name to be found. This address will be used when adding routes and testing communications.");
            toolTip.SetToolTip(this.textBox_UserName, "User name in the remote device");
            toolTip.SetToolTip(this.textBox_Password, "Password in the remote device");
            toolTip.SetToolTip(this.radioButton_RouteStatic, "Create a static route");
            toolTip.SetToolTip(this.radioButton_RouteTemporary, "Create a temporary route");
            toolTip.SetToolTip(this.button_Broadcast, "Search for TwinCAT devices using UDP broadcast on all IPv4 networks");
            toolTip.SetToolTip(this.button_FindDevice, "Search for a specific TwinCAT device using either its IP address or DNS host name. Even a broadcast address (ex 192.168.123.255) is valid.");
            toolTip.SetToolTip(this.button_AddRoute, "Add a route to a remote devices' router table using UDP");
            toolTip.SetToolTip(this.button_Test, "Test communications using TCP. This validates the router table in the remote device is properly setup to allow communication from this machines' Hostname/IP and its Local AMS Address.");

            // Any nonzero saved value counts as on, and a missing key defaults to 1, so tooltips
            // are shown on a first run.
            this.checkBox_ShowTooltip.Checked = (Helper.IniFile.GetIniFileInt("General", "ShowToolTip", 1) != 0);
            this.toolTip.Active = this.checkBox_ShowTooltip.Checked;

            // load saved user settings
            this.textBox_DeviceAddress.Text = Helper.IniFile.GetIniFileString("General", "DeviceAddress", "");
            // The derived address from the top of this method is only the default; a value saved
            // by a previous session wins.
            this.textBox_LocalAMSAddress.Text = Helper.IniFile.GetIniFileString("General", "LocalAMSAddress", sLocalIPAddress);
            this.textBox_RouteName.Text = Helper.IniFile.GetIniFileString("General", "RouteName", "");
            this.textBox_IPAddressOrHostName.Text = Helper.IniFile.GetIniFileString("General", "IPAddressOrHostName", "");
            this.textBox_UserName.Text = Helper.IniFile.GetIniFileString("General", "UserName", "Administrator");
            // RouteStatic defaults to 1, so a first run selects a static route.
            this.radioButton_RouteStatic.Checked = (Helper.IniFile.GetIniFileInt("General", "RouteStatic", 1) != 0);
        }

        /// <summary>
        /// Writes back the same keys the Load handler reads; the password box is not among them, so
        /// it starts empty on each run.
        /// </summary>
        private void ADSConfig_Main_FormClosing(object sender, FormClosingEventArgs e)
        {
            // save user settings for future startups
            Helper.IniFile.WriteIniFileString("General", "DeviceAddress", this.textBox_DeviceAddress.Text);
            Helper.IniFile.WriteIniFileString("General", "LocalAMSAddress", this.textBox_LocalAMSAddress.Text);
            Helper.IniFile.WriteIniFileString("General", "RouteName", this.textBox_RouteName.Text);
            Helper.IniFile.WriteIniFileString("General", "IPAddressOrHostName", this.textBox_IPAddressOrHostName.Text);
            Helper.IniFile.WriteIniFileString("General", "UserName", this.textBox_UserName.Text);
            Helper.IniFile.WriteIniFileInt("General", "RouteStatic", (this.radioButton_RouteStatic.Checked ? 1 : 0));
            Helper.IniFile.WriteIniFileInt("General", "ShowToolTip", (this.checkBox_ShowTooltip.Checked ? 1 : 0));
        }

        /// <summary>
        /// Only toggles the tooltip's Active flag; the tip texts set at load stay attached to the
        /// controls.
        /// </summary>
        private void checkBox_ShowTooltip_CheckedChanged(object sender, EventArgs e)
        {
            this.toolTip.Active = this.checkBox_ShowTooltip.Checked;
        }

        #region Button_Click
        /// <summary>
        /// Searches every local IPv4 subnet in turn and collects all replies in one list, cleared
        /// once before the loop.
        /// </summary>
        private void button_Broadcast_Click(object sender, EventArgs e)
        {
            // Disabling the whole form blocks further clicks while the search sleeps on the UI
            // thread, and Refresh repaints the cleared list before the blocking work starts.
            this.Enabled = false;
            this.listView_Devices.Items.Clear();
            this.button_Test.Enabled = false;
            this.Refresh();

            // get my IP address
            List<System.Net.IPAddress> aMyIPAddresses = Helper.IPStuff.GetMyIPAddresses();

            // broadcast search on all IPv4 networks on Ethernet interfaces
            String sLocalIPAddress;
            System.Net.IPAddress ipBroadcastAddress;
            
            // Each local address is used both as the base of the local AMS address sent in the
            // request and to compute that subnet's broadcast address.
            foreach (System.Net.IPAddress myIP in aMyIPAddresses)
            {
                sLocalIPAddress = myIP.ToString() + ".1.1";
                ipBroadcastAddress = Helper.IPStuff.GetBroadcastAddress(myIP, Helper.IPStuff.GetSubnetMask(myIP));
                this.toolStripStatusLabel.Text = "Broadcast searching for devices on subnet " + ipBroadcastAddress.ToString().Replace("255", "0");
                this.Refresh();
                Broadcast_Search(sLocalIPAddress, ipBroadcastAddress);
            }

            // Sorts by the first column, the host name, because the view is set to ascending
            // order.
            this.listView_Devices.Sort();
            this.Enabled = true;
        }

        /// <summary>
        /// Same search as the broadcast button, but sent to one address resolved from the device
        /// text box; a broadcast address typed there also works.
        /// </summary>
        private void button_FindDevice_Click(object sender, EventArgs e)
        {
            this.Enabled = false;
            this.listView_Devices.Items.Clear();
            this.button_Test.Enabled = false;
            this.Refresh();

            // broadcast search on the specific IP address 
            String sLocalIPAddress;
            System.Net.IPAddress ipResolvedAddress;
            
            // get my IP address
            List<System.Net.IPAddress> aMyIPAddresses = Helper.IPStuff.GetMyIPAddresses();

            // text box for IP address or DNS name
            try
            {
                // If GetHostAddresses fails, GetHostEntry is tried before the input is rejected.
                // Only the first resolved IPv4 address is used, since the search socket is IPv4.
                ipResolvedAddress = Dns.GetHostAddresses(this.textBox_DeviceAddress.Text).First(ip => ip.AddressFamily == AddressFamily.InterNetwork);
            }
            catch
            {
                try
                {
                    ipResolvedAddress = Dns.GetHostEntry(this.textBox_DeviceAddress.Text).AddressList.First(ip => ip.AddressFamily == AddressFamily.InterNetwork);
                }
                catch
                {
                    MessageBox.Show("Invalid IP address or DNS name!", "DNS lookup error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    this.Enabled = true;
                    return;
                }
            }

            // The status text shows the resolved IPv4 address, which can differ from the host name
            // the user typed.
            toolStripStatusLabel.Text = "Broadcast searching for device " + ipResolvedAddress.ToString();
            this.Refresh();

            // The local AMS address sent in the request is always built from the first local IPv4
            // address, whichever subnet the target is on.
            sLocalIPAddress = aMyIPAddresses[0].ToString() + ".1.1";
            Broadcast_Search(sLocalIPAddress, ipResolvedAddress);
            this.listView_Devices.Sort();
            this.Enabled = true;
        }

        private void textBox_DeviceAddress_TextChanged(object sender, EventArgs e)
        {
            CalcEnabledButtons();
        }

        /// <summary>
        /// Shared by the text box and list handlers so both keep the button states and group title
        /// in step with the current address and selection.
        /// </summary>
        private void CalcEnabledButtons()
        {
            // Find only needs some text; whether it resolves is checked when the button is
            // clicked.
            this.button_FindDevice.Enabled = (this.textBox_DeviceAddress.Text.Length > 0);
            // Test also needs a selected row, because the test dialog takes its remote addresses
            // from that row.
            this.button_Test.Enabled = ((this.textBox_DeviceAddress.Text.Length > 0) && (this.listView_Devices.SelectedItems.Count > 0));
            // set some information about the device on the route group box
            this.groupBox_AddRoute.Text = "&Add route in remote device " + this.textBox_DeviceAddress.Text;
        }

        /// <summary>
        /// Runs on both select and deselect; only a non-empty selection changes the address box.
        /// </summary>
        private void listView_Devices_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.listView_Devices.SelectedItems.Count > 0)
            { 
                // Column 1 holds the reply's source IP as added by Broadcast_Search.
                this.textBox_DeviceAddress.Text = this.listView_Devices.SelectedItems[0].SubItems[1].Text;
            }
            // Called directly because TextChanged does not fire when the text is unchanged or when
            // the selection was cleared, yet the Test button state still depends on the selection.
            CalcEnabledButtons();
        }

        /// <summary>
        /// Resolves the device address the same way as the Find button, then sends the route
        /// request built from the route group's fields.
        /// </summary>
        private void button_AddRoute_Click(object sender, EventArgs e)
        {
            this.Enabled = false;

            // text box for IP address or DNS name
            System.Net.IPAddress ipDestinationAddress;
            try
            {
                // Only an IPv4 address is accepted, since the request goes out on an IPv4 UDP
                // socket.
                ipDestinationAddress = Dns.GetHostAddresses(this.textBox_DeviceAddress.Text).First(ip => ip.AddressFamily == AddressFamily.InterNetwork);
            }
            catch
            {
                try
                {
                    ipDestinationAddress = Dns.GetHostEntry(this.textBox_DeviceAddress.Text).AddressList.First(ip => ip.AddressFamily == AddressFamily.InterNetwork);
                }
                catch
                {
                    MessageBox.Show("Invalid IP address or DNS name!", "DNS lookup error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    this.Enabled = true;
                    return;
                }
            }

            toolStripStatusLabel.Text = "Adding route to device " + ipDestinationAddress.ToString();
            this.Refresh();

            // The route asks the remote device to reach this machine by the typed host name or IP
            // and the local AMS address; the route type is taken from the Temporary button only.
            CreateAndAddADSRoute(this.textBox_LocalAMSAddress.Text, ipDestinationAddress, this.textBox_IPAddressOrHostName.Text, this.textBox_RouteName.Text, this.textBox_UserName.Text, this.textBox_Password.Text, this.radioButton_RouteTemporary.Checked);
            this.Enabled = true;
        }
        #endregion

        #region Broadcast_Search
        /// <summary>
        /// Sends one search datagram to the given address on UDP port 48899 and, until the
        /// SearchTimeout ini value (default 500 ms) runs out, adds one list row per valid reply;
        /// for a broadcast address several devices can answer.
        /// </summary>
        private void Broadcast_Search(String sLocalAMSAddress, System.Net.IPAddress ipSearchAddress)
        {
            // reference used if/when adding route to device: https://support.beckhoff.com/KnowledgeBase/default.aspx?view=entry&kbID=651&refNode=978

            String sLocalAMSAddress_Raw = "";
            int iTimeout;
            int iTimeoutMax;
            byte[] aReceiveBuffer = new byte[2048];
            byte[] aSendBuffer;
            
            // open a UDP socket for sending the PING_REQ and receiving the PING_RES 
            Socket socketUDP_SendReceive = new Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);

            // IPEndPoint reference for the remote endpoint
            System.Net.IPEndPoint RemoteIPEndPoint = new System.Net.IPEndPoint(ipSearchAddress, 48899);
            // Port 0 lets the system choose a free local port, and replies come back to that port
            // on the same socket.
            System.Net.IPEndPoint SendingEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);
            // bind it to our port
            System.Net.EndPoint TargetEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);

            // Binding before sending fixes the local port so replies to it can be read by
            // ReceiveFrom.
            socketUDP_SendReceive.Bind(SendingEndPoint);

            // address sanity check, and convert IP dot address into hex format
            foreach (string sTemp in sLocalAMSAddress.Split('.'))
            {
                // Each dotted part becomes two hex digits, e.g. 192.168.1.10.1.1 gives
                // c0a8010a0101; a part that does not parse becomes 00.
                int dTemp;
                Int32.TryParse(sTemp, out dTemp);
                sLocalAMSAddress_Raw += String.Format("{0:x2}", dTemp);
            }
            // create PING_REQ packet
            // 03 66 14 71   Magic value
            // 00 00 00 00   
            // 01 00 00 00   Command ID: PING_REQ
            // xx xx xx xx xx xx AMS Address prefix
            // 10 27         AMS port 10000
            // 00 00 00 00   Padding
            aSendBuffer = Helper.HexEncoding.GetBytes("036614710000000001000000" + sLocalAMSAddress_Raw + "102700000000");

            // Send and receive errors are caught below so the socket is still closed and the form
            // re-enabled by the caller.
            try
            {
                // transmit PING_REQ
                socketUDP_SendReceive.SendTo(aSendBuffer, RemoteIPEndPoint);

                // wait and receive PING_RESP packets until we receive no more OR until 500 ms timeout expires
                for (iTimeout = 0, iTimeoutMax = Helper.IniFile.GetIniFileInt("General", "SearchTimeout", 500); iTimeout < iTimeoutMax; /* NOP - increment done later*/)
                {
                    // Blocking sleep keeps the loop simple; Update below repaints the progress bar
                    // between ticks.
                    System.Threading.Thread.Sleep(50);
                    iTimeout = iTimeout + 50;
                    // With the default progress range 0 to 100 and a 500 ms timeout, tick 250
                    // gives 250*100/500 = 50.
                    SetProgressNoAnimation(this.toolStripProgressBar, (iTimeout * (this.toolStripProgressBar.Maximum - this.toolStripProgressBar.Minimum)) / iTimeoutMax);
                    this.Update();

                    // Poll with zero wait does not block, so each tick reads every datagram
                    // already queued before sleeping again.
                    while (socketUDP_SendReceive.Poll(0, SelectMode.SelectRead) == true)
                    {
                        int dLength = socketUDP_SendReceive.ReceiveFrom(aReceiveBuffer, ref TargetEndPoint);
                        if (dLength <= 0)
                        {
                            break;
                        }

                        // Shorter datagrams are skipped, which also guarantees that the fixed
                        // offsets read below lie inside the received data.
                        if (dLength > 100)
                        {
                            // BitConverter reads host byte order, so on a little-endian machine
                            // the bytes 03 66 14 71 sent in the request read back as 0x71146603.
                            UInt32 ulMagicValue = BitConverter.ToUInt32(aReceiveBuffer, 0);
                            UInt32 ulCommand = BitConverter.ToUInt32(aReceiveBuffer, 8);

                            // The expected reply command is the request's command value 1 with its
                            // top bit set.
                            if ((ulMagicValue == 0x71146603) && (ulCommand == 0x80000001))
                            {
                                // parse result and add to list
                                String sAMS_Net_ID = Convert.ToString(aReceiveBuffer[12]) + "." + Convert.ToString(aReceiveBuffer[13]) + "." + Convert.ToString(aReceiveBuffer[14]) + "." + Convert.ToString(aReceiveBuffer[15]) + "." + Convert.ToString(aReceiveBuffer[16]) + "." + Convert.ToString(aReceiveBuffer[17]);
                                // The name is read from a fixed 50-byte field starting at offset
                                // 28.
                                String sName = System.Text.Encoding.ASCII.GetString(aReceiveBuffer, 28, 50);
                                // Cuts the name at the first NUL so trailing padding is not shown
                                // in the list.
                                if (sName.IndexOf((char)0) > 0)
                                { 
                                    sName = sName.Substring(0, sName.IndexOf((char)0));
                                }
                                // The version is built from the last four bytes of the reply: two
                                // single bytes, then a two-byte value in host byte order, e.g.
                                // bytes 2, 11, 0x48, 0x08 give 2.11.2120.
                                String sVersion = Convert.ToString(aReceiveBuffer[dLength - 4]) + "." + Convert.ToString(aReceiveBuffer[dLength - 3]) + "." + BitConverter.ToUInt16(aReceiveBuffer, dLength - 2).ToString();
                                String sTargetAddress = TargetEndPoint.ToString();
                                // The sender endpoint prints as address:port, so the port is cut
                                // off to leave only the IP.
                                if (sTargetAddress.IndexOf(':') > 0)
                                { 
                                    sTargetAddress = sTargetAddress.Substring(0, sTargetAddress.IndexOf(':'));
                                }

                                // add a item in the ListBox
                                ListViewItem lvi = this.listView_Devices.Items.Add(sName);
                                // Column order matters: other handlers read index 1 as the IP
                                // address and index 2 as the AMS id.
                                lvi.SubItems.Add(sTargetAddress);
                                lvi.SubItems.Add(sAMS_Net_ID);
                                lvi.SubItems.Add(sVersion);

                                // if the probed address is NOT a broadcast, make iTimeout point to the second to last tick which would allow the next response to be received
                                if ((!ipSearchAddress.ToString().Contains("255")) && (iTimeout < (iTimeoutMax - 100)))
                                { 
                                    // Ends the wait early after a reply to a single address: with
                                    // 500 ms and a reply at 100 ms, the count jumps to 400, so
                                    // only two more ticks run, at 450 and 500.
                                    iTimeout = (iTimeoutMax - 100);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any socket error is reported here, and whatever replies arrived before it stay
                // in the list.
                MessageBox.Show(string.Format("Exception occured: {0}", ex.Message), "UDP error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            // The socket is closed after both a normal finish and a caught exception.
            socketUDP_SendReceive.Close();

            toolStripStatusLabel.Text = "";
        }
        #endregion

        #region CreateAndAddADSRoute
        /// <summary>
        /// Validates the inputs, sends one route request to UDP port 48899 and waits up to the
        /// AddRouteTimeout ini value (default 500 ms) for a 32-byte reply; it shows a message for
        /// every outcome and returns true only when the reply's error code is 0.
        /// </summary>
        private Boolean CreateAndAddADSRoute(String sLocalAMSAddress, System.Net.IPAddress ipAddress, String sHostNameOrIPAddress, String sRouteName, String sUserName, String sPassword, Boolean bTemporaryRoute)
        {
            Boolean bRetVal = false;                                                    // failed

            String sLocalAMSAddress_Raw = "";
            int iTimeout;
            int iTimeoutMax;
            int dIdx;
            // 65535 means no matching reply arrived, and the switch below reports it as a device
            // that did not answer.
            UInt16 wError = 65535;
            byte[] aReceiveBuffer = new byte[2048];
            byte[] aSendBuffer = new byte[2048];

            // address sanity check, and convert IP dot address into hex format
            foreach (string sTemp in sLocalAMSAddress.Split('.'))
            {
                int dTemp;
                Int32.TryParse(sTemp, out dTemp);
                sLocalAMSAddress_Raw += String.Format("{0:x2}", dTemp);
            }

            // Six parts of at most 255 each give exactly 12 hex digits; fewer parts or a part
            // above 255 changes the length and stops here.
            if (sLocalAMSAddress_Raw.Length != 12)
            {
                MessageBox.Show("LocalAMSAddress is invalid!", "Add ADS route", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // Each failed check returns before any socket is opened.
            if (sRouteName == "")
            {
                MessageBox.Show("Route name is invalid!", "Add ADS route", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            if (sUserName == "")
            {
                MessageBox.Show("User name is invalid!", "Add ADS route", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            if (sHostNameOrIPAddress == "")
            {
                MessageBox.Show("IP address to Citect server is invalid!", "Add ADS route", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // reference used: https://support.beckhoff.com/KnowledgeBase/default.aspx?view=entry&kbID=651&refNode=978
            
            // open a UDP socket for sending the ADD_SERVER_ROUTE and receiving the response 
            Socket socketUDP_SendReceive = new Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);

            // IPEndPoint reference for the remote endpoint
            System.Net.IPEndPoint RemoteIPEndPoint = new System.Net.IPEndPoint(ipAddress, 48899);
            System.Net.IPEndPoint SendingEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);
            // bind it to our port
            System.Net.EndPoint TargetEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);

            // Binding before sending fixes the local port that the reply is sent back to.
            socketUDP_SendReceive.Bind(SendingEndPoint);

            // create ADD_SERVER_ROUTE packet
            // 03 66 14 71   Magic value
            // 00 00 00 00
            // 06 00 00 00   Command ID: ADD_SERVER_ROUTE
            // xx xx xx xx xx xx AMS Address prefix
            // 10 27         AMS port 10000
            Helper.HexEncoding.GetBytes("036614710000000006000000" + sLocalAMSAddress_Raw + "1027").CopyTo(aSendBuffer, 0);

            // The fixed header written above is 12 bytes plus a 6-byte AMS address and a 2-byte
            // port, so the fields start at offset 20.
            dIdx = 20;
            // 0x05 is written for a static route and 0x06 for a temporary one, followed by three
            // zero bytes.
            aSendBuffer[dIdx++] = (!bTemporaryRoute) ? (byte)0x05 : (byte)0x06;     // static or temporary
            aSendBuffer[dIdx++] = 0x00;
            aSendBuffer[dIdx++] = 0x00;
            aSendBuffer[dIdx++] = 0x00;

            // Each field is a two-byte tag followed by a length-prefixed, NUL-terminated string
            // written by InsertStringInAMSPacket, which advances dIdx past it.
            aSendBuffer[dIdx++] = 0x0C;                                             // route name
            aSendBuffer[dIdx++] = 0x00;
            InsertStringInAMSPacket(ref aSendBuffer, ref dIdx, sRouteName);      

            // This field carries a fixed length of 6 and the raw address bytes rather than a
            // string, so dIdx is moved by hand.
            aSendBuffer[dIdx++] = 0x07;                                             // AMS Net ID
            aSendBuffer[dIdx++] = 0x00;
            aSendBuffer[dIdx++] = 0x06;
            aSendBuffer[dIdx++] = 0x00;
            Helper.HexEncoding.GetBytes(sLocalAMSAddress_Raw).CopyTo(aSendBuffer, dIdx);
            dIdx = dIdx + 6;
            
            aSendBuffer[dIdx++] = 0x0D;                                             // username
            aSendBuffer[dIdx++] = 0x00;
            InsertStringInAMSPacket(ref aSendBuffer, ref dIdx, sUserName);

            aSendBuffer[dIdx++] = 0x02;                                             // password
            aSendBuffer[dIdx++] = 0x00;
            // An empty password still writes a length of 1 and a single NUL byte.
            InsertStringInAMSPacket(ref aSendBuffer, ref dIdx, sPassword);

            aSendBuffer[dIdx++] = 0x05;                                             // IP
            aSendBuffer[dIdx++] = 0x00;
            InsertStringInAMSPacket(ref aSendBuffer, ref dIdx, sHostNameOrIPAddress);

            try
            {
                // transmit ADD_SERVER_ROUTE
                socketUDP_SendReceive.SendTo(aSendBuffer, dIdx, System.Net.Sockets.SocketFlags.None, RemoteIPEndPoint);

                // wait and receive the response until it arrives OR until the timeout expires
                for (iTimeout = 0, iTimeoutMax = Helper.IniFile.GetIniFileInt("General", "AddRouteTimeout", 500); iTimeout < iTimeoutMax; /* NOP - increment done later*/)
                {
                    // Same 50 ms tick and progress update as the search loop.
                    System.Threading.Thread.Sleep(50);
                    iTimeout = iTimeout + 50;
                    SetProgressNoAnimation(this.toolStripProgressBar, (iTimeout*(this.toolStripProgressBar.Maximum - this.toolStripProgressBar.Minimum))/ iTimeoutMax);
                    this.Update();

                    while (socketUDP_SendReceive.Poll(0, SelectMode.SelectRead) == true)
                    {
                        int dLength = socketUDP_SendReceive.ReceiveFrom(aReceiveBuffer, ref TargetEndPoint);
                        if (dLength <= 0)
                        {
                            break;
                        }

                        // Only a reply of exactly 32 bytes is examined, so the error code at
                        // offset 28 is within the data.
                        if (dLength == 32)
                        {
                            UInt32 ulMagicValue = BitConverter.ToUInt32(aReceiveBuffer, 0);
                            UInt32 ulCommand = BitConverter.ToUInt32(aReceiveBuffer, 8);

                            if ((ulMagicValue == 0x71146603) && (ulCommand == 0x80000006))
                            {
                                // parse result 
                                SetProgressNoAnimation(this.toolStripProgressBar, this.toolStripProgressBar.Maximum);
                                // The two-byte error code is read in host byte order.
                                wError = BitConverter.ToUInt16(aReceiveBuffer, 28);
                                // Setting the count to the maximum ends the outer loop, and the
                                // break leaves the inner one, so the first matching reply decides
                                // the result.
                                iTimeout = iTimeoutMax;
                                break;
                            }
                        }                        
                    }
                }

                // A reply with code 0 counts as success; 1796 and 65535 get their own messages and
                // any other code is shown in hex.
                switch (wError)
                {
                    case 0:
                        MessageBox.Show("Route was added to the remote device.", "Add ADS route", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        bRetVal = true;
                        break;
                    default:
                        MessageBox.Show(string.Format("Route could not be added! Error code: 0x{0:x4}", wError), "Add ADS route", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        break;
                    case 1796:
                        MessageBox.Show("Reading/writing was not permitted! Wrong Username/password?", "Add ADS route", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        break;
                    case 65535:
                        MessageBox.Show("The remote device did not answer!", "Add ADS route", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Exception occured: {0}", ex.Message), "Add ADS route", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            socketUDP_SendReceive.Close();

            toolStripStatusLabel.Text = "";

            return bRetVal;
        }

        /// <summary>
        /// Writes a two-byte length in host byte order, then the ASCII text and a NUL, advancing
        /// the index past all of it; e.g. "Route1" writes 07 00, six letters and 00, moving the
        /// index by 9.
        /// </summary>
        private void InsertStringInAMSPacket(ref byte[] bBuffer, ref int bBufferLength, String sText)
        {
            int iStringLength = sText.Length;

            // The length counts the terminating NUL, hence the +1.
            Buffer.BlockCopy(BitConverter.GetBytes((UInt16)(iStringLength + 1)), 0, bBuffer, bBufferLength, 2);
            bBufferLength += 2;

            // The character count is used as the byte count; ASCII encoding gives one byte per
            // character, so the two match.
            Buffer.BlockCopy(System.Text.Encoding.ASCII.GetBytes(sText), 0, bBuffer, bBufferLength, iStringLength);
            bBufferLength += iStringLength;
            bBuffer[bBufferLength++] = 0x00;
        }
        #endregion

        #region Tests
        /// <summary>
        /// Opens a modal test dialog for the selected device, passing it the local AMS address and
        /// the row's IP and AMS id.
        /// </summary>
        private void button_Test_Click(object sender, EventArgs e)
        {
            if (this.listView_Devices.SelectedItems.Count < 1)
            {
                return;
            }

            // local AMS address
            String sLocalAMSAddress = this.textBox_LocalAMSAddress.Text;
            // Only the number of dot-separated parts is checked, not whether each part is a
            // number.
            if (sLocalAMSAddress.Split('.').GetLength(0) < 6)
            {
                MessageBox.Show("LocalAMSAddress is invalid!", "Test communications", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            
            // remote 
            String sRemoteAMSAddress = this.listView_Devices.SelectedItems[0].SubItems[2].Text;
            if (sRemoteAMSAddress.Split('.').GetLength(0) < 6)
            {
                MessageBox.Show("RemoteAMSAddress is invalid!", "Test communications", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // CreateControl is called before the public fields are set and before the dialog is
            // shown.
            ADSConfig_Test ADSTest = new ADSConfig_Test();
            ADSTest.CreateControl();
            ADSTest.sLocalAMSAddress = this.textBox_LocalAMSAddress.Text;
            ADSTest.sRemoteIPAddress = this.listView_Devices.SelectedItems[0].SubItems[1].Text;
            ADSTest.sRemoteAMSAddress = this.listView_Devices.SelectedItems[0].SubItems[2].Text;
            ADSTest.Text = "Device " + this.listView_Devices.SelectedItems[0].SubItems[0].Text + " (IP " + ADSTest.sRemoteIPAddress + " / AMS id " + ADSTest.sRemoteAMSAddress + ")";
            ADSTest.ShowDialog(this);
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
            ADSTest.Dispose();
        }
        #endregion
        
        /// <summary>
        /// Moves the bar straight to a value instead of letting it animate towards it, by first
        /// setting a larger value and then stepping back.
        /// </summary>
        private void SetProgressNoAnimation(ToolStripProgressBar pb, int value)
        {
            // See: https://code.google.com/p/rbt/source/browse/trunk/NPack/MiscUtil/Windows+Forms/ProgressBarEx.cs?r=132
            if (value >= pb.Maximum)
            {
                // At the maximum there is no larger value to set, so the maximum is raised by one,
                // set, and then restored.
                pb.Maximum = value + 1; // Temporarily increase the Max value
                pb.Value = value + 1;   // Give it a value more than current to avoid animations
                pb.Maximum = value;     // Set it back to what we want
            }
            else
            {
                // Going from a higher value down to the target is drawn without the fill
                // animation.
                pb.Value = value + 1;   // Set it to what we're about to set the value to
            }

            // Whichever branch ran, the bar ends on the requested value.
            pb.Value = value;
        }
    }
}

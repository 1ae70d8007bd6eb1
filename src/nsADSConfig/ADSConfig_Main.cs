using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Timers;
using System.Threading;
using Helper;

namespace nsADSConfig
{
    public partial class ADSConfig_Main : Form
    {
        /// <summary>
        /// Balloon tips appear almost at once and stay up 10 seconds. Showing them can be switched
        /// off by checkBox_ShowTooltip; that setting is persisted as ShowToolTip.
        /// </summary>
        ToolTip toolTip = new ToolTip();
        private ADSConfig_Symbol SymbolForm = new ADSConfig_Symbol();

        public ADSConfig_Main()
        {
            InitializeComponent();
        }

        //--------------

        private void ADSConfig_Main_Load(object sender, EventArgs e)
        {
            // setup and create tooltips

            toolTip.IsBalloon = true;
            toolTip.InitialDelay = 1;
            toolTip.AutomaticDelay = 1;
            toolTip.ReshowDelay = 1;
            toolTip.AutoPopDelay = 10000;
            toolTip.ShowAlways = true;

            // find IP address

            string LocalIPAddressString;
            try
            {
                List<IPAddress> lIPs = IPStuff.GetMyIPAddresses();
                LocalIPAddressString = lIPs[0].ToString() + ".1.1";
            }
            catch
            {
                LocalIPAddressString = "";
            }

            toolTip.SetToolTip(textBox_DeviceAddress, "");
            toolTip.SetToolTip(textBox_LocalAMSAddress, "This is the AMS address to the Citect machine (reflects the parameter [ADS]LocalAMSAddress in Citect.ini)");
            toolTip.SetToolTip(textBox_RouteName, "The route name as it will appear in the remote TwinCAT device route table, ex 'Citect-Server'");
            toolTip.SetToolTip(textBox_IPAddressOrHostName, "This is the Host name or IP address to the Citect I/O server (preferably the IP address)");
            toolTip.SetToolTip(textBox_DeviceAddress, "Enter device IP address or host name to be found. This address will be used when adding routes and testing communications.");
            toolTip.SetToolTip(textBox_UserName, "User name in the remote device");
            toolTip.SetToolTip(textBox_Password, "Password in the remote device");
            toolTip.SetToolTip(radioButton_RouteStatic, "Create a static route");
            toolTip.SetToolTip(radioButton_RouteTemporary, "Create a temporary route");
            toolTip.SetToolTip(button_Broadcast, "Search for TwinCAT devices using UDP broadcast on all IPv4 networks");
            toolTip.SetToolTip(button_FindDevice, "Search for a specific TwinCAT device using either its IP address or DNS host name. Even a broadcast address (ex 192.168.123.255) is valid.");
            toolTip.SetToolTip(button_AddRoute, "Add a route to a remote devices' router table using UDP");
            toolTip.SetToolTip(button_Test_TCP, "Test communications using TCP. This validates the router table in the remote device is properly setup to allow communication from this machines' Hostname/IP and its Local AMS Address.");

            // read ini file
            checkBox_ShowTooltip.Checked = IniFile.GetIniFileInt("General", "ShowToolTip", 1) != 0 ? true : false;
            toolTip.Active = checkBox_ShowTooltip.Checked;

            textBox_DeviceAddress.Text = IniFile.GetIniFileString("General", "DeviceAddress", "");
            textBox_LocalAMSAddress.Text = IniFile.GetIniFileString("General", "LocalAMSAddress", LocalIPAddressString);
            textBox_RouteName.Text = IniFile.GetIniFileString("General", "RouteName", "");
            textBox_IPAddressOrHostName.Text = IniFile.GetIniFileString("General", "IPAddressOrHostName", "");
            textBox_UserName.Text = IniFile.GetIniFileString("General", "UserName", "Administrator");
            // Only RouteStatic is stored; the temporary button, which CreateAndAddADSRoute reads,
            // takes the other state.
            radioButton_RouteStatic.Checked = IniFile.GetIniFileInt("General", "RouteStatic", 1) != 0 ? true : false;
            radioButton_RouteTemporary.Checked = !radioButton_RouteStatic.Checked;
        }

        /// <summary>
        /// Every setting is written on close, so a value cleared in the UI is saved as empty and
        /// overrides the built-in default next time. The password is never written.
        /// </summary>
        private void ADSConfig_Main_FormClosing(object sender, FormClosingEventArgs e)
        {
            // write ini file
            IniFile.WriteIniFileString("General", "DeviceAddress", textBox_DeviceAddress.Text);
            IniFile.WriteIniFileString("General", "LocalAMSAddress", textBox_LocalAMSAddress.Text);
            IniFile.WriteIniFileString("General", "RouteName", textBox_RouteName.Text);
            IniFile.WriteIniFileString("General", "IPAddressOrHostName", textBox_IPAddressOrHostName.Text);
            IniFile.WriteIniFileString("General", "UserName", textBox_UserName.Text);
            IniFile.WriteIniFileInt("General", "RouteStatic", radioButton_RouteStatic.Checked ? 1 : 0);
            IniFile.WriteIniFileInt("General", "ShowToolTip", (checkBox_ShowTooltip.Checked ? 1 : 0));
        }

        private void checkBox_ShowTooltip_CheckedChanged(object sender, EventArgs e)
        {
            toolTip.Active = checkBox_ShowTooltip.Checked;
        }

        /// <summary>
        /// The whole form is disabled while searching because the search blocks the UI thread. It
        /// must be re-enabled at the end or the window stays dead. The test buttons are disabled
        /// because the list they depend on is cleared.
        /// </summary>
        private void button_Broadcast_Click(object sender, EventArgs e)
        {
            this.Enabled = false;
            listView_Devices.Items.Clear();
            button_Test_TCP.Enabled = false;
            button_Test_DLL.Enabled = false;
            this.Refresh();

            List<IPAddress> lIPs = Helper.IPStuff.GetMyIPAddresses();

            foreach (System.Net.IPAddress ip in lIPs)
            {
                // The AMS id placed in each request is derived from that adapter's own IPv4
                // address, so replies on each subnet see a sender on their own network.
                string LocalIPAddressString = ip.ToString() + ".1.1";
                IPAddress subnetMask = IPStuff.GetSubnetMask(ip);
                IPAddress searchIPAddress = IPStuff.GetBroadcastAddress(ip, subnetMask);
                toolStripStatusLabel.Text = "Broadcast searching for devices on subnet " + searchIPAddress.ToString().Replace("255", "0");
                this.Refresh();
                Broadcast_Search(LocalIPAddressString, searchIPAddress);
            }

            // The list is sorted once after all adapters are searched, because items are appended
            // as replies arrive.
            listView_Devices.Sort();

            this.Enabled = true;
        }

        /// <summary>
        /// The entered text may be an IP address, a host name or a broadcast address. The request
        /// always carries the AMS id of the first local adapter.
        /// </summary>
        private void button_FindDevice_Click(object sender, EventArgs e)
        {
            this.Enabled = false;
            listView_Devices.Items.Clear();
            button_Test_TCP.Enabled = false;
            button_Test_DLL.Enabled = false;
            this.Refresh();

            List<IPAddress> lIPs = Helper.IPStuff.GetMyIPAddresses();

            IPAddress IPAddr;
            // GetHostAddresses is tried first and GetHostEntry is the fallback. Only when both
            // throw, or return no IPv4 address, is the lookup reported as failed. The first
            // returned IPv4 address is used, since the search socket is IPv4.
            try
            {
                IPAddr = Dns.GetHostAddresses(textBox_DeviceAddress.Text).First(ip => ip.AddressFamily == AddressFamily.InterNetwork);
            }
            catch
            {
                try
                {
                    IPAddr = Dns.GetHostEntry(textBox_DeviceAddress.Text).AddressList.First(ip => ip.AddressFamily == AddressFamily.InterNetwork);
                }
                catch
                {
                    MessageBox.Show("Invalid IP address or DNS name!", "DNS lookup error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    this.Enabled = true;
                    return;
                }
            }
            toolStripStatusLabel.Text = "Broadcast searching for device " + IPAddr.ToString();
            this.Refresh();

            string LocalIPAddressString = lIPs[0].ToString() + ".1.1";

            Broadcast_Search(LocalIPAddressString, IPAddr);

            listView_Devices.Sort();

            this.Enabled = true;
        }

        private void textBox_DeviceAddress_TextChanged(object sender, EventArgs e)
        {
            CalcEnabledButtons();
        }

        /// <summary>
        /// Test TCP needs a device address, a selected list row, and a local AMS id of exactly six
        /// dot-separated integers in 0..255, e.g. "10.0.0.5.1.1". Test DLL skips the AMS id check.
        /// </summary>
        private void CalcEnabledButtons()
        {
            // calc search button
            button_FindDevice.Enabled = textBox_DeviceAddress.Text.Length > 0;

            // calc test button
            bool bLocalAMSAddressValid = true;
            string[] s = textBox_LocalAMSAddress.Text.Split('.');
            int num = 0;
            if (s.GetLength(0) == 6)
            {
                foreach (string s2 in s)
                {
                    num = 0;
                    // An out-of-range part clears the flag but keeps scanning. A non-numeric part
                    // stops at once, and either way the result is false.
                    if(int.TryParse(s2, out num))
                    {
                        if (num < 0 || num > 255)
                            bLocalAMSAddressValid = false;
                    }
                    else
                    {
                        bLocalAMSAddressValid = false;
                        break;
                    }
                }
            }
            else
            {
                bLocalAMSAddressValid = false;
            }

            button_Test_TCP.Enabled = textBox_DeviceAddress.Text.Length > 0 && listView_Devices.SelectedItems.Count > 0 ? bLocalAMSAddressValid : false;
            button_Test_DLL.Enabled = textBox_DeviceAddress.Text.Length > 0 && listView_Devices.SelectedItems.Count > 0;

            groupBox_AddRoute.Text = "&Add route in remote device " + textBox_DeviceAddress.Text;
        }

        private void listView_Devices_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Selecting a row copies its address column (sub item 1) into the device field, which
            // in turn re-runs CalcEnabledButtons through TextChanged.
            if (listView_Devices.SelectedItems.Count > 0)
            {
                textBox_DeviceAddress.Text = listView_Devices.SelectedItems[0].SubItems[1].Text;
            }
            CalcEnabledButtons();
        }
        private void button_AddRoute_Click(object sender, EventArgs e)
        {
            this.Enabled = false;

            IPAddress IPAddr;
            try
            {
                IPAddr = Dns.GetHostAddresses(textBox_DeviceAddress.Text).First(ip => ip.AddressFamily == AddressFamily.InterNetwork);
            }
            catch
            {
                try
                {
                    IPAddr = Dns.GetHostEntry(textBox_DeviceAddress.Text).AddressList.First(ip => ip.AddressFamily == AddressFamily.InterNetwork);
                }
                catch
                {
                    MessageBox.Show("Invalid IP address or DNS name!", "DNS lookup error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    this.Enabled = true;
                    return;
                }
            }
            toolStripStatusLabel.Text = "Adding route to device " + IPAddr.ToString();
            this.Refresh();

            CreateAndAddADSRoute(textBox_LocalAMSAddress.Text,
                                IPAddr,
                                textBox_IPAddressOrHostName.Text,
                                textBox_RouteName.Text,
                                textBox_UserName.Text,
                                textBox_Password.Text,
                                radioButton_RouteTemporary.Checked);

            this.Enabled = true;
        }

        /// <summary>
        /// Sends one UDP request to port 48899 and collects replies until SearchTimeout ms (default
        /// 500) pass, polling every 50 ms. Each valid reply adds a row of host name, IP, AMS id and
        /// version. Errors are shown and the socket is still closed.
        /// </summary>
        private void Broadcast_Search(string sLocalAMSAddress, IPAddress ipSearchAddress)
        {
            string LocalAMSAddressHex = "";
            int counter;
            int searchtimeout = IniFile.GetIniFileInt("General", "SearchTimeout", 500);
            byte[] receiveBuffer = new byte[2048];
            byte[] SendSearchRequestBytes;

            // create and bind socket
            Socket receiveSocket = new Socket(AddressFamily.InterNetwork,
                                                SocketType.Dgram,
                                                ProtocolType.Udp);
            IPEndPoint serverEndPoint = new IPEndPoint(ipSearchAddress, 48899);
            IPEndPoint receiverEndPoint = new IPEndPoint(IPAddress.Any, 0);
            EndPoint senderEndPoint = new IPEndPoint(IPAddress.Any, 0);
            // bind always available
            receiveSocket.Bind(receiverEndPoint);
            receiveSocket.EnableBroadcast = true;

            // compenents in search request AMS id
            int inttemp;

            // generate sLocal AMS id in searchbuffer
            LocalAMSAddressHex = "";
            // Each part of the AMS id becomes two hex digits, e.g. "192.168.0.10.1.1" gives
            // "c0a8000a0101". A non-numeric part becomes "00". A value above 255 gives three
            // digits and shifts the packet.
            foreach (string s in (sLocalAMSAddress).Split('.'))
            {
                Int32.TryParse(s, out inttemp);
                LocalAMSAddressHex += string.Format("{0:x2}", inttemp);
            }

            // send packet
            SendSearchRequestBytes = HexEncoding.GetBytes("036614710000000001000000" + LocalAMSAddressHex + "102700000000");
            try
            {
                receiveSocket.SendTo(SendSearchRequestBytes, serverEndPoint);

                counter = 0;
                while (counter < searchtimeout)
                {
                    // zzzzzzzzzzzzzzzzz
                    Thread.Sleep(50);
                    counter += 50;
                    // Progress is scaled to the bar range, e.g. 250 ms of 500 on a 0..100 bar
                    // gives 50.
                    SetProgressNoAnimation(this.toolStripProgressBar, (counter * (this.toolStripProgressBar.Maximum - this.toolStripProgressBar.Minimum) / searchtimeout));
                    this.Update();

                    // Poll with zero wait drains every datagram already queued before sleeping
                    // again, so several devices answering at once are all read.
                    while (receiveSocket.Poll(0, SelectMode.SelectRead) == true)
                    {
                        int count = receiveSocket.ReceiveFrom(receiveBuffer, ref senderEndPoint);
                        if (count <= 0) break;

                        // length of header?
                        if (count > 100)
                        {
                            // check result (AMSnetIDSource = AMS_TCPIP, AMSTCPReq = 3)
                            UInt32 Identif = BitConverter.ToUInt32(receiveBuffer, 0);
                            UInt32 CmdID = BitConverter.ToUInt32(receiveBuffer, 8);

                            if ((Identif == 0x71146603) && (CmdID == 0x80000001))
                            {
                                // get AMS number
                                string RouterAdd;
                                // Bytes 12..17 hold the six AMS id parts, shown as decimal.
                                RouterAdd = Convert.ToString(receiveBuffer[12]) + "." +
                                            Convert.ToString(receiveBuffer[13]) + "." +
                                            Convert.ToString(receiveBuffer[14]) + "." +
                                            Convert.ToString(receiveBuffer[15]) + "." +
                                            Convert.ToString(receiveBuffer[16]) + "." +
                                            Convert.ToString(receiveBuffer[17]);

                                // get hostname
                                string AdsHost;
                                // The host name is read from a fixed 50-byte field at offset 28
                                // and cut at the first NUL.
                                AdsHost = Encoding.ASCII.GetString(receiveBuffer, 28, 50);
                                if (AdsHost.IndexOf((char)0) > 0)
                                    AdsHost = AdsHost.Substring(0, AdsHost.IndexOf((char)0));

                                // get version
                                string Source_Version;
                                // The last four bytes are major, minor and a little-endian 16-bit
                                // build. For example, 02 0b 28 0f gives "2.11.3880".
                                Source_Version = Convert.ToString(receiveBuffer[count - 4]) + "." +
                                                    Convert.ToString(receiveBuffer[count - 3]) + "." +
                                                    Convert.ToString(BitConverter.ToUInt16(receiveBuffer, (count - 2)));

                                string Source_IP;
                                // The endpoint prints as "a.b.c.d:port", and only the address part
                                // is kept.
                                Source_IP = senderEndPoint.ToString();
                                if (Source_IP.IndexOf(':') > 0)
                                    Source_IP = Source_IP.Substring(0, Source_IP.IndexOf(':'));

                                ListViewItem item1 = listView_Devices.Items.Add(AdsHost);
                                item1.SubItems.Add(Source_IP);
                                item1.SubItems.Add(RouterAdd);
                                item1.SubItems.Add(Source_Version);

                                // For a single-host search, which is any address without "255",
                                // the first reply cuts the remaining wait to 100 ms. Broadcasts
                                // always wait the full timeout.
                                if (!ipSearchAddress.ToString().Contains("255") && counter < (searchtimeout - 100))
                                {
                                    counter = searchtimeout - 100;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception theException)
            {
                String errorMessage;

                errorMessage = String.Format("Exception occured: {0}", theException.Message);

                MessageBox.Show(errorMessage, "UDP error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            receiveSocket.Close();
            toolStripStatusLabel.Text = "";
                    
        }

        /// <summary>
        /// Sends one add-route request and waits up to AddRouteTimeout ms (default 500) for the
        /// answer. It returns true only when the device reports result 0. Validation failures
        /// return before any socket is created.
        /// </summary>
        private bool CreateAndAddADSRoute(string sLocalAMSAddress,
                                            IPAddress ipAddress,
                                            String sHostNameOrIPAddress,
                                            String sRouteName,
                                            String sUserName,
                                            String sPassword,
                                            Boolean bTemporaryRoute)
        {

            bool bRetVal = false;
            string LocalAMSAddressHex = "";
            int counter;
            int addroutetimeout = IniFile.GetIniFileInt("General", "AddRouteTimeout", 500);
            int offset;
            // 0xffff means no reply. It stays that value unless a matching answer overwrites it,
            // so the switch reports "did not answer".
            ushort result = 0xffff;

            // create receive and transmit buffers
            byte[] receiveBuffer = new byte[2048];
            byte[] transmitBuffer = new byte[2048];

            // create int var
            int inttemp;

            // generate sLocal AMS id in searchbuffer
            LocalAMSAddressHex = "";
            foreach (string s in (sLocalAMSAddress).Split('.'))
            {
                Int32.TryParse(s, out inttemp);
                LocalAMSAddressHex += string.Format("{0:x2}", inttemp);
            }

            // Twelve hex digits means six parts, each 0..255. Fewer parts, or any part above 255,
            // changes the length and the request is refused.
            if (LocalAMSAddressHex.Length != 12)
            {
                MessageBox.Show("LocalAMSAddress is invalid!", "Add ADS route", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // The password may be empty. The other three strings may not.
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

            // create and bind socket
            Socket transmitAndReceiveSocket = new Socket(AddressFamily.InterNetwork,
                                                SocketType.Dgram,
                                                ProtocolType.Udp);
            IPEndPoint IPandPort = new IPEndPoint(ipAddress, 48899);
            IPEndPoint ReceiverEndPoint = new IPEndPoint(IPAddress.Any, 0);
            EndPoint senderEndPoint = new IPEndPoint(IPAddress.Any, 0);
            // bind always available
            transmitAndReceiveSocket.Bind(ReceiverEndPoint);

            // create transmit buffer
            HexEncoding.GetBytes("036614710000000006000000" + LocalAMSAddressHex + "1027").CopyTo(transmitBuffer, 0);

            // create searchbuffer
            offset = 20;
            // Route flags are 6 for temporary and 5 for static.
            transmitBuffer[offset++] = bTemporaryRoute ? (byte)6 : (byte)5; // route flags
            transmitBuffer[offset++] = 0;
            transmitBuffer[offset++] = 0;
            transmitBuffer[offset++] = 0;

            transmitBuffer[offset++] = 0x0c; // opcode
            transmitBuffer[offset++] = 0x00; // opcode
            // Each field below is a 2-byte tag followed by a length-prefixed value.
            InsertStringInAMSPacket(ref transmitBuffer, ref offset, sRouteName);

            transmitBuffer[offset++] = 0x07; // opcode
            transmitBuffer[offset++] = 0x00; // opcode
            transmitBuffer[offset++] = 0x06; // length
            transmitBuffer[offset++] = 0x00; // length
            // The AMS id field has a fixed length of 6 and no terminator, unlike the string
            // fields.
            HexEncoding.GetBytes(LocalAMSAddressHex).CopyTo(transmitBuffer, offset);
            offset += 6;

            transmitBuffer[offset++] = 0x0d; // opcode
            transmitBuffer[offset++] = 0x00; // opcode
            InsertStringInAMSPacket(ref transmitBuffer, ref offset, sUserName);

            transmitBuffer[offset++] = 0x02; // opcode
            transmitBuffer[offset++] = 0x00; // opcode
            InsertStringInAMSPacket(ref transmitBuffer, ref offset, sPassword);

            transmitBuffer[offset++] = 0x05; // opcode
            transmitBuffer[offset++] = 0x00; // opcode
            InsertStringInAMSPacket(ref transmitBuffer, ref offset, sHostNameOrIPAddress);

            // send packet
            try
            {
                // Only the filled part of the 2048-byte buffer is sent. The strings are not
                // length-checked, so very long input can run past the buffer and throw inside
                // CreateAndAddADSRoute.
                transmitAndReceiveSocket.SendTo(transmitBuffer, offset, SocketFlags.None, IPandPort);
                counter = 0;

                while (counter < addroutetimeout)
                {
                    // zzzzzzzzzzzzzzzzz
                    Thread.Sleep(50);
                    counter += 50;
                    SetProgressNoAnimation(this.toolStripProgressBar, (counter * (this.toolStripProgressBar.Maximum-this.toolStripProgressBar.Minimum) / addroutetimeout));
                    this.Update();

                    while (transmitAndReceiveSocket.Poll(0, SelectMode.SelectRead) == true)
                    {
                        int count = transmitAndReceiveSocket.ReceiveFrom(receiveBuffer, ref senderEndPoint);
                        if (count <= 0) break;

                        // length of header?
                        if (count == 32)
                        {
                            // check result (AMSnetIDSource = AMS_TCPIP, AMSTCPReq = 3)
                            UInt32 Identif = BitConverter.ToUInt32(receiveBuffer, 0);
                            UInt32 CmdID = BitConverter.ToUInt32(receiveBuffer, 8);

                            if ((Identif == 0x71146603) && (CmdID == 0x80000006))
                            {
                                SetProgressNoAnimation(this.toolStripProgressBar, this.toolStripProgressBar.Maximum);
                                result = BitConverter.ToUInt16(receiveBuffer, 28);
                                // Setting counter to the timeout and breaking out of the receive
                                // loop also ends the outer wait loop.
                                counter = addroutetimeout;
                                break;
                            }
                        }
                    }
                }

                // analyze result
                switch (result)
                {
                    case 0x0000:
                            MessageBox.Show("Route was added to the remote device.", "Add ADS route", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            bRetVal = true;
                            break;
                    case 0xffff:
                            MessageBox.Show("The remote device did not answer!", "Add ADS route", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            break;
                    // 0x0704 is the code the device gives for a rejected login.
                    case 0x0704:
                            MessageBox.Show("Reading/writing was not permitted! Wrong Username/password?", "Add ADS route", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            break;
                    default:
                            MessageBox.Show(String.Format("Route could not be added! Error code: 0x{0:x4}", result), "Add ADS route", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            break;
                }

            }
            catch (Exception theException)
            {
                String errorMessage;

                errorMessage = String.Format("Exception occured: {0}", theException.Message);

                MessageBox.Show(errorMessage, "Add ADS route", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            transmitAndReceiveSocket.Close();
            toolStripStatusLabel.Text = "";
            return bRetVal;
        }

        /// <summary>
        /// Writes a little-endian 16-bit length (text length + 1), then the ASCII text, then a NUL,
        /// and advances the offset. For example, "abc" gives 04 00 61 62 63 00 and the offset moves
        /// by 6. An empty string gives 01 00 00.
        /// </summary>
        private void InsertStringInAMSPacket(ref byte[] bBuffer, ref int bBufferLength, string sText)
        {
            int textlength = sText.Length;
            Buffer.BlockCopy(BitConverter.GetBytes((ushort)(textlength + 1)), 0, bBuffer, bBufferLength, 2);
            bBufferLength += 2;
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(sText), 0, bBuffer, bBufferLength, textlength);
            bBufferLength += textlength;
            bBuffer[bBufferLength++] = 0;
        }

        private void button_Test_Click(object sender, EventArgs e)
        {
            if (listView_Devices.SelectedItems.Count < 1) return;

            // check if LocalAMSAddress valid
            string s1 = textBox_LocalAMSAddress.Text;
            // Only a minimum of six parts is checked here, looser than CalcEnabledButtons.
            if (s1.Split('.').GetLength(0) < 6)
            {
                MessageBox.Show("LocalAMSAddress is invalid!", "Test communications", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // check if RemoteAMSAddress valid
            string s2 = listView_Devices.SelectedItems[0].SubItems[2].Text;
            if (s2.Split('.').GetLength(0) < 6)
            {
                MessageBox.Show("RemoteAMSAddress is invalid!", "Test communications", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            ADSConfig_Test_TCP TCPForm = new ADSConfig_Test_TCP();
            // CreateControl forces the test form's handle and children to exist before its
            // properties are set and it is shown modally.
            TCPForm.CreateControl();

            // set values
            TCPForm.sLocalAMSAddress = textBox_LocalAMSAddress.Text;
            TCPForm.sRemoteIPAddress = listView_Devices.SelectedItems[0].SubItems[1].Text;
            TCPForm.sRemoteAMSAddress = listView_Devices.SelectedItems[0].SubItems[2].Text;
            TCPForm.Text = "Using direct TCP/IP to Device " + listView_Devices.SelectedItems[0].SubItems[0].Text +
                " (IP " + TCPForm.sRemoteIPAddress + " / AMS id " + TCPForm.sRemoteAMSAddress + ")";

            TCPForm.ShowDialog(this);
            TCPForm.Dispose();
        }

        /// <summary>
        /// The value is first stepped one past the target and then set back, so the bar jumps
        /// straight to the target. At or past the maximum, the maximum is raised by one for that
        /// step and then set to the value itself.
        /// </summary>
        private void SetProgressNoAnimation(ToolStripProgressBar pb, int value)
        {
            if (value >= pb.Maximum)
            {
                pb.Maximum = value + 1;
                pb.Value = value + 1;
                pb.Maximum = value;
            }
            else
            {
                pb.Value = value + 1;
            }
            pb.Value = value;
        }

        private void button_Test_DLL_Click(object sender, EventArgs e)
        {
            if (listView_Devices.SelectedItems.Count < 1) return;

            // check if RemoteAMSAddress valid
            string s1 = listView_Devices.SelectedItems[0].SubItems[2].Text;
            if (s1.Split('.').GetLength(0) < 6)
            {
                MessageBox.Show("RemoteAMSAddress is invalid!", "Test communications", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            ADSConfig_Test_DLL DLLForm = new ADSConfig_Test_DLL();
            DLLForm.CreateControl();

            // set values
            DLLForm.sRemoteAMSAddress = listView_Devices.SelectedItems[0].SubItems[2].Text;
            DLLForm.Text = "Using TwinCAT ADS DLL to Device " + listView_Devices.SelectedItems[0].SubItems[0].Text +
                " (AMS id " + DLLForm.sRemoteAMSAddress + ")";

            DLLForm.ShowDialog(this);
            DLLForm.Dispose();
        }

        private void textBox_LocalAMSAddress_TextChanged(object sender, EventArgs e)
        {
            CalcEnabledButtons();
        }

        /// <summary>
        /// The symbol form is kept between clicks and recreated only after it has been closed and
        /// disposed. A minimized one is restored before being shown again. Any exception from
        /// showing it is ignored.
        /// </summary>
        private void button_Symbols_Click(object sender, EventArgs e)
        {
            // create again if closed
            if (SymbolForm.IsDisposed)
                SymbolForm = new ADSConfig_Symbol();

            try
            {
                if (SymbolForm.WindowState == FormWindowState.Minimized)
                {
                    SymbolForm.WindowState = FormWindowState.Normal;
                }

                SymbolForm.Show(this);
            }
            catch
            {
                ;
            }
        }
    }
}

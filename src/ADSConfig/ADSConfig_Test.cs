/*
 * Provides a WinForms window that tests a TCP link to a remote ADS device and logs each step with
 * a timestamp in a list view. The menu handlers call ConnectDevice first, then run either the
 * status and version test or the symbol upload, and then call DisconnectDevice; a timer repeats
 * the status test while the socket stays connected. Every request goes through
 * SendPacketAndGetResponse, which puts an AMS/TCP header, an AMS header and the request data into
 * one buffer, sends it, and reads the reply headers and payload until a sliding deadline passes.
 * The shared socket and endpoints hold the connection state. ConnectDevice reads sRemoteIPAddress,
 * and each request reads the two AMS address strings, so all three must be assigned before a test
 * starts.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using Helper;
using nsADSConfig;


namespace ADSConfig
{
	/// <summary>
	/// Form that owns the socket, the log list and the menu; all of its work runs on the UI thread,
	/// so blocking socket calls freeze the window until they return.
	/// </summary>
	public class ADSConfig_Test : Form
	{
		/// <summary>
		/// ADS command ids written into AmsHeader.CommandId; this class sends only
		/// READ_DEVICE_INFO, READ and READ_STATE.
		/// </summary>
		private const ushort CMD_ADS_INVALID = 0x0000;
		private const ushort CMD_ADS_READ_DEVICE_INFO = 0x0001;
		private const ushort CMD_ADS_READ = 0x0002;
		private const ushort CMD_ADS_WRITE = 0x0003;
		private const ushort CMD_ADS_READ_STATE = 0x0004;
		private const ushort CMD_ADS_WRITE_CONTROL = 0x0005;
		private const ushort CMD_ADS_ADD_DEVICE_NOTIFICATION = 0x0006;
		private const ushort CMD_ADS_DELETE_DEVICE_NOTIFICATION = 0x0007;
		private const ushort CMD_ADS_DEVICE_NOTIFICATION = 0x0008;
		private const ushort CMD_ADS_READ_WRITE = 0x0009;

		/// <summary>
		/// State flag values for the AMS header; every request built here uses
		/// STATEFLAGS_ADSCOMMAND.
		/// </summary>
		private const ushort STATEFLAGS_REQUEST = 0x0000;
		private const ushort STATEFLAGS_RESPONSE = 0x0001;
		private const ushort STATEFLAGS_ADSCOMMAND = 0x0004;

		/// <summary>
		/// Index groups passed to cAdsReadRequest; the symbol upload uses SYM_VERSION,
		/// SYM_UPLOADINFO2, SYM_UPLOAD and SYM_DT_UPLOAD.
		/// </summary>
		private const ushort ADSIGRP_SYM_HNDBYNAME = 0xF003;
		private const ushort ADSIGRP_SYM_VALBYNAME = 0xF004;
		private const ushort ADSIGRP_SYM_VALBYHND = 0xF005;
		private const ushort ADSIGRP_SYM_RELEASEHND = 0xF006;
		private const ushort ADSIGRP_SYM_INFOBYNAME = 0xF007;
		private const ushort ADSIGRP_SYM_VERSION = 0xF008;
		private const ushort ADSIGRP_SYM_INFOBYNAMEEX = 0xF009;
		private const ushort ADSIGRP_SYM_DT_UPLOAD = 0xF00E;
		private const ushort ADSIGRP_SYM_UPLOADINFO2 = 0xF00F;

		private const ushort ADSIGRP_SYM_DOWNLOAD = 0xF00A;
		private const ushort ADSIGRP_SYM_UPLOAD = 0xF00B;
		private const ushort ADSIGRP_SYM_UPLOADINFO = 0xF00C;

		/// <summary>
		/// Ports are read from the INI file once, when the form is constructed; the ushort cast
		/// keeps only the low 16 bits of larger values. A local IP port of 0 lets the operating
		/// system choose a port when the socket is bound.
		/// </summary>
		private ushort usLocalIPPort = (ushort)IniFile.GetIniFileInt("General", "LocalIPPort", 0);
		private ushort usRemoteIPPort = (ushort)IniFile.GetIniFileInt("General", "RemoteIPPort", 0xbf02);
		private ushort usRemoteAMSPort = (ushort)IniFile.GetIniFileInt("General", "RemoteAMSPort", 801);
		private ushort usLocalAMSPort = (ushort)IniFile.GetIniFileInt("General", "LocalAMSPort", 0xfffe);

		/// <summary>
		/// Invoke id stamped on each request; it is masked to 16 bits, so it wraps from 65535 back
		/// to 0.
		/// </summary>
		uint ulInvokeId = 0;

		/// <summary>
		/// Connection shared by every request; null when there is no connection, and
		/// DisconnectDevice sets it back to null.
		/// </summary>
		private Socket sTwinCAT = null;

		private IPEndPoint ipepRemote = null;
		private IPEndPoint ipepLocal = null;
		/// <summary>
		/// sLocalIPAddress holds the text of the checked adapter menu item or "(default)", and it
		/// is saved to the INI file when the form closes.
		/// </summary>
		public string sLocalAMSAddress;
		public string sRemoteAMSAddress;
		public string sRemoteIPAddress;
		public string sLocalIPAddress;

		private IPAddress ipRemoteAddress;
		private IPAddress ipLocalAddress;

		// Autotest loops
		private int iTestLoops = 0;

		/// <summary>
		/// Re-entry guard for the timer tick, so a tick that arrives while the previous test is
		/// still running is skipped.
		/// </summary>
		private bool bIsInTimerProcAlready = false;

		private IContainer components = null;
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

		/// <summary>
		/// The order matches the image list keys (Info 0, Warning 1, Error 2), because SysLog casts
		/// the value straight to an image index.
		/// </summary>
		public enum LogIcon { Info, Warning, Error };

		public ADSConfig_Test()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Fills the adapter submenu with the local addresses; item 0 is the designer-made
		/// "(default)" entry and starts checked. If an address matches the saved
		/// LocalEndPointAdapter value, that address is checked instead. The empty catch keeps
		/// whatever items were added before an exception.
		/// </summary>
		private void ADSConfig_Test_Load(object sender, EventArgs e)
		{
			// Always show last row at each update - or not?
			toolStripMenuItem_AlwaysShowLast.Checked = (IniFile.GetIniFileInt("General", "AlwaysShowLast", 1) != 0);

			sLocalIPAddress = "(default)";

			try
			{
				List<IPAddress> Addresses = IPStuff.GetMyIPAddresses();

				// The type checks guard the cast, because DropDownItems can hold items that are
				// not menu items.
				if (toolStripMenuItem_Adapter.DropDownItems[0] is ToolStripMenuItem)
				{
					((ToolStripMenuItem)toolStripMenuItem_Adapter.DropDownItems[0]).Checked = true;
				}

				foreach (IPAddress Adress in Addresses)
				{
					ToolStripMenuItem NewMenuItem = (ToolStripMenuItem)toolStripMenuItem_Adapter.DropDownItems.Add(Adress.ToString());
					NewMenuItem.Click += new EventHandler(LocalEndPoint_Click);

					if (Adress.ToString() == IniFile.GetIniFileString("General", "LocalEndPointAdapter", "(default)"))
					{
						if (toolStripMenuItem_Adapter.DropDownItems[0] is ToolStripMenuItem)
						{
							((ToolStripMenuItem)toolStripMenuItem_Adapter.DropDownItems[0]).Checked = false;
						}

						NewMenuItem.Checked = true;
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Closes any open connection before saving the options, so the connection log line is
		/// written while the list still exists.
		/// </summary>
		private void ADSConfig_Test_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Disconnect if connected
			DisconnectDevice();

			IniFile.WriteIniFileInt("General", "AlwaysShowLast", (toolStripMenuItem_AlwaysShowLast.Checked) ? 1 : 0);
			IniFile.WriteIniFileString("General", "LocalEndPointAdapter", sLocalIPAddress);
		}

		private void exitToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Acts as a toggle: when the item is checked it stops the timer and disconnects; otherwise
		/// it connects and starts the timer only if the connection succeeded.
		/// </summary>
		private void toolStripMenuItem_TestContinous_Click(object sender, EventArgs e)
		{
			// Are we checked?
			if (toolStripMenuItem_TestContinous.Checked)
			{
				timer_TestComms.Enabled = false;

				// Disconnect if connected
				DisconnectDevice();

				// Uncheck the menu item
				toolStripMenuItem_TestContinous.Checked = false;
				return;
			}

			// Connect to device
			if (ConnectDevice())
			{
				// Enable timer
				timer_TestComms.Enabled = true;

				// Check the menu item
				toolStripMenuItem_TestContinous.Checked = true;
			}
		}

		/// <summary>
		/// Runs a single status and version test on a fresh connection and then closes it.
		/// </summary>
		private void toolStripMenuItem_TestOnce_Click(object sender, EventArgs e)
		{
			// Connect to device
			if (ConnectDevice())
			{
				TestComms_Once();

				// Disconnect if connected
				DisconnectDevice();
			}
		}
        /// <summary>
        /// Uploads the symbol and data type tables on a fresh connection; the upload may already
        /// have disconnected, and DisconnectDevice does nothing on a null socket.
        /// </summary>
        private void toolStripMenuItem_ReadSymbols_Click(object sender, EventArgs e)
        {
            // Connect to device
            if (ConnectDevice())
            {
                GetAdsSymbolTableAndDataTypes();

                // Disconnect if connected
                DisconnectDevice();
            }
        }

		/// <summary>
		/// Every adapter menu entry is unchecked first so that only the clicked one stays checked;
		/// the cast works because the submenu holds only menu items. The item text becomes the
		/// local bind address for the next ConnectDevice.
		/// </summary>
		private void LocalEndPoint_Click(object sender, EventArgs e)
		{
			foreach (ToolStripDropDownItem Item in toolStripMenuItem_Adapter.DropDownItems)
			{
				((ToolStripMenuItem)Item).Checked = false;
			}

			ToolStripMenuItem ClickedItem = (ToolStripMenuItem)sender;

			ClickedItem.Checked = true;

			sLocalIPAddress = ClickedItem.Text;
		}

		private void toolStripMenuItem_Clear_Click(object sender, EventArgs e)
		{
			// Clear list
			listView_Result.Items.Clear();
		}

		/// <summary>
		/// Runs one test per tick (every 1000 ms). It stops itself when the socket is gone or the
		/// test fails.
		/// </summary>
		private void timer_TestComms_Tick(object sender, EventArgs e)
		{
			if (bIsInTimerProcAlready)
			{
				return;
			}

			bIsInTimerProcAlready = true;

			if ((sTwinCAT != null) && (sTwinCAT.Connected))
			{
				iTestLoops++;
				SysLog(LogIcon.Info, "Running continous test #" + iTestLoops);

				// A failed request inside TestComms_Once has already closed the socket, so the
				// timer is stopped here as well.
				if (!TestComms_Once())
				{
					timer_TestComms.Enabled = false;
					toolStripMenuItem_TestContinous.Checked = false;
				}
			}
			else
			{
				timer_TestComms.Enabled = false;

				toolStripMenuItem_TestContinous.Checked = false;
			}

			bIsInTimerProcAlready = false;
		}

		/// <summary>
		/// Closes any old connection, resolves the remote and the local address, then binds and
		/// connects a TCP socket. It returns true only when Connect finished without an exception;
		/// resolution failures are logged and return false before the form is disabled.
		/// </summary>
		public bool ConnectDevice()
		{
			bool bSuccess = false;

			// Disconnect if already connected
			DisconnectDevice();

			// Get IP address
			try
			{
				// GetHostAddresses accepts a literal IP or a host name; GetHostEntry is the
				// fallback. In both cases only the first address returned is used.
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
					return false;
				}
			}

			// The "(default)" choice binds to IPAddress.Any, so the operating system picks the
			// outgoing interface.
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
						return false;
					}
				}
			}

			// Disables the form while Bind and Connect block, so no menu item can start a second
			// connection; every path after this point re-enables it.
			Enabled = false;

			try
			{
				sTwinCAT = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

				ipepRemote = new IPEndPoint(ipRemoteAddress, usRemoteIPPort);
				ipepLocal = new IPEndPoint(ipLocalAddress, usLocalIPPort);

				SysLog(LogIcon.Info, "Connecting to device " + ipRemoteAddress.ToString());
				// Repaints now so the "Connecting" row is visible before the blocking Connect
				// call.
				Update(); // to show connecting text

				sTwinCAT.Bind(ipepLocal);
				sTwinCAT.Connect(ipepRemote);

				SysLog(LogIcon.Info, "Device was connected successfully");

				bSuccess = true;
			}

			catch (SocketException SockEx)
			{
				// Turns common Winsock error codes into hints; any other code logs the exception
				// message.
				switch (SockEx.ErrorCode)
				{
					case 10060: // Connection attempt failed because the connected party did not properly respond 
						SysLog(LogIcon.Error, "Could not connect (10060 - WSAETIMEDOUT) - bad remote device IP or Host address?");
						break;
					case 10053: // Connection was forcefully closed by the remote host. 
						SysLog(LogIcon.Error, "Connection was forcefully closed by the remote device (10053 - WSAECONNABORTED) - this indicates the router table does not accepts us as client");
						break;
					case 10051: // (10051 - WSAENETUNREACH) - unreachable network - wrong local IP end point?
						SysLog(LogIcon.Error, " (10053 - WSAENETUNREACH) - unreachable network - are you using the correct Local IP endpoint? Try change it to default.");
						break;
					default:
						SysLog(LogIcon.Error, "SocketException occured while connecting: " + SockEx.Message);
						break;
				}
			}

			catch (Exception Ex)
			{
				SysLog(LogIcon.Error, "Exception occured while connecting: " + Ex.Message);
			}

			Enabled = true;

			return bSuccess;
		}

		/// <summary>
		/// Closes the socket whether or not it is connected and clears both endpoints. It logs only
		/// when a live connection was closed, so it can be called freely before connecting.
		/// </summary>
		public void DisconnectDevice()
		{
			try
			{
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
			catch (Exception Ex)
			{
				SysLog(LogIcon.Error, "Exception occured while closing connection: " + Ex.Message);
			}
		}

		/// <summary>
		/// Appends a row with a millisecond timestamp and the message. When the list grows past 200
		/// rows the oldest row is removed, and when "Always show last row" is checked the new row
		/// is selected and scrolled into view.
		/// </summary>
		private void SysLog(LogIcon liLogIcon, string sLogMessage)
		{
			ListViewItem Item = listView_Result.Items.Add(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff}", DateTime.Now));
			Item.SubItems.Add(sLogMessage);
			Item.ImageIndex = (int)liLogIcon;

			// Only keep 200 latest items
			if (listView_Result.Items.Count > 200)
			{
				listView_Result.Items.RemoveAt(0);
			}

			if (toolStripMenuItem_AlwaysShowLast.Checked)
			{
				listView_Result.Items[listView_Result.Items.Count - 1].Selected = true;
				listView_Result.Items[listView_Result.Items.Count - 1].EnsureVisible();
			}
		}

		/// <summary>
		/// Sends READ_STATE and, only if that succeeds, READ_DEVICE_INFO, using the CommTestTimeout
		/// setting (default 1500 ms). The return value reflects only the state read; a failed
		/// device info read just leaves the version empty.
		/// </summary>
		private bool TestComms_Once()
		{
			bool bSuccess = false;
			int iErrorCode = 0;

			int iTimeout = IniFile.GetIniFileInt("General", "CommTestTimeout", 1500);

			string sPLCVersion = "";
			string sPLCName = "";
			string sPLCStatus = "unknown";

			// The 8-byte READ_STATE reply is read with the ADS state starting at offset 4, after
			// the 4-byte result code.
			byte[] bResponseData = new byte[8];
			byte[] bRequestData = new byte[0];
			SysLog(LogIcon.Info, "Reading device status and version from device " + sRemoteAMSAddress);

			// Read status
			bSuccess = SendPacketAndGetResponse(CMD_ADS_READ_STATE, STATEFLAGS_ADSCOMMAND, bRequestData, ref bResponseData, ref iErrorCode, iTimeout);

			if (bSuccess)
			{
				// We got a ADS status response
				sPLCStatus = GetPLCStateAsString(BitConverter.ToUInt16(bResponseData, 4));

				// Read PLC device version
				bResponseData = new byte[24];

				// Reply layout as used here: result in bytes 0-3, major at 4, minor at 5, build in
				// 6-7 (little-endian), and a 16-byte name at 8. For example, bytes 4-7 = 03 01 FA
				// 05 give "3.1.1530".
				if (SendPacketAndGetResponse(CMD_ADS_READ_DEVICE_INFO, STATEFLAGS_ADSCOMMAND, bRequestData, ref bResponseData, ref iErrorCode, iTimeout))
				{
					// We got a ADS DeviceInfo response
					sPLCVersion = Convert.ToString(bResponseData[4]) + "." + Convert.ToString(bResponseData[5]) + "." + BitConverter.ToUInt16(bResponseData, 6);
					// The name field is fixed at 16 bytes, so trailing NUL padding is trimmed off.
					sPLCName = System.Text.Encoding.UTF8.GetString(bResponseData, 8, 16).TrimEnd(new char[] { '\0' });
				}
			}

			if (bSuccess)
			{
				if (sPLCVersion == "")
				{
					SysLog(LogIcon.Warning, "Device did respond but we cannot read PLC version (system may be in Config mode or using another port than 801), ADS Status: " + sPLCStatus + ", ruter setup seems to be ok anyway");
				}
				else
				{
					SysLog(LogIcon.Info, "Device did respond ok, PLC version " + sPLCVersion + ", PLC name '" + sPLCName + "', ADS Status: " + sPLCStatus + ", router setup seems to be ok");
				}
			}
			else
			{
				// iErrorCode holds the code from the last request that was made.
				if (iErrorCode != 0)
				{
					SysLog(LogIcon.Warning, "Device did respond but we got an error code when reading version and status, error: " + iErrorCode.ToString());
				}
				else
				{
					SysLog(LogIcon.Error, "We did not get any valid response from device");
				}
			}

			return bSuccess;
		}

		/// <summary>
		/// Sends one AMS request and reads the reply into bRxData, whose length must equal the
		/// exact payload size expected, including the 4-byte ADS result. It returns true only when
		/// both headers and exactly bRxData.Length payload bytes arrive. iADSErrorCode is set from
		/// the AMS header error, the payload result or a no-data reply. On any failure the
		/// connection is closed.
		/// </summary>
		private bool SendPacketAndGetResponse(ushort usCommandId, ushort StateFlags, byte[] bTxData, ref byte[] bRxData, ref int iADSErrorCode, int iTimeout)
		{
			bool bSuccess = false;
			int iTotalHdrBytes = 0;
			int iTotalDataBytes = 0;
			int iLength;
			// The header buffer is exactly the two header sizes long, so header reads never
			// consume payload bytes.
			byte[] bHdrBuffer = new byte[cAMSTcpHeader.SizeOf + cAMSHeader.SizeOf];
			byte[] bTxBuffer = new byte[cAMSTcpHeader.SizeOf + cAMSHeader.SizeOf + bTxData.GetLength(0)];
			cAMSTcpHeader AmsTcpHeader = new cAMSTcpHeader();
			cAMSHeader AmsHeader = new cAMSHeader();
			cAMSTcpHeader RxAmsTcpHeader = null;
			cAMSHeader RxAmsHeader = null;
			iADSErrorCode = 0;

			ulInvokeId++;
			ulInvokeId &= 0xFFFF;

			// Prepare AMS/ADS header and fill with data
			AmsHeader.TargetAmsNetId = sRemoteAMSAddress;
			AmsHeader.TargetPort = usRemoteAMSPort;
			AmsHeader.SourceAmsNetId = sLocalAMSAddress;
			AmsHeader.SourcePort = usLocalAMSPort;

			AmsHeader.CommandId = usCommandId;
			AmsHeader.StateFlags = StateFlags;
			AmsHeader.Length = (ulong)bTxData.GetLength(0);
			AmsHeader.ErrorCode = 0;
			AmsHeader.InvokeId = ulInvokeId;

			// Prepare AMS/TCP header and fill with data
			AmsTcpHeader.Length = (ulong)cAMSHeader.SizeOf + (ulong)bTxData.GetLength(0);

			// Combine AMS/TCP header, AMS/ADS header and request data in one packet
			Buffer.BlockCopy(AmsTcpHeader.GetBytes(), 0, bTxBuffer, 0, cAMSTcpHeader.SizeOf);
			Buffer.BlockCopy(AmsHeader.GetBytes(), 0, bTxBuffer, cAMSTcpHeader.SizeOf, cAMSHeader.SizeOf);
			Buffer.BlockCopy(bTxData, 0, bTxBuffer, cAMSTcpHeader.SizeOf + cAMSHeader.SizeOf, bTxData.GetLength(0));

			try
			{
				// Send request
				sTwinCAT.SendTo(bTxBuffer, bTxBuffer.GetLength(0), SocketFlags.None, ipepRemote);

				SysLog(LogIcon.Info, "We sent some data (" + bTxBuffer.GetLength(0) + " bytes): " + ShowDataInHex(bTxBuffer, 0, bTxBuffer.GetLength(0), 40));

				// Initalize timeout
				DateTime dtTimeout = DateTime.Now;
				// The deadline starts iTimeout ms from now and moves out by another iTimeout for
				// each chunk received. For example, with 1500 ms and 3 chunks it can reach the
				// start time plus 6000 ms.
				dtTimeout = dtTimeout.AddMilliseconds(iTimeout);

				// Try to receive response headers
				while ((DateTime.Now < dtTimeout) && ((RxAmsTcpHeader == null) || (RxAmsHeader == null)))
				{
					// Wait briefly for some data
					while (sTwinCAT.Poll(250, SelectMode.SelectRead) && (iADSErrorCode == 0))
					{
						// Calculate buffer size left and receive into it
						iLength = bHdrBuffer.GetLength(0) - iTotalHdrBytes;

						// A full header buffer means nothing is left to read for the headers.
						if (iLength <= 0)
						{
							break;
						}

						iLength = sTwinCAT.Receive(bHdrBuffer, iTotalHdrBytes, iLength, SocketFlags.None);

						// Receive returns 0 when the peer has closed; control goes back to the
						// outer loop, which runs until the deadline.
						if (iLength <= 0)
						{
							break;
						}

						SysLog(LogIcon.Info, "We received some header data (" + iLength + " bytes): " + ShowDataInHex(bHdrBuffer, iTotalHdrBytes, iLength, 40));

						dtTimeout = dtTimeout.AddMilliseconds(iTimeout);

						iTotalHdrBytes += iLength;

						if ((iTotalHdrBytes >= cAMSTcpHeader.SizeOf) && (RxAmsTcpHeader == null))
						{
							RxAmsTcpHeader = new cAMSTcpHeader(bHdrBuffer, 0);
						}

						if ((iTotalHdrBytes >= (cAMSTcpHeader.SizeOf + cAMSHeader.SizeOf)) && (RxAmsHeader == null))
						{
							// The AMS header starts right after the AMS/TCP header in the same
							// buffer.
							RxAmsHeader = new cAMSHeader(bHdrBuffer, cAMSTcpHeader.SizeOf);

							// if we got an error code and no data, abort here...
							if (RxAmsHeader.ErrorCode != 0)
							{
								iADSErrorCode = (int)RxAmsHeader.ErrorCode;
								// A nonzero AMS error leaves the header loop and skips the payload
								// read, so the call returns false.
								break;
							}
						}
					}
				}

				if (RxAmsTcpHeader != null && RxAmsHeader != null)
				{
					// A reply with no data only succeeds when the caller expected no data, which
					// happens with an empty bRxData.
					if (RxAmsHeader.Length == 0)
					{
						// No data expected
						if (bRxData.GetLength(0) > 0)
						{
							// But data requested, 0x0700 = 1792 decimal
							iADSErrorCode = cTCADSDLL.ADSERR_DEVICE_ERROR;
						}
					}
					else
					{
						// If we get here we have got valid headers

						// Try to receive data response
						while ((DateTime.Now < dtTimeout) && (iADSErrorCode == 0) && (iTotalDataBytes < bRxData.GetLength(0)))
						{
							// Wait briefly for some data
							while (sTwinCAT.Poll(250, SelectMode.SelectRead) && (iADSErrorCode == 0))
							{
								// Calculate buffer size left and receive into it
								iLength = bRxData.GetLength(0) - iTotalDataBytes;

								if (iLength <= 0)
								{
									break;
								}

								iLength = sTwinCAT.Receive(bRxData, iTotalDataBytes, iLength, SocketFlags.None);

								if (iLength <= 0)
								{
									break;
								}

								SysLog(LogIcon.Info, "We received some data (" + iLength + " bytes): " + ShowDataInHex(bRxData, iTotalDataBytes, iLength, 40));

								dtTimeout = dtTimeout.AddMilliseconds(iTimeout);

								iTotalDataBytes += iLength;

								// the first bytes are the ADS error code (on fail)
								if (iTotalDataBytes >= 4)
								{
									// The check waits for the full 4-byte result but reads its low
									// 16 bits, which on a little-endian host are bytes 0-1.
									uint ErrorCode = BitConverter.ToUInt16(bRxData, 0);

									if (ErrorCode != 0)
									{
										iADSErrorCode = (int)ErrorCode;
										break;
									}
								}

								// Yields briefly between chunks before polling again.
								System.Threading.Thread.Sleep(1);
							}
						}
					}
				}
			}
			catch (SocketException SockEx)
			{
				switch (SockEx.ErrorCode)
				{
					case 10053: // Connection was forcefully closed by the remote host. 
						SysLog(LogIcon.Error, "Connection was forcefully closed by the remote device (10053 - WSAECONNABORTED) - this indicates the router table does not accepts us as client");
						break;
					default:
						SysLog(LogIcon.Error, "SocketException occured while communicating with device: " + SockEx.Message);
						break;
				}
			}

			catch (Exception Ex)
			{
				SysLog(LogIcon.Error, "Exception occured while communicating with device: " + Ex.Message);
			}

			// Success counts payload bytes only; the header count must also be complete because
			// both header objects have to exist.
			bSuccess = ((RxAmsTcpHeader != null) && (RxAmsHeader != null) && (iTotalDataBytes == bRxData.GetLength(0)));

			if (bSuccess)
			{
				SysLog(LogIcon.Info, "We got all data we expected (" + iTotalHdrBytes + "/" + iTotalDataBytes + " of " + bHdrBuffer.GetLength(0) + "/" + bRxData.GetLength(0) + " bytes)");
			}
			else
			{
				if (iADSErrorCode != 0)
				{
					SysLog(LogIcon.Error, "We got an AMS/ADS error code in the response: 0x" + iADSErrorCode.ToString("x4"));
				}
				else
				{
					SysLog(LogIcon.Warning, "We failed to get all data we expected (" + iTotalHdrBytes + "/" + iTotalDataBytes + " of " + bHdrBuffer.GetLength(0) + "/" + bRxData.GetLength(0) + " bytes)");
				}

				// Close the connection to indicate error
				DisconnectDevice();
			}

			return bSuccess;
		}

		/// <summary>
		/// Formats at most iDesiredNumberOfBytes bytes from iStartIndex as space-separated hex
		/// pairs and appends how many were left out. For example, 50 bytes with a desired count of
		/// 40 give 40 pairs followed by "...(+10 more bytes)".
		/// </summary>
		private string ShowDataInHex(byte[] bBuffer, int iStartIndex, int iMaxNumberOfBytes, int iDesiredNumberOfBytes)
		{
			string sOutStr = "";
			int iNumberOfBytes = (iMaxNumberOfBytes > iDesiredNumberOfBytes) ? iDesiredNumberOfBytes : iMaxNumberOfBytes;

			while (iNumberOfBytes > 0)
			{
				sOutStr += BitConverter.ToString(bBuffer, iStartIndex, 1);
				sOutStr += " ";
				iNumberOfBytes--;
				iStartIndex++;
			}

			// Trim end
			sOutStr = sOutStr.Trim();

			if (iDesiredNumberOfBytes < iMaxNumberOfBytes)
			{
				sOutStr += "...(+" + (iMaxNumberOfBytes - iDesiredNumberOfBytes) + " more bytes)";
			}

			return sOutStr;
		}

		/// <summary>
		/// Maps an ADS state number to its name by array index. For example, 5 gives "Run", and any
		/// value outside 0-17 gives "Unknown state: n".
		/// </summary>
		private string GetPLCStateAsString(int iAdsState)
		{
			string[] sAdsState = { 
				"Invalid", "Idle", "Reset", "Init", 
				"Start", "Run", "Stop", "SaveConfig", 
				"LoadConfig", "PowerFailure", "PowerGood", "Error", 
				"Shutdown", "Suspend", "Resume", "Config", 
				"Reconfig", "Maxstates"};

			if (
				(iAdsState >= 0) &&
				(iAdsState < sAdsState.GetLength(0))
				)
			{
				return sAdsState[iAdsState];
			}
			else
			{
				// This should not be possible but lets play safe
				return "Unknown state: " + iAdsState;
			}
		}

		/// <summary>
		/// Runs four reads in a chain, each only if the previous one succeeded: symbol table
		/// version, upload info, symbols, then data types, with the GetSymbolsTimeout setting
		/// (default 3000 ms). Each result buffer holds a cAdsReadResponse header followed by the
		/// data. After the last read the socket is closed and the tables can be saved to a file.
		/// </summary>
		private void GetAdsSymbolTableAndDataTypes()
		{
			int iAdsErrorCode = 0;

			int iTimeout = IniFile.GetIniFileInt("General", "GetSymbolsTimeout", 3000);

			SysLog(LogIcon.Info, "Reading upload info from " + sRemoteAMSAddress);

			// To get version and number of symbols/data types
			cAdsReadRequest adsReadRequest = new cAdsReadRequest(ADSIGRP_SYM_VERSION, 0, 1);

			// Result buffer
			byte[] bVersionBuffer = new byte[cAdsReadResponse.SizeOf + (1)];

			if (SendPacketAndGetResponse(CMD_ADS_READ, STATEFLAGS_ADSCOMMAND, adsReadRequest.GetBytes(), ref bVersionBuffer, ref iAdsErrorCode, iTimeout))
			{
				int iSymbolVersion = bVersionBuffer[cAdsReadResponse.SizeOf];

				SysLog(LogIcon.Info, "Downloaded Symbol Table version is " + iSymbolVersion);

				// To get number of symbols/data types
				adsReadRequest = new cAdsReadRequest(ADSIGRP_SYM_UPLOADINFO2, 0, (uint)cAdsSymbolUploadInfo2.SizeOf);

				// Result buffer
				byte[] bUploadInfoBuffer = new byte[cAdsReadResponse.SizeOf + (cAdsSymbolUploadInfo2.SizeOf)];

				if (SendPacketAndGetResponse(CMD_ADS_READ, STATEFLAGS_ADSCOMMAND, adsReadRequest.GetBytes(), ref bUploadInfoBuffer, ref iAdsErrorCode, iTimeout))
				{
					// Split it up again
					// The upload info comes right after the read response header. Its sizes decide
					// how big the next two reads are.
					cAdsSymbolUploadInfo2 adsUploadInfo2 = new cAdsSymbolUploadInfo2(bUploadInfoBuffer, cAdsReadResponse.SizeOf);
					SysLog(LogIcon.Info, "Reading " + adsUploadInfo2.nSymbols + " symbols (" + adsUploadInfo2.nSymSize + " bytes)");

					// To get symbol table
					adsReadRequest = new cAdsReadRequest(ADSIGRP_SYM_UPLOAD, 0, adsUploadInfo2.nSymSize);

					// Result buffer
					byte[] bSymbolBuffer = AllocateResponseBuffer((uint)adsUploadInfo2.nSymSize);

					if ((bSymbolBuffer != null) && SendPacketAndGetResponse(CMD_ADS_READ, STATEFLAGS_ADSCOMMAND, adsReadRequest.GetBytes(), ref bSymbolBuffer, ref iAdsErrorCode, iTimeout))
					{
						SysLog(LogIcon.Info, "Reading " + adsUploadInfo2.nDatatypes + " datatypes (" + adsUploadInfo2.nDatatypeSize + " bytes)");

						// To get data types
						adsReadRequest = new cAdsReadRequest(ADSIGRP_SYM_DT_UPLOAD, 0, adsUploadInfo2.nDatatypeSize);

						// Result buffer
						byte[] bDataTypeBuffer = AllocateResponseBuffer((uint)adsUploadInfo2.nDatatypeSize);

						// Upload data types
						if ((bDataTypeBuffer != null) && SendPacketAndGetResponse(CMD_ADS_READ, STATEFLAGS_ADSCOMMAND, adsReadRequest.GetBytes(), ref bDataTypeBuffer, ref iAdsErrorCode, iTimeout))
						{
							SysLog(LogIcon.Info, "We uploaded " + adsUploadInfo2.nSymbols + " symbols and " + adsUploadInfo2.nDatatypes + " datatypes");

							// Disconnects before the modal dialogs so the socket is not held open
							// while the user chooses; the caller's later DisconnectDevice then
							// does nothing.
							DisconnectDevice();

							// Save to file or just show statistics?
							if (MessageBox.Show("Do you wish to save the symbol table to a binary format file readable by the Citect driver?", "Symbol Table Upload", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
							{
								// Show save file dialog to get filename & extension
								saveFileDialog.InitialDirectory = IniFile.GetIniFileString("General", "InitialDirectory", saveFileDialog.InitialDirectory);
								// The default file name is built from the remote AMS address and
								// the AMS port.
								saveFileDialog.FileName = sRemoteAMSAddress + "_" + usRemoteAMSPort;

								if (saveFileDialog.ShowDialog() == DialogResult.OK)
								{
									IniFile.WriteIniFileString("General", "InitialDirectory", Path.GetDirectoryName(saveFileDialog.FileName));

									// try to create the file
									try
									{
										// File layout: a uint32 format version of 1, the 1-byte
										// symbol version, the upload info structure, the symbol
										// bytes, then the data type bytes. All are written without
										// their read response headers. FileMode.Create overwrites
										// an existing file.
										using (BinaryWriter OutFile = new BinaryWriter(new FileStream(saveFileDialog.FileName, FileMode.Create)))
										{
											// Header to know this is not an empty file
											uint uiFileFormatVersion = 1;
											OutFile.Write(uiFileFormatVersion);

											// Write the version of the Uplod
											OutFile.Write(bVersionBuffer, cAdsReadResponse.SizeOf, 1);

											// Write the cAdsSymbolUploadInfo2 structure
											OutFile.Write(bUploadInfoBuffer, cAdsReadResponse.SizeOf, cAdsSymbolUploadInfo2.SizeOf);

											// Write the symbol table data
											OutFile.Write(bSymbolBuffer, cAdsReadResponse.SizeOf, (int)adsUploadInfo2.nSymSize);

											// Write the data type table data and close the file
											OutFile.Write(bDataTypeBuffer, cAdsReadResponse.SizeOf, (int)adsUploadInfo2.nDatatypeSize);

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
							if (iAdsErrorCode != 0)
							{
								SysLog(LogIcon.Warning, "Device did respond but we got an error code when reading datatypes, error: 0x" + iAdsErrorCode.ToString("x4"));
							}
							else
							{
								SysLog(LogIcon.Error, "We did not get any valid response from device");
							}
						}
					}
					else
					{
						if (iAdsErrorCode != 0)
						{
							SysLog(LogIcon.Warning, "Device did respond but we got an error code when reading symbols, error: 0x" + iAdsErrorCode.ToString("x4"));
						}
						else
						{
							SysLog(LogIcon.Error, "We did not get any valid response from device");
						}
					}
				}
				else
				{
					if (iAdsErrorCode != 0)
					{
						SysLog(LogIcon.Warning, "Device did respond but we got an error code when reading upload info, error: 0x" + iAdsErrorCode.ToString("x4"));
					}
					else
					{
						SysLog(LogIcon.Error, "We did not get any valid response from device");
					}
				}
			}
			else
			{
				if (iAdsErrorCode != 0)
				{
					SysLog(LogIcon.Warning, "Device did respond but we got an error code when reading symbol table version, error: 0x" + iAdsErrorCode.ToString("x4"));
				}
				else
				{
					SysLog(LogIcon.Error, "We did not get any valid response from device");
				}
			}
		}

		/// <summary>
		/// Returns a buffer of the read response header size plus uiDataSize, or null after logging
		/// an error. The size check keeps the int addition from overflowing: a value near
		/// uint.MaxValue is rejected before allocation, and an out-of-memory failure also gives
		/// null.
		/// </summary>
		private byte[] AllocateResponseBuffer(uint uiDataSize)
		{
			if (uiDataSize <= (uint)(int.MaxValue - cAdsReadResponse.SizeOf))
			{
				try
				{
					return new byte[cAdsReadResponse.SizeOf + (int)uiDataSize];
				}
				catch (OutOfMemoryException)
				{
				}
			}

			SysLog(LogIcon.Error, "Cannot allocate a buffer for " + uiDataSize + " bytes of response data");
			return null;
		}

		/// <summary>
		/// Disposes the component container that owns the image list and the timer.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the log list and the Test menu. The adapter submenu starts with only the
		/// "(default)" item, which Load expects at index 0. The image list keys follow the LogIcon
		/// order, and the timer fires every 1000 ms.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ADSConfig_Test));
			listView_Result = new ListView();
			columnHeader_DateTime = new ColumnHeader();
			columnHeader_Result = new ColumnHeader();
			imageList_SysLog = new ImageList(components);
			menuStrip_Test = new MenuStrip();
			fileToolStripMenuItem = new ToolStripMenuItem();
			toolStripMenuItem_TestOnce = new ToolStripMenuItem();
			toolStripMenuItem_TestContinous = new ToolStripMenuItem();
			toolStripSeparator_2 = new ToolStripSeparator();
			toolStripMenuItem_ReadSymbols = new ToolStripMenuItem();
			toolStripSeparator_4 = new ToolStripSeparator();
			toolStripMenuItem_Clear = new ToolStripMenuItem();
			toolStripMenuItem_AlwaysShowLast = new ToolStripMenuItem();
			toolStripSeparator_1 = new ToolStripSeparator();
			toolStripMenuItem_Adapter = new ToolStripMenuItem();
			LocalEndPoint = new ToolStripMenuItem();
			toolStripSeparator_3 = new ToolStripSeparator();
			timer_TestComms = new Timer(components);
			saveFileDialog = new SaveFileDialog();
			ToolStripMenuItem exitToolStripMenuItem = new ToolStripMenuItem();
			menuStrip_Test.SuspendLayout();
			SuspendLayout();

			// exitToolStripMenuItem
			exitToolStripMenuItem.Name = "exitToolStripMenuItem";
			exitToolStripMenuItem.ShortcutKeys = Keys.Alt | Keys.F4;
			exitToolStripMenuItem.Size = new Size(347, 24);
			exitToolStripMenuItem.Text = "&Exit";
			exitToolStripMenuItem.Click += new EventHandler(exitToolStripMenuItem_Click);

			// listView_Result
			listView_Result.Columns.AddRange(new ColumnHeader[] { columnHeader_DateTime, columnHeader_Result });
			listView_Result.Dock = DockStyle.Fill;
			listView_Result.FullRowSelect = true;
			listView_Result.GridLines = true;
			listView_Result.HideSelection = false;
			listView_Result.Location = new Point(0, 28);
			listView_Result.MultiSelect = false;
			listView_Result.Name = "listView_Result";
			listView_Result.Size = new Size(1072, 566);
			listView_Result.SmallImageList = imageList_SysLog;
			listView_Result.TabIndex = 0;
			listView_Result.UseCompatibleStateImageBehavior = false;
			listView_Result.View = View.Details;

			// columnHeader_DateTime
			columnHeader_DateTime.Text = "Timestamp";
			columnHeader_DateTime.Width = 200;

			// columnHeader_Result
			columnHeader_Result.Text = "Result";
			columnHeader_Result.Width = 2000;

			// imageList_SysLog
			imageList_SysLog.ImageStream = (ImageListStreamer)resources.GetObject("imageList_SysLog.ImageStream");
			imageList_SysLog.TransparentColor = Color.White;
			imageList_SysLog.Images.SetKeyName(0, "SysLog_Info.png");
			imageList_SysLog.Images.SetKeyName(1, "SysLog_Warning.png");
			imageList_SysLog.Images.SetKeyName(2, "SysLog_Error.png");

			// menuStrip_Test
			menuStrip_Test.Items.AddRange(new ToolStripItem[] { fileToolStripMenuItem });
			menuStrip_Test.Location = new Point(0, 0);
			menuStrip_Test.Name = "menuStrip_Test";
			menuStrip_Test.Size = new Size(1072, 28);
			menuStrip_Test.TabIndex = 1;
			menuStrip_Test.Text = "menuStrip_Test";

			// fileToolStripMenuItem
			fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
				toolStripMenuItem_TestOnce,
				toolStripMenuItem_TestContinous,
				toolStripSeparator_2,
				toolStripMenuItem_ReadSymbols,
				toolStripSeparator_4,
				toolStripMenuItem_Clear,
				toolStripMenuItem_AlwaysShowLast,
				toolStripSeparator_1,
				toolStripMenuItem_Adapter,
				toolStripSeparator_3,
				exitToolStripMenuItem });
			fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			fileToolStripMenuItem.Size = new Size(48, 24);
			fileToolStripMenuItem.Text = "&Test";

			// toolStripMenuItem_TestOnce
			toolStripMenuItem_TestOnce.Name = "toolStripMenuItem_TestOnce";
			toolStripMenuItem_TestOnce.Size = new Size(347, 24);
			toolStripMenuItem_TestOnce.Text = "&Read device status and version";
			toolStripMenuItem_TestOnce.Click += new EventHandler(toolStripMenuItem_TestOnce_Click);

			// toolStripMenuItem_TestContinous
			toolStripMenuItem_TestContinous.Name = "toolStripMenuItem_TestContinous";
			toolStripMenuItem_TestContinous.Size = new Size(347, 24);
			toolStripMenuItem_TestContinous.Text = "&Continous read device status and version";
			toolStripMenuItem_TestContinous.Click += new EventHandler(toolStripMenuItem_TestContinous_Click);

			// toolStripSeparator_2
			toolStripSeparator_2.Name = "toolStripSeparator_2";
			toolStripSeparator_2.Size = new Size(344, 6);

			// toolStripMenuItem_ReadSymbols
			toolStripMenuItem_ReadSymbols.Name = "toolStripMenuItem_ReadSymbols";
			toolStripMenuItem_ReadSymbols.Size = new Size(347, 24);
			toolStripMenuItem_ReadSymbols.Text = "Read all device S&ymbols and Data Types";
			toolStripMenuItem_ReadSymbols.Click += new EventHandler(toolStripMenuItem_ReadSymbols_Click);

			// toolStripSeparator_4
			toolStripSeparator_4.Name = "toolStripSeparator_4";
			toolStripSeparator_4.Size = new Size(344, 6);

			// toolStripMenuItem_Clear
			toolStripMenuItem_Clear.Name = "toolStripMenuItem_Clear";
			toolStripMenuItem_Clear.Size = new Size(347, 24);
			toolStripMenuItem_Clear.Text = "C&lear log list";
			toolStripMenuItem_Clear.Click += new EventHandler(toolStripMenuItem_Clear_Click);

			// toolStripMenuItem_AlwaysShowLast
			toolStripMenuItem_AlwaysShowLast.CheckOnClick = true;
			toolStripMenuItem_AlwaysShowLast.Name = "toolStripMenuItem_AlwaysShowLast";
			toolStripMenuItem_AlwaysShowLast.Size = new Size(347, 24);
			toolStripMenuItem_AlwaysShowLast.Text = "&Always show last row";

			// toolStripSeparator_1
			toolStripSeparator_1.Name = "toolStripSeparator_1";
			toolStripSeparator_1.Size = new Size(344, 6);

			// toolStripMenuItem_Adapter
			toolStripMenuItem_Adapter.DropDownItems.AddRange(new ToolStripItem[] { LocalEndPoint });
			toolStripMenuItem_Adapter.Name = "toolStripMenuItem_Adapter";
			toolStripMenuItem_Adapter.Size = new Size(347, 24);
			toolStripMenuItem_Adapter.Text = "&Select Local IP Endpoint";

			// LocalEndPoint
			LocalEndPoint.Name = "LocalEndPoint";
			LocalEndPoint.Size = new Size(135, 24);
			LocalEndPoint.Text = "(default)";
			LocalEndPoint.Click += new EventHandler(LocalEndPoint_Click);

			// toolStripSeparator_3
			toolStripSeparator_3.Name = "toolStripSeparator_3";
			toolStripSeparator_3.Size = new Size(344, 6);

			// timer_TestComms
			timer_TestComms.Interval = 1000;
			timer_TestComms.Tick += new EventHandler(timer_TestComms_Tick);

			// saveFileDialog
			saveFileDialog.Filter = "ADS Driver files|*.adr|All files|*.*";

			// ADSConfig_Test
			AutoScaleDimensions = new SizeF(8F, 16F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(1072, 594);
			Controls.Add(listView_Result);
			Controls.Add(menuStrip_Test);
			Icon = (Icon)resources.GetObject("$this.Icon");
			MainMenuStrip = menuStrip_Test;
			Name = "ADSConfig_Test";
			Text = "ADSConfig_Test";
			Load += new EventHandler(ADSConfig_Test_Load);
			FormClosing += new FormClosingEventHandler(ADSConfig_Test_FormClosing);
			menuStrip_Test.ResumeLayout(false);
			menuStrip_Test.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}

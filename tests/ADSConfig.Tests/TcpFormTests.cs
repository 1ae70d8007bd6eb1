using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Helper;
using Xunit;

namespace nsADSConfig.Tests
{
    /// <summary>
    /// The TCP test form, created and filled as the main window's button_Test_Click does, against
    /// the device stand-in.
    /// </summary>
    public class TcpFormTests
    {
        internal static ADSConfig_Test_TCP OpenTcpForm(bool keepIni = false)
        {
            if (!keepIni)
                File.Delete(Ui.IniPath);
            ADSConfig_Test_TCP form = new ADSConfig_Test_TCP();
            form.CreateControl();
            // These fields are set directly, as the main window passes them before showing the
            // form.
            form.sLocalAMSAddress = "1.2.3.4.1.1";
            form.sRemoteIPAddress = Device.Ip;
            form.sRemoteAMSAddress = Device.NetId;
            form.Show();
            Ui.Pump();
            return form;
        }

        [Fact]
        public void ReadStatusAndVersionShowsTheDeviceOrTheErrorOfAnotherPort()
        {
            ADSConfig_Test_TCP form = OpenTcpForm();

            Ui.Get<ToolStripMenuItem>(form, "toolStripMenuItem_TestOnce").PerformClick();
            Assert.Contains("Device did respond ok, PLC version " + Device.Version + ", PLC name '" + Device.Host + "', ADS Status: " + Device.State + " (router setup seems to be ok)", Ui.Log(form));

            Ui.Item(Ui.Get<ToolStripMenuItem>(form, "toolStripMenuItem_RemoteAMSPort"), "802").PerformClick();
            Ui.Get<ToolStripMenuItem>(form, "toolStripMenuItem_TestOnce").PerformClick();
            Assert.Contains("We got an AMS/ADS error code in the response: 0x0006", Ui.Log(form));
            form.Close();
            // The chosen port is written to the ini when the form closes.
            Assert.Equal(802, IniFile.GetIniFileInt("General", "RemoteAMSPort", 0));
        }

        /// <summary>
        /// Relays one connection from loopback to the device and hands each answer on in two
        /// pieces: the AMS/TCP header, then after a pause the rest.
        /// </summary>
        static TcpListener SplittingRelay()
        {
            // The test points the form at loopback, and the form connects on this same port, so
            // the relay must listen on it. Tests run one at a time, so the port is free.
            TcpListener relay = new TcpListener(IPAddress.Loopback, 48898);
            relay.Start();
            Task.Run(() =>
            {
                // Only one connection is accepted. The loop ends when the form closes its side.
                using (TcpClient form = relay.AcceptTcpClient())
                using (TcpClient device = new TcpClient(Device.Ip, 48898))
                {
                    // NoDelay makes the 6-byte piece go out on its own rather than merged with the
                    // rest.
                    form.NoDelay = true;
                    byte[] request;
                    while ((request = ReadPacket(form.GetStream())) != null)
                    {
                        device.GetStream().Write(request, 0, request.Length);
                        byte[] answer = ReadPacket(device.GetStream());
                        // The answer is sent as its 6-byte header, then after 100 ms the
                        // remainder, so the form's first read sees only part of the answer.
                        form.GetStream().Write(answer, 0, 6);
                        Thread.Sleep(100);
                        form.GetStream().Write(answer, 6, answer.Length - 6);
                    }
                }
            });
            return relay;
        }

        static byte[] ReadPacket(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            byte[] header = reader.ReadBytes(6);
            // Header bytes 2 to 5 give the length of the remainder: a length of 32 makes a 38-byte
            // packet. Fewer than 6 bytes means the stream has ended, which stops the relay loop.
            return header.Length < 6 ? null : header.Concat(reader.ReadBytes(BitConverter.ToInt32(header, 2))).ToArray();
        }

        [Fact]
        public void AnAnswerWhoseHeadersArriveInPiecesIsRead()
        {
            TcpListener relay = SplittingRelay();
            ADSConfig_Test_TCP form = OpenTcpForm();
            // The address is changed after opening, so the test request goes through the relay.
            form.sRemoteIPAddress = IPAddress.Loopback.ToString();

            Ui.Get<ToolStripMenuItem>(form, "toolStripMenuItem_TestOnce").PerformClick();
            Assert.Contains("Device did respond ok, PLC version " + Device.Version + ", PLC name '" + Device.Host + "', ADS Status: " + Device.State + " (router setup seems to be ok)", Ui.Log(form));
            form.Close();
            // Stopping frees the port for later tests.
            relay.Stop();
        }

        [Fact]
        public void ContinuousTestRunsRoundsUntilTheSecondClick()
        {
            ADSConfig_Test_TCP form = OpenTcpForm();
            Ui.RunContinuousTestUntilTheSecondClick(form);
        }

        [Fact]
        public void TheChosenLocalEndpointIsUsedForTheConnection()
        {
            ADSConfig_Test_TCP form = OpenTcpForm();
            ToolStripMenuItem adapters = Ui.Get<ToolStripMenuItem>(form, "toolStripMenuItem_Adapter");
            List<string> addresses = IPStuff.GetMyIPAddresses().Select(ip => ip.ToString()).ToList();

            // The menu lists "(default)" first, then each local address in the order
            // GetMyIPAddresses returns them.
            Assert.Equal(new[] { "(default)" }.Concat(addresses), adapters.DropDownItems.Cast<ToolStripItem>().Select(item => item.Text));

            Ui.Item(adapters, addresses.Last()).PerformClick();
            Ui.Get<ToolStripMenuItem>(form, "toolStripMenuItem_TestOnce").PerformClick();
            // The device logs each sender's address, which shows the connection was bound to the
            // chosen adapter.
            Assert.StartsWith("AMS from " + addresses.Last() + ":", Device.Log().Last());
            form.Close();

            // The ini is kept, so the reopened form must restore the chosen adapter.
            form = OpenTcpForm(keepIni: true);
            Assert.True(Ui.Item(Ui.Get<ToolStripMenuItem>(form, "toolStripMenuItem_Adapter"), addresses.Last()).Checked);
            Ui.Get<ToolStripMenuItem>(form, "toolStripMenuItem_TestOnce").PerformClick();
            Assert.StartsWith("AMS from " + addresses.Last() + ":", Device.Log().Last());
            form.Close();
            Assert.Equal(addresses.Last(), IniFile.GetIniFileString("General", "LocalEndPointAdapter", ""));
        }

        [Fact]
        public void ReadAllSymbolsSavesTheSymbolFile()
        {
            ADSConfig_Test_TCP form = OpenTcpForm();
            string file = Path.Combine(Path.GetTempPath(), "tcp-" + System.Guid.NewGuid() + ".adr");

            List<string> messages = Ui.Answering(() => Ui.Get<ToolStripMenuItem>(form, "toolStripMenuItem_ReadSymbols").PerformClick(),
                DialogResult.Yes, Ui.Get<SaveFileDialog>(form, "saveFileDialog"), file);

            // The save question is the only message box, and it is answered Yes.
            Assert.Equal(new[] { "Do you wish to save the symbol table to a binary format file readable by the Citect driver?" }, messages);
            Assert.Contains("We uploaded " + Device.Symbols().Count + " symbols and 0 datatypes", Ui.Log(form));
            Assert.Contains("Saved symbol table to '" + file + "'", Ui.Log(form));
            // The saved file must read back as exactly the device's symbol list.
            Assert.Equal(Device.Symbols(), Adr.ReadSymbols(File.ReadAllBytes(file)));
            form.Close();
        }
    }
}

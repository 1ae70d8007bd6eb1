using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace nsADSConfig.Tests
{
    /// <summary>
    /// The DLL test form, created and filled as the main window's button_Test_DLL_Click does, through
    /// the loader and TcAdsDll stand-ins to the device stand-in.
    /// </summary>
    public class DllFormTests
    {
        static ADSConfig_Test_DLL OpenDllForm()
        {
            // Removing the ini keeps settings saved by an earlier test, such as a chosen port, out
            // of this form.
            File.Delete(Ui.IniPath);
            ADSConfig_Test_DLL form = new ADSConfig_Test_DLL();
            // The handle is created before the remote address is set and the form is shown, in the
            // same order the main window uses.
            form.CreateControl();
            form.sRemoteAMSAddress = Device.NetId;
            // Opening must raise no message box. Answering also dismisses any box that would
            // otherwise block Show.
            Assert.Empty(Ui.Answering(() => form.Show()));
            return form;
        }

        static void Click(Form form, string item)
        {
            Ui.Get<ToolStripMenuItem>(form, item).PerformClick();
        }

        [Fact]
        public void OpeningLogsThePortAndTheLocalNetId()
        {
            ADSConfig_Test_DLL form = OpenDllForm();

            Assert.Matches(new Regex(@"^Successfully issued AdsPortOpenEx \(returned port number [1-9]\d*\)$"), Ui.Log(form)[0]);
            // ADS_LOCAL_NETID overrides the expected local NetId. Without it the test expects
            // 127.0.0.1.1.1.
            Assert.Equal("The TwinCAT system has local AMS NetId " + (Environment.GetEnvironmentVariable("ADS_LOCAL_NETID") ?? "127.0.0.1.1.1") +
                ", ensure this address is in the target device's router.", Ui.Log(form)[1]);
            form.Close();
        }

        [Fact]
        public void ReadStatusAndVersionShowsTheDeviceOrTheErrorOfAnotherPort()
        {
            ADSConfig_Test_DLL form = OpenDllForm();

            Click(form, "toolStripMenuItem_TestOnce");
            Assert.Contains("Device did respond ok, PLC version " + Device.Version + ", PLC name '" + Device.Host + "', ADS Status: " + Device.State + " (router setup seems to be ok)", Ui.Log(form));

            Ui.Item(Ui.Get<ToolStripMenuItem>(form, "toolStripMenuItem_RemoteAMSPort"), "802").PerformClick();
            Click(form, "toolStripMenuItem_TestOnce");
            // Unlike the TCP form, this form reports the error as a plain decimal code.
            Assert.Equal("Device did respond but we got an error code when reading version and status, error: 6", Ui.Log(form).Last());
            form.Close();
        }

        [Fact]
        public void ContinuousTestRunsRoundsUntilTheSecondClick()
        {
            ADSConfig_Test_DLL form = OpenDllForm();
            Ui.RunContinuousTestUntilTheSecondClick(form);
        }

        [Fact]
        public void ReadAllSymbolsSavesTheSameFileAsTheTcpForm()
        {
            string dllFile = Path.Combine(Path.GetTempPath(), "dll-" + Guid.NewGuid() + ".adr");
            string tcpFile = Path.Combine(Path.GetTempPath(), "tcp-" + Guid.NewGuid() + ".adr");
            ADSConfig_Test_DLL form = OpenDllForm();

            Ui.Answering(() => Click(form, "toolStripMenuItem_ReadSymbols"), DialogResult.Yes, Ui.Get<SaveFileDialog>(form, "saveFileDialog"), dllFile);
            Assert.Contains("We uploaded " + Device.Symbols().Count + " symbols and 0 datatypes", Ui.Log(form));
            Assert.Contains("Saved symbol table to '" + dllFile + "'", Ui.Log(form));
            form.Close();

            ADSConfig_Test_TCP tcpForm = TcpFormTests.OpenTcpForm();
            Ui.Answering(() => Click(tcpForm, "toolStripMenuItem_ReadSymbols"), DialogResult.Yes, Ui.Get<SaveFileDialog>(tcpForm, "saveFileDialog"), tcpFile);
            tcpForm.Close();
            // The two forms reach the device by different routes, yet their symbol files must be
            // byte for byte the same.
            Assert.Equal(File.ReadAllBytes(tcpFile), File.ReadAllBytes(dllFile));
        }
    }
}

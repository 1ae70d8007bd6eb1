using System.IO;
using System.Linq;
using System.Windows.Forms;
using nsADSConfig;
using Xunit;

namespace nsADSConfig.Tests
{
    /// <summary>
    /// The main window's search, find and add route against the device stand-in.
    /// </summary>
    public class DeviceSearchTests
    {
        static T OpenMain<T>() where T : Form, new()
        {
            // Deleting the file at Ui.IniPath makes every window start from default settings, not
            // from what an earlier test saved.
            File.Delete(Ui.IniPath);
            T main = new T();
            main.Show();
            Ui.Pump();
            return main;
        }

        static ListViewItem[] Rows(Form main)
        {
            return Ui.Get<ListView>(main, "listView_Devices").Items.Cast<ListViewItem>().ToArray();
        }

        static bool IsTheDevice(ListViewItem row)
        {
            return row.Text == Device.Host && row.SubItems[1].Text == Device.Ip && row.SubItems[2].Text == Device.NetId && row.SubItems[3].Text == Device.Version;
        }

        [Fact]
        public void BroadcastSearchListsTheDevice()
        {
            ADSConfig_Main main = OpenMain<ADSConfig_Main>();

            // An empty result from Ui.Answering means the click raised no message.
            Assert.Empty(Ui.Answering(() => Ui.Get<Button>(main, "button_Broadcast").PerformClick()));

            Assert.Contains(Rows(main), IsTheDevice);
            main.Dispose();
        }

        [Fact]
        public void FindDeviceByAddressOrHostNameOrRefusesANameThatDoesNotResolve()
        {
            ADSConfig_Main main = OpenMain<ADSConfig_Main>();
            TextBox address = Ui.Get<TextBox>(main, "textBox_DeviceAddress");

            foreach (string device in new[] { Device.Ip, Device.Name })
            {
                address.Text = device;
                Assert.Empty(Ui.Answering(() => Ui.Get<Button>(main, "button_FindDevice").PerformClick()));
                Assert.True(IsTheDevice(Assert.Single(Rows(main))), device);
            }

            int logLines = Device.Log().Count;
            address.Text = "no-such-device.invalid";
            Assert.Equal(new[] { "Invalid IP address or DNS name!" }, Ui.Answering(() => Ui.Get<Button>(main, "button_FindDevice").PerformClick()));
            Assert.Empty(Rows(main));
            Assert.Equal(logLines, Device.Log().Count);
            main.Dispose();
        }

        static string[] AddRoute(Form main, string routeName, string password, bool temporary)
        {
            Ui.Get<TextBox>(main, "textBox_RouteName").Text = routeName;
            Ui.Get<TextBox>(main, "textBox_IPAddressOrHostName").Text = "io-server";
            Ui.Get<TextBox>(main, "textBox_Password").Text = password;
            Ui.Get<RadioButton>(main, temporary ? "radioButton_RouteTemporary" : "radioButton_RouteStatic").Checked = true;
            return Ui.Answering(() => Ui.Get<Button>(main, "button_AddRoute").PerformClick()).ToArray();
        }

        [Fact]
        public void AddRouteWithTheRightPasswordAddsAStaticRouteByAddressOrATemporaryOneByHostName()
        {
            ADSConfig_Main main = OpenMain<ADSConfig_Main>();
            Ui.Get<TextBox>(main, "textBox_DeviceAddress").Text = Device.Ip;
            string netId = Ui.Get<TextBox>(main, "textBox_LocalAMSAddress").Text;

            Assert.Equal(new[] { "Route was added to the remote device." }, AddRoute(main, "Citect-Static", "1", false));
            Assert.Equal("route added: name 'Citect-Static', NetId " + netId + ", host 'io-server', static", Device.Log().Last());

            Ui.Get<TextBox>(main, "textBox_DeviceAddress").Text = Device.Name;
            Assert.Equal(new[] { "Route was added to the remote device." }, AddRoute(main, "Citect-Temporary", "1", true));
            Assert.Equal("route added: name 'Citect-Temporary', NetId " + netId + ", host 'io-server', temporary", Device.Log().Last());
            main.Dispose();
        }

        [Fact]
        public void AddRouteReportsAWrongPasswordAnEmptyRouteNameAndASilentDevice()
        {
            ADSConfig_Main main = OpenMain<ADSConfig_Main>();
            TextBox address = Ui.Get<TextBox>(main, "textBox_DeviceAddress");
            address.Text = Device.Ip;

            Assert.Equal(new[] { "Reading/writing was not permitted! Wrong Username/password?" }, AddRoute(main, "Citect", "wrong", false));
            Assert.StartsWith("route refused", Device.Log().Last());

            int logLines = Device.Log().Count;
            // An empty route name is refused before anything is sent, so the log count stays the
            // same.
            Assert.Equal(new[] { "Route name is invalid!" }, AddRoute(main, "", "1", false));
            Assert.Equal(logLines, Device.Log().Count);

            // Nothing answers at NoDeviceIp, so the window reports a silent device.
            address.Text = Device.NoDeviceIp;
            Assert.Equal(new[] { "The remote device did not answer!" }, AddRoute(main, "Citect", "1", false));
            main.Dispose();
        }

        [Fact]
        public void TheOlderMainWindowFindsTheDeviceAndAddsARouteByHostName()
        {
            // global:: names the ADSConfig namespace from the root, apart from the
            // nsADSConfig.ADSConfig_Main used elsewhere.
            global::ADSConfig.ADSConfig_Main main = OpenMain<global::ADSConfig.ADSConfig_Main>();
            Ui.Get<TextBox>(main, "textBox_DeviceAddress").Text = Device.Name;
            string netId = Ui.Get<TextBox>(main, "textBox_LocalAMSAddress").Text;

            Assert.Empty(Ui.Answering(() => Ui.Get<Button>(main, "button_FindDevice").PerformClick()));
            Assert.True(IsTheDevice(Assert.Single(Rows(main))));

            Assert.Equal(new[] { "Route was added to the remote device." }, AddRoute(main, "Citect-Older", "1", false));
            Assert.Equal("route added: name 'Citect-Older', NetId " + netId + ", host 'io-server', static", Device.Log().Last());
            main.Dispose();
        }

        [Fact]
        public void TestButtonsNeedAnAddressARowAndForTcpAValidLocalAmsAddress()
        {
            ADSConfig_Main main = OpenMain<ADSConfig_Main>();
            Button tcp = Ui.Get<Button>(main, "button_Test_TCP"), dll = Ui.Get<Button>(main, "button_Test_DLL");
            TextBox localAms = Ui.Get<TextBox>(main, "textBox_LocalAMSAddress");
            ListViewItem row = Ui.Get<ListView>(main, "listView_Devices").Items.Add("PLC");
            row.SubItems.Add("plc-host");
            row.SubItems.Add("5.0.0.1.1.1");
            row.SubItems.Add("3.1.4024");

            // A valid six-part local AMS address, so only the missing row selection keeps both
            // buttons off.
            localAms.Text = "1.2.3.4.1.1";
            Assert.False(tcp.Enabled || dll.Enabled);
            // Selecting the row copies its address into textBox_DeviceAddress, seen after Pump.
            row.Selected = true;
            Ui.Pump();
            Assert.Equal("plc-host", Ui.Get<TextBox>(main, "textBox_DeviceAddress").Text);
            Assert.True(tcp.Enabled && dll.Enabled);

            // Five parts, a part over 255 and a non-number each turn off only the TCP test; the
            // DLL test does not depend on the local AMS address.
            foreach (string invalid in new[] { "1.2.3.4.1", "1.2.3.4.1.256", "1.2.3.x.1.1" })
            {
                localAms.Text = invalid;
                Assert.False(tcp.Enabled, invalid);
                Assert.True(dll.Enabled, invalid);
            }

            // An empty device address turns both buttons off even with a row selected.
            Ui.Get<TextBox>(main, "textBox_DeviceAddress").Text = "";
            Assert.False(tcp.Enabled || dll.Enabled);
            main.Dispose();
        }
    }
}

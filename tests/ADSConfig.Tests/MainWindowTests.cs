using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Helper;
using nsADSConfig;
using Xunit;

namespace nsADSConfig.Tests
{
    public class MainWindowTests
    {
        [Fact]
        public void StartOpensTheMainWindowWithTheDefaultSettings()
        {
            File.Delete(Ui.IniPath);
            Form[] before = Application.OpenForms.Cast<Form>().ToArray();
            ADSConfig_Main shown = null;
            bool controlsShown = false;
            string[] defaults = null;
            // Main runs its own message loop and does not return while the window is open. This
            // timer, ticking every 200 ms on that loop, inspects and closes the window. After 50
            // ticks (about 10 s) it ends the loop, so a window that never appears fails the test
            // instead of hanging it.
            Timer timer = new Timer { Interval = 200 };
            int ticks = 0;
            timer.Tick += (sender, e) =>
            {
                if (++ticks > 50)
                    Application.ExitThread();
                // Forms that were already open are excluded, so a window left behind by another
                // test is not mistaken for this one.
                shown = Application.OpenForms.OfType<ADSConfig_Main>().FirstOrDefault(form => form.Visible && !before.Contains(form));
                if (shown == null)
                    return;
                // The timer is stopped before Close because closing the window ends Main's loop.
                timer.Stop();
                controlsShown = Ui.Get<Button>(shown, "button_Broadcast").Visible && Ui.Get<ListView>(shown, "listView_Devices").Visible && Ui.Get<Button>(shown, "button_AddRoute").Visible;
                defaults = new[] { Ui.Get<TextBox>(shown, "textBox_UserName").Text, Ui.Get<TextBox>(shown, "textBox_LocalAMSAddress").Text,
                    Ui.Get<RadioButton>(shown, "radioButton_RouteStatic").Checked.ToString(), Ui.Get<CheckBox>(shown, "checkBox_ShowTooltip").Checked.ToString() };
                shown.Close();
            };
            timer.Start();

            // Main is a non-public static method, so it is reached through reflection. The call
            // returns only once the window has closed.
            typeof(ADSConfig_Main).Assembly.GetType("nsADSConfig.ADSConfig").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

            Assert.NotNull(shown);
            Assert.True(controlsShown);
            Assert.True(shown.IsDisposed);
            Assert.Equal(new[] { "Administrator", IPStuff.GetMyIPAddresses()[0] + ".1.1", "True", "True" }, defaults);
        }

        [Fact]
        public void LoadShowsTheIniSettingsAndCloseWritesTheFieldsBack()
        {
            File.WriteAllText(Ui.IniPath, "[General]\r\nDeviceAddress=plc-7\r\nLocalAMSAddress=1.2.3.4.1.1\r\nRouteName=Citect-Server\r\n" +
                "IPAddressOrHostName=io-server\r\nUserName=operator\r\nRouteStatic=0\r\nShowToolTip=0\r\n");
            ADSConfig_Main main = new ADSConfig_Main();
            main.Show();
            // Pumping lets the Load handler run and fill the fields from the ini.
            Ui.Pump();

            Assert.Equal("plc-7", Ui.Get<TextBox>(main, "textBox_DeviceAddress").Text);
            Assert.Equal("1.2.3.4.1.1", Ui.Get<TextBox>(main, "textBox_LocalAMSAddress").Text);
            Assert.Equal("Citect-Server", Ui.Get<TextBox>(main, "textBox_RouteName").Text);
            Assert.Equal("io-server", Ui.Get<TextBox>(main, "textBox_IPAddressOrHostName").Text);
            Assert.Equal("operator", Ui.Get<TextBox>(main, "textBox_UserName").Text);
            // RouteStatic=0 selects the temporary route.
            Assert.True(Ui.Get<RadioButton>(main, "radioButton_RouteTemporary").Checked);
            Assert.False(Ui.Get<CheckBox>(main, "checkBox_ShowTooltip").Checked);

            Ui.Get<TextBox>(main, "textBox_DeviceAddress").Text = "plc-8";
            Ui.Get<TextBox>(main, "textBox_UserName").Text = "engineer";
            Ui.Get<TextBox>(main, "textBox_Password").Text = "secret";
            Ui.Get<RadioButton>(main, "radioButton_RouteStatic").Checked = true;
            Ui.Get<CheckBox>(main, "checkBox_ShowTooltip").Checked = true;
            main.Close();

            Assert.Equal("plc-8", IniFile.GetIniFileString("General", "DeviceAddress", ""));
            Assert.Equal("engineer", IniFile.GetIniFileString("General", "UserName", ""));
            // RouteName was not edited, but it is still written back unchanged on close.
            Assert.Equal("Citect-Server", IniFile.GetIniFileString("General", "RouteName", ""));
            Assert.Equal(1, IniFile.GetIniFileInt("General", "RouteStatic", -1));
            Assert.Equal(1, IniFile.GetIniFileInt("General", "ShowToolTip", -1));
            // The password is never written to the ini.
            Assert.DoesNotContain("secret", File.ReadAllText(Ui.IniPath));
        }

        [Fact]
        public void IniFileRules()
        {
            File.WriteAllText(Ui.IniPath, "[General]\r\nSearchTimeout=fast\r\nUserName=operator\r\n[SymbolForm]\r\nUseCitectArray=1\r\n");

            // A value that is not a number falls back to the given default.
            Assert.Equal(500, IniFile.GetIniFileInt("General", "SearchTimeout", 500));
            Assert.Equal("none", IniFile.GetIniFileString("General", "RouteName", "none"));
            // Keys are looked up per section. UserName exists only under General, so it is not
            // found under SymbolForm.
            Assert.Equal(0, IniFile.GetIniFileInt("SymbolForm", "UserName", 0));

            IniFile.WriteIniFileString("General", "UserName", "engineer");
            IniFile.WriteIniFileInt("General", "SearchTimeout", 800);
            IniFile.WriteIniFileString("Other", "Key", "value");

            // Writes replace an existing key in place and keep the order of sections and keys. A
            // new section is appended at the end.
            Assert.Equal(new[] { "[General]", "SearchTimeout=800", "UserName=engineer", "[SymbolForm]", "UseCitectArray=1", "[Other]", "Key=value" },
                File.ReadAllLines(Ui.IniPath));
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace nsADSConfig.Tests
{
    /// <summary>
    /// Reaches a form's controls and answers the dialogs it opens, as a user would.
    /// </summary>
    public static class Ui
    {
        public static readonly string IniPath = Path.Combine(Path.GetDirectoryName(typeof(nsADSConfig.ADSConfig_Main).Assembly.Location), "ADSConfig.ini");

        public static T Get<T>(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null)
                    return (T)field.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        /// <summary>
        /// The messages of a test form's log list.
        /// </summary>
        public static List<string> Log(Form form)
        {
            return Get<ListView>(form, "listView_Result").Items.Cast<ListViewItem>().Select(row => row.SubItems[1].Text).ToList();
        }

        public static ToolStripMenuItem Item(ToolStripMenuItem menu, string text)
        {
            return menu.DropDownItems.OfType<ToolStripMenuItem>().Single(item => item.Text == text);
        }

        /// <summary>
        /// A test form's continuous test: the first click starts rounds, one a second, each
        /// answered by the device; the second click stops them. The form is closed at the end.
        /// </summary>
        public static void RunContinuousTestUntilTheSecondClick(Form form)
        {
            ToolStripMenuItem continuous = Get<ToolStripMenuItem>(form, "toolStripMenuItem_TestContinous");

            continuous.PerformClick();
            Pump(2700);
            Assert.Contains("Running continous test #2", Log(form));
            Assert.True(Log(form).Count(line => line.StartsWith("Device did respond ok")) >= 2);

            continuous.PerformClick();
            Assert.False(continuous.Checked);
            int lines = Log(form).Count;
            Pump(1500);
            Assert.Equal(lines, Log(form).Count);
            form.Close();
        }

        public static void Pump(int milliseconds = 50)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            do { Application.DoEvents(); System.Threading.Thread.Sleep(5); } while (DateTime.Now < end);
        }

        /// <summary>
        /// Runs the action; each message box that opens meanwhile has its text recorded and is
        /// answered with its button for reply (else its first); a file dialog of fileDialog gets
        /// fileName typed in and accepted.
        /// </summary>
        public static List<string> Answering(Action action, DialogResult reply = DialogResult.OK, FileDialog fileDialog = null, string fileName = null)
        {
            List<string> messages = new List<string>();
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form.GetType().Name != "MessageBoxForm" || !form.Visible)
                        continue;
                    messages.Add(Get<string>(form, "msgbox_text"));
                    Button[] buttons = Get<Button[]>(form, "buttons").Where(b => b != null).ToArray();
                    (buttons.FirstOrDefault(b => b.DialogResult == reply) ?? buttons[0]).PerformClick();
                }
                if (fileDialog != null)
                {
                    Button accept = Get<Button>(fileDialog, "openSaveButton");
                    Form form = accept.FindForm();
                    if (form != null && form.Visible)
                    {
                        Get<ComboBox>(fileDialog, "fileNameComboBox").Text = fileName;
                        accept.PerformClick();
                    }
                }
            };
            timer.Start();
            try
            {
                action();
                Pump(300);
            }
            finally
            {
                timer.Stop();
                timer.Dispose();
            }
            return messages;
        }
    }
}

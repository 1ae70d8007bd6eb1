using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Helper;
using Xunit;

namespace nsADSConfig.Tests
{
    /// <summary>
    /// The symbol form as the main window opens it, reading a symbol file that the test writes from
    /// the device stand-in's symbol list, through the loader and ADSSymbol stand-ins.
    /// </summary>
    public class SymbolFormTests
    {
        /// <summary>
        /// These are the expected cells for MAIN.bStart in column order. Column 0 is the variable
        /// name and column 5 the comment. The last two cells are compared as the file gives them.
        /// </summary>
        static readonly string[] bStart = { "MAIN.bStart", "BOOL", "MAIN.bStart", "DIGITAL", "MAIN_bStart", "Start button", "16416", "0" };

        /// <summary>
        /// keepIni lets a test reopen the form with the settings the previous form saved on close.
        /// </summary>
        static ADSConfig_Symbol OpenSymbolForm(bool keepIni = false)
        {
            if (!keepIni)
                File.Delete(Ui.IniPath);
            ADSConfig_Main main = new ADSConfig_Main();
            main.Show();
            // The main window's button opens the form, and no message box may appear while it
            // does.
            Assert.Empty(Ui.Answering(() => Ui.Get<Button>(main, "button_Symbols").PerformClick()));
            // The main window keeps the form in its SymbolForm field.
            ADSConfig_Symbol form = Ui.Get<ADSConfig_Symbol>(main, "SymbolForm");
            // The main window is disposed together with the symbol form, so no test leaves a
            // hidden main window behind.
            form.FormClosed += (sender, e) => main.Dispose();
            return form;
        }

        static string WriteSymbolFile()
        {
            string file = Path.Combine(Path.GetTempPath(), "symbols-" + Guid.NewGuid() + ".adr");
            // The file is built from the device's own list, so expected names and counts follow
            // that list.
            File.WriteAllBytes(file, Adr.Write(Device.Symbols()));
            return file;
        }

        static List<string> OpenFile(ADSConfig_Symbol form, string file)
        {
            return Ui.Answering(() => Ui.Get<ToolStripMenuItem>(form, "toolStripMenuItem_OpenFile").PerformClick(),
                DialogResult.OK, Ui.Get<OpenFileDialog>(form, "openFileDialog"), file);
        }

        static ListView Symbols(ADSConfig_Symbol form)
        {
            return Ui.Get<ListView>(form, "listView_Symbols");
        }

        static Dictionary<string, string[]> Rows(ADSConfig_Symbol form)
        {
            // The dictionary is keyed by variable name. ToDictionary throws on a duplicate name,
            // so a row listed twice fails the test.
            return Symbols(form).Items.Cast<ListViewItem>()
                .ToDictionary(row => row.Text, row => row.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(cell => cell.Text).ToArray());
        }

        static void Raise(Control control, string handler, EventArgs e)
        {
            // The protected OnXxx handlers are invoked directly, which raises the event as a click
            // or key press would.
            control.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
        }

        [Fact]
        public void OpenListsOneRowPerCompatibleSymbol()
        {
            ADSConfig_Symbol form = OpenSymbolForm();

            Assert.Empty(OpenFile(form, WriteSymbolFile()));

            Dictionary<string, string[]> rows = Rows(form);
            // By default only the six symbols with a Citect equivalent are listed. The LREAL,
            // struct and array symbols are left out.
            Assert.Equal(new[] { "MAIN.bStart", "MAIN.diCounter", "MAIN.iSpeed", "MAIN.rTemperature", "MAIN.sMessage", "MAIN.wStatus" }, rows.Keys.OrderBy(name => name));
            Assert.Equal(bStart, rows["MAIN.bStart"]);
            Assert.Equal(new[] { "MAIN.iSpeed", "INT", "MAIN.iSpeed", "INT", "MAIN_iSpeed", "Motor speed setpoint", "16416", "2" }, rows["MAIN.iSpeed"]);
            Assert.Equal(new[] { "UINT", "LONG", "REAL", "STRING" }, new[] { "MAIN.wStatus", "MAIN.diCounter", "MAIN.rTemperature", "MAIN.sMessage" }.Select(name => rows[name][3]));
            form.Close();
        }

        [Fact]
        public void IncompatibleTypesAndCitectArraysFollowTheMenu()
        {
            ADSConfig_Symbol form = OpenSymbolForm();
            string file = WriteSymbolFile();

            // This item toggles, and it starts checked. One click turns it off, so every symbol is
            // listed.
            Ui.Get<ToolStripMenuItem>(form, "toolStripMenuItem_IgnoreIncompatibleDataTypes").PerformClick();
            OpenFile(form, file);
            Dictionary<string, string[]> rows = Rows(form);
            Assert.Equal(Device.Symbols().Count, rows.Count);
            // An incompatible symbol shows its PLC type in parentheses as the Citect type and gets
            // an empty tag name.
            Assert.Equal(new[] { "GVL.lrSetpoint", "LREAL", "GVL.lrSetpoint", "(LREAL)", "" }, rows["GVL.lrSetpoint"].Take(5));
            Assert.Equal(new[] { "MAIN.stMotor", "(ST_Motor)", "" }, rows["MAIN.stMotor"].Skip(2).Take(3));
            Assert.Equal(new[] { "MAIN.aLevels", "(ARRAY [1..10] OF INT)", "" }, rows["MAIN.aLevels"].Skip(2).Take(3));

            Ui.Get<ToolStripMenuItem>(form, "toolStripMenuItem_UseCitectArray").PerformClick();
            OpenFile(form, file);
            // With Citect arrays on, ARRAY [1..10] OF INT becomes the address MAIN.aLevels[10] of
            // element type INT, and it gets a tag name.
            Assert.Equal(new[] { "MAIN.aLevels[10]", "INT", "MAIN_aLevels" }, Rows(form)["MAIN.aLevels"].Skip(2).Take(3));
            form.Close();

            // Both toggles are stored when the form closes.
            Assert.Equal(1, IniFile.GetIniFileInt("SymbolForm", "UseCitectArray", -1));
            Assert.Equal(0, IniFile.GetIniFileInt("SymbolForm", "IgnoreIncompatibleDataTypes", -1));
        }

        [Fact]
        public void AColumnClickSortsAscendingThenDescendingAndMarksTheHeader()
        {
            ADSConfig_Symbol form = OpenSymbolForm();
            OpenFile(form, WriteSymbolFile());
            ListView list = Symbols(form);
            Func<string[]> comments = () => list.Items.Cast<ListViewItem>().Select(row => row.SubItems[5].Text).ToArray();

            Raise(list, "OnColumnClick", new ColumnClickEventArgs(5));
            // Sorting ignores case.
            Assert.Equal(comments().OrderBy(text => text, StringComparer.OrdinalIgnoreCase), comments());
            Assert.Equal("Comment \u25B2", list.Columns[5].Text);

            Raise(list, "OnColumnClick", new ColumnClickEventArgs(5));
            Assert.Equal(comments().OrderByDescending(text => text, StringComparer.OrdinalIgnoreCase), comments());
            Assert.Equal("Comment \u25BC", list.Columns[5].Text);

            // Clicking another column sorts that column ascending and removes the arrow from the
            // previous header.
            Raise(list, "OnColumnClick", new ColumnClickEventArgs(0));
            Assert.Equal("Variable Name \u25B2", list.Columns[0].Text);
            Assert.Equal("Comment", list.Columns[5].Text);
            form.Close();
        }

        [Fact]
        public void SelectedRowsAreSavedAndCopiedWithTheCheckedColumnsAndAFailedSaveIsShown()
        {
            ADSConfig_Symbol form = OpenSymbolForm();
            OpenFile(form, WriteSymbolFile());
            ListView list = Symbols(form);
            ToolStripMenuItem columns = Ui.Get<ToolStripMenuItem>(form, "toolStripMenuItem_SelectColumns");
            // Unchecking these five columns leaves columns 0, 1 and 3 in the export.
            foreach (string column in new[] { "Symbols_CitectAddress", "Symbols_CitectTagName", "Symbols_Comment", "Symbols_Group", "Symbols_Offset" })
                ((ToolStripMenuItem)columns.DropDownItems[column]).PerformClick();

            Raise(list, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.A));
            Assert.Equal(list.Items.Count, list.SelectedItems.Count);

            // The export has one tab-separated line per selected row, CRLF between rows, no header
            // line and no trailing newline.
            string expected = string.Join("\r\n", list.Items.Cast<ListViewItem>().Select(row => row.Text + "\t" + row.SubItems[1].Text + "\t" + row.SubItems[3].Text));
            Assert.Contains("MAIN.bStart\tBOOL\tDIGITAL", expected);
            string txt = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid() + ".txt"), csv = Path.ChangeExtension(txt, ".csv");
            Func<string, List<string>> save = file => Ui.Answering(() => Ui.Get<ToolStripMenuItem>(form, "toolStripMenuItem_SaveTo").PerformClick(),
                DialogResult.OK, Ui.Get<SaveFileDialog>(form, "saveFileDialog"), file);
            // The extension picks the separator: .csv uses ';' and .txt uses tabs.
            foreach (string file in new[] { txt, csv })
                Assert.Empty(save(file));
            Assert.Equal(expected, File.ReadAllText(txt));
            Assert.Equal(expected.Replace('\t', ';'), File.ReadAllText(csv));
            // The dialog then accepts the existing name without asking, so the failure comes from
            // the write itself.
            Ui.Get<SaveFileDialog>(form, "saveFileDialog").OverwritePrompt = false;
            // Holding the file open with FileShare.None makes the form's write fail while the
            // dialog still succeeds.
            using (new FileStream(txt, FileMode.Open, FileAccess.Read, FileShare.None))
                Assert.Contains("Failed to save file '" + txt + "'", save(txt));

            Ui.Get<ToolStripMenuItem>(form, "toolStripMenuItem_CopyToClipBoard").PerformClick();
            Assert.Equal(expected, Clipboard.GetText());
            form.Close();

            // Unchecked columns are stored as 0 and checked ones as 1. Reopening restores them.
            Assert.Equal(0, IniFile.GetIniFileInt("SymbolForm", "Symbols_Comment", -1));
            Assert.Equal(1, IniFile.GetIniFileInt("SymbolForm", "Symbols_Type", -1));
            ADSConfig_Symbol reopened = OpenSymbolForm(true);
            Assert.False(((ToolStripMenuItem)Ui.Get<ToolStripMenuItem>(reopened, "toolStripMenuItem_SelectColumns").DropDownItems["Symbols_Comment"]).Checked);
            reopened.Close();
        }

        [Fact]
        public void AFileThatIsNotASymbolFileFailsToParse()
        {
            ADSConfig_Symbol form = OpenSymbolForm();
            string file = Path.Combine(Path.GetTempPath(), "not-symbols-" + Guid.NewGuid() + ".adr");
            File.WriteAllText(file, "[General]\r\nThis is a settings file, not a symbol file.\r\n");

            Assert.Equal(new[] { "Failed to parse file '" + file + "'" }, OpenFile(form, file));
            // A failed parse leaves the list empty.
            Assert.Empty(Symbols(form).Items);
            form.Close();
        }
    }
}

/*
 * Loads a binary symbol file through cADSSymbol, turns each tab-separated symbol record into one
 * list row, and copies or saves the selected rows. Shown calls ADSSymbol.Initialize before any
 * file can be opened, and if it fails every File entry except Exit is disabled. Load builds the
 * column-selection submenu that GetAllSelectedItems and FormClosing later read, so Load must run
 * before either. The "SymbolForm" section of the ini file holds the menu check states: Load reads
 * them and FormClosing writes them back.
 */
using System;
using System.Windows.Forms;

namespace nsADSConfig {
  public partial class ADSConfig_Symbol : Form {
    /// <summary>
    /// Created in Load. The fill in toolStripMenuItem_OpenFile_Click attaches it again, and
    /// ColumnClick changes its column and order.
    /// </summary>
    private ListViewColumnSorter lvwColumnSorter;
    public cADSSymbol ADSSymbol = new cADSSymbol();
        public ADSConfig_Symbol() {
            InitializeComponent();
        }

        private void ADSConfig_Symbol_Load(object sender, EventArgs e) {
      lvwColumnSorter = new ListViewColumnSorter();
      this.listView_Symbols.ListViewItemSorter = lvwColumnSorter;

      // If no value is stored, Use Citect Arrays starts unchecked and Ignore incompatible Data
      // Types starts checked.
      this.toolStripMenuItem_UseCitectArray.Checked = (Helper.IniFile.GetIniFileInt("SymbolForm", "UseCitectArray", 0) != 0);
      this.toolStripMenuItem_IgnoreIncompatibleDataTypes.Checked = (Helper.IniFile.GetIniFileInt("SymbolForm", "IgnoreIncompatibleDataTypes", 1) != 0); 

      // One checkable entry per list column. The column Tag is used as the entry's Name, its ini
      // key and its Tag, so GetAllSelectedItems can find the entry by name. Columns with no stored
      // value start checked.
      foreach (ColumnHeader column in this.listView_Symbols.Columns) {
        ToolStripMenuItem menuItem = new ToolStripMenuItem(column.Text);
        menuItem.CheckOnClick = true;
        menuItem.Tag = column.Tag;
        menuItem.Name = (string)column.Tag;
        menuItem.Checked = (Helper.IniFile.GetIniFileInt("SymbolForm", (string)column.Tag, 1) != 0);

        this.toolStripMenuItem_SelectColumns.DropDownItems.Add(menuItem);
      }
    }

    private void ADSConfig_Symbol_FormClosing(object sender, FormClosingEventArgs e) {
      Helper.IniFile.WriteIniFileInt("SymbolForm", "UseCitectArray", (this.toolStripMenuItem_UseCitectArray.Checked ? 1 : 0));
      Helper.IniFile.WriteIniFileInt("SymbolForm", "IgnoreIncompatibleDataTypes", (this.toolStripMenuItem_IgnoreIncompatibleDataTypes.Checked ? 1 : 0));

      // Every item in this dropdown was added in Load as a ToolStripMenuItem, so the cast in the
      // loop holds.
      foreach (ToolStripMenuItem menuItem in this.toolStripMenuItem_SelectColumns.DropDownItems) {
        Helper.IniFile.WriteIniFileInt("SymbolForm", (string)menuItem.Tag, (menuItem.Checked ? 1 : 0));
      }
    }

    private void exitToolStripMenuItem_Click(object sender, EventArgs e) {
            Close();
        }

        private void ADSConfig_Symbol_Shown(object sender, EventArgs e) {
            string sErrorMessage = "";
            if (!ADSSymbol.Initialize(ref sErrorMessage)) {
        MessageBox.Show(sErrorMessage + "\n\r\n\rFunctions will be disabled", "Load of ADSConfig.dll failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
        foreach (ToolStripItem toolstripitem in this.fileToolStripMenuItem.DropDownItems) {
          // The exact type check skips separators. Items with a null Tag, such as Open and the two
          // option items, are disabled, so only the item tagged "Exit" stays enabled.
          if (toolstripitem.GetType() == typeof(ToolStripMenuItem)) {
            if (toolstripitem.Tag == null) {
              toolstripitem.Enabled = false;
            } else if (!toolstripitem.Tag.ToString().Equals("Exit", StringComparison.OrdinalIgnoreCase)) {
              toolstripitem.Enabled = false;
            }
          }
        }
            }
        }

    private void toolStripMenuItem_OpenFile_Click(object sender, EventArgs e) {
      this.openFileDialog.InitialDirectory = Helper.IniFile.GetIniFileString("General", "InitialDirectory", this.openFileDialog.InitialDirectory);
      if (this.openFileDialog.ShowDialog() == DialogResult.OK) {
        Helper.IniFile.WriteIniFileString("General", "InitialDirectory", System.IO.Path.GetDirectoryName(this.openFileDialog.FileName));
        int iSymbols = 0;
        Cursor.Current = Cursors.WaitCursor;
        // Lets the wait cursor appear before ParseAddressFile blocks the UI thread.
        Application.DoEvents();
        if (this.ADSSymbol.ParseAddressFile(this.openFileDialog.FileName, this.toolStripMenuItem_UseCitectArray.Checked, ref iSymbols)) {
          this.listView_Symbols.BeginUpdate();
          this.listView_Symbols.Items.Clear();
          // The sorter is detached so that items added during the loop are not re-sorted one by
          // one. Attaching it again after the loop sorts the list once.
          this.listView_Symbols.ListViewItemSorter = null;
          for (int i = 0; i < iSymbols; i++) {
            // FullName TypeName CitectAddress CitectDataType CitectTag CitectComment CitectGroup CitectOffset
            string symbolInfo = this.ADSSymbol.GetSymbolInfo(i);
            // Each record needs at least 12 tab-separated fields, because indices up to 11 are
            // read.
            string[] symbolInfoArray = symbolInfo.Split(new[] { '\t' });
             // SubItems are added in the designer's column order, because GetAllSelectedItems
             // reads SubItems by column index.
             ListViewItem item = new ListViewItem(symbolInfoArray[7].Trim());
            item.SubItems.Add(symbolInfoArray[8].Trim());
            item.SubItems.Add(symbolInfoArray[10].Trim());
            item.SubItems.Add(symbolInfoArray[11].Trim());
            // if cipect datatype is indeterminable
            if (symbolInfoArray[11].Contains("(")) {
              // A data type containing "(" cannot be mapped, so its tag name is left empty.
              // Otherwise the name comes from field 7: "MAIN.fbPump.bRun" becomes
              // "MAIN_fbPump_bRun", and ".Global..x" becomes "Global_x" once "__" is collapsed and
              // the outer "_" is trimmed.
              item.SubItems.Add("");
            } else {
              // remove illegal citect tag chars
              item.SubItems.Add(symbolInfoArray[7].Replace('.', '_').Replace("__", "_").Trim(" _".ToCharArray()));
            }
            // Line breaks are removed so that each exported row stays on one line.
            item.SubItems.Add(symbolInfoArray[9].Trim().Replace("\r", "").Replace("\n", ""));
            item.SubItems.Add(symbolInfoArray[0].Trim());
            item.SubItems.Add(symbolInfoArray[1].Trim());
            // skip on incompatible datatype
            if (!this.toolStripMenuItem_IgnoreIncompatibleDataTypes.Checked
              || (!symbolInfoArray[11].Contains("("))) {
            // Records are skipped only when the ignore option is checked and the data type
            // contains "(".
            this.listView_Symbols.Items.Add(item);
            }
          }
          this.listView_Symbols.ListViewItemSorter = lvwColumnSorter;
          this.listView_Symbols.EndUpdate();
        } else {
          MessageBox.Show("Failed to parse file '" + this.openFileDialog.FileName + "'", "Parse failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }
      // Runs even when the dialog is cancelled or parsing fails.
      Cursor.Current = Cursors.Default;
    }

    // Implements the manual sorting of items by column.

    private void listView_Symbols_ColumnClick(object sender, ColumnClickEventArgs e) {
      // Clicking the same column again flips the order. Clicking a new column always starts
      // ascending.
      if (e.Column == lvwColumnSorter.SortColumn) {
        // Reverse the current sort direction for this column.
        if (lvwColumnSorter.Order == SortOrder.Ascending) {
          lvwColumnSorter.Order = SortOrder.Descending;
        } else {
          lvwColumnSorter.Order = SortOrder.Ascending;
        }
      } else {
        // Set the column number that is to be sorted; default to ascending.
        lvwColumnSorter.SortColumn = e.Column;
        lvwColumnSorter.Order = SortOrder.Ascending;
      }

      // Perform the sort with these new sort options.
      this.listView_Symbols.Sort();
      this.listView_Symbols.SetSortIcon(lvwColumnSorter.SortColumn, lvwColumnSorter.Order);
    }

    /// <summary>
    /// Joins the cells of each selected row that fall in checked columns with tabs, and joins the
    /// rows with CRLF. For example, two rows with only the name and type columns checked give
    /// "A\tBOOL\r\nB\tINT". A row whose checked cells are all empty is left out. With no selection
    /// the result is "".
    /// </summary>
    private string GetAllSelectedItems() {
      // loop through the items and assemble a string
      String OutputString = "";
      foreach (ListViewItem lvwi in this.listView_Symbols.SelectedItems) {
        string RowString = "";
        for (int Column = 0; Column < this.listView_Symbols.Columns.Count; Column++) {
          // Columns[Column] keeps creation order when the user drags columns, so this index still
          // matches the SubItems order.
          ToolStripMenuItem menu = (ToolStripMenuItem)this.toolStripMenuItem_SelectColumns.DropDownItems[(string)this.listView_Symbols.Columns[Column].Tag];
          if (menu.Checked) {
            if (RowString.Length > 0) {
              RowString += "\t";
            }
                    RowString += lvwi.SubItems[Column].Text;
                }
            }
        if (RowString.Length > 0) { // ignore rows containing no data (if the only displayed columns contains no data)
          if ((OutputString.Length > 0) && !OutputString.EndsWith("\r\n")) {
            OutputString += "\r\n"; // add a newline only to non-empty and rows not already terminated with a linebreak
            }
          OutputString += RowString;
            }
        }

      return OutputString;
    }

    private void toolStripMenuItem_CopyToClipBoard_Click(object sender, EventArgs e) {
      string OutputString = GetAllSelectedItems();
      // Clipboard.SetText rejects an empty string, so nothing is copied when no cells are
      // produced.
      if (OutputString.Length>0) {
      Clipboard.SetText(OutputString);     
      }
      }

    private void toolStripMenuItem_SaveTo_Click(object sender, EventArgs e) {
      string OutputString = GetAllSelectedItems();
      if (OutputString.Length>0) {
      this.saveFileDialog.InitialDirectory = Helper.IniFile.GetIniFileString("General", "InitialDirectory", this.saveFileDialog.InitialDirectory);
      // The default file name is the opened file's base name with ".txt".
      this.saveFileDialog.FileName = System.IO.Path.GetFileNameWithoutExtension(this.openFileDialog.FileName) + ".txt";
      if (this.saveFileDialog.ShowDialog() == DialogResult.OK) {
        Helper.IniFile.WriteIniFileString("General", "InitialDirectory", System.IO.Path.GetDirectoryName(this.saveFileDialog.FileName));
        try {
          // save the data
          GetAllSelectedItems();
            // For a .csv target, tabs become semicolons. Any other extension keeps the
            // tab-separated text.
            if (this.saveFileDialog.FileName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase)) {
              // Both branches write ISO-8859-1 text.
              System.IO.File.WriteAllText(this.saveFileDialog.FileName, OutputString.Replace('\t', ';'), System.Text.Encoding.GetEncoding("ISO-8859-1"));
            } else {
              System.IO.File.WriteAllText(this.saveFileDialog.FileName, OutputString, System.Text.Encoding.GetEncoding("ISO-8859-1"));
            }
          // save the last direcory used
          Helper.IniFile.WriteIniFileString("General", "InitialDirectory", System.IO.Path.GetDirectoryName(this.saveFileDialog.FileName));
        } catch {
          // Any exception from writing ends in this message. The file may be partly written.
          MessageBox.Show("Failed to save file '" + this.saveFileDialog.FileName + "'", "Save failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }
      }
      }

    private void contextMenuStrip_Symbols_Opening(object sender, System.ComponentModel.CancelEventArgs e) {
      // Copy and Save are offered only while at least one row is selected.
      this.toolStripMenuItem_CopyToClipBoard.Enabled = (this.listView_Symbols.SelectedItems.Count > 0);
      this.toolStripMenuItem_SaveTo.Enabled = (this.listView_Symbols.SelectedItems.Count > 0);
    }

    private void listView_Symbols_KeyDown(object sender, KeyEventArgs e) {
      // Ctrl+A selects every row. BeginUpdate holds off redrawing until all rows are selected.
      if (e.Control && (e.KeyCode == Keys.A)) {
        this.listView_Symbols.BeginUpdate();
        foreach (ListViewItem item in this.listView_Symbols.Items) {
          item.Selected = true;
        }
        this.listView_Symbols.EndUpdate();
      }
    }
  }
}

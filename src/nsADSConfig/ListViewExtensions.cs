using System.Windows.Forms;

namespace nsADSConfig
{
    public static class ListViewExtensions
    {
        private const string AscendingArrow = " \u25B2";
        private const string DescendingArrow = " \u25BC";

        /// <summary>
        /// Marks the sorted column with an arrow after its header text, up for ascending and down
        /// for descending, and takes the arrow off every other column.
        /// </summary>
        public static void SetSortIcon(this ListView listView, int columnIndex, SortOrder order)
        {
            for (int i = 0; i < listView.Columns.Count; i++)
            {
                ColumnHeader column = listView.Columns[i];
                if (column.Text.EndsWith(AscendingArrow) || column.Text.EndsWith(DescendingArrow))
                {
                    column.Text = column.Text.Substring(0, column.Text.Length - AscendingArrow.Length);
                }
                if (i == columnIndex && order != SortOrder.None)
                {
                    column.Text += (order == SortOrder.Ascending) ? AscendingArrow : DescendingArrow;
                }
            }
        }
    }
}

/*
 * Provides a ListView with double buffering switched on, offered in the designer toolbox under the
 * ListView icon.
 */
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace nsADSConfig
{
    [ToolboxBitmap(typeof(ListView))]
    [ToolboxItem(true)]
    public class ListViewDoubleBuffered : ListView
    {
        public ListViewDoubleBuffered()
        {
            this.DoubleBuffered = true;
        }
    }
}

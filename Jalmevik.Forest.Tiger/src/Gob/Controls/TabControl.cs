// The strip of TabItem headers: a click selects one header, its close mark takes it away.
using System.Linq;
using System.Windows.Forms;

namespace Gob.Controls
{
    class TabControl : FlowLayoutPanel
    {
        public void click(TabItem item)
        {
            foreach (TabItem t in Controls.OfType<TabItem>())
                t.Selected = t == item;
        }

        public void remove(TabItem item)
        {
            Controls.Remove(item);
            item.Dispose();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Jalmevik.ChromeTab
{
    /// <summary>
    /// The main frame's tab strip: one tab per open sheet; a tab brings its sheet forward and
    /// closing a sheet drops its tab. The sheets stay MDI children of the frame (they find each
    /// other through MdiParent.MdiChildren), so the strip sits on top of the MDI area.
    /// </summary>
    public class BrowserContainer : UserControl
    {
        private const int TabHeight = 28;
        private readonly FlowLayoutPanel tabStrip = new FlowLayoutPanel();
        private readonly Dictionary<Form, Button> tabs = new Dictionary<Form, Button>();

        public List<Form> TabForms { get; } = new List<Form>();

        public BrowserContainer()
        {
            tabStrip.Dock = DockStyle.Fill;
            tabStrip.WrapContents = false;
            this.Controls.Add(tabStrip);
        }

        public override DockStyle Dock
        {
            get { return base.Dock; }
            set
            {
                base.Dock = value == DockStyle.Fill ? DockStyle.Top : value;
                this.Height = TabHeight;
            }
        }

        public void AddTab(string title, Form form)
        {
            Button tab = new Button();
            tab.AutoSize = true;
            tab.FlatStyle = FlatStyle.Flat;
            tab.Text = form.Text == string.Empty ? title : form.Text;
            tab.Click += (s, e) => SelectTab(form);
            form.TextChanged += (s, e) => tab.Text = form.Text;
            form.FormClosed += (s, e) =>
            {
                TabForms.Remove(form);
                tabs.Remove(form);
                tabStrip.Controls.Remove(tab);
                tab.Dispose();
                if (TabForms.Count > 0) SelectTab(TabForms[TabForms.Count - 1]);
            };
            if (form.MdiParent == null) form.MdiParent = this.FindForm();
            TabForms.Add(form);
            tabs[form] = tab;
            tabStrip.Controls.Add(tab);
            form.Show();
            SelectTab(form);
        }

        public void SelectTab(Form form)
        {
            foreach (KeyValuePair<Form, Button> item in tabs)
                item.Value.BackColor = item.Key == form ? Color.White : SystemColors.Control;
            form.BringToFront();
            form.Activate();
        }
    }
}

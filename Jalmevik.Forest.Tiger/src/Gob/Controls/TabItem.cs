/*
 * Tab header control: a label fills the control, a 3-pixel strip docked at the bottom marks
 * selection, and an optional "×" label closes the tab. Clicks on the label or the strip call click
 * on the parent TabControl, and the close label calls remove. Both cast Parent, so the item must
 * sit inside a TabControl before it is clicked.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Gob.Controls
{
    class TabItem : UserControl {
        
        System.Windows.Forms.PictureBox border1;
        System.Windows.Forms.Label close1;
        System.Windows.Forms.Label label1;
        
        public override string Text { get { return label1.Text; } set { label1.Text = value; } }
        public bool Selected { get { return border1.Visible; } set { border1.Visible = value; } }

        public TabItem(bool ab_close) {
            InitializeComponent();
            close1.Visible = ab_close;

            // Keeps the close label at the right edge, centred vertically; a 150×50 item with the
            // 24×18 label puts it at (126, 16).
            this.SizeChanged += new EventHandler((s1, e1) => { close1.Location = new Point(this.Width - close1.Width, (this.Height - close1.Height) / 2); });
            close1.Click += new EventHandler((s1, e1) => { (this.Parent as TabControl).remove(this); });
            close1.MouseHover += new EventHandler((s1, e1) => { close1.BackColor = Color.FromArgb(221, 221, 221); });
            close1.MouseLeave += new EventHandler((s1, e1) => { close1.BackColor = Color.Transparent; });
            label1.MouseHover += new EventHandler((s1, e1) => { label1.ForeColor = Color.CornflowerBlue; });
            label1.MouseLeave += new EventHandler((s1, e1) => { label1.ForeColor = Color.Black; });
            label1.Click += new EventHandler(clickme);
            border1.MouseHover += new EventHandler((s1, e1) => { label1.ForeColor = Color.CornflowerBlue; });
            border1.MouseLeave += new EventHandler((s1, e1) => { label1.ForeColor = Color.Black; });
            border1.Click += new EventHandler(clickme);
            // New items start unselected; Selected only toggles this strip.
            border1.Visible = false;
        }

        void clickme(object sender, EventArgs e)
        {
            (this.Parent as TabControl).click(this);
        }

        #region 组件设计器代码
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.border1 = new System.Windows.Forms.PictureBox();
            this.close1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.border1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(150, 50);
            this.label1.TabIndex = 0;
            this.label1.Text = "tab1";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // border1
            // 
            this.border1.BackColor = System.Drawing.Color.CornflowerBlue;
            this.border1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.border1.Location = new System.Drawing.Point(0, 47);
            this.border1.Name = "border1";
            this.border1.Size = new System.Drawing.Size(150, 3);
            this.border1.TabIndex = 1;
            this.border1.TabStop = false;
            // 
            // close1
            // 
            this.close1.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.close1.Location = new System.Drawing.Point(114, 14);
            this.close1.Name = "close1";
            this.close1.Size = new System.Drawing.Size(24, 18);
            this.close1.TabIndex = 2;
            this.close1.Text = "×";
            this.close1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // TabItem
            // 
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.close1);
            this.Controls.Add(this.border1);
            this.Controls.Add(this.label1);
            this.Name = "TabItem";
            this.Size = new System.Drawing.Size(150, 50);
            ((System.ComponentModel.ISupportInitialize)(this.border1)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}

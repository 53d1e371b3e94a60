/*
 * Shows a wait window while a payment is pending. A one-second timer counts elapsed seconds up in
 * the label and counts down in the title until cancelling is allowed. Each tick also checks
 * IsCompleted and closes the form with OK when it is 1. Enter or the enter button return Retry at
 * any time, while Escape or the cancel button return Cancel only once li_step reaches zero.
 */
using System;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger.base_component
{
    public partial class w_basic_waiting : Form
    {
        public w_basic_waiting()
        {
            InitializeComponent();
            cmbEnter.Click += new EventHandler(cmbEnter_Click);
            cmbEnter.KeyDown += new KeyEventHandler(cmbEnter_KeyDown);
            cmbCancel.Click += new EventHandler(cmbCancel_Click);
            // The timer is a field rather than part of components, so it is disposed here together
            // with the form.
            this.Disposed += (s, e) => timer.Dispose();
        }
        private Timer timer = new Timer();
        public int li_loop = 30;
        /// <summary>
        /// Seconds left before cancelling is allowed; zero or less at load becomes 15, and a caller
        /// may preset a larger value.
        /// </summary>
        public int li_step = 0;//倒计时
        public string txtInfo = "正在等待用户付款......";
        /// <summary>
        /// Polled on each tick; setting it to 1 closes the form with OK.
        /// </summary>
        public int IsCompleted = 0;
        public bool ibEsc = false;
        public bool IsTouchPos = false;
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Return)
            {
                this.DialogResult = DialogResult.Retry;
            }
            else if (e.KeyCode == Keys.Escape)//可按 ESC 可取消操作
            {
                // Cancel is ignored while the countdown is still running.
                if (li_step <= 0)
                    this.DialogResult = DialogResult.Cancel;
            }
        }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            cmbCancel.Visible = IsTouchPos;
            if (li_step <= 0) li_step = 15;

            st_info.Text = "正在等待用户付款......";
            // Resets the elapsed-seconds counter so the first tick shows 1.
            li_loop = 1;
            timer.Interval = 1000;
            timer.Tick += new EventHandler(TimerHandler);
            timer.Enabled = true;
        }
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            timer.Stop();
            base.OnFormClosed(e);
        }
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (this.Visible && !this.IsDisposed)
                timer.Start();
        }
        /// <summary>
        /// Example with li_step 15: the title shows 15 down to 1, and after the fifteenth tick
        /// li_step is 0, so Escape works.
        /// </summary>
        private void TimerHandler(object sender, EventArgs e)
        {
            st_info.Text = "正在等待用户付款......" + li_loop.ToString() + "(S)";
            if (li_step > 0)
            {
                this.Text = string.Format("正在等待顾客支付({0}秒后可按 ESC 可取消操作)", li_step);
            }
            else
            {
                this.Text = "正在等待顾客支付(按 ESC 可取消操作)";
            }
            li_step--;
            li_loop++;
            if (IsCompleted == 1)
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }
        private void cmbEnter_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Retry;
        }
        private void cmbCancel_Click(object sender, EventArgs e)
        {
            if (li_step <= 0)
                this.DialogResult = DialogResult.Cancel;
        }
        private void cmbEnter_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                this.DialogResult = DialogResult.Retry;
            }
        }
    }
}

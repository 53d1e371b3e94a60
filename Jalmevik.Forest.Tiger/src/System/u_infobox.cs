// The small topmost box that tells what a long job is doing (setinfo("") hides it), on its own UI thread.
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace System
{
    /// <summary>
    /// The fields below are created once by Box on the box's own thread. After that, show only
    /// touches them inside BeginInvoke, which runs on that same thread.
    /// </summary>
    public static class u_infobox
    {
        /// <summary>
        /// The lock guards the one-time creation in Box, so two threads calling show at the same
        /// moment cannot start two UI threads.
        /// </summary>
        static readonly object io_lock = new object();
        static Form iw_box;
        static Label ilb_text;
        /// <summary>
        /// A WinForms timer ticks on the thread that created it, which is the box thread here, so
        /// its Tick handler can hide the form directly.
        /// </summary>
        static Windows.Forms.Timer it_hide;

        public static void setinfo(string info = "")
        {
            show(info, 0);
        }

        /// <summary>
        /// If ai_ms is 0, the text stays up until the next call. A positive value hides it after
        /// that many milliseconds. An empty info hides the box at once.
        /// </summary>
        internal static void show(string info, int ai_ms)
        {
            if (MsgBox.NoUI)
            {
                if (!string.IsNullOrEmpty(info)) MsgBox.Write("信息", info);
                return;
            }
            Form lw_box = Box();
            // BeginInvoke posts the change to the box thread and returns at once, so callers on
            // any thread do not wait on the UI. Posted changes run in the order they were posted.
            lw_box.BeginInvoke(() =>
            {
                // Stopping the timer first cancels a hide left pending by an earlier toast. A 2000
                // ms toast followed by setinfo("busy") then does not hide "busy" early.
                it_hide.Stop();
                if (string.IsNullOrEmpty(info))
                {
                    lw_box.Hide();
                    return;
                }
                ilb_text.Text = info;
                lw_box.Show();
                lw_box.BringToFront();
                if (ai_ms > 0)
                {
                    it_hide.Interval = ai_ms;
                    it_hide.Start();
                }
            });
        }

        static Form Box()
        {
            lock (io_lock)
            {
                if (iw_box != null) return iw_box;
                ManualResetEvent le_ready = new ManualResetEvent(false);
                Thread lt_ui = new Thread(() =>
                {
                    iw_box = new Form
                    {
                        FormBorderStyle = FormBorderStyle.FixedSingle,
                        ControlBox = false,
                        ShowInTaskbar = false,
                        TopMost = true,
                        StartPosition = FormStartPosition.CenterScreen,
                        Size = new Size(420, 90),
                        BackColor = Color.LightYellow
                    };
                    ilb_text = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
                    iw_box.Controls.Add(ilb_text);
                    it_hide = new Windows.Forms.Timer();
                    it_hide.Tick += (s, e) => { it_hide.Stop(); iw_box.Hide(); };
                    // Reading Handle creates the window handle on this thread. BeginInvoke needs
                    // that handle, so without this line a call made right after Box returns would
                    // have no handle to post to.
                    IntPtr lp_handle = iw_box.Handle;
                    le_ready.Set();
                    // Application.Run with no form keeps the message loop going. The form is never
                    // closed, so this background thread lasts until the process ends but does not
                    // keep the process alive.
                    Application.Run();
                });
                lt_ui.IsBackground = true;
                lt_ui.SetApartmentState(ApartmentState.STA);
                lt_ui.Start();
                // This waits until the form, label, timer and handle all exist, so iw_box is set
                // before it is returned.
                le_ready.WaitOne();
                return iw_box;
            }
        }
    }
}

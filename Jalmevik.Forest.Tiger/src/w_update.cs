/*
 * Checks for an update on a background thread when the window loads, deletes any earlier package
 * file, downloads a new package and reports the outcome to the user, setting IsCompleted on every
 * path.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    public class w_update : w_progress
    {
        #region 方法

        public w_update()
        {
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The download runs on its own thread, so OnLoad returns at once instead of waiting on
            // the network.
            Thread t = new Thread(new ThreadStart(this.DownloadData));
            t.Start();
        }

        public void DownloadData()
        {
            bool ls_ret = false;

            // Debug专用
            System.Threading.Thread.Sleep(3000);

            // 下载升级
            HttpConnection hp = new HttpConnection();
            string ls_FileName = NoName.ApplicationPath + "\\update\\" + NoName.ModuleFileName + ".zip";

            if (System.IO.File.Exists(ls_FileName))
                System.IO.File.Delete(ls_FileName);

            // On a failed connection, IsCompleted is still set before returning early.
            if (hp.Connect(ServerInfo.UpdateHost, 7299) == false)
            {
                System.MsgBox.Show("更新服务器连接失败,请稍后再试!");
                IsCompleted = true;
                return;
            }
            // A false result is reported as already being up to date.
            ls_ret = hp.GetUpdatePackage();
            if (ls_ret == false)
            {
                System.MsgBox.Show("应用程序已经是最新!");
            }
            else
            {
                if (MessageBox.Show("更新包下载成功,是否立即重启生效?", "询问", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {
                    // Answering Yes exits the application. Either answer then reaches the
                    // IsCompleted assignment below.
                    Application.Exit();
                }
            }

            IsCompleted = true;
        }

        #endregion
    }
}

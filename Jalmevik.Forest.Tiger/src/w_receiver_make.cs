/*
 * Shows a dialog that turns a cashier's login data into a saved image file: a QR code or a CODE128
 * barcode. The caller must put an xdic in Tag with "code", "name", "password" and "receid" before
 * the form loads. OnLoad reads that dictionary into fields and fills the medium list. The OK
 * handler then builds the payload for the chosen medium and writes it to a .bmp file the user
 * picks.
 */
using System;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// Dialog that makes a cashier's authorization code.
    /// </summary>
    public class w_receiver_make : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button cmbOK;
        private System.Windows.Forms.Button cmbCancel;
        public TextBox txtTarget;
        /// <summary>
        /// Parameter dictionary taken from Tag in OnLoad; the OK handler reads "receid" and
        /// "password" from it directly.
        /// </summary>
        private xdic dic = null;
        private string ls_code = string.Empty;
        private string ls_name = string.Empty;
        private string ls_pass = string.Empty;
        private string ls_material = string.Empty;
        public n_device_make n_make = null;

        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cBox_material;
        private System.ComponentModel.IContainer components = null;

        public w_receiver_make()
        {
            InitializeComponent();

            cmbOK.Click += new EventHandler(this.cmbOK_Click);
            cmbCancel.Click += new EventHandler(this.CmbCancel_Click);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // A missing Tag, or one that is not an xdic, makes this null and the dialog closes
            // with Cancel.
            this.dic = this.Tag as xdic;
            if (this.dic == null)
            {
                MsgBox.ShowError("无效参数...");
                // Setting Cancel before Close lets the caller see that nothing was made.
                this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                this.Close();
                return;
            }
            this.ls_code = this.dic.GetString("code");
            this.ls_name = this.dic.GetString("name");
            this.ls_pass = this.dic.GetString("password");
            // The text box is disabled, so this is display only; code "12" and name "X" show as
            // "[12]X".
            this.txtTarget.Text = "[" + this.ls_code + "]" + this.ls_name;
            // The combo keeps the default editable style, so its Text can also be typed; the OK
            // handler therefore compares text, not the selected index.
            cBox_material.Items.Add("二维码");
            cBox_material.Items.Add("一维码");
            cBox_material.Text = "二维码";
          
        }

        private void cmbOK_Click(object sender, EventArgs e)
        {
            string url = string.Empty;
            string ls_url = string.Empty;
            string ls_text_write = string.Empty;
            // Both values come from OnLoad; an empty one stops before any file dialog opens.
            if (this.ls_code == string.Empty || this.ls_pass == string.Empty)
            {
                MsgBox.ShowError("收银员帐号或密码异常！");
                this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                return;
            }

            ls_material = cBox_material.Text;
            if (ls_material == string.Empty)
            {

                MsgBox.ShowError("请先选择卡介质！");
                return;             
            }

            // Selecting a medium whose text matches neither branch does nothing here.
            if (ls_material == "二维码")
            {
                // The payload is JSON with "r" set to receid and "p" set to password, then
                // base64-encoded and prefixed with the literal "base64".
                url = xjson.to_string(new xdic("r", this.dic.GetString("receid"), "p", this.dic.GetString("password")));
                url = "base64" + xapi.base64_encode(url);
                SaveFileDialog fmsf = new SaveFileDialog();
                fmsf.Filter = "二维码图片(*.bmp)|*.bmp";
                fmsf.FilterIndex = 2;
                fmsf.RestoreDirectory = true;
                DialogResult Local_myplace = fmsf.ShowDialog();
                // If the user cancels the save dialog, no file is written and the form stays open.
                if (Local_myplace != DialogResult.OK)
                    return;

                Jalmevik.ext.to_QrCode(url, fmsf.FileName, 360);
                // After success the dialog stays open with no DialogResult set, so more codes can
                // be made.
                MsgBox.Show("授权二维码生成成功:" + fmsf.FileName);
                return;
            }

            // "条形码" is not in the list but can be typed into the editable combo.
            if (ls_material == "条形码" || ls_material == "一维码")
            {
                // The payload is receid and password joined by "A", so receid "15" and password
                // "abc" give "15Aabc".
                url = this.dic.GetString("receid") + "A" + this.dic.GetString("password");

                SaveFileDialog fmsf = new SaveFileDialog();
                fmsf.Filter = "条码图片(*.bmp)|*.bmp";
                fmsf.FilterIndex = 2;
                fmsf.RestoreDirectory = true;
                DialogResult Local_myplace = fmsf.ShowDialog();
                if (Local_myplace != DialogResult.OK)
                    return;

                n_bmpobject lnv_bmp;
                lnv_bmp = new n_bmpobject();
                // The bitmap holds only the bars, with no human-readable text.
                lnv_bmp.IncludeLabel = false;
                lnv_bmp.MakeBarcodeBmpFile(fmsf.FileName, url, "CODE128", 0, 0);
            
             
                MsgBox.Show("授权条形码生成成功:" + fmsf.FileName);
                return;
            }

            if (ls_material != "xxxxxxxxxxxxxx")
                return;

            {
                if (ls_material == "磁条卡")
                    ls_material = "STR";
                else
                    ls_material = "NFC";

                //device make
                if (this.n_make != null)
                {
                    this.n_make.Break();
                    this.n_make.Reset();
                }
                else
                {
                    this.InitDevice();
                }

                cmbOK.Enabled = false;
                cmbCancel.Enabled = false;

                //write          
                ls_text_write = Elvatix.VipCard.EncodeVipNumber(this.ls_code) + "00000000" + this.ls_pass;           

                //write info
                int li_error = 1;
                try
                {
                    while (n_make.of_write(ls_text_write) != Elvatix.VipDeviceStatus.Ok)
                    {
                        if (li_error > 3)
                        {
                            throw new Exception("写卡失败:" + this.n_make.Errmsg);
                        }
                        else
                        {
                            this.n_make.Break();
                            this.n_make.Reset();
                            li_error++;
                            System.Threading.Thread.Sleep(200);
                            continue;
                        }
                    }

                    MessageBox.Show("授权卡制作成功!");
                    this.DialogResult = DialogResult.OK;
                    this.Close();
                    return;
                }
                catch (Exception ex)
                {
                    if (ex.InnerException != null)
                        ex = ex.InnerException;
                    MsgBox.ShowError(ex.Message + "\r\n" + ex.StackTrace);
                }

                if (this.n_make != null)
                {
                    this.n_make.Close();
                    this.n_make = null;
                }
                cmbOK.Enabled = true;
                cmbCancel.Enabled = true;
            }

        }
        /// <summary>
        /// If make.ini is absent from the current directory but present at the fixed path, it is
        /// copied into the application folder, replacing any file already there. ls_material must
        /// be set before this call, because it picks the device kind passed to GetDevice.
        /// </summary>
        public void InitDevice()
        {
            if (!System.IO.File.Exists("make.ini") && System.IO.File.Exists("D:\\jalmevik\\elvatix\\make.ini"))
            {
                System.IO.File.Copy("D:\\jalmevik\\elvatix\\make.ini", Jalmevik.NoName.ApplicationPath + "\\make.ini", true);
            }
            this.n_make = n_device_make.GetDevice(ls_material, "make.ini") as n_device_make;
        }
        /// <summary>
        /// Only sets the result; on a modal dialog, WinForms closes the form once DialogResult is
        /// set.
        /// </summary>
        private void CmbCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }

        /// <summary>
        /// Disposes the designer component container, if any, before the base form's resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-generated layout: two labels, the read-only cashier box, the medium combo and
        /// the two buttons, in a fixed-size, centered dialog kept off the taskbar.
        /// </summary>
        private void InitializeComponent()
        {
            this.label2 = new System.Windows.Forms.Label();
            this.txtTarget = new System.Windows.Forms.TextBox();
            this.cmbOK = new System.Windows.Forms.Button();
            this.cmbCancel = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.cBox_material = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label2.Location = new System.Drawing.Point(51, 31);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(91, 14);
            this.label2.TabIndex = 2;
            this.label2.Text = "收银员工号：";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtTarget
            // 
            this.txtTarget.Enabled = false;
            this.txtTarget.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txtTarget.Location = new System.Drawing.Point(135, 24);
            this.txtTarget.Name = "txtTarget";
            this.txtTarget.Size = new System.Drawing.Size(139, 23);
            this.txtTarget.TabIndex = 3;
            // 
            // cmbOK
            // 
            this.cmbOK.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.cmbOK.Location = new System.Drawing.Point(85, 106);
            this.cmbOK.Name = "cmbOK";
            this.cmbOK.Size = new System.Drawing.Size(86, 25);
            this.cmbOK.TabIndex = 4;
            this.cmbOK.Text = "(&Y)开始制作";
            this.cmbOK.UseVisualStyleBackColor = true;
            // 
            // cmbCancel
            // 
            this.cmbCancel.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.cmbCancel.Location = new System.Drawing.Point(186, 106);
            this.cmbCancel.Name = "cmbCancel";
            this.cmbCancel.Size = new System.Drawing.Size(82, 25);
            this.cmbCancel.TabIndex = 5;
            this.cmbCancel.Text = "(&C)取消";
            this.cmbCancel.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label3.Location = new System.Drawing.Point(50, 70);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(91, 14);
            this.label3.TabIndex = 7;
            this.label3.Text = "卡介质类型：";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cBox_material
            // 
            this.cBox_material.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.cBox_material.FormattingEnabled = true;
            this.cBox_material.Location = new System.Drawing.Point(135, 65);
            this.cBox_material.Name = "cBox_material";
            this.cBox_material.Size = new System.Drawing.Size(139, 22);
            this.cBox_material.TabIndex = 8;
            // 
            // w_receiver_make
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(336, 162);
            this.Controls.Add(this.cBox_material);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtTarget);
            this.Controls.Add(this.cmbCancel);
            this.Controls.Add(this.cmbOK);
            this.Controls.Add(this.label2);
            this.Name = "w_receiver_make";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "权限卡制作";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}

/*
 * Lets the user choose a server address for each store and save it. The caller passes either a
 * port number or a list of store records through Tag; the records fill the store combo box.
 * Switching stores first writes the textbox back into the previous store's record and then shows
 * the new store's host. Search probes the local /24 subnet on background threads and hands the
 * first matching IP to the UI thread through ReadFinishEvent. Save writes the textbox into the
 * current record and returns the list through Tag with DialogResult OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.Net.NetworkInformation;
using System.Web.Configuration;
namespace Jalmevik.Forest.Tiger
{
	public class w_server_config : Form
	{
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button cmbCancel;
		private System.Windows.Forms.Button cmbEnter;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Button butSearch;
		private System.Windows.Forms.TextBox txtHost;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox OrganList;
		private System.Windows.Forms.Button cmbTest;
		private System.Windows.Forms.Label label3;
		private System.ComponentModel.IContainer components = null;

		public w_server_config()
		{
			InitializeComponent();

			this.butSearch.Click += new EventHandler(ButSearch_Click);
			this.cmbCancel.Click += new EventHandler(cmbCancel_Click);
			this.cmbEnter.Click += new EventHandler(cmbEnter_Click);
			this.cmbTest.Click += new EventHandler(cmbTest_Click);
			this.label3.Click += new EventHandler(cmbTest_Click);
			this.OrganList.SelectedIndexChanged += new EventHandler(OrganList_SelectedIndexChanged);
			// Search threads raise this event through Invoke, so the handler runs on the UI thread
			// and can write the found IP into txtHost.
			this.ReadFinishEvent += new EventHandler<ProgressEventArgs>((sender, e) =>
			{
				if (e.Object != null)
				{
					txtHost.Text = e.Object as string;
				}
			});

		}


		/// <summary>
		/// Shared by all search threads: the first one to match sets it, and the threads still
		/// running then skip their request.
		/// </summary>
		public bool IsCompleted = false;
		public string ls_ip = string.Empty;
		public int il_port = 0;
		/// <summary>
		/// is_corpid and organ filter search results; organ also tracks which store's record the
		/// textbox currently belongs to.
		/// </summary>
		public string is_corpid = string.Empty;
		public string organ = string.Empty;
		private event EventHandler<ProgressEventArgs> ReadFinishEvent;


		/// <summary>
		/// Store records, read by the keys "organ", "name", "Host" and "Port".
		/// </summary>
		private List<g.xdic> list = null;

		

		protected override void OnLoad(EventArgs e)
		{
			string ls_host_name = null;

			base.OnLoad(e);
			// A numeric Tag such as 7295 sets il_port to 7295 and builds a one-record list holding
			// only "port", so the combo box stays empty.
			if (this.Tag is ValueType)
			{
				il_port = int.Parse(this.Tag.ToString());
				this.list = new List<g.xdic>() {
				new g.xdic("port", il_port)
			};
			}
			else if (this.Tag is List<g.xdic>)
			{
				list = this.Tag as List<g.xdic>;
				if (list != null && list.Count > 0)
				{
					foreach (var row in list)
					{
						OrganList.Items.Add("[" + row.GetString("organ") + "]" + row.GetString("name"));
					}
					// Items read "[organ]name", e.g. "[001]Main"; the entry whose organ equals the
					// preset organ field is preselected.
					var rows = list.FindAll((row) => row.GetString("organ") == this.organ);
					if (rows != null && rows.Count > 0)
					{
						OrganList.Text = "[" + rows[0].GetString("organ") + "]" + rows[0].GetString("name");
					}
					// Run once by hand so that txtHost shows the selected store's host when the
					// form opens.
					OrganList_SelectedIndexChanged(null, null);
				}
			}
			ls_host_name = Environment.MachineName;
			// GetLocalIPAddress gives a fallback, which is replaced by the first host address
			// whose text has three dots as counted by gf_posdegree.
			ls_ip = base_function.GetLocalIPAddress();
			IPHostEntry ipInfo = Dns.GetHostEntry(ls_host_name);
			foreach (IPAddress ls_local_ip in ipInfo.AddressList)
			{
				if (base_function.gf_posdegree(ls_local_ip.ToString(), ".") == 3)
				{//IP是3个圆点的;
					ls_ip = ls_local_ip.ToString();
					break;
				}
			}
		}
		/// <summary>
		/// 门店切换事件
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OrganList_SelectedIndexChanged(object sender, EventArgs e)
		{
			string Host = string.Empty;
			string human_host = string.Empty;
			string ls_host = string.Empty;
			string ls_port = string.Empty;
			List<g.xdic> rows = null;
			// The textbox still holds the previous store's host here; it is saved to that store's
			// record before organ changes, so edits survive a switch.
			rows = list.FindAll((row) => row.GetString("organ") == organ);
			if (rows != null && rows.Count > 0 && txtHost.Text != string.Empty) rows[0]["Host"] = txtHost.Text;

			organ = Jalmevik.NoName.GetQuoteID(OrganList.Text);
			rows = list.FindAll((row) => row.GetString("organ") == organ);
			if (rows != null && rows.Count > 0)
			{
				ls_host = rows[0].GetString("Host");
				ls_port = rows[0].GetString("Port");
				if (ls_host.IndexOf(":") < 0 && base_function.IsNumber(ls_port))
				{
					human_host = ls_host + ":" + ls_port;
				}
				else
				{
					human_host = ls_host;
				}
				txtHost.Text = human_host;
			}
		}



		/// <summary>
		/// 自动获取
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ButSearch_Click(object sender, EventArgs e)
		{
			if (ls_ip == string.Empty)
			{
				MsgBox.ShowError("当前状态,无法完成自动搜索!");
				return;
			}

			IsCompleted = false;
			for (int index = 1; index < 255; index++)
			{
				ParameterizedThreadStart start = new ParameterizedThreadStart((object ls_index) =>
				{
					string ip = string.Empty;
					string[] arr_ls_ip = ls_ip.Split('.');
					// The octet comes from the argument boxed at Start, so each thread keeps its
					// own value instead of reading the shared loop variable.
					arr_ls_ip[3] = ls_index.ToString();
					ip = arr_ls_ip[0] + "." + arr_ls_ip[1] + "." + arr_ls_ip[2] + "." + arr_ls_ip[3];
					if (base_function.ping(ip) == false) return;

					// Checked after the ping, so a host that answers after a match has been found
					// does not overwrite the result.
					if (IsCompleted == true) return;
					// Hosts that fail the request or throw are dropped silently.
					try
					{
						string ask_url = "http://" + ip + ":" + this.il_port.ToString() + "/Server/Token/TestHome?key=YOUR_SERVER_KEY";
						string html = n_httpobject.GetWebMethodResult(ask_url, "GET", null, null);
						// With both corpid and organ set, the page must contain both; with only
						// corpid, it must contain corpid; with only organ, it must contain organ;
						// with neither, any answering host is taken.
						if (is_corpid != string.Empty || organ != string.Empty)
						{
							if (is_corpid != string.Empty && organ != string.Empty)
							{
								if (html.IndexOf(is_corpid) > 0 && html.IndexOf(organ) > 0)
								{
									IsCompleted = true;
									this.Invoke(this.ReadFinishEvent, null, new ProgressEventArgs() { Object = ip });
								}
							}
							else if (is_corpid != string.Empty)
							{
								if (html.IndexOf(is_corpid) > 0)
								{
									IsCompleted = true;
									this.Invoke(this.ReadFinishEvent, null, new ProgressEventArgs() { Object = ip });
								}
							}
							else
							{
								if (html.IndexOf(organ) > 0)
								{
									IsCompleted = true;
									this.Invoke(this.ReadFinishEvent, null, new ProgressEventArgs() { Object = ip });
								}
							}
						}
						else
						{
							IsCompleted = true;
							this.Invoke(this.ReadFinishEvent, null, new ProgressEventArgs() { Object = ip });
						}
					}
					catch
					{ }

				});
				Thread thread_ping = new Thread(start);
				thread_ping.IsBackground = true;
				thread_ping.Start(index);
			}
		}

		private void cmbEnter_Click(object sender, EventArgs e)
		{
			string Host = string.Empty;
			string Port = string.Empty;
			// With no records nothing is saved and the dialog stays open.
			if (list == null || list.Count <= 0) return;
			List<g.xdic> rows = null;
			rows = list.FindAll((row) => row.GetString("organ") == organ);
			if (rows != null && rows.Count > 0) rows[0]["Host"] = txtHost.Text;
			// The caller reads the updated list back from Tag.
			this.Tag = list;
			this.DialogResult = System.Windows.Forms.DialogResult.OK;
		}

		private void cmbCancel_Click(object sender, EventArgs e)
		{
			this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		}

		private void cmbTest_Click(object sender, EventArgs e)
		{
			string ls_host = string.Empty;
			string ls_port = "7295";
			int li_index = 0;
			ls_host = txtHost.Text;
			li_index = ls_host.IndexOf(":");
			//在会话线程内测试连接
			AutoResetEvent signal = new AutoResetEvent(false);
			// The worker sets the signal on success, on exception and in finally, so the UI
			// thread's wait ends as soon as the request finishes, whatever its outcome.
			new Thread(new ThreadStart(() =>
			{
				Thread.CurrentThread.IsBackground = true;
				try
				{
					if (li_index > 0)
					{
						ls_port = ls_host.Substring(li_index + 1);
						ls_host = ls_host.Substring(0, li_index);
					}
					string ask_url = "http://" + ls_host + ":" + ls_port + "/Server/Token/TestHome?key=YOUR_SERVER_KEY";
					string html = n_httpobject.GetWebMethodResult(ask_url, "GET", null, null);
					// Only a reply containing "corpid:" counts as a working server; any other
					// reply ends with no message.
					if (html.IndexOf("corpid:") >= 0)
					{
						if (signal != null)
							try
							{
								signal.Set();
							}
							catch
							{
							}
						MsgBox.Show("当前服务器连接正常!");
					}
				}
				catch (Exception e1)
				{
					if (signal != null)
						try
						{
							signal.Set();
						}
						catch
						{
						}
					MsgBox.ShowError("服务器不可用:" + e1.Message);
				}
				finally
				{
					if (signal != null)
						try
						{
							signal.Set();
						}
						catch
						{
						}
				}
			})).Start();
			// If nothing arrives within 2000 ms the timeout is reported, and the worker keeps
			// running in the background.
			if (!signal.WaitOne(2000))
			{
				MsgBox.ShowError("服务器不可用:连接超时!");
			}
			signal.Close();
			// The lambda captures this variable, so after it is nulled the worker's null checks
			// skip any late Set on the closed handle.
			signal = null;
            
        }

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region 设计器

		private void InitializeComponent()
		{
			this.panel1 = new System.Windows.Forms.Panel();
			this.cmbCancel = new System.Windows.Forms.Button();
			this.cmbEnter = new System.Windows.Forms.Button();
			this.panel2 = new System.Windows.Forms.Panel();
			this.cmbTest = new System.Windows.Forms.Button();
			this.OrganList = new System.Windows.Forms.ComboBox();
			this.butSearch = new System.Windows.Forms.Button();
			this.txtHost = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.cmbCancel);
			this.panel1.Controls.Add(this.cmbEnter);
			this.panel1.Location = new System.Drawing.Point(93, 148);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(200, 38);
			this.panel1.TabIndex = 0;
			// 
			// cmbCancel
			// 
			this.cmbCancel.Location = new System.Drawing.Point(108, 4);
			this.cmbCancel.Name = "cmbCancel";
			this.cmbCancel.Size = new System.Drawing.Size(75, 23);
			this.cmbCancel.TabIndex = 1;
			this.cmbCancel.Text = "(&C)取消";
			this.cmbCancel.UseVisualStyleBackColor = true;
			// 
			// cmbEnter
			// 
			this.cmbEnter.Location = new System.Drawing.Point(27, 4);
			this.cmbEnter.Name = "cmbEnter";
			this.cmbEnter.Size = new System.Drawing.Size(75, 23);
			this.cmbEnter.TabIndex = 0;
			this.cmbEnter.Text = "(&S)保存";
			this.cmbEnter.UseVisualStyleBackColor = true;
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.cmbTest);
			this.panel2.Controls.Add(this.OrganList);
			this.panel2.Controls.Add(this.butSearch);
			this.panel2.Controls.Add(this.txtHost);
			this.panel2.Controls.Add(this.label2);
			this.panel2.Controls.Add(this.label1);
			this.panel2.Location = new System.Drawing.Point(12, 24);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(358, 105);
			this.panel2.TabIndex = 1;
			// 
			// cmbTest
			// 
			this.cmbTest.Location = new System.Drawing.Point(270, 21);
			this.cmbTest.Name = "cmbTest";
			this.cmbTest.Size = new System.Drawing.Size(75, 23);
			this.cmbTest.TabIndex = 6;
			this.cmbTest.Text = "测试服务器";
			this.cmbTest.UseVisualStyleBackColor = true;
			this.cmbTest.Visible = false;
			// 
			// OrganList
			// 
			this.OrganList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.OrganList.FormattingEnabled = true;
			this.OrganList.Location = new System.Drawing.Point(81, 21);
			this.OrganList.Name = "OrganList";
			this.OrganList.Size = new System.Drawing.Size(183, 20);
			this.OrganList.TabIndex = 5;
			// 
			// butSearch
			// 
			this.butSearch.Location = new System.Drawing.Point(270, 61);
			this.butSearch.Name = "butSearch";
			this.butSearch.Size = new System.Drawing.Size(75, 23);
			this.butSearch.TabIndex = 4;
			this.butSearch.Text = "搜索服务器";
			this.butSearch.UseVisualStyleBackColor = true;
			// 
			// txtHost
			// 
			this.txtHost.Location = new System.Drawing.Point(81, 62);
			this.txtHost.Name = "txtHost";
			this.txtHost.Size = new System.Drawing.Size(183, 21);
			this.txtHost.TabIndex = 3;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(9, 67);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(71, 12);
			this.label2.TabIndex = 1;
			this.label2.Text = "服务器地址:";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(21, 26);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(59, 12);
			this.label1.TabIndex = 0;
			this.label1.Text = "可选门店:";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
			this.label3.ForeColor = System.Drawing.SystemColors.ButtonShadow;
			this.label3.Location = new System.Drawing.Point(316, 5);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(64, 12);
			this.label3.TabIndex = 2;
			this.label3.Text = "测试连接?";
			// 
			// w_server_config
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(382, 198);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.panel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "w_server_config";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "服务器配置";
			this.panel1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
	}
}

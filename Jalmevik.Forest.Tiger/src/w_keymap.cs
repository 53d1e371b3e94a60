// The keymap of one register as a board of function keys: a key pressed on a function's button is given to it; 确定 saves the board to keymap.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Jalmevik;
using Jalmevik.Forest;

namespace Jalmevik.Forest.Tiger
{
	class w_keymap : wpfc_w_response
	{
		public string CorpID = string.Empty;
		public string PosID = string.Empty;
		public List<g.xdic> js = null;
		FlowLayoutPanel pl_keys = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
		List<g.xdic> it_functions = null;

		public IForestConnection cp
		{
			get { return zg; }
			set { zg = value; }
		}

		public w_keymap()
		{
			this.Size = new Size(820, 560);
			Controls.Add(pl_keys);
			AddOkCancelButtons();
		}

		internal IEnumerable<KeyButton> Buttons => pl_keys.Controls.OfType<KeyButton>();

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			this.Text = "收银机键位图[" + PosID + "]";
			it_functions = zg.GetSQLJSon("select key_function.code,key_function.program,key_function.notes,key_function.type,keymap.keycode,keymap.keytag from key_function " +
				"left join keymap on keymap.posid=" + base_function.AddToSQLString(PosID) + " and keymap.code=key_function.code where key_function.state<>-1 order by key_function.code") as List<g.xdic>;
			foreach (g.xdic row in it_functions)
				pl_keys.Controls.Add(new KeyButton { Code = row.GetString("code"), Function = row.GetString("notes"), KeyCode = (Keys)row.GetInt32("keycode"), KeyTag = row.GetString("keytag"), Size = new Size(110, 64) });
		}

		/// <summary>The other button that holds the key, if any.</summary>
		internal KeyButton ValidateKeyCode(KeyButton ab_button, Keys key)
		{
			return Buttons.FirstOrDefault(kb => kb != ab_button && kb.KeyCode == key);
		}

		/// <summary>The register's keymap becomes the board: one row per function, its key or none.</summary>
		public bool ue_save()
		{
			List<g.xdic> lt_rows = Buttons.Zip(it_functions, (kb, row) => new g.xdic("corpid", CorpID, "posid", PosID, "code", kb.Code, "program", row["program"], "notes", row["notes"],
				"keycode", kb.KeyCode == Keys.None ? null : (int)kb.KeyCode, "keytag", kb.KeyCode == Keys.None ? null : kb.IsModified || string.IsNullOrEmpty(kb.KeyTag) ? kb.KeyCode.ToString() : kb.KeyTag, "type", row["type"], "state", 0)).ToList();
			if (!zg.ExecuteSQLTransaction("delete from keymap where posid=" + base_function.AddToSQLString(PosID) + ";" + lt_rows.to_sql("keymap", string.Empty)))
			{
				MsgBox.ShowError("键位图保存失败:" + zg.ErrorMessage);
				return false;
			}
			return true;
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			if (this.DialogResult == DialogResult.OK && !ue_save()) e.Cancel = true;
		}
	}
}

/*
 * Small input dialog that takes a line of text, such as a card swipe, and either returns it to the
 * caller or passes it to the owner form. With no owner, or when sType is "input", Enter puts the
 * text in Tag and closes with OK; otherwise Enter calls the owner's public InputInfo method by
 * reflection and clears the box for the next entry. Tag is also an input before loading: a string
 * replaces the prompt and an n_dwobject is kept for InputInfo.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO.Ports;
using System.Web;
using System.Security.Cryptography;


using System.Net.Sockets;
using System.Speech.Synthesis;

namespace Jalmevik.Forest.Tiger
{
    public partial class w_basic_input : Form
    {
        /// <summary>
        /// Data object passed on to the owner's InputInfo; set from Tag in OnLoad.
        /// </summary>
        public n_dwobject n_dwo = null;
        public string DefaultValue = string.Empty;
        /// <summary>
        /// The value "input" forces return-to-caller mode even when the dialog has an owner.
        /// </summary>
        public string sType = string.Empty;
        public w_basic_input()
        {
            InitializeComponent();
            this.cmbCancel.Click += new EventHandler(cmbCancel_Click);
            this.KeyPress += new KeyPressEventHandler(w_basic_quick_KeyPress);
        }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (this.Tag != null)
            {
                if (this.Tag is string)
                {
                    label1.Text = this.Tag.ToString();
                    // Tag is cleared so the prompt text is not read back as the entered value when
                    // the dialog closes without Enter.
                    this.Tag = null;
                }
                else if (this.Tag is n_dwobject)
                {
                    this.n_dwo = this.Tag as n_dwobject;                    
                }
            }
            if (DefaultValue != string.Empty)
                this.txtQuery.Text = DefaultValue;
            this.txtQuery.Focus();
        }
        void w_basic_quick_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)13)
            {
                // Character 13 is Enter and 27 is Escape; KeyPreview lets the form see these
                // before the text box.
                if (this.Owner == null || this.sType == "input")
                {
                    this.Tag = this.txtQuery.Text;
                    this.DialogResult = DialogResult.OK;
                }
                else
                {
                    cmbQuery_Click(null, null);
                }
            }
            else if (e.KeyChar == (char)27)
            {
                this.Close();
            }
        }

        void cmbQuery_Click(object sender, EventArgs e)
        {
            if (this.Owner == null || this.sType == "input")
            {
                this.Tag = this.txtQuery.Text;
                this.DialogResult = DialogResult.OK;
            }
            else
            {
                Form parent = this.Owner;
                if (parent != null)
                {
                    try
                    {
                        System.Reflection.MethodInfo mi = parent.GetType().GetMethod("InputInfo");
                        if (mi != null)
                        {
                            object[] param = new object[] { this.n_dwo, this.txtQuery.Text };
                            // InputInfo is invoked with two arguments: an object array holding the
                            // data object and the text, then the event args; any exception it
                            // raises is swallowed.
                            mi.Invoke(parent, new object[] { param, e });
                        }
                    }
                    catch { }
                }
            }
            // Clearing and refocusing lets the next swipe be entered without closing the dialog;
            // in return mode setting DialogResult closes a modal dialog anyway.
            txtQuery.Text = "";
            txtQuery.Focus();
        }
        void cmbCancel_Click(object sender, EventArgs e)
        {
            // Cancel sets DialogResult so a modal caller sees Cancel; in owner mode the form is
            // just closed.
            if (this.Owner == null || this.sType == "input")
            {
                DialogResult = DialogResult.Cancel;
            }
            else
            {
                this.Close();
            }
        }
    }
}

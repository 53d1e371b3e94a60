/*
 * Sets up the inherited permission window to edit operators from PERSONNEL, listed through
 * dw_operator_list_new, and removes the new and delete menu entries so no operator is added or
 * deleted here.
 */
using System.Windows;
using System.Windows.Forms;
using System.IO.Ports;
using System.Net.Sockets;
using Jalmevik;
using Jalmevik.Forest.Tiger;
namespace Jalmevik.Forest.Tiger
{
    class w_app_purman : Jalmevik.Forest.Tiger.w_basic_pur
    {
        public w_app_purman()
        {
        }
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            DSTable = "PERSONNEL";
            dw_1.DataWindowObject = "dw_operator_list_new";
        }
        public override bool ue_RemoveMenu()
        {
            RemoveMenu(",m_new,m_delete,");
            return true;
        }
    }
}

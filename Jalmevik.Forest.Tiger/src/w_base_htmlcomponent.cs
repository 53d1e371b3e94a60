/*
 * Declares a window derived from w_basic_html whose only member is an empty constructor.
 */
using System.Windows;
using System.Net.Mail;
using System.Net.NetworkInformation;
using Jalmevik;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    class w_base_htmlcomponent : w_basic_html
    {
        public w_base_htmlcomponent()
        {
        }

    }
}

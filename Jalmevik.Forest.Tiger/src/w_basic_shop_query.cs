/*
 * Loads the same way as the base query sheet; the is_ShopWindow check changes nothing.
 */
using System;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    class w_basic_shop_query : w_basic_query
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (is_ShopWindow == "yes")
            {
            }

        }
    }
}

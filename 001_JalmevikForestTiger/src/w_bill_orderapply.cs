using System.Windows.Forms;
using Jalmevik.Forest;
using Jalmevik.Net;
using Jalmevik.Data;
using Jalmevik.Form;
using Jalmevik.Print;
using g;
using Sybase.DataWindow;
namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// Order-apply bill form with no behaviour of its own; everything comes from w_bill_order.
    /// </summary>
    class w_bill_orderapply : w_bill_order
    {
        public w_bill_orderapply()
            : base()
        {


        }
    }
}

/*
 * An order-apply bill window that inherits all its behaviour from w_bill_order.
 */
using System.Windows.Forms;
using Jalmevik.Forest;
namespace Jalmevik.Forest.Tiger
{
    class w_bill_orderapply : w_bill_order
    {
        public w_bill_orderapply()
            : base()
        {


        }
    }
}

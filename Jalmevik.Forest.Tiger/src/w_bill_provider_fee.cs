/*
 * Declares a bill window that inherits all its behaviour from w_basic_bill unchanged.
 */
namespace Jalmevik.Forest.Tiger
{
    using System.Windows.Forms;
    internal class w_bill_provider_fee : w_basic_bill
    {
        public w_bill_provider_fee()
        {
        }
    }
}

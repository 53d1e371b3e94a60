using System.Runtime.Remoting;
using System.Windows.Forms;
using static Jalmevik.NoName;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// Summary description for w_bill_shop_order.
	/// </summary>
	internal class w_bill_shop_order : w_bill_order
	{
		/// <summary>
		/// Adds nothing to w_bill_order; it exists as its own window class.
		/// </summary>
		public w_bill_shop_order()
		{
		}

	}
}

// The base of the bills kept like a spreadsheet (supplier orders): a bill whose new lines take a default business date.
using System;

namespace Jalmevik.Forest.Tiger
{
	public class w_basic_billexcel : w_basic_bill
	{
		public virtual DateTime GetDefaultBusdate()
		{
			return DateTime.Today;
		}
	}
}

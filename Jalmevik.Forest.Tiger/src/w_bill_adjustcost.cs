/*
 * Runs w_bill_jjtz's initialisation, sets its own treasurer procedure, and drops bills whose
 * provider's jyfs is 联营 or 租赁 from dw_1's query.
 */
namespace Jalmevik.Forest.Tiger
{
	using System.Windows.Forms;
	
 

	class w_bill_adjustcost:w_bill_jjtz
	{
		
		public w_bill_adjustcost()
		{

		

		}
		//窗口初始化
		public override void ue_initializtion()
		{
			string s;
			base.ue_initializtion();
			is_treasurer_proc = "up_adjustcost_treasurer";
			
			s = " and not exists(select 1 from provider where provider.jyfs in ('联营','租赁') and provider.code=adjust_fath.provider) ";
			dw_1.is_sql = base_function.gf_add_where(dw_1.is_sql, s);
		}
	}
}

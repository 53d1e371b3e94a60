/*
 * Sets up the voucher sender variant whose only change to n_voucher_send_yy is the column list
 * assigned to gl_accvouch.
 */
using Jalmevik;

namespace Jalmevik.Forest.Tiger
{
		/// <summary>
	/// 用友t3,凭证传递
	/// </summary>
	public class n_voucher_send_yyt3:n_voucher_send_yy
	{
		public n_voucher_send_yyt3()
		{
			// Comma-separated column names. Unlike the u8plus list, this one starts with i_id and
			// includes ccashier and cDefine1 to cDefine10.
			gl_accvouch = "i_id,iperiod,csign,isignseq,ino_id,inid,dbill_date,idoc,cbill,ccheck,cbook,ibook,"
									+"ccashier,iflag,ctext1,ctext2,cdigest,ccode,cexch_name,md,mc,md_f,mc_f,nfrat,nd_s,nc_s,"
									+"csettle,cn_id,dt_date,cdept_id,cperson_id,ccus_id,csup_id,citem_id,citem_class,cname,"
									+"ccode_equal,iflagbank,iflagPerson,bdelete,coutaccset,ioutyear,coutsysname,coutsysver,"
									+"doutbilldate,ioutperiod,coutsign,coutno_id,doutdate,coutbillsign,coutid,bvouchedit,"
									+"bvouchAddordele,bvouchmoneyhold,bvalueedit,bcodeedit,ccodecontrol,bPCSedit,bDeptedit,"
									+"bItemedit,bCusSupInput,cDefine1,cDefine2,cDefine3,cDefine4,cDefine5,cDefine6,cDefine7,"
									+"cDefine8,cDefine9,cDefine10,cDefine14";
		}
	}
}

/*
 * Sets up the voucher sender variant that differs from n_voucher_send_yy only by the column list
 * it assigns to gl_accvouch.
 */
using Jalmevik;

namespace Jalmevik.Forest.Tiger
{
		/// <summary>
	/// 用友u8+,凭证传递
	/// </summary>
	public class n_voucher_send_yyu8plus:n_voucher_send_yy
	{
		public n_voucher_send_yyu8plus()
		{  
			// Compared with the t3 list, this omits i_id, ccashier and cDefine1 to cDefine10, and
			// adds bFlagOut, rowguid, iyear, iYPeriod and tvouchtime.
			gl_accvouch = "iperiod,csign,isignseq,ino_id,inid,dbill_date,idoc,cbill,ccheck,cbook,ibook,iflag,ctext1,ctext2,cdigest,ccode,"
						+"cexch_name,md,mc,md_f,mc_f,nfrat,nd_s,nc_s,csettle,cn_id,dt_date,cdept_id,cperson_id,ccus_id,csup_id,citem_id,citem_class,"
						+"cname,ccode_equal,iflagbank,iflagPerson,bdelete,coutaccset,ioutyear,coutsysname,coutsysver,doutbilldate,"
						+"ioutperiod,coutsign,doutdate,coutbillsign,coutid,bvouchedit,bvouchAddordele,bvouchmoneyhold,bvalueedit,"
						+"bcodeedit,ccodecontrol,bPCSedit,bDeptedit,bItemedit,bCusSupInput,cDefine14,bFlagOut,coutno_id,rowguid,iyear,iYPeriod,tvouchtime";
		}
	}
}

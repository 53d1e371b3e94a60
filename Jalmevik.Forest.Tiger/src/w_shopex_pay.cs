using System;
using System.Data;
using System.Windows.Forms;
using static Jalmevik.NoName;

using g;
namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// Summary description for w_shopex_pay.
	/// </summary>
	internal class w_shopex_pay : MISWebBrowserForm
	{
		public string is_LibraryList = string.Empty;
		public bool DisplayEnd=false;

		public w_shopex_pay()
		{

		}
		
		protected override void OnLoad(EventArgs e)
		{
			string page= string.Empty;
			xdic m=null;
			base.OnLoad(e);
			// the signed-in store's row (corpid, code), as 在线支持 takes it: the menu hands over only its window name
			this.Tag=m=Program.OrganInfo;
			this.Text="服务状态查询";
			
			string corpid=m.GetString("corpid");
			string organ=m.GetString("code");
			// The hash of corpid followed by organ is passed with the page request.
			string hash=Helper.hash(corpid+organ);
			
			
			// A module named shopex, in any case, gets the other host and sends the operator as
			// provider; all other modules send appname=Maxmis.
			if(ModuleFileName.ToLower()=="shopex")
			{
				page=ServerInfo.ServiceHost+"/v4/service/shopex.html?corpid="+corpid+"&organ="+organ+"&provider="+op_code+"&hash="+hash;	
			}
			else
			{
				m["hash"]=hash;
				page=ServerInfo.ServiceHost+"/v4/service/shopex.html?corpid="+corpid+"&organ="+organ+"&appname=Maxmis&hash="+hash;	
			}
			OpenUrl(page);
			// DisplayEnd becomes true only once the browser reports that a frame has finished
			// loading.
			Browser.BrowserFrameLoadEnd+=new EventHandler((s1,e1)=>
			{
				DisplayEnd=true;
			});
		}
	}
}

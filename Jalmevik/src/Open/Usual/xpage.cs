/*
 * Gives ASP.NET pages a common base whose subclasses each supply the xsql to use.
 */
namespace Open.Usual
{
	// 页面基类: 子类给出数据库连接
	public abstract class xpage : System.Web.UI.Page
	{
		protected abstract Open.Data.xsql GetConnection();
	}
}

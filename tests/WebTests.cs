/*
 * Runs the member-card code against the database connection from zgdatapage and a local WeChat
 * server opened at the host.wxapi setting. Each test gets a random token code and inserts a
 * wvt_token row under it with the corpid it needs. It then calls wxvipcard and checks what comes
 * back and what rows are left.
 */
using System;
using System.Threading;
using Jalmevik;
using Open.Data;
using Open.Usual;
using WeChatStub;
using Xunit;

namespace Tests
{
	// The web part against MariaDB (connection string "default" in App.config) and the WeChat stand-in at host.wxapi.
	public class WebTests
	{
		readonly xsql data = zgdatapage.getcnn();
		/// <summary>
		/// The code is "t" plus 12 hex digits of a new Guid, so tokens of separate tests do not
		/// share a code.
		/// </summary>
		readonly string code = "t" + Guid.NewGuid().ToString( "N" ).Substring( 0, 12 );

		void addtoken( int corpid )
		{
			data.exec( "INSERT INTO wxvip2.wvt_token (code,name,corpid,access_token) VALUES (?,?,?,?)", code, "测试商户", corpid, "token" + code );
		}

		static WeChatServer startwechat()
		{
			// Up to 21 tries, 500 ms apart. After the 20th retry the filter is false and the
			// exception reaches the test.
			for ( int i = 0; ; i++ )
				try { return new WeChatServer( xapiwin.cfgstr( "host.wxapi", null ) + "/" ); }
				catch ( Exception ) when ( i < 20 ) { Thread.Sleep( 500 ); }	// another test run holds the port
		}

		[Fact]
		public void CreateMemberCardCreatesOnceThenReturnsStoredId()
		{
			addtoken( 100001 );
			string cardid;
			using ( startwechat() )
			{
				cardid = wxvipcard.CreateMemberCard( data, code );
				Assert.Equal( "MEMBER_CARD", new wxapi( data, code ).fetch( "card/get", new xdic( "card_id", cardid ) ).query( "card.card_type" ) );
			}
			// The card id is stored on the token row, and the second call reads it from there.
			Assert.Equal( cardid, data.sql_to_dic( "SELECT wxcardid FROM wxvip2.wvt_token WHERE code=?", code ).str( "wxcardid" ) );
			// the stand-in is stopped: asking the API again would fail
			Assert.Equal( cardid, wxvipcard.CreateMemberCard( data, code ) );
		}

		[Fact]
		public void CreateMemberCardPassesOverASubCardOfTheAccount()
		{
			addtoken( 100001 );
			using ( startwechat() )
			{
				xdic subcard = new xdic( "card_type", "MEMBER_CARD", "member_card", new xdic( "base_info", new xdic( "use_custom_code", true ) ) );
				// A card with use_custom_code is made on the account first, and CreateMemberCard
				// does not take it as the member card.
				string subcardid = new wxapi( data, code ).fetch( "card/create", new xdic( "card", subcard ) ).str( "card_id" );
				Assert.NotEqual( subcardid, wxvipcard.CreateMemberCard( data, code ) );
			}
		}

		[Fact]
		public void ResetSystemConfigFdReplacesItsRow()
		{
			// A random corpid of at least 100000 limits the count to this test's row. Two calls
			// still leave only one row.
			int corpid = new Random().Next( 100000, int.MaxValue );
			addtoken( corpid );
			wxvipcard.resetsystemconfigfd( data, code );
			wxvipcard.resetsystemconfigfd( data, code );
			Assert.Equal( 1, data.int32( "SELECT COUNT(*) FROM unpointx.system_config_fd WHERE corpid=? AND organ='ALL' AND code='WeixinVip' AND message='99'", corpid ) );
		}

		[Fact]
		public void ResetSystemConfigFdRefusesCorpIdUnder100000()
		{
			// 99999 is one below the lowest corpid accepted.
			addtoken( 99999 );
			Assert.Throws<ArgumentOutOfRangeException>( () => wxvipcard.resetsystemconfigfd( data, code ) );
		}
	}
}

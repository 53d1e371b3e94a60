/*
 * Registers a membership card with the WeChat card API for a corporation code and records its id.
 * CreateMemberCard first reads the stored wxcardid from wvt_token. Only when that is empty does it
 * build a wxapi client and search existing cards with findcard. It then either creates a card
 * through createcard or pushes refreshed settings to the found card with resetbasecardinfo, and
 * stores the id with setcardid. Both paths build nested xdic payloads with the same fill helpers
 * and end by posting the activation form, while resetsystemconfigfd separately writes a
 * card-number settings row for the corporation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Open.Usual;
using Open.Data;

namespace Jalmevik
{
	// 微信会员卡
	public class wxvipcard
	{
		// 创建或设置会员卡
		public static string CreateMemberCard( xsql data, string corpcode )
		{
			// Assigned by every branch below before it is returned.
			string cardid;

			// The name column becomes brand_name if a new card is created; wxcardid decides
			// whether any API call happens.
			xdic dicinfo = data.sql_to_dic( "SELECT name,corpid,wxcardid FROM wxvip2.wvt_token WHERE code=?", corpcode );

			// A non-empty stored id returns at once, so once an id is saved its card settings are
			// not refreshed by this method.
			if ( xapi.empty( dicinfo.str( "wxcardid" ) ) )
			{
				wxapi api = new wxapi( data, corpcode );

				// 找找公众号下是否已经创建了会员卡，没有则创建一张
				cardid = findcard( api );
				// A null result means no qualifying member card was found, so one is created;
				// otherwise the existing card is updated in place and its id reused.
				if ( null == cardid )
					cardid = createcard( data, api, corpcode, dicinfo );
				else
					resetbasecardinfo( api, corpcode, cardid );

				// 保存会员卡到数据库
				setcardid( data, corpcode, cardid );
			}
			else
			{
				cardid = dicinfo.str( "wxcardid" );
			}

			return cardid;
		}

		// 设置会员卡基础信息
		public static void resetbasecardinfo( wxapi api, string corpcode, string cardid )
		{
			// The update body holds only member_card fields. Title, logo, colour, date, sku, bonus
			// rule and advanced_info, which fillcardinfo sets at creation, are not sent here.
			xdic dicmembercard = new xdic();
			xdic dicbaseinfo = new xdic();
			dicmembercard[ "base_info" ] = dicbaseinfo;

			// Same helper sequence as fillcardinfo, so the create and update paths send identical
			// URLs, cells, activation and custom fields for a given corporation code.
			fillbaseinfo( dicbaseinfo, corpcode );
			fillcenterurl( dicbaseinfo, corpcode );
			setswipecard( dicbaseinfo );
			fillcustomurl( dicbaseinfo, corpcode );
			fillcustomcells( dicmembercard, corpcode );

			fillactiveinfo( dicmembercard, corpcode );
			fillbonusinfo( dicmembercard, corpcode );

			fillcustomfields( dicmembercard, corpcode );

			// 更新会员卡
			updatecard( api, cardid, dicmembercard );

			// 重置开卡资料
			resetactiveform( api, cardid );
		}

		// 设置系统参数: 会员卡线上发卡
		public static void resetsystemconfigfd( xsql data, string corpcode, bool reset=true )
		{
			int corpid = data.int32( "SELECT corpid FROM wxvip2.wvt_token WHERE code=?", corpcode );
			// Corporation ids below 100000 are rejected before any config row is read or changed.
			if ( corpid < 100000 ) throw new ArgumentOutOfRangeException();

			string organ = "ALL";
			string code = "WeixinVip";

			// A result of zero is treated as no existing row for this corpid, organ ALL and code
			// WeixinVip.
			int nd = data.int32( "SELECT nd FROM unpointx.system_config_fd WHERE corpid=? AND organ=? AND code=?", corpid, organ, code );
			if ( 0 != nd )
			{
				// With reset false an existing row is kept and nothing is inserted. With reset
				// true it is deleted and recreated, so this method leaves one row per key.
				if ( !reset ) return;
				data.exec( "DELETE FROM unpointx.system_config_fd WHERE nd=?", nd );
			}

			data.createCommand( "unpointx.system_config_fd" )
				.addParam( "corpid", corpid )
				.addParam( "organ", organ )
				.addParam( "code", code )
				.addParam( "status", 1 )
				.addParam( "message", "99" )	// 四位卡号+4位流水
				.addParam( "automatism_len", 8 )
				.addParam( "table_name", "01" )
				.addParam( "title", "微信会员卡卡号设置" )
				.addParam( "type", "SYSTEM" )
				.insert();
		}


		/// <summary>
		/// Looks for a usable member card already on the account, calling card/get once per listed
		/// id. It returns the first qualifying id, or null when there is none.
		/// </summary>
		private static string findcard( wxapi api )
		{
			xdic dicreqinfo = new xdic();
			// Only the first 50 cards in the two statuses below are examined; later ones are never
			// searched.
			dicreqinfo[ "offset" ] = 0;
			dicreqinfo[ "count" ] = 50;
			dicreqinfo[ "status_list" ] = new string[] { "CARD_STATUS_VERIFY_OK", "CARD_STATUS_DISPATCH" };
			xdic dicrspinfo = api.fetch( "card/batchget", dicreqinfo );

			// Any non-zero errcode throws. An "api unauthorized" message is swapped for an
			// explanation that the card feature is not yet enabled on the account.
			if ( dicrspinfo.int32( "errcode" ) != 0 )
			{
				string err = dicrspinfo.str( "errmsg" );
				if ( err.Contains( "api unauthorized" ) )
				{
					err = "授权流程已经完成，但卡券功能尚未开通，微信会员卡尚未创建。请登录公众号开通后再次授权。";
				}

				throw new Exception( err );
			}

			string memcardid = null;

			foreach ( string card_id in ( dicrspinfo[ "card_id_list" ] as object[] ).Cast<string>() )
			{
				xdic dic = api.fetch( "card/get", new xdic( "card_id", card_id ) );
				// A failed lookup of one card skips that card instead of aborting the search.
				if ( dic.int32( "errcode" ) != 0 ) continue;

				// Returns the first MEMBER_CARD found that does not use custom codes; cards of any
				// other type are never selected.
				if ( dic.query( "card.card_type" ) as string != "MEMBER_CARD" )
				{
					continue;
				}
				else
				{
					// 判断子卡
					try
					{
						// A missing value counts as not using custom codes. A non-bool value makes
						// the cast throw, and that card is then logged and skipped.
						object ocustom = dic.query( "card.member_card.base_info.use_custom_code" );
						if ( ocustom != null && ( bool )ocustom )
						{
							continue;
						}
					}
					catch ( Exception e ) // May ex: Can not convert Type System.String' into Type System.Boolean
					{
						e.save( true );
						continue;
					}

					memcardid = card_id;
					break;
				}
			}

			// Null here sends CreateMemberCard to createcard.
			return memcardid;
		}

		private static string createcard( xsql data, wxapi api, string corpcode, xdic dicinfo )
		{
			// The payload is wrapped as card, then card_type and member_card, which is the body
			// card/create receives.
			xdic dicparam = fillcardinfo( data, corpcode, dicinfo );
			xdic resp = api.fetch( "card/create", dicparam );
			// Failure throws before the activation form is set, so no id is returned or saved.
			if ( resp.int32( "errcode" ) != 0 ) throw new Exception( resp.str( "errmsg" ) );

			string cardid = resp.str( "card_id" );

			// 重置开卡资料
			resetactiveform( api, cardid );

			return cardid;
		}

		private static void setcardid( xsql data, string corpcode, string cardid )
		{
			// Saving the id lets later CreateMemberCard calls return it without touching the API.
			data.exec( "UPDATE wxvip2.wvt_token SET wxcardid=? WHERE code=?", cardid, corpcode );
		}

		private static xdic fillcardinfo( xsql data, string corpcode, xdic dicinfo )
		{
			// 卡券基础信息
			xdic dicparam = new xdic();
			dicparam[ "card_type" ] = "MEMBER_CARD";		// 卡类型
			xdic dicmembercard = new xdic();				// 会员卡信息
			dicparam[ "member_card" ] = dicmembercard;

			xdic dicbaseinfo = new xdic();
			dicmembercard[ "base_info" ] = dicbaseinfo;
			dicbaseinfo[ "brand_name" ] = dicinfo[ "name" ];								// 商户名字,字数上限为 12
			dicbaseinfo[ "title" ] = "会员卡";												// 券名，字数上限为 9
			dicbaseinfo[ "sub_title" ] = "";												// 券名，字数上限为 18
			dicbaseinfo[ "logo_url" ] = "https://mmbiz.qlogo.cn/mmbiz_png/L05icOUpcTjkOMUfGPyoqNzv0vsGpSAO7aNhUah6BTLs9ZXP54CPlCHzgTubahiaqic1ibrlfe681cmacWUu0ePMVQ/0?wx_fmt=png";		// 卡券的商户 logo, 建议像素为300*300。

			// Brand, title and logo are set above. These shared helpers then add their own keys,
			// in the same order resetbasecardinfo uses.
			fillbaseinfo( dicbaseinfo, corpcode );
			fillcenterurl( dicbaseinfo, corpcode );
			setswipecard( dicbaseinfo );
			fillcustomurl( dicbaseinfo, corpcode );
			fillcustomcells( dicmembercard, corpcode );

			dicbaseinfo[ "date_info" ] = new xdic( "type", "DATE_TYPE_PERMANENT" );			// 卡券有效期,永久
			dicbaseinfo[ "color" ] = "Color010";											// 券颜色:plum-2813
			dicbaseinfo[ "notice" ] = "付款请出示会员卡";									// 卡券使用提醒:字数上限为16
			dicbaseinfo[ "service_phone" ] = "000-00000000";								// 客服电话
			dicbaseinfo[ "description" ] = "出示微信会员卡享受线下会员同等服务";				// 卡券使用说明
			dicbaseinfo[ "sku" ] = new xdic( "quantity", 100000000 );						// 卡券库存的数量
			dicbaseinfo[ "use_all_locations" ] = true;										// 设置本卡券支持全部门店，与location_id_list互斥
			dicbaseinfo[ "pay_info" ] = new xdic( "swipe_card", new xdic( "is_swipe_card", true ) );		// 使用微信会员卡 pos api

			fillactiveinfo( dicmembercard, corpcode );

			fillbonusinfo( dicmembercard, corpcode );

			// A bonus rule with every value zero is sent only at creation; resetbasecardinfo does
			// not call this.
			fillbonusrule( dicmembercard );

			fillcustomfields( dicmembercard, corpcode );

			// 卡详情综述
			dicmembercard[ "prerogative" ] = "微信会员卡享受与线下会员卡同等权益。";

			// 商家自定义会员卡背景图
			dicmembercard[ "background_pic_url" ] = "http://mmbiz.qpic.cn/mmbiz_jpg/L05icOUpcTjmNUOItiaLPFDEr1DvJYq71wNfm0qVvcg2xcWAVYQf1gdp1XEChJaYZaBkhuM1dMqHLC6bGOcAU9AA/0";

			// 卡券高级信息
			var timelimit = new List<xdic>
			{
				new xdic("type","MONDAY"),
				new xdic("type","TUESDAY"),
				new xdic("type","WEDNESDAY"),
				new xdic("type","THURSDAY"),
				new xdic("type","FRIDAY"),
				new xdic("type","SATURDAY"),
				new xdic("type","SUNDAY"),
			};

			// time_limit lists all seven weekdays, and both discount combinations and sharing with
			// friends are switched off.
			dicmembercard[ "advanced_info" ] = new xdic(
				"time_limit", timelimit,
				"use_condition", new xdic(
					"can_use_with_other_discount", false,							// 是否可以同时使用免费券
					"can_use_with_membercard", false
					),                                                 
				"share_friends", false										        // 是否可分享给朋友
				);

			return new xdic( "card", dicparam );
		}

		// 设置会员卡基本信息
		private static void fillbaseinfo( xdic dicbaseinfo, string corpcode )
		{
			dicbaseinfo[ "code_type" ] = "CODE_TYPE_BARCODE";	// 使用条形码
			dicbaseinfo[ "use_dynamic_code" ] = false;          // 是否飘条码
			dicbaseinfo[ "get_limit" ] = 1;						// 用户领取卡券的限制

			dicbaseinfo[ "can_share" ] = true;							// 支持分享
			dicbaseinfo[ "can_give_friend" ] = false;					// 不支持赠送

			dicbaseinfo[ "need_push_on_view" ] = true;					// 领取后推送
		}

		// 设置客户中心URL，信息
		private static void fillcenterurl( xdic dicbaseinfo, string corpcode )
		{
			// Sent as empty strings on both the create and update paths.
			dicbaseinfo[ "center_title" ] = "";
			dicbaseinfo[ "center_sub_title" ] = "";
			dicbaseinfo[ "center_url" ] = "";
		}

		// 设置会员卡微信支付的刷卡
		private static void setswipecard( xdic dicbaseinfo )
		{
			// Replaces any pay_info already present with a tree that only enables swipe card.
			dicbaseinfo[ "pay_info" ] = new xdic()
			{
				[ "swipe_card" ] = new xdic()
				{
					[ "is_swipe_card" ] = true
				}
			};
		}

		// 设置自定义URL
		private static void fillcustomurl( xdic dicbaseinfo, string corpcode )
		{
			dicbaseinfo[ "custom_url_name" ] = "个人中心";
			dicbaseinfo[ "custom_url_sub_title" ] = "查消费明细";
			// Per-corporation links insert corpcode after "vx", e.g. corpcode 123 gives
			// .../vx123/home. The recharge, activate, bonus, balance and coupon links use the same
			// pattern.
			dicbaseinfo[ "custom_url" ] = "http://wxvip.jalmevik.example/vx" + corpcode + "/home";
			dicbaseinfo[ "custom_app_brand_user_name" ] = "";
			dicbaseinfo[ "custom_app_brand_pass" ] = "";
		}
		private static void fillcustomcells( xdic dicmembercard, string corpcode )
		{
			// Only the first cell carries content; custom_cell2 is sent with empty name, tips and
			// url.
			xdic cell1 = new xdic();
			dicmembercard[ "custom_cell1" ] = cell1;

			cell1[ "name" ] = "在线充值";
			cell1[ "tips" ] = "充值送积分";
			cell1[ "url" ] = "http://wxvip.jalmevik.example/vx" + corpcode + "/recharge";

			xdic cell2 = new xdic();
			dicmembercard[ "custom_cell2" ] = cell2;

			cell2[ "name" ] = "";
			cell2[ "tips" ] = "";
			cell2[ "url" ] = "";
		}

		// 设置活动推广URL
		private static void fillpromotionurl( xdic dicbaseinfo, string corpcode )
		{
			dicbaseinfo[ "promotion_url_name" ] = "";
			dicbaseinfo[ "promotion_url_sub_title" ] = "";
			dicbaseinfo[ "promotion_url" ] = "";
		}

		// 设置开卡信息
		private static void fillactiveinfo( xdic dicmembercard, string corpcode )
		{
			// An empty activate_url with auto_activate false and wx_activate true relies on the
			// WeChat form that resetactiveform configures.
			dicmembercard[ "activate_url" ] = "";								// 营销方自定义开卡链接
			dicmembercard[ "auto_activate" ] = false;                           // 将设置极速开卡字段改成false

			dicmembercard[ "wx_activate" ] = true;							// 设置微信会员卡激活开关
			dicmembercard[ "wx_activate_after_submit" ] = true;				// 设置提交资料后直接告知开卡完成
			dicmembercard[ "wx_activate_after_submit_url" ] = "http://wxvip.jalmevik.example/vx" + corpcode + "/activate";
		}

		// 设置积分
		private static void fillbonusinfo( xdic dicmembercard, string corpcode )
		{
			// Points are enabled with a per-corporation link; balance is disabled and its link
			// left empty.
			dicmembercard[ "supply_bonus" ] = true;											// 支持积分
			dicmembercard[ "bonus_url" ] = "http://wxvip.jalmevik.example/vx" + corpcode + "/bonus";		// 设置积分链接

			dicmembercard[ "supply_balance" ] = false; 										// 不支持余额
			dicmembercard[ "balance_url" ] = "";
		}

		// 设置积分规则
		private static void fillbonusrule( xdic dicmembercard )
		{
			dicmembercard[ "bonus_rule" ] = new xdic(
				"cost_money_unit", 0,					// 消费金额
				"increase_bonus", 0,					// 获得积分/体验数
				"max_increase_bonus", 0,				// 积分上限
				"init_increase_bonus", 0,				// 初始积分
				"cost_bonus_unit", 0,					// 积分/体验数
				"reduce_money", 0,						// 减免金额
				"least_money_to_use_bonus", 0,			// 起用金额
				"max_reduce_bonus", 0					// 抵扣条件
				);
			dicmembercard[ "discount" ] = 0;						// 折扣额度
		}

		// 设置自定义跳转外链
		private static void fillcustomfields( xdic dicmembercard, string corpcode )
		{
			// Field 1 links to the balance page and field 2 to the coupon page; field 3 is sent
			// entirely blank.
			dicmembercard[ "custom_field1" ] = new xdic(
					"name_type", "FIELD_NAME_TYPE_UNKNOW",							// 创建时字段
					"url", "http://wxvip.jalmevik.example/vx" + corpcode + "/balance",
					"name", "余额",
					"app_brand_user_name", "",
					"app_brand_pass", ""
					);

			dicmembercard[ "custom_field2" ] = new xdic(
					"name_type", "FIELD_NAME_TYPE_COUPON",							// 创建时字段
					"url", "http://wxvip.jalmevik.example/vx" + corpcode + "/coupon",
					"name", "优惠券",
					"app_brand_user_name", "",
					"app_brand_pass", ""
					);

			dicmembercard[ "custom_field3" ] = new xdic(
					"name_type", "",										// 未开启
					"url", "",
					"name", "",
					"app_brand_user_name", "",
					"app_brand_pass", ""
					);
		}

		// 修改卡券
		private static void updatecard( wxapi api, string cardid, xdic dicmembercard )
		{
			// The update body pairs card_id with member_card and carries no card_type.
			var data = new xdic(
				"card_id", cardid,
				"member_card", dicmembercard
				);

			var resp = api.fetch( "card/update", data );
			// Throwing here stops resetbasecardinfo before resetactiveform, and CreateMemberCard
			// then never saves the id.
			if ( resp.int32( "errcode" ) != 0 ) throw new Exception( resp.str( "errmsg" ) );
		}

		// 重置开卡资料
		private static void resetactiveform( wxapi api, string cardid )
		{
			// Mobile, name and sex are required; birthday, ID card and location are optional, and
			// can_modify is false on both lists.
			var data = new xdic();
			data[ "card_id" ] = cardid;

			var required_form = new xdic();
			data[ "required_form" ] = required_form;
			required_form[ "can_modify" ] = false;
			required_form[ "common_field_id_list" ] = new string[] { "USER_FORM_INFO_FLAG_MOBILE", "USER_FORM_INFO_FLAG_NAME", "USER_FORM_INFO_FLAG_SEX" };

			var optional_form = new xdic();
			data[ "optional_form" ] = optional_form;
			optional_form[ "can_modify" ] = false;
			optional_form[ "common_field_id_list" ] = new string[] { "USER_FORM_INFO_FLAG_BIRTHDAY", "USER_FORM_INFO_FLAG_IDCARD", "USER_FORM_INFO_FLAG_LOCATION" };

			var resp = api.fetch( "card/membercard/activateuserform/set", data );
			// Success is judged with wxok rather than the errcode check used elsewhere; failure
			// throws with the API message.
			if ( !resp.wxok() ) throw new Exception( resp.str( "errmsg" ) );

		}
	}


}

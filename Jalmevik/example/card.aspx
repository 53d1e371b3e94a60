<%@ Page Language="C#" Inherits="Jalmevik.zgdatapage" %>
<%= html5string( "会员卡", "公司 " + Request[ "code" ] + " 的微信会员卡: " + Jalmevik.wxvipcard.CreateMemberCard( GetConnection(), Request[ "code" ] ) ) %>

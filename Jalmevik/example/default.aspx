<%@ Page Language="C#" Inherits="Jalmevik.zgdatapage" %>
<%= html5string( "会员卡", "会话 " + Session.ID + ", 接口 " + HostApi ) %>

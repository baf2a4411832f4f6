<%@ Page Language="C#" MasterPageFile="~/MPDMaster.master" AutoEventWireup="true" Inherits="VideoWall.Web.Quorum.SetUp" Title="Setup" %>
<asp:Content ID="MainContentArea" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Table ID="LayoutTable" runat="server">
    </asp:Table>
    <asp:DropDownList ID="DeviceList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="OnDeviceChanged" />
    <asp:Button ID="DisconnectButton" runat="server" Text="Disconnect" OnClick="OnDisconnect" />
    <asp:Image ID="ViewImage" runat="server" />
</asp:Content>

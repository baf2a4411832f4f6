<%@ Page Language="C#" MasterPageFile="~/MPDMaster.master" AutoEventWireup="true" Inherits="VideoWall.Web.Quorum.Status" Title="Status" %>
<asp:Content ID="MainContentArea" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Table ID="InformationTable" runat="server">
    </asp:Table>
    <asp:Table ID="SystemModules" runat="server">
    </asp:Table>
</asp:Content>

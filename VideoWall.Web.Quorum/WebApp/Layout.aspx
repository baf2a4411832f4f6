<%@ Page Language="C#" MasterPageFile="~/MPDMaster.master" AutoEventWireup="true" Inherits="VideoWall.Web.Quorum.Layout" Title="Live" %>
<asp:Content ID="MainContentArea" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="LayoutError" runat="server" />
    <asp:Table ID="ScreenLayoutTable" runat="server">
    </asp:Table>
    <asp:RadioButton ID="AspectRatioEnabled" runat="server" GroupName="AspectRatio" Text="Enabled" />
    <asp:RadioButton ID="AspectRatioDisabled" runat="server" GroupName="AspectRatio" Text="Disabled" />
    <asp:Button ID="SaveAspect" runat="server" Text="Save" OnClick="OnAspectSave" />
    <br />
    <asp:RadioButton ID="AutoLayoutEnabled" runat="server" GroupName="AutoLayout" Text="Enabled" />
    <asp:RadioButton ID="AutoLayoutDisabled" runat="server" GroupName="AutoLayout" Text="Disabled" />
    <asp:TextBox ID="AutoLayoutTimeout" runat="server" />
    <asp:Button ID="SaveGlobal" runat="server" Text="Save" OnClick="OnSaveGlobal" />
</asp:Content>

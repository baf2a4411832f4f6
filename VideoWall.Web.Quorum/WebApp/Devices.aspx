<%@ Page Language="C#" MasterPageFile="~/MPDMaster.master" AutoEventWireup="true" Inherits="VideoWall.Web.Quorum.Devices" Title="Codec" %>
<asp:Content ID="MainContentArea" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Table ID="maintable" runat="server">
        <asp:TableRow ID="platform_row" runat="server">
            <asp:TableCell ID="TableCell7" runat="server"><asp:Label ID="Label4" runat="server" Text="Platform" /></asp:TableCell>
            <asp:TableCell ID="TableCell8" runat="server"><asp:DropDownList ID="PlatformList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="PlatformList_SelectedIndexChanged" /></asp:TableCell>
        </asp:TableRow>
        <asp:TableRow ID="param_insertion_row" runat="server" Visible="false">
            <asp:TableCell ID="TableCell1" runat="server"><asp:Label ID="Label1" runat="server" /></asp:TableCell>
            <asp:TableCell ID="TableCell2" runat="server"><asp:Label ID="Label2" runat="server" /></asp:TableCell>
        </asp:TableRow>
        <asp:TableRow ID="add_device_row" runat="server" Visible="false">
            <asp:TableCell ID="TableCell19" runat="server"><asp:Button ID="AddDevice" runat="server" Text="Add" OnClick="OnAddDeviceClick" /></asp:TableCell>
            <asp:TableCell ID="TableCell20" runat="server"><asp:Label ID="ErrorLabel" runat="server" /></asp:TableCell>
        </asp:TableRow>
    </asp:Table>
    <asp:Table ID="DeviceTable" runat="server">
    </asp:Table>
</asp:Content>

<%@ Application Inherits="VideoWall.Web.Quorum.Global" Language="C#" %>

<%@ WebHandler Language="C#" Class="VideoWall.Web.Quorum.Res" %>

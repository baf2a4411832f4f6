<%@ WebService Language="C#" Class="VideoWall.Web.Quorum.MPD" %>

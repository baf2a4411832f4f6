/*
 * Adapts a camera family to the access layer under the "/lanririx" prefix, turning start, stop,
 * subscribe and unsubscribe commands into shared LanririxMediaSrc instances. Targets are
 * normalized by GetCommonTargetString, so audio and video requests for one device map to a single
 * source key. HandleLiveStream looks up and adds sources under SyncRoot. Before a video source
 * starts, the handler may ask the camera for its current format over HTTP on port 80 and then tell
 * it which format to stream; both exchanges ignore errors. Subscribe attaches the source's
 * NullSink and unsubscribe detaches it.
 */
using System;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

using Galvoza.Core;
using Galvoza.Core.Access;
using Galvoza.Core.Messaging;
using Galvoza.Core.Utilities;
using Galvoza.Core.Media;
using Galvoza.Core.Media.Http;

namespace Galvoza.Lanririx
{
  public sealed class LanririxAccess
    : AccLayerBase
  {
    public LanririxAccess()
      : base("/lanririx")
    {
    }

    #region IMediaSourceProvider Members

    /// <summary>
    /// Normalizes the requested target so that a lookup by an audio or video path finds the source
    /// stored under the shared key.
    /// </summary>
    public override IMediaSource GetMediaSource(string target)
    {
        string accessTarget = GetCommonTargetString(target);
        return base.GetMediaSource(accessTarget);
    }

    #endregion

    #region IAccessLayer Members

    /// <summary>
    /// A stop only acknowledges the command and tears no source down. Subscribe first appends a
    /// codec path chosen by asking the camera, then continues like start.
    /// </summary>
    [AccHandler("start", "/*/audio/source/ulaw/*")]
    [AccHandler("stop", "/*/video/source/mjpeg/*")]
    [AccHandler("start", "/*/video/source/mpeg4/*")]
    [AccHandler("stop", "/*/video/source/mpeg4/*")]
    [AccHandler("subscribe", "/*")]
    [AccHandler("unsubscribe", "/*")]
    [AccHandler("stop", "/*/audio/source/ulaw/*")]
    [AccHandler("start", "/*/video/source/mjpeg/*")]
    private AccResp HandleLiveStream(AccCmd cmd)
    {
      string accessTarget = cmd.AccessTarget;

      if (cmd.Name == "stop" || cmd.Name == "unsubscribe")
      {
        if (cmd.Name == "unsubscribe")
        {
            accessTarget = accessTarget + "/*/source/*/0";

            lock(SyncRoot)
            {
                LanririxMediaSrc mediaSource = (LanririxMediaSrc)GetSourceRef(accessTarget);
                if (mediaSource != null)
                    mediaSource.DetachMediaSink(mediaSource.NullSink);
            }
        }

        return new AccResp(cmd);
      }

      BaseMedSrc src = null;

      // Subscribe names only the device, so a codec path ending in port segment 0 is appended.
      // MPEG-4 is chosen unless the camera reports MJPEG.
      if (cmd.Name == "subscribe")
          if (IsMPEG4Codec(accessTarget, (string)cmd["username"], (string)cmd["password"]))
            accessTarget = accessTarget + string.Format("/video/source/mpeg4/0");
          else
            accessTarget = accessTarget + string.Format("/video/source/mjpeg/0");

      ResPath resPath2 = new ResPath(accessTarget);

      LanririxMediaSrc.MediaType type;
      // Segment 0 is the device address, 3 the codec and 4 the port; for
      // "host/video/source/mjpeg/80" the codec is "mjpeg". Video codecs are sent to the camera
      // before use, but ulaw is not.
      switch (resPath2[3].ToLower())
      {
          case "mjpeg":
              SetVideoCodecFormat(accessTarget, (string)cmd["username"], (string)cmd["password"], LanririxMediaSrc.MediaType.MJPEG);
              type = LanririxMediaSrc.MediaType.MJPEG;
              break;
          case "mpeg4":
              SetVideoCodecFormat(accessTarget, (string)cmd["username"], (string)cmd["password"], LanririxMediaSrc.MediaType.MPEG4);
              type = LanririxMediaSrc.MediaType.MPEG4;
              break;
          case "ulaw":
            type = LanririxMediaSrc.MediaType.ULAW;
            break;
          default:
            return new AccResp(cmd, false, "Invalid codec " + resPath2[3]);
      }

        accessTarget = GetCommonTargetString(accessTarget);

        lock (SyncRoot)
        {
            LanririxMediaSrc mediaSource = (LanririxMediaSrc)GetSourceRef(accessTarget);
            if (mediaSource != null)
            {
                // An existing source is switched to the requested type instead of a second source
                // being created under the same key.
                mediaSource.RestartStreaming(type);
                
                if (cmd.Name == "subscribe")
                    mediaSource.AttachMediaSink(mediaSource.NullSink);

                return new AccResp(cmd);
            }

            NetNode addr = new NetNode(resPath2[0]);
            // Throws if the last segment is not an integer; a subscribe path always ends in 0.
            int httpPort = int.Parse(resPath2[4]);

            // -1 means no framerate parameter was given.
            double framerate = -1;
            if (cmd.HasParam("framerate", typeof(double)))
                framerate = (double)cmd["framerate"];

            string username = null;
            string password = null;
            if (cmd.HasParam("username", typeof(string)))
                username = (string)cmd["username"];
            if (cmd.HasParam("password", typeof(string)))
                password = (string)cmd["password"];
            // If both credentials are empty they are passed on as null.
            if (username == String.Empty && password == String.Empty)
            {
                username = null;
                password = null;
            }

            // The source name keeps the access layer prefix in front of the normalized key.
            src = new LanririxMediaSrc(cmd.AccessLayer + accessTarget, addr, httpPort, framerate, username, password, type);

            AddSource(accessTarget, src);
        }

        // src is only set when a new source was created, because the existing-source path already
        // returned inside the lock.
        if (cmd.Name == "subscribe")
            src.AttachMediaSink(((LanririxMediaSrc)src).NullSink);
      
      return new AccResp(cmd, true);
    }

    [AccHandler("startstream", "/*/video/source/mjpeg/*")]
    [AccHandler("startstream", "/*/video/source/mpeg4/*")]
    [AccHandler("startstream", "/*/audio/source/ulaw/*")]
    private AccResp HandleSourceStart(AccCmd cmd)
    {
        // Only checks that a source exists under the normalized key; it does not start streaming
        // itself.
        string target = GetCommonTargetString(cmd.AccessTarget);

            if (GetSourceRef(target) == null)
              return new AccResp(cmd, false, string.Format("Cannot start source it does not exist: {0}", cmd.AccessTarget));
      return new AccResp(cmd);
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Asks the camera for its current image format and returns true (MPEG-4) unless the reply
    /// contains "OK getformat=0". Cameras on ports other than 80 or 0 are not queried, and any
    /// exception leaves the MPEG-4 default.
    /// </summary>
    private bool IsMPEG4Codec(string target, string username, string password)
    {
        ResPath resPath = new ResPath(target);
        NetNode addr = new NetNode(resPath[0]);

        bool mpeg4 = true;

        // We currently only support the codec-sense HTTP-API via plain port 80
        if (addr.Port != 80 && addr.Port != 0)
            return mpeg4;

        StringBuilder sb = new StringBuilder().AppendFormat("/vb.htm?getformat");
        NetNode httpServerNode = new NetNode(addr.Address, 80);

        try
        {
            using (HttpClientSession session = new HttpClientSession(httpServerNode, OnHttpEvent, false, username, password))
            {
                WebMsgResponse response = session.GetResponse(sb.ToString(), null);
                // Only an HTML reply is parsed. Its body is decoded as ASCII, and the single digit
                // after getformat decides the codec.
                if (response != null && response.WebResponse.ContentType == "text/html")
                {
                    string body = ASCIIEncoding.ASCII.GetString(response.WebResponse.Content.ToArray());

                    string regexPattern = @"OK getformat=([01])";
                    Regex regex = new Regex(regexPattern);
                    Match match = regex.Match(body);
                    if (match.Groups[1].Success)
                        mpeg4 = ((Convert.ToInt32(match.Groups[1].ToString())) == 1) ? true : false;
                }
            }
        }
        catch
        {
            // Assume MPEG-4 if negotiation fails
        }
           
        return mpeg4;
    }

    private string GetCommonTargetString(string accessTarget)
    {
        // Lowercasing first makes the replacements case-insensitive. Every occurrence of each word
        // anywhere in the string becomes "*".
        accessTarget = accessTarget.ToLower();
        string target = accessTarget.Replace("audio", "*");
        target = target.Replace("video", "*");
        target = target.Replace("ulaw", "*");
        target = target.Replace("mjpeg", "*");
        target = target.Replace("mpeg4", "*");

        return target;
    }

    /// <summary>
    /// Tells the camera on port 80 which image format to stream: imageformat=0 for MJPEG and 1 for
    /// MPEG-4 or ulaw. The response is discarded and exceptions are swallowed, so a failure here
    /// does not stop the source from being set up.
    /// </summary>
    private void SetVideoCodecFormat(string target, string username, string password, LanririxMediaSrc.MediaType type)
    {
        ResPath resPath = new ResPath(target);
        NetNode addr = new NetNode(resPath[0]);

        // We currently only support the codec-sense HTTP-API via plain port 80
        if (addr.Port != 80 && addr.Port != 0)
            return;

        int i = 1;
        switch (type)
        {
            case LanririxMediaSrc.MediaType.MJPEG:
                i = 0;
                break;
            case LanririxMediaSrc.MediaType.MPEG4:
                i = 1;
                break;
            case LanririxMediaSrc.MediaType.ULAW:
                i = 1;
                break;
        }
        StringBuilder sb = new StringBuilder().AppendFormat("/vb.htm?imageformat={0}", i);
        NetNode httpServerNode = new NetNode(addr.Address, 80);

        try
        {
            using (HttpClientSession session = new HttpClientSession(httpServerNode, OnHttpEvent, false, username, password))
            {
                session.GetResponse(sb.ToString(), null);
            }
        }
        catch
        {
        }

        return;
    }

    /// <summary>
    /// Passed to each HttpClientSession and ignores all transport events, since responses are read
    /// synchronously through GetResponse.
    /// </summary>
    private void OnHttpEvent(MessageTransport trans, TransportEvent evt, WebMessage msg)
    { }

    #endregion
  }
}

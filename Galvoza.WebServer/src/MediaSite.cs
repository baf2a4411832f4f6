/*
 * Serves HTTP media requests by matching the URI path suffix to one of three stream formats (ASF,
 * JPEG, MJPEG) and attaching an HTTP sink of that format to a media source obtained from the
 * access router. A "target" query on the ASF and MJPEG paths opens a new broadcast session by
 * sending a "start" command that carries selected query values as typed options. A "sessionid"
 * query instead looks up an existing source by a path built from the id. The JPEG path checks the
 * lock-guarded sink registry by connection id, so a repeated request on the same connection reuses
 * the sink it finds there instead of attaching another.
 */
using System;
using System.Collections.Generic;
using Galvoza.Core.Data;
using Galvoza.Core;
using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Galvoza.Core.Logging;

namespace Galvoza.WebServer
{
	public class MediaSite : BaseSite
	{
		#region CONSTANTS
		private const string MEDIA_MJPEG_URI = "/mjpeg/media.cgi";
		
    private const string MEDIA_JPEG_URI = "/jpeg/media.cgi";
		
		private const string MEDIA_ASF_URI = "/asf/media.cgi";
		
		private const string MEDIA_FLASH_URI = "/flv/media.cgi";
    
    /// <summary>
    /// Every path constant above also ends with this suffix, so the MJPEG branch in Process catches
    /// any media.cgi path that the ASF and JPEG checks did not match first, e.g. "/x/media.cgi".
    /// </summary>
    private const string MEDIA_URI = "media.cgi";
    
    private const string PRM_SESSIONID = "sessionid";
    
    private const string PRM_TARGET = "target";
    
		#endregion CONSTANTS
    
		#region PRIVATE MEMBERS
		/// <summary>
		/// Guards every read and write of m_sinks, which is keyed by each sink's SinkName.
		/// </summary>
		private object m_lock = new object();
		private Dictionary<string, IMediaSink> m_sinks = new Dictionary<string, IMediaSink>();
		private AccRouter m_access;
		#endregion PRIVATE MEMBERS
		

		#region PUBLIC PROPERTIES
		protected object SyncRoot
		{
			get { return m_lock; }
		}
		#endregion PUBLIC PROPERTIES
		
		#region CONSTRUCTORS
    	
		public MediaSite() : base(SiteType.MEDIA)
		{
      // Cached router singleton used for source lookups; CreateWebBroadcastSource fetches the
      // instance again on each call instead.
      m_access = AccRouter.GetInstance();
		}
		#endregion CONSTRUCTORS
		
		#region PUBLIC METHODS
		
		public void AddSink(IMediaSink sink)
		{
			lock(SyncRoot)
			{
				// On a duplicate name the sink already registered is kept and the new one is
				// silently not added.
				if(!m_sinks.ContainsKey(sink.SinkName))
				{
					m_sinks.Add(sink.SinkName, sink);
				}
			}
		}

		public void RemoveSink(string sinkName)
		{
			lock(SyncRoot)
			{
				// Removing a name that is not registered does nothing.
				if(m_sinks.ContainsKey(sinkName))
				{
					m_sinks.Remove(sinkName);
				}
			}
		}

		
		public IMediaSink GetSink(string sinkName)
		{
			lock(SyncRoot)
			{
				// Returns null rather than throwing when the name is absent.
				if(m_sinks.ContainsKey(sinkName)) return m_sinks[sinkName];
				return null;
			}
		}
		
		#region UTILITY METHODS
    /// <summary>
    /// Keeps only whitelisted query keys, compared case-insensitively but stored with the caller's
    /// casing; every other key is dropped.
    /// </summary>
    private List<NamedValue> CreateTranscodeParams(Dictionary<string, string> query)
    {
      try
      {
        List<NamedValue> optionsList = new List<NamedValue>();
        foreach(KeyValuePair<string, string> kvp in query)
        {
          if(string.Compare(kvp.Key, PRM_TARGET, true) == 0 || 
            string.Compare(kvp.Key, "username", true) == 0 ||
            string.Compare(kvp.Key, "password", true) == 0 ||
            string.Compare(kvp.Key, "sessionName", true) == 0 ||
            string.Compare(kvp.Key, "transCodec", true) == 0)
          {
            optionsList.Add(new NamedValue(kvp.Key, kvp.Value));
          }
          else if(string.Compare(kvp.Key, "transHeight", true) == 0 ||
            string.Compare(kvp.Key, "transWidth", true) == 0 ||
            string.Compare(kvp.Key, "transBitrate", true) == 0 ||
            string.Compare(kvp.Key, "transQuality", true) == 0 ||
            string.Compare(kvp.Key, "transIFrame", true) == 0)
          {
            try
            {
              // A value that does not parse is silently skipped, so transWidth=abc produces no
              // option at all rather than an error.
              optionsList.Add(new NamedValue(kvp.Key, int.Parse(kvp.Value)));
            }
            catch
            { }
          }
          else if(string.Compare(kvp.Key, "transFramerate", true) == 0)
          {
            try
            {
              // Frame rate is the one option parsed as a double, so transFramerate=12.5 is kept as
              // 12.5.
              optionsList.Add(new NamedValue(kvp.Key, double.Parse(kvp.Value)));
            }
            catch
            { }
          }
        }
        return optionsList;
      }
      catch(Exception ex)
      {
        // Wraps any other failure so the caller sees a single exception type with the original
        // attached.
        throw new Exception("Unable to parse parameters", ex);
      }
    }
		
    private IMediaSource CreateWebBroadcastSource(string target, List<NamedValue> options)
    {
      Galvoza.Core.Logging.LOG.INFO_SDK("Creating new web broadcast session for {0}", target);
      
      // Each option becomes a parameter of the "start" command; the new source is then found
      // through the sessionName the router returns, not through target.
      AccCmd cmd = new AccCmd("start", "/broadcaster/video/source/new");
      if(options != null)
      {
        foreach(NamedValue nvp in options)
        {
          if(nvp.Name == "password") Galvoza.Core.Logging.LOG.DEBUG_SDK("option: {0} value: {1}", nvp.Name, "********************");
          else Galvoza.Core.Logging.LOG.DEBUG_SDK("option: {0} value: {1}", nvp.Name, nvp.Value);
          AccParam param = new AccParam(nvp.Name, nvp.Value);
          cmd.AddParam(param);
        }
      }
      
      Galvoza.Core.Logging.LOG.INFO_SDK("Sending {0}:{1} to access router", 
        cmd.CommandTarget, cmd.Name);
      AccResp resp = AccRouter.GetInstance().SendCommand(cmd);
      if(!resp.Success)
      {
        Galvoza.Core.Logging.LOG.ERROR_SDK("Command failed with message: {0}", resp.Message);
        // The exception is not caught in Process, so a failed start propagates out of Process to
        // its caller.
        throw new ApplicationException(resp.Message);
      }
      else Galvoza.Core.Logging.LOG.INFO_SDK("Command succeeded");
      
      Galvoza.Core.Logging.LOG.INFO_SDK("Looking for source '{0}'", target);
      string mediaSourceName = string.Empty;
      if(resp.HasParam("sessionName"))
      {
        mediaSourceName = resp["sessionName"] as string;
      }
      else
      {
        // Without a sessionName in the response there is no name to look the source up by, so the
        // call fails here.
        throw new ApplicationException("Failed to get session target string");
      }
      IMediaSource wbms = AccRouter.GetInstance().GetMediaSource(mediaSourceName);
      if (wbms == null)
      {
        Galvoza.Core.Logging.LOG.ERROR_SDK("Media source '{0}' not found", target);
        throw new ApplicationException("No media source found");
      }
      Galvoza.Core.Logging.LOG.INFO_SDK("Finished connecting");
      
      // request stream to start
      if (resp.StartRequired)
      {
        // The start-stream command is addressed to the original target rather than to the session
        // name. A reply of "Cannot handle command" is tolerated even when it is not a success.
        cmd = new AccCmd("startstream", target);
        resp = AccRouter.GetInstance().SendCommand(cmd);
        if(resp.Message != "Cannot handle command" && !resp.Success)
        {
          Galvoza.Core.Logging.LOG.ERROR_SDK("Command failed with message: {0}", resp.Message);
          throw new ApplicationException(resp.Message);
        }
      }
      
      return wbms;
    }
    #endregion UTILITY METHODS
    
    /// <summary>
    /// Process the request.  
    /// 
    /// If the uri does not address us, let someone else deal with it	
    /// </summary>
    /// <param name="req">A <see cref="HttpRequest"/></param>
    /// <returns>A <see cref="System.Boolean"/></returns>
    public override bool Process(HttpRequest req)
    {
      // process asf media
      if(req.UriPath.EndsWith(MEDIA_ASF_URI))
      {
        // When both queries are present, target wins and a new session is created.
        if(req.HasQuery(PRM_TARGET))
        {
          string target = req.Query[PRM_TARGET];
          List<NamedValue> optionsList = this.CreateTranscodeParams(req.Query);
          IMediaSource wbms = this.CreateWebBroadcastSource(target, optionsList);

          IMediaSink sink = new HttpASFMediaSink(this, req.Connection, true);
          wbms.AttachMediaSink(sink);
        }
        else if(req.HasQuery(PRM_SESSIONID))
        {
          string sessionId = req.Query[PRM_SESSIONID];
          // For example, sessionid=42 resolves to "/broadcaster/video/source/42"; if no source has
          // that name, no sink is attached.
          string target = string.Format("/broadcaster/video/source/{0}", sessionId);
          IMediaSource wbms = m_access.GetMediaSource(target);
          if(wbms != null)
          {
            IMediaSink sink = new HttpASFMediaSink(this, req.Connection, true);
            wbms.AttachMediaSink(sink);
          }
        }
        // Returns true for any ASF path, even when neither query is present, so no other site is
        // offered the request.
        return true;
      }
      else if (req.UriPath.EndsWith(MEDIA_JPEG_URI))
      {
        if (req.HasQuery(PRM_TARGET))
        {
          string target = req.Query[PRM_TARGET];
          // The connection id serves as the registry key, so an existing sink is found only if one
          // was added under that name.
          IMediaSink sink = this.GetSink(req.Connection.ConnectionID);
          if (sink == null)
          {
            // Unlike the ASF and MJPEG paths, target here names an existing source directly and no
            // session is created.
            IMediaSource wbms = m_access.GetMediaSource(target);
            if (wbms != null)
            {
              sink = new HttpJPEGMediaSink(this, req.Connection, true);
              wbms.AttachMediaSink(sink);
            }
          }
          else
          {
            // A further request on the same keep-alive connection re-arms the sink's pending request.
            ((HttpMediaSink)sink).ReplaceConnection(req.Connection);
          }
        }
        else if (req.HasQuery(PRM_SESSIONID))
        {
          string sessionId = req.Query[PRM_SESSIONID];
          string target = string.Format("/broadcaster/video/source/{0}", sessionId);
          IMediaSink sink = this.GetSink(req.Connection.ConnectionID);
          if (sink == null)
          {
            IMediaSource wbms = m_access.GetMediaSource(target);
            if (wbms != null)
            {
              sink = new HttpJPEGMediaSink(this, req.Connection, true);
              wbms.AttachMediaSink(sink);
            }
          }
          else
          {
            // A further request on the same keep-alive connection re-arms the sink's pending request.
            ((HttpMediaSink)sink).ReplaceConnection(req.Connection);
          }
        }
        // As with ASF, returns true even when no sink was attached.
        return true;
      }
      // process mjpeg requests (replacement for jpeg)
      else if(req.UriPath.EndsWith(MEDIA_URI) || req.UriPath.EndsWith(MEDIA_MJPEG_URI))
      {
        if(req.HasQuery(PRM_TARGET))
        {
          string target = req.Query[PRM_TARGET];
          List<NamedValue> optionsList = this.CreateTranscodeParams(req.Query);
          // Same session-creation path as ASF, but the attached sink writes MJPEG.
          IMediaSource wbms = this.CreateWebBroadcastSource(target, optionsList);

          IMediaSink sink = new HttpMJPEGMediaSink(this, req.Connection, true);
          wbms.AttachMediaSink(sink);
        }
        else if(req.HasQuery(PRM_SESSIONID))
        {
          string sessionId = req.Query[PRM_SESSIONID];
          string target = string.Format("/broadcaster/video/source/{0}", sessionId);
          IMediaSource wbms = m_access.GetMediaSource(target);
          if(wbms != null)
          {
            IMediaSink sink = new HttpMJPEGMediaSink(this, req.Connection, true);
            wbms.AttachMediaSink(sink);
          }
        }
        // Any path matching one of the media suffixes is claimed as handled, whether or not a
        // stream was attached.
        return true;
      }
      else
        return false;
    }
		#endregion PUBLIC METHODS
	}
}

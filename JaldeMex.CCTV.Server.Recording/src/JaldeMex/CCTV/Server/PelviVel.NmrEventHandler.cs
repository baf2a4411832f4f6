/*
 * Receives events from the recording SDK server and re-raises the ones it recognises on the
 * RCRecorder under longer dotted names. The constructor gets the server's recorder and registers
 * this object as the event sink, so events can arrive once construction ends. SendEvent validates
 * the event and maps its name. Depending on the mapped prefix, it then raises a play or a
 * recording event that carries only the last path segment of the event ID. Unknown names are
 * logged and dropped, and any exception during handling is logged as a warning instead of reaching
 * the server.
 */
using System;
using System.Security;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using Galvoza.NetMedEx.Utility;
using Galvoza.NetMedEx.Utility.Logging;
using Galvoza.Core.Data;
using Galvoza.SDKs.NMRecordSDK;

namespace JaldeMex.CCTV.Server
{
	////
	// NmrEvent to RC_Event mapping

	#region NmrEventHandler class

	//-----------------------------------------------------------------------

	/// <summary>
	/// Convert event IDs from INmrRecorder to RCRecorder based names
	/// </summary>
	/// 
	internal sealed class NmrEventHandler : INmrEventSink
	{
		////
		// Fields

		private RCRecorder              m_rcRecorder;
		private INmrRecorder            m_sdkRecorder;
		private INmrServer             	m_sdkServer;

		////
		// Constructors

		/// <summary>
		/// Construct a new event handler
		/// </summary>
		/// <param name="rcRecorder">RCRecorder to send events</param>
		/// <param name="sdkServer">Source of the events</param>
		/// 
		public NmrEventHandler(RCRecorder rcRecorder, INmrServer sdkServer)
		{
			ParamCheck.NotNull(rcRecorder);
			ParamCheck.NotNull(sdkServer);
			m_rcRecorder = rcRecorder;
			m_sdkServer = sdkServer;
			m_sdkRecorder = m_sdkServer.GetRecorder();
			// This is done after the fields are assigned, because SendEvent compares the event
			// source with m_sdkServer.
			m_sdkServer.RegisterEventSink(this);
		}

		////
		// Private methods

		private string ConvertEventType(string old)
		{
			// Returns null for any name not listed; SendEvent treats null as an event to ignore.
			switch (old)
			{
				case "playbackstart":
				 	return "PelviVel.Recording.Event.RCRecPlay.Started";
				case "playbackstop":
				 	return "PelviVel.Recording.Event.RCRecPlay.Stopped";
				case "reccreated":
				 	return "PelviVel.Recording.Event.RCRecording.Created";
				case "recstarted":
				 	return "PelviVel.Recording.Event.RCRecording.Started";
				case "recstartchanged":
				 	return "PelviVel.Recording.Event.RCRecording.StartChange";
				case "recstopped":
				 	return "PelviVel.Recording.Event.RCRecording.Stopped";
				case "endofrec":
				 	return "PelviVel.Recording.Event.RCRecording.Finished";
				case "recsourceshutdown":
				 	return "PelviVel.Recording.Event.RCRecording.SourceShutdown";
				default:
					return null;
			}
		}

		////
		// INmrEventSink methods

		public void SendEvent(INmrServer source, NmrEvent evt)
		{
			try
			{
				ParamCheck.NotNull(evt);
				ParamCheck.NotNullOrEmpty(evt.ID);
				ParamCheck.NotNullOrEmpty(evt.Name);
				// Rejects events from any server other than the one given to the constructor; the
				// throw is caught below and logged.
				ParamCheck.AreSame(source, m_sdkServer);
				string eventType = ConvertEventType(evt.Name);
				if (eventType == null)
				{
					LOG.INFO(false, "Not handling event type: {0}", evt.Name);
					return;
				}
				string target = evt.ID;
				if (eventType.StartsWith("PelviVel.Recording.Event.RCRecPlay"))
				{
                    // For example, an ID of "a/b/1234" gives the uid "1234", and an ID with no '/'
                    // is passed on unchanged.
                    string[] chk = target.Split('/');
                    string uid = chk[chk.Length - 1];
					m_rcRecorder.RaisePlayEvent(eventType, uid);
				}
                else if (eventType.StartsWith("PelviVel.Recording.Event.RCRecording"))
                {
                    // Only send the guid itself, not the whole path
                    string[] chk = target.Split('/');
                    string uid = chk[chk.Length - 1];
                    // Recording events are raised with an empty parameter array.
                    m_rcRecorder.RaiseRecEvent(eventType, uid, new RCParam[0]);
                }
            }
			catch (Exception e)
			{
				// Only the message is logged, and the exception does not propagate to the caller.
				LOG.WARN(true, "Failed to process record SDK event: {0}", e.Message);
			}
		}
	}

	#endregion
}

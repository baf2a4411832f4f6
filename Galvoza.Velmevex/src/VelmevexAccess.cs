/*
 * Exposes recorder sources under /velmevex through access commands. start on live or
 * recorded-video paths goes through CreateSource, which picks LIVE or PLAYBACK by hop count,
 * reuses or creates a VelmevexSession per address and type, asks it for the camera's source and
 * registers that source. startstream later resolves the source through GetSourceRef, which tells
 * the session to start it. Sessions live in m_dictSessions under MakeSessionKey keys, and the
 * ISourceTable members map names through GetLocalName.
 */
using System;
using System.Net;
using System.Collections.Generic;

using Galvoza.Core;
using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Galvoza.Core.Utilities;
using Galvoza.Core.Logging;
using Galvoza.Core.Messaging;

using Galvoza.NetMedEx.Utility;

namespace Galvoza.Velmevex
{
	/// <summary>
	/// Access layer under /velmevex. It keeps one session per recorder address and type (live or
	/// playback) and the sources created on them.
	/// </summary>
	public class VelmevexAccess : AccLayerBase, ISourceTable
	{
		private Dictionary<string, VelmevexSession> m_dictSessions = new Dictionary<string, VelmevexSession>();

		public VelmevexAccess() : base("/velmevex")
		{
		}

		#region Access Message Handlers

		[AccHandlerAttribute("start", "/*/video/source/*/*/*"), AccHandlerAttribute("stop", "/*/video/source/*/*/*")]
		private AccResp HandleRecordSource(AccCmd cmd)
		{
			ResPath arrHops = new ResPath(cmd.AccessTarget);
			// Recorded paths need at least 7 hops. CreateSource reads the camera at hop 4, the
			// start time at hop 5, and an end time at hop 6 when there are more than 7.
			if (arrHops.HopCount < 7)
				return new AccResp(cmd, false, "Invalid target path");

			NetNode remote = null;

			// start command
			// e.g start tcp://0.0.0.0:0/velmevex/video/source/tcp://203.0.113.10:80/*/2008/10/08/03:29:59:000
			//			/velmevex/video/source/tcp://203.0.113.10:80/*/2008/10/08/03:29:59:000
			// start command as recording
			// e.g start tcp://0.0.0.0:0/velmevex/video/source/tcp://192.168.1.121:80/*/2008/10:08:03:29:59:000/2020/10:10:09:00:06:000
			//			/velmevex/video/source/tcp://203.0.113.10:80/*/2008/10/08/03:29:59:000/2008/10/08/03:30:59:000
			remote = new NetNode(arrHops[0]);// removed source id here for the moment
			
			// stop is answered with success without touching the source or its session.
			if (cmd.Name == "stop")
			{
				return new AccResp(cmd);
			}
			AccResp resp = CreateSource(cmd, remote);
			if (!resp.Success)
				return resp;
			return new AccResp(cmd);

		}

		[AccHandlerAttribute("start", "/*/video/source/*/*"), AccHandlerAttribute("stop", "/*/video/source/*/*")]
		private AccResp HandleLiveSource(AccCmd cmd)
		{
			ResPath arrHops = new ResPath(cmd.AccessTarget);
			// Live paths must have exactly 5 hops, which is also how CreateSource chooses a LIVE
			// session.
			if (arrHops.HopCount != 5)
				return new AccResp(cmd, false, "Invalid target path");

			NetNode remote = null;
			// start command with no other params
			// e.g start tcp://0.0.0.0:0/velmevex/video/source/tcp://203.0.113.10:80/0/
			//			/velmevex/video/source/tcp://192.168.1.121:80/0/
			remote = new NetNode(arrHops[0]);	// removed source id here for the moment

			if (cmd.Name == "stop")
			{
				return new AccResp(cmd);
			}
			AccResp resp = CreateSource(cmd, remote);
			if (!resp.Success)
				return resp;
			return new AccResp(cmd, true);
		}

		[AccHandlerAttribute("startstream", "/*/*/video/source/*"), AccHandlerAttribute("startstream", "/*/video/source/*")]
		private AccResp HandleSourceStart(AccCmd cmd)
		{
			// GetSourceRef both finds and starts the source, so a source that fails to start is
			// removed and reported here as missing.
			if (this.GetSourceRef(cmd.AccessTarget) == null)
			{
				return new AccResp(cmd, false, "Cannot start source it does not exist: " + cmd.AccessTarget);
			}
			return new AccResp(cmd);
		}
		#endregion

		private AccResp CreateSource(AccCmd cmd, NetNode remote)
		{
			IMediaSource src = null;
			ResPath arrHops = new ResPath(cmd.AccessTarget);
			VelmevexSessionType nType = (arrHops.HopCount == 5) ? VelmevexSessionType.LIVE : VelmevexSessionType.PLAYBACK;
			lock (SyncRoot)
			{
				// A source already registered for this target is reported as success, and no new
				// session or source is created.
				src = GetSource(cmd.AccessTarget);
				if (src != null)
				{
					return new AccResp(cmd);
				}
				try
				{
					// Credentials and playback times are used only when no session exists yet for
					// this address and type; an existing session is reused as it is.
					VelmevexSession dSession = GetSession(MakeSessionKey(remote.Address.ToString(), nType));
					if (dSession == null)
					{
						string strUsername = "";
						string strPassword = "";
						if (cmd.HasParam("username", typeof(string)))
						{
							strUsername = (string)(((AccBase)cmd)["username"]);
						}
						if (cmd.HasParam("password", typeof(string)))
						{
							strPassword = (string)(((AccBase)cmd)["password"]);
						}
						if (nType == VelmevexSessionType.LIVE)
						{
							dSession = AddSession(cmd.AccessTarget, remote, strUsername, strPassword);
						}
						else
						{
							double fps = 0.0;
							if (cmd.HasParam("framerate"))
							{
								fps = Convert.ToDouble((((AccBase)cmd)["framerate"]));
							}
							string sTime = arrHops[5];
							DateTime stime = DateTime.MinValue;
							DateTime etime = DateTime.MaxValue;
							if (!this.GetDateTime(sTime, out stime))
								return new AccResp(cmd, false, "Invalid time specified, use YYYY:MM:DD:HH:mm:SS:FFF or DateTime ticks");
							// With no end-time hop, the playback session gets fLive true and an
							// end of DateTime.MaxValue; giving an end time turns fLive off.
							bool fLive = true;
							if (arrHops.HopCount > 7)
							{
								string eTime = arrHops[6];
								if (!this.GetDateTime(eTime, out etime))
									return new AccResp(cmd, false, "Invalid time specified, use YYYY:MM:DD:HH:mm:SS:FFF or DateTime ticks");
								fLive = false;
							}
							dSession = AddSession(cmd.CommandTarget, remote, stime, etime, strUsername, strPassword, fps, fLive);
						}
					}
					// The camera number is hop 4. A non-numeric value, or any failure while
					// creating the session, ends in the connect-failure response below.
					src = dSession.GetSource(cmd.CommandTarget, Convert.ToInt32(arrHops[4]));
				}
				catch
				{
					return new AccResp(cmd, false, "Failed to connect to stream: " + cmd.AccessTarget);
				}
				((ISourceTable)this).AddSource(cmd.AccessTarget, src);
			}
			return new AccResp(cmd);
		}

		/// <summary>
		/// Stores the new session under the PLAYBACK key, replacing any entry already there.
		/// </summary>
		private VelmevexSession AddSession(string strAccessTarget, NetNode remote, DateTime startTime, DateTime endTime, string username, string password, double fps, bool fThrottle)
		{
			VelmevexSession session = new VelmevexSession(strAccessTarget, remote, startTime, endTime, this, username, password, fps, fThrottle);
			if (session != null)
			{
				m_dictSessions[MakeSessionKey(remote.Address.ToString(), VelmevexSessionType.PLAYBACK)] = session;
			}
			return session;
		}

		/// <summary>
		/// Stores the new session under the LIVE key, replacing any existing entry.
		/// </summary>
		private VelmevexSession AddSession(string strAccessTarget, NetNode remote, string username, string password)
		{
			VelmevexSession session = new VelmevexSession(strAccessTarget, remote, this, username, password);
			if (session != null)
			{
				m_dictSessions[MakeSessionKey(remote.Address.ToString(), VelmevexSessionType.LIVE)] = session;
			}
			return session;
		}

		/// <summary>
		/// The session key here uses the first hop cut at its first colon, and more than 5 hops
		/// means PLAYBACK. A source missing from the table gives null. If StartSource on hop 4
		/// returns false or throws, the source is removed and null is returned.
		/// </summary>
		protected override BaseMedSrc GetSourceRef(string strAccessTarget)
		{
			BaseMedSrc src = null;
			ResPath arrHops = new ResPath(strAccessTarget);
			string strIP = arrHops[0];
			if (strIP.Contains(":"))
				strIP = strIP.Substring(0, strIP.IndexOf(':'));
			strIP = MakeSessionKey(strIP, (arrHops.HopCount > 5) ? VelmevexSessionType.PLAYBACK : VelmevexSessionType.LIVE);

			VelmevexSession session = GetSession(strIP);
			src = GetSource(strAccessTarget) as BaseMedSrc;
			if (src == null)
				return null;
			try
			{
				LOG.INFO_SDK("Starting source '{0}'", strAccessTarget);
				if (session.StartSource(arrHops[4]))
				{
					return src;
				}
				else
				{
					RemoveSource(GetLocalName(src.SourceName));
				}
			}
			catch
			{
				RemoveSource(GetLocalName(src.SourceName));
			}
			return null;
		}

		private VelmevexSession GetSession(string strKey)
		{
			if (m_dictSessions.ContainsKey(strKey))
			{
				return m_dictSessions[strKey];
			}
			return null;
		}

		/// <summary>
		/// Removes the entry before disposing the session, so later commands for this address and
		/// type create a fresh session.
		/// </summary>
		public void RemoveSession(string strAddr, VelmevexSessionType nType)
		{
			string sKey = MakeSessionKey(strAddr, nType);
			if (m_dictSessions.ContainsKey(sKey))
			{
				VelmevexSession session = m_dictSessions[sKey];
				m_dictSessions.Remove(sKey);

				session.Dispose();
			}
		}

		private string MakeSessionKey(string strAddr, VelmevexSessionType nType)
		{
			return strAddr + nType.ToString();
		}


		#region ISourceTable Members

		/// <summary>
		/// Each explicit ISourceTable member converts the external name with GetLocalName before
		/// using the base table.
		/// </summary>
		IMediaSource ISourceTable.GetSource(string name)
		{
			return this.GetSource(this.GetLocalName(name));
		}

		System.Collections.ICollection ISourceTable.GetSources()
		{
			return this.GetSources();
		}

		void ISourceTable.AddSource(string name, IMediaSource source)
		{
			this.AddSource(GetLocalName(name), source);
		}

		void ISourceTable.RemoveSource(string name)
		{
			this.RemoveSource(GetLocalName(name));
		}
		#endregion
	}
}

/*
 * Connects to networked cameras that stream multipart MJPEG over HTTP and feeds each JPEG frame to
 * the media pipeline. CydariaAccess handles start and stop commands. On start it probes the device
 * for a hardware ID to choose the stream URL, opens the HTTP stream and hands the response to
 * OakBnkMedSrc. That source runs a background thread that walks a state machine over the byte
 * stream: boundary, header lines, then a body read either by Content-Length or by scanning for the
 * JPEG end marker, then back to the boundary. Once the source has started, a CydariaPtzSrcCtrl is
 * attached that turns named PTZ controls into CGI query requests on the device.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Collections.Generic;

using Galvoza.Core;
using Galvoza.Core.Ptz;
using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Galvoza.Core.Messaging;
using Galvoza.Core.Utilities;
using Galvoza.Core.Logging;
using Galvoza.Shared;

namespace Galvoza.Cydaria
{
	/// <summary>
	/// Turns one open HTTP MJPEG response into media packets; the constructor starts the reader
	/// thread at once, and m_state begins at Boundary because that is the enum's first member.
	/// </summary>
	internal class OakBnkMedSrc : BaseMedSrc
	{
		///////////
		///Private 

		private enum ParseState
		{
			Boundary,
			ContentMarkers,
			/// <summary>
			/// Chooses between the two body readers once the blank line that ends the part headers
			/// has been seen.
			/// </summary>
			CheckLength,
			/// <summary>
			/// No usable Content-Length, so the body is read until the JPEG end-of-image bytes FF
			/// D9.
			/// </summary>
			ContentUnknownLen,
			ContentKnownLen,
			SendMedia
		}

		/// <summary>
		/// Slack added to buffers and the step they grow by; it is also the reset value of
		/// m_lastLen, which ReadJpeg treats as having no size estimate yet.
		/// </summary>
		private const int ERROR_SIZE = 300;

		private const string BNDRY = "--myboundary";
		private const string CTTYPE = "Content-Type: ";
		private const string CTLEN = "Content-Length: ";
		private const string CTAUTH = "Content-Auth: ";
		private const string CLRF = "\r\n";
		private const string IMGJPG = "image/jpeg";

		private Stream m_stream;
		private Thread m_thread;
		private ParseState m_state;
		private int m_length;
		private byte[] m_buffer;
		private UInt64 m_lastTS;
		/// <summary>
		/// Running estimate of an unknown-length frame's size, which lets ReadJpeg read most of the
		/// next frame in one call before it scans byte by byte.
		/// </summary>
		private int m_lastLen = ERROR_SIZE;
		/// <summary>
		/// Cleared by Dispose or when the stream returns zero bytes; every read loop checks it so
		/// the reader thread can exit.
		/// </summary>
		private bool m_running = true;
		private CydariaPtzSrcCtrl m_ptzSrcCtrl;

		/// <summary>
		/// Reads one header line byte by byte up to CR LF, which is not returned. Throws once more
		/// than max bytes have been collected; the header parser treats that as a lost frame and
		/// resyncs at the boundary.
		/// </summary>
		private string ReadCLRFLine(int max)
		{
			byte[] buf = new byte[1];
			int clrf_count = 0;
			MemoryStream mstream = new MemoryStream();
			byte[] clrf = Encoding.ASCII.GetBytes(CLRF);
			while (m_running && clrf_count < clrf.Length)
			{
				m_stream.Read(buf, 0, 1);
				if (buf[0] == clrf[clrf_count])
				{
					clrf_count++;
				}
				else
				{
					// A LF with no CR before it ends the line at once.
					if (clrf_count == 0 && buf[0] == clrf[1])
						break;
					mstream.WriteByte(buf[0]);
				}
				if (mstream.Length > max)
				{
					throw new Exception();
				}
			}
			return Encoding.ASCII.GetString(mstream.ToArray());
		}

		/// <summary>
		/// Stamps the frame in units of 1/90000 second: DateTime ticks are 100 ns, so one second
		/// (10,000,000 ticks) becomes 90000. A stamp equal to the previous one is bumped by one so
		/// that two consecutive packets do not share a stamp.
		/// </summary>
		private void SendMedia()
		{
			double ticks = DateTime.UtcNow.Ticks;
			ticks = 90000 * ticks / 10000000;
			UInt64 ts = (UInt64)(ticks);
			if (ts == m_lastTS)
				ts++;

			SrcProfInfo profInfo = new SrcProfInfo(ISrcThis.Description, ts, 0);
			m_lastTS = ts;
			// Only the first m_length bytes are sent, so any spare capacity in m_buffer is
			// ignored.
			MediaPacket pkt = new MediaPacket(profInfo, m_buffer, 0, (uint) m_length);
			// Each JPEG can be decoded on its own, so every packet is flagged as a whole key
			// frame.
			pkt.Type = PacketType.PKT_STARTOFFRAME | PacketType.PKT_ENDOFFRAME | PacketType.PKT_WHOLEFRAME | PacketType.PKT_KEYFRAME;
			SendMediaToSinks(pkt);
		}

		/// <summary>
		/// Grows m_buffer by ERROR_SIZE, copying the old content, when count more bytes would not
		/// fit after m_length; e.g. a full 600-byte buffer that needs one more byte becomes 900
		/// bytes.
		/// </summary>
		private void CheckRealloc(int count)
		{
			if (m_length + count > m_buffer.Length)
			{
				byte[] buf = new byte[m_buffer.Length + ERROR_SIZE];
				Buffer.BlockCopy(m_buffer, 0, buf, 0, m_buffer.Length);
				m_buffer = buf;
			}
		}

		/// <summary>
		/// Appends one byte from the stream at m_length and returns it, retrying until a byte
		/// arrives or m_running is cleared.
		/// </summary>
		private byte ReadByte()
		{
			CheckRealloc(1);

			while (m_running)
			{
				int read = m_stream.Read(m_buffer, m_length, 1);
				if (read == 1)
					break;
				// the camera closed the stream: the frame will not end
				if (read == 0)
					m_running = false;
			}
			byte ret = m_buffer[m_length];
			m_length++;
			return ret;
		}

		/// <summary>
		/// Appends count bytes to m_buffer, looping because Stream.Read may return fewer bytes than
		/// asked; a zero-byte read means end of stream and stops the reader.
		/// </summary>
		private void ReadBytes(int count)
		{
			CheckRealloc(count);
			int read = 0;
			int thisRead = 0;
			while (m_running && read < count)
			{
				thisRead = m_stream.Read(m_buffer, m_length, count - read);
				if (thisRead == 0)
					m_running = false;
				m_length += thisRead;
				read += thisRead;
			}
		}

		/// <summary>
		/// Reads a frame of unknown length: first m_lastLen - ERROR_SIZE bytes in bulk, then single
		/// bytes until FF D9, and then updates the estimate. With no estimate (300), no bytes are
		/// read in bulk. If that frame ends at 5000 bytes, m_lastLen becomes 5000; the next buffer
		/// then holds 5300 bytes and 4700 are read up front. A 5200-byte frame moves the estimate
		/// to (5000+5200)/2 = 5100, while an 8000-byte frame, 3000 over and more than half of 5000,
		/// resets it to 300.
		/// </summary>
		private bool ReadJpeg()
		{
			bool        mark = false;

			m_length = 0;
			m_buffer = new byte[m_lastLen + ERROR_SIZE];
			ReadBytes(m_lastLen - ERROR_SIZE);

			while (m_running)
			{
				byte        b = ReadByte();
				// Any 0xFF arms the marker check, and the next byte decides.
				if (b == 0xFF)
				{
					mark = true;
				} 
				else if (mark && b == 0xD9)
				{
					// First frame, or first after a reset: its length is adopted as the estimate.
					if (m_lastLen == ERROR_SIZE)
					{
						m_lastLen = m_length;
					}
					else
					{
						if (m_lastLen != ERROR_SIZE && (m_length - m_lastLen) > (m_lastLen / 2))
							m_lastLen = ERROR_SIZE;
						else
							m_lastLen = (m_lastLen + m_length) / 2;
					}
					return true;
				}
				else
				{
					mark = false;
				}
			}
			// Reached only when m_running was cleared in the middle of a frame.
			return false;
		}

		/// <summary>
		/// Thread body: runs the parse state machine until it is stopped or disposed, then closes
		/// the stream. Most errors inside a state send it back to Boundary to resync on the next
		/// part; an exception that escapes a state ends the thread.
		/// </summary>
		private void ReaderThread()
		{
			bool		confirmed = false;
			byte[]		boundary = Encoding.ASCII.GetBytes(BNDRY);

			try
			{
				while (m_running && !IsDisposed)
				{
					byte[]	buf = new byte[1];

					switch (m_state)
					{
						case ParseState.Boundary:
							confirmed = true;
							// -1 marks that no Content-Length has been seen for this part, so
							// CheckLength picks the unknown-length reader when the header is
							// absent.
							m_length = -1;

							//We should encounter an MJPEG boundary, check
							try
							{
								// Each byte must match the boundary text in order; on the first
								// mismatch the state stays Boundary and the next iteration starts
								// matching again from the following byte.
								for (int i=0; i<boundary.Length; i++)
								{
									// the camera closed the stream: no boundary will come
									if (m_stream.Read(buf, 0, 1) == 0)
										m_running = false;
									if (!m_running || buf[0] != boundary[i])
									{
										confirmed = false;
										break;
									}
								}
							}
							catch (Exception e)
							{
								LOG.ERROR("Failed to read bytes", e);
								confirmed = false;
							}

							if (confirmed)
							{
								// Consumes the rest of the boundary line, at most 2 bytes before
								// CR LF.
								ReadCLRFLine(2);
								m_state = ParseState.ContentMarkers;
							}
							break;

						case ParseState.ContentMarkers:
							string clrfLine;

							try {clrfLine = ReadCLRFLine(255);}
							catch
							{
								LOG.INFO("Failed to find next line");
								m_state = ParseState.Boundary;
								break;
							}

							// The blank line closes the part headers.
							if (clrfLine.Length == 0)
							{
								m_state = ParseState.CheckLength;
							}
							else if (clrfLine.StartsWith(CTTYPE))
							{
								string type = clrfLine.Substring(CTTYPE.Length);

								// A non-JPEG part is not read; the parser goes back to hunting for
								// the boundary and consumes the body bytes as non-matching data.
								if (type != IMGJPG)
								{
									LOG.ERROR("Not a jpeg image");
									m_state = ParseState.Boundary;
								}
							}
							else if (clrfLine.StartsWith(CTLEN))
							{								
								string lenStr = clrfLine.Substring(CTLEN.Length);
								// Int32.Parse throws on a malformed value; that exception is not
								// caught here and ends the reader thread through the outer
								// handler.
								m_length = Int32.Parse(lenStr);
							}

							break;

						case ParseState.CheckLength:
							// A length of zero is treated like a missing length.
							if (m_length > 0)
								m_state = ParseState.ContentKnownLen;
							else
							{
								m_state = ParseState.ContentUnknownLen;
							}
							break;

						case ParseState.ContentKnownLen:
							// The buffer starts at no more than ERROR_SIZE bytes and doubles,
							// capped at m_length, as data arrives; e.g. for 1000 bytes it grows
							// 300, 600, then 1000. m_length stays the frame size that SendMedia
							// sends.
							m_buffer = new byte[Math.Min(m_length, ERROR_SIZE)];
							int lenRead = 0;
							try
							{
								while (lenRead < m_length)
								{
									if (lenRead == m_buffer.Length)
									{
										byte[] grown = new byte[(int) Math.Min((long) m_buffer.Length * 2, m_length)];
										Buffer.BlockCopy(m_buffer, 0, grown, 0, lenRead);
										m_buffer = grown;
									}
									int read = m_stream.Read(m_buffer, lenRead, m_buffer.Length - lenRead);
									// A closed stream mid-frame is treated as an error here, and
									// the catch resyncs at Boundary.
									if (read == 0)
										throw new EndOfStreamException("Cydaria: End of stream while reading the frame");
									lenRead += read;
								}
							}
							catch (Exception e)
							{
								LOG.ERROR("Failed to read bytes", e);
								m_state = ParseState.Boundary;
								break;
							}

							SendMedia();
							m_state = ParseState.Boundary;
							break;

						// Frames without a length are delimited by the JPEG end marker.
						case ParseState.ContentUnknownLen:
							if (!ReadJpeg())
							{
								m_state = ParseState.Boundary;
							}
							else
							{						
								SendMedia();
								m_state = ParseState.Boundary;
							}
							break;

						default:
							break;
					}
				}
			}
			catch (Exception e)
			{
				LOG.ERROR("Exception in cydaria reader thread", e);
			}
			LOG.INFO_SDK("Cydaria reader thread exiting");
			// The thread closes the stream itself once the loop ends.
			m_stream.Close();
		}

		/// <summary>
		/// Only signals the reader to stop; the reader notices between reads, so a read that blocks
		/// on the stream delays its exit.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				m_running = false;
			}
			base.Dispose(disposing);
		}

		///////////
		///Internal

		internal OakBnkMedSrc(HttpWebResponse resp, string name)
			: base(name, new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_JPEG, MediaFamilyType.MFT_CYDARIA, ProfileType.PFL_NONE))
		{
			// Buffered because the parser reads mostly one byte at a time.
			m_stream = new BufferedStream(resp.GetResponseStream());
			// A plain live control stays installed until PtzMediaControl replaces it after the
			// source starts.
			SetControlInterface(new BaseLiveSrcCtrl(null));

			m_thread = new Thread(ReaderThread);
			m_thread.IsBackground = true;
			m_thread.Start();
		}

		/// <summary>
		/// Write-only: stores the PTZ controller and installs it as this source's control
		/// interface.
		/// </summary>
		public CydariaPtzSrcCtrl PtzMediaControl
		{
			set
			{
				m_ptzSrcCtrl = value;
				SetControlInterface(m_ptzSrcCtrl);
			}
		}
	}

	/// <summary>
	/// Handles start and stop commands for camera stream resources registered under /cydaria.
	/// </summary>
	public class CydariaAccess : AccLayerBase
	{
		/// <summary>
		/// Hardware IDs keyed by device address, so repeat starts skip the probe; the cache holds
		/// up to 32 entries.
		/// </summary>
		private Cache m_cache = new Cache(32);

		public CydariaAccess()
			: base("/cydaria")
		{
		}

		/// <summary>
		/// Asks the device's paramtool for HWID:SERNO with the given credentials and returns the
		/// first space-separated token of the first reply line, caching it per address. A non-OK
		/// status returns "error" without caching it; network failures throw to the caller.
		/// </summary>
		private string FindHardwareID(string addr, string username, string password)
		{
			if (m_cache.Contains(addr))
			{
				return (string) m_cache[addr];
			}
			StringBuilder sb = new StringBuilder("http://");
			sb.Append(addr);
			sb.Append("/admin-bin/paramtool?-c&HWID:SERNO");
			HttpWebRequest req = (HttpWebRequest) WebRequest.Create(sb.ToString());
			req.Timeout = 10000;
			req.Credentials = new NetworkCredential(username, password, "");
			HttpWebResponse resp = (HttpWebResponse) req.GetResponse();
			if (resp.StatusCode == HttpStatusCode.OK)
			{
				StreamReader sr = new StreamReader(resp.GetResponseStream(), Encoding.ASCII);
				string line = sr.ReadLine();
				string[] split = line.Split(' ');
				m_cache[addr] = split[0];
				return split[0];
			}
			return "error";
		}

		/// <summary>
		/// Accepted target forms are &lt;address&gt;/video/source/&lt;n&gt; and
		/// &lt;address&gt;/video/source/mjpeg/&lt;n&gt;, with n counted from zero.
		/// </summary>
		[AccHandler("start","/*/video/source/mjpeg/*")]
		[AccHandler("start", "/*/video/source/*")]
		AccResp OnStartVideo(AccCmd cmd)
		{
			string username = "root";
			string password = "password";

			ResPath path = new ResPath(cmd.AccessTarget);
			// path[0] is the device address used for every request.
			if (path[1] != "video" || path[2] != "source")
				return new AccResp(cmd, false, "Invalid path supplied");
			if (cmd.HasParam("username", typeof(string)))
				username = (string) cmd["username"];
			if (cmd.HasParam("password", typeof(string)))
				password = (string) cmd["password"];

			// Returns early if the source is already streaming; the check is repeated after
			// connecting because the lock is released during the network calls.
			lock (SyncRoot)
			{
				if (ContainsSource(cmd.AccessTarget))
				{
					return new AccResp(cmd);
				}
			}

			string hardwareID = "";
			try
			{
				// A failed probe leaves the ID empty, which selects the default stream URL.
				hardwareID = FindHardwareID(path[0], username, password);
			} catch (Exception e)
			{
				LOG.ERROR("Failed to find hardware ID", e);
			}

			StringBuilder url = new StringBuilder("http://").Append(path[0]);
			// Only the ID "bx001" uses the comm-cgi path; any other value, including "error" and
			// the empty string, uses the default path.
			switch (hardwareID)
			{
				case "bx001":
					url.Append("/comm-cgi/mjpg/video.cgi?");
					break;
				default:
					url.Append("/axis-cgi/mjpg/video.cgi?");
					break;
			}
			int camera = 0;
			// The device numbers cameras from 1, so source 0 becomes camera=1.
			if (path[3] == "mjpeg")
				camera = Int32.Parse(path[4]) + 1;
			else
				camera = Int32.Parse(path[3]) + 1;
			url.Append("camera=");
			url.Append(camera);

			try
			{
				//Connect to device
				HttpWebRequest req = (HttpWebRequest) WebRequest.Create(url.ToString());
				req.Timeout = 10000;
				req.Credentials = new NetworkCredential(username, password);
				HttpWebResponse resp = (HttpWebResponse) req.GetResponse();

				//Make sure we are happy!
				if (resp.StatusCode == HttpStatusCode.OK)
				{
					// The reader thread starts here, before the source is registered or started.
					OakBnkMedSrc src = new OakBnkMedSrc(resp, cmd.CommandTarget);

					//Add src
					lock (SyncRoot)
					{
						// Another start has already registered this target, so this source is
						// disposed.
						if (ContainsSource(cmd.AccessTarget))
						{
							src.Dispose();
						}
						else
						{
							AddSource(cmd.AccessTarget, src);
						}
					}
					//Attempt to start the source
					if (!src.Start())
					{
						// The failure response is built first, then the source is disposed in
						// finally, with any dispose error ignored.
						try
						{
							return new AccResp(cmd, false, "Failed to start source");
						}
						finally
						{
							try {src.Dispose();} catch {}
						}
					}

					//Setup PTZ
					src.PtzMediaControl = new CydariaPtzSrcCtrl(new NetNode(path[0]), username, password, String.Format("{0}", camera));

					//All done!
					return new AccResp(cmd);
				}
				// With a non-OK status no source is created.
				return new AccResp(cmd, false, "Failed to contact device");
			}
			catch (Exception e)
			{
				LOG.ERROR("Failed to start stream", e);
				return new AccResp(cmd, false, "Failed to contact device: " + e.Message);
			}
		}

		/// <summary>
		/// Without force the source is left running and success is still reported; a missing source
		/// also counts as success.
		/// </summary>
		[AccHandler("stop", "/*/video/source/*")]
		[AccHandler("stop", "/*/video/source/mjpeg/*")]
		AccResp OnStopVideo(AccCmd cmd)
		{
			ResPath path = new ResPath(cmd.AccessTarget);
			bool force = false;
			if (cmd.HasParam("force", typeof(bool)))
				force = (bool) cmd["force"];
			OakBnkMedSrc src;

			lock (SyncRoot)
			{
				src = (OakBnkMedSrc) GetSource(cmd.AccessTarget);
				if (src == null)
				{
					return new AccResp(cmd);
				}
				if (force)
					src.Dispose();
			}

			return new AccResp(cmd);
		}
	}

	/// <summary>
	/// Sends PTZ, focus, iris and OSD menu commands for one camera number as query requests through
	/// the base class's GetResponse.
	/// </summary>
	public class CydariaPtzSrcCtrl : BaseHttpPtzSrcCtrl
	{
		#region Private Members

		private NetNode m_device;
		private string m_username;
		private string m_password;
		private string m_camera;

		/// <summary>
		/// Version assumed until GetAPIVersion reads one from the device.
		/// </summary>
		private int m_apiVersion = 2;

		#endregion

		#region Constructor

		public CydariaPtzSrcCtrl(NetNode device, string username, string password, string camera)
			: base(null, device, username, password, "cydaria")
		{
			// Key frame requests are accepted and do nothing; each JPEG packet the source sends is
			// already flagged as a key frame.
			SetKeyFrameRequestHandler(OnKeyframeRequest);

			m_device = device;
			m_username = username;
			m_password = password;
			m_camera = camera;
		}

		#endregion

		#region Private Methods

		private void OnKeyframeRequest()
		{
		}

		/// <summary>
		/// Reads a "name=value" text reply and keeps the integer after the first '='; an empty
		/// reply, a reply with no '=' or a non-numeric value keeps the current version.
		/// </summary>
		private void GetAPIVersion()
		{
			string parameter = "Properties.API.HTTP.Version";
			string content = GetModel(string.Format("/axis-cgi/admin/param.cgi?action=list&group={0}", parameter), m_device.Address.ToString());
			if (!string.IsNullOrEmpty(content))
			{
				string[] vals = content.Split(new char[] {'='});
				int version;
				if (vals.Length >= 2 && int.TryParse(vals[1], out version))
				{
					m_apiVersion = version;
				}
			}
		}

		/// <summary>
		/// Returns the body as ASCII only when the reply's content type is exactly text/plain, and
		/// null otherwise.
		/// </summary>
		private string GetModel(string uri, string address)
		{
			//Send data request to device
			WebMsgResponse resp = GetResponse(uri);
			if (resp != null && resp.WebResponse.ContentType == "text/plain")
			{
				return Encoding.ASCII.GetString(resp.WebResponse.Content.ToArray());
			}
			return null;
		}

		/// <summary>
		/// Reports success for every protocol, and only "direct" also fetches the API version; a
		/// null Protocol throws.
		/// </summary>
		protected override bool EnablePtzChannel()
		{
			if (Protocol == null)
				throw new ArgumentException("Protocol can not be null!");

			switch (Protocol)
			{
				case "direct":
					GetAPIVersion();
					return true;

				default:
					break;
			}

			return true;
		}

		/// <summary>
		/// Reports failure for every protocol; a null Protocol throws.
		/// </summary>
		protected override bool DisablePtzChannel()
		{
			if (Protocol == null)
				throw new ArgumentException("Protocol can not be null!");

			switch (Protocol)
			{
				case "direct":
					return false;

				default:
					break;
			}

			return false;
		}
		
		/// <summary>
		/// Offers "direct" alongside whatever protocols are passed in, so EnablePtzChannel can take
		/// the direct path.
		/// </summary>
		protected override string[] FilterProtocols(string[] protocols)
		{
			List<string> protocolsAsList = new List<string>(protocols);

			//add direct as we lie about it!!
			protocolsAsList.Add("direct");

			return protocolsAsList.ToArray();
		}

		protected override void InternalDispose(bool disposing)
		{
			base.InternalDispose(disposing);
		}

		#endregion

		#region PTZ Controls
		
		/// <summary>
		/// Expects value as a double[] of pan, tilt and zoom (at least three), each clamped to
		/// -100..100 and truncated toward zero; e.g. {150.7, -20.9, 0} sends
		/// continuouspantiltmove=100,-20&amp;continuouszoommove=0. Returns true without checking
		/// the device reply.
		/// </summary>
		[PtzControl("PTZ_SetDirection")]
		private object SetDirection(string control, object value)
		{
			double[] values = value as double[];

			if (control == "PTZ_SetDirection" && values != null)
			{
				StringBuilder uri = new StringBuilder();

				uri.Append("/axis-cgi/com/ptz.cgi?camera=");
				uri.Append(m_camera);
				
				double pan = values[0];
				double tilt = values[1];
				if (pan < -100)
				{
					pan = -100;
				}
				else if (pan > 100)
				{
					pan = 100;
				}
				if (tilt < -100)
				{
					tilt = -100;
				}
				else if (tilt > 100)
				{
					tilt = 100;
				}
				uri.Append(string.Format("&continuouspantiltmove={0},{1}", (int) pan, (int) tilt));

				double zoom = values[2];
				if (zoom < -100)
				{
					zoom = -100;
				}
				else if (zoom > 100)
				{
					zoom = 100;
				}
				uri.Append(string.Format("&continuouszoommove={0}", (int) zoom));

				GetResponse(uri.ToString());
				return true;
			}

			return false;
		}
		
		/// <summary>
		/// OSD menu commands go to ptzconfig.cgi through SetPtzConfig, and the menu handlers do not
		/// check the control name.
		/// </summary>
		[PtzControl("PTZ_MenuDisplayMenu")]
		private object MenuDisplay(string control, object value)
		{
			SetPtzConfig("osdmenu", "open");
			return true;
		}
		
		[PtzControl("PTZ_MenuSelectItem")]
		private object MenuSelect(string control, object value)
		{
			SetPtzConfig("osdmenu", "select");
			return true;
		}

		[PtzControl("PTZ_MenuMoveUp")]
		private object MenuUp(string control, object value)
		{
			SetPtzConfig("osdmenu", "up");
			return true;
		}

		[PtzControl("PTZ_MenuMoveDown")]
		private object MenuDown(string control, object value)
		{
			SetPtzConfig("osdmenu", "down");
			return true;
		}

		[PtzControl("PTZ_MenuMoveLeft")]
		private object MenuLeft(string control, object value)
		{
			SetPtzConfig("osdmenu", "left");
			return true;
		}

		[PtzControl("PTZ_MenuMoveRight")]
		private object MenuRight(string control, object value)
		{
			SetPtzConfig("osdmenu", "right");
			return true;
		}
		
		/// <summary>
		/// Reports a fixed count of 10 presets for this control; any other control name yields 0.
		/// </summary>
		[PtzControl("PTZ_PresetGetCount")]
		private object PresetGetCount(string control, object value)
		{
			if (control != "PTZ_PresetGetCount")
				return 0;

			return 10;
		}
		
		/// <summary>
		/// value must be a boxed int, otherwise the cast throws; the preset is recalled through
		/// ptz.cgi.
		/// </summary>
		[PtzControl("PTZ_PresetSeekPreset")]
		private object PresetSeekPreset(string control, object value)
		{
			if (control != "PTZ_PresetSeekPreset")
				return false;

			int preset = (int) value;
			SetPtz("gotoserverpresetno", String.Format("{0}", preset));
			return true;
		}
		
		/// <summary>
		/// Stores the preset through ptzconfig.cgi, whereas seeking a preset uses ptz.cgi.
		/// </summary>
		[PtzControl("PTZ_PresetDefinePreset")]
		private object PresetDefinePreset(string control, object value)
		{
			if (control != "PTZ_PresetDefinePreset")
				return false;

			int preset = (int)value;
			SetPtzConfig("setserverpresetno", String.Format("{0}", preset));
			return true;
		}
		
		/// <summary>
		/// Relative focus step of -500; FocusFar sends +500.
		/// </summary>
		[PtzControl("PTZ_FocusNear")]
		private object FocusNear(string control, object value)
		{
			if (control != "PTZ_FocusNear")
				return false;

			return SetPtz("rfocus", "-500");
		}
		
		[PtzControl("PTZ_FocusFar")]
		private object FocusFar(string control, object value)
		{
			if (control != "PTZ_FocusFar")
				return false;

			return SetPtz("rfocus", "500");
		}
		
		[PtzControl("PTZ_AutoFocusOff")]
		private object AutoFocusOff(string control, object value)
		{
			if (control != "PTZ_AutoFocusOff")
				return false;

			return SetPtz("autofocus", "off");
		}
		
		[PtzControl("PTZ_AutoFocusOn")]
		private object AutoFocusOn(string control, object value)
		{
			if (control != "PTZ_AutoFocusOn")
				return false;

			return SetPtz("autofocus", "on");
		}
		
		/// <summary>
		/// Relative iris steps of -500 to close and +500 to open, mirroring focus.
		/// </summary>
		[PtzControl("PTZ_IrisClose")]
		private object IrisClose(string control, object value)
		{
			if (control != "PTZ_IrisClose")
				return false;

			return SetPtz("riris", "-500");
		}
		
		[PtzControl("PTZ_IrisOpen")]
		private object IrisOpen(string control, object value)
		{
			if (control != "PTZ_IrisOpen")
				return false;

			return SetPtz("riris", "500");
		}
		
		[PtzControl("PTZ_AutoIrisOff")]
		private object AutoIrisOff(string control, object value)
		{
			if (control != "PTZ_AutoIrisOff")
				return false;

			return SetPtz("autoiris", "off");
		}
		
		[PtzControl("PTZ_AutoIrisOn")]
		private object AutoIrisOn(string control, object value)
		{
			if (control != "PTZ_AutoIrisOn")
				return false;

			return SetPtz("autoiris", "on");
		}

		/// <summary>
		/// Auto pan is emulated: off sends continuous pan/tilt 0,0 and on sends a continuous pan of
		/// 10 with zero tilt.
		/// </summary>
		[PtzControl("PTZ_AutoPanOff")]
		private object AutoPanOff(string control, object value)
		{
			if (control != "PTZ_AutoPanOff")
				return false;

			return SetPtz("continuouspantiltmove", "0,0");
		}
		
		[PtzControl("PTZ_AutoPanOn")]
		private object AutoPanOn(string control, object value)
		{
			if (control != "PTZ_AutoPanOn")
				return false;

			return SetPtz("continuouspantiltmove", "10,0");
		}

		#endregion

		#region Misc Private Methods

		/// <summary>
		/// Builds ptz.cgi?camera=&lt;m_camera&gt;&amp;&lt;param&gt;=&lt;value&gt; and sends it. An
		/// empty value sends nothing and returns false; otherwise it returns true whatever the
		/// reply.
		/// </summary>
		private object SetPtz(string param, string value)
		{
			if (string.IsNullOrEmpty(value))
				return false;

			StringBuilder uri = new StringBuilder();
			uri.Append("/axis-cgi/com/ptz.cgi?camera=");
			uri.Append(m_camera);
			uri.Append("&");
			uri.Append(param);
			uri.Append("=");
			uri.Append(value);

			GetResponse(uri.ToString());
			return true;
		}

		/// <summary>
		/// Works like SetPtz but sends to ptzconfig.cgi.
		/// </summary>
		private object SetPtzConfig(string param, string value)
		{
			if (string.IsNullOrEmpty(value))
				return false;

			StringBuilder uri = new StringBuilder();
			uri.Append("/axis-cgi/com/ptzconfig.cgi?camera=");
			uri.Append(m_camera);
			uri.Append("&");
			uri.Append(param);
			uri.Append("=");
			uri.Append(value);

			GetResponse(uri.ToString());
			return true;
		}

		#endregion
	}
}

/*
 * Drives a networked camera's pan, tilt, zoom, focus, iris and preset functions in one of two
 * modes, chosen by the base class's Protocol value. In "direct" mode each control builds a CGI
 * query string and sends it as an HTTP request. In any other mode, raw PTZ bytes pass through a
 * tunnel: OnSendPtzData writes them out, and OnReceivedData forwards replies to PtzDataReceived.
 * EnablePtzChannel must run first in direct mode, because it reads the model name and sets
 * m_oldFirmware, which every control method uses to pick its URL layout.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Galvoza.Core.Ptz;
using Galvoza.Core.Media;
using Galvoza.Core.Messaging;
using Galvoza.Core.Utilities;
using Galvoza.Shared;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Uphall
{
	/// <summary>
	/// Signature the tunnel uses to hand back each block of bytes it receives.
	/// </summary>
	public delegate void ReceivedDataDelegate (byte[] data);
	
	public class UphallPtzSrcCtrl : BaseHttpPtzSrcCtrl
	{	
		/// <summary>
		/// Device endpoint; its Address fills the Host header sent with most direct requests.
		/// </summary>
		private NetNode m_device;
		private string m_username;
		private string m_password;
		/// <summary>
		/// Channel number inserted into the tunnel query and into the new-layout and preset URLs.
		/// </summary>
		private string m_camera;
		/// <summary>
		/// Filled by SetModelName during direct-mode enable and cleared by DisablePtzChannel, so
		/// each enable reads the model again.
		/// </summary>
		private string m_modelName;
		/// <summary>
		/// False until EnablePtzChannel runs in direct mode; while false, every control uses the
		/// viewer/camctrl.cgi layout with channel and camid.
		/// </summary>
		private bool m_oldFirmware;
		private UphallHttpTunnel m_tunnel;
		
		public UphallPtzSrcCtrl (NetNode device, string username, string password, string camera)
			: base(null, device, username, password, "uphall")
		{
			// The handler is empty, so key-frame requests are accepted and ignored.
			SetKeyFrameRequestHandler(new KeyframeRequestHandler(OnKeyframeRequest));
			
			m_device = device;
			m_username = username;
			m_password = password;
			m_camera = camera;
			StringBuilder builder = new StringBuilder();
			builder.Append("/cgi-bin/operator/uartchannel.cgi?");
			builder.Append("channel=");
			builder.Append(m_camera);
			// The tunnel gets the bare CGI path and the full query separately, e.g.
			// "/cgi-bin/operator/uartchannel.cgi?channel=2" for camera "2".
			m_tunnel = new UphallHttpTunnel(device, username, password, camera, "/cgi-bin/operator/uartchannel.cgi", builder.ToString());	
			// Incoming tunnel bytes arrive on OnReceivedData, which both checks the handshake and
			// forwards the data.
			m_tunnel.RegisterDataHandler(new ReceivedDataDelegate(OnReceivedData));
		}
		
		private void OnKeyframeRequest()
		{

		}
		
		private void OnReceivedData(byte[] data)
		{
			string request = Encoding.Default.GetString(data);
			// A tunnel handshake reply is recognised case-insensitively; the single character
			// after "accept=" is the reply code, so "HTTP Tunnel Accept=1" gives "1" and leaves
			// the tunnel alone.
			if (request.ToLower().Contains("http tunnel accept"))
			{
				string tag = "accept=";
				string replyCode = request.Substring((request.IndexOf(tag, StringComparison.OrdinalIgnoreCase) + tag.Length), 1);
				// Any other code, such as "0", disposes the tunnel and connects it again.
				if (replyCode != "1")
				{
					m_tunnel.Dispose();
					m_tunnel.Connect();
				}
			}
			// Every block is forwarded, handshake replies included.
			PtzDataReceived(this, data);
		}
		
		private void SetModelName()
		{
			// Asks the device for its model parameter, with the device address as the Host header.
			string str = GetModel("/cgi-bin/admin/getparam.cgi?system_modelname", m_device.Address.ToString());
			
			if (string.IsNullOrEmpty(str))
			{
				str = null;
			}

			if (!string.IsNullOrEmpty(str))
			{
				// A reply such as "system_modelname='ABC-100'" splits on '=' and is trimmed of
				// spaces and quotes to give ABC-100; a reply with no '=' is kept whole.
				string[] split = str.Split(new char[] {'='});
				if (split.Length >= 2)
				{
					str = split[1].Trim(new char[] {' ','\''});	
				}
			}

			// Set value
			if (!string.IsNullOrEmpty(str))
			{
				// An empty or missing reply leaves m_modelName unchanged, which is null after
				// DisablePtzChannel.
				m_modelName = str;	
			}
		}
		
		private string GetModel(string uri)
		{
			WebMsgResponse response = GetResponse(uri);
			// A body is returned only when the content type is exactly "text/plain" and the body
			// is not empty; it is decoded as ASCII.
			if (response != null && response.WebResponse.ContentType == "text/plain" && response.WebResponse.ContentSize > 0)
			{
				return Encoding.ASCII.GetString(response.WebResponse.Content.ToArray());
			}
			return null;
		}
		/// <summary>
		/// Same as the overload above, but it adds a Host header carrying the given address.
		/// </summary>
		private string GetModel (string uri, string address)
		{
			WebMsgResponse response;
			List<WebHeaderField> extraFields = new List<WebHeaderField>();
			extraFields.Add(new WebHeaderField(FieldType.FT_HOST, address));
			response = GetResponse(uri, extraFields);
			if (response != null && response.WebResponse.ContentType == "text/plain" && response.WebResponse.ContentSize > 0)
			{
				return Encoding.ASCII.GetString(response.WebResponse.Content.ToArray());
			}
			
			return null;
		}
		
		protected override bool EnablePtzChannel()
		{
			// A null Protocol is treated as a caller error and throws rather than returning false.
			if (Protocol == null)
			{
				throw new ArgumentException("Protocol can not be null!");
			}
			
			if (Protocol == "direct")
			{
				SetModelName();
				m_oldFirmware = false;
				// A model name starting with this prefix switches every later request to the short
				// /cgi-bin/camctrl.cgi layout with no channel or camid.
				if (!string.IsNullOrEmpty(m_modelName) && m_modelName.StartsWith("ZN-PT304"))
				{
					m_oldFirmware = true;
				}
				
				StringBuilder builder = new StringBuilder();
				if (m_oldFirmware)
				{
					builder.Append("/cgi-bin/camctrl.cgi?");
				}
				else
				{
					builder.Append("/cgi-bin/viewer/camctrl.cgi?channel=");
					builder.Append(m_camera);
				}
				// The enable step sends only speed settings (pan 4, tilt -50, zoom 4) to the
				// selected camctrl URL; it reports true without checking any response.
				builder.Append("&speedpan=4&speedtilt=-50&speedzoom=4");
				
				if (m_oldFirmware)
				{
					string uri = builder.ToString();
					List<WebHeaderField> extraFields = new List<WebHeaderField>();
					extraFields.Add(new WebHeaderField(FieldType.FT_HOST, m_device.Address.ToString()));
					
					// Only the old layout adds the Host header here.
					SendRequest(uri, extraFields);
				}
				else
				{
					SendRequest(builder.ToString());
				}
				
			}
			else
			{
				// In tunnel mode, enabling means opening the tunnel; false is returned when the
				// tunnel is gone.
				if (m_tunnel == null)
				{
					return false;
				}
				m_tunnel.Connect();
			}
			return true;
		}
		
		protected override bool DisablePtzChannel()
		{
			if (Protocol == null)
			{
				throw new ArgumentException("Protocol can not be null!");
			}
			
			if (Protocol == "direct")
			{
				// Clearing the model name makes the next direct enable query the model again and
				// recompute m_oldFirmware.
				m_modelName = null;
			}
			else
			{
				if (m_tunnel == null)
				{
					return false;
				}
				// Tunnel mode closes the connection but keeps the tunnel object, so a later enable
				// can connect it again.
				m_tunnel.ShutDownConnection();
			}
			return false;
		}
		
		protected override string[ ] FilterProtocols (string[ ] protocols)
		{

			List<string> list = new List<string>(protocols);
			// "direct" is appended to whatever the base offers; an existing "direct" entry is not
			// checked for, so the list can hold it twice.
			list.Add("direct");
			return list.ToArray();
		}
		
		protected override void OnSendPtzData (object sender, byte[ ] buffer)
		{
			// Outgoing PTZ bytes go only through the tunnel.
			m_tunnel.SendData(buffer);
		}
		
		protected override void InternalDispose (bool disposing)
		{			
			if (disposing && m_tunnel != null)
			{
				try
				{
					// Dispose data connection
					m_tunnel.Dispose();
				}
				finally
				{
					// The finally clears the reference even if Dispose throws; the base cleanup
					// runs after that.
					m_tunnel = null;
				}
			}
			base.InternalDispose(disposing);
		}
		
		[PtzControl("PTZ_SetDirection")]
		private object SetDirection(string control, object value)
		{
			bool valueChanged = false;
			double[ ] values  = value as double[ ];
			// The value must be a double[] of at least three entries (pan, tilt, zoom); a shorter
			// array throws IndexOutOfRangeException when it is indexed below.
			if ((control != "PTZ_SetDirection") || (values == null))
			{
				return false;
			}
			
			StringBuilder builder = new StringBuilder();
			if (m_oldFirmware)
			{
				builder.Append("/cgi-bin/camctrl.cgi?");
			}
			else
			{
				builder.Append("/cgi-bin/viewer/camctrl.cgi?channel=");
				builder.Append(m_camera);
				builder.Append("&camid=");
				builder.Append(Address);
			}
						
			// Pan and tilt each have a dead zone of -20 to 20, and zoom reacts to any non-zero
			// value. For {30, -25, 0}, "&move=right&move=down" is appended and nothing for zoom.
			if (values[0] > 20)
			{
				builder.Append("&move=right");
				valueChanged = true;
			}
			else if (values[0] < -20)
			{
				builder.Append("&move=left");
				valueChanged = true;
			}
			if (values[1] > 20)
			{
				builder.Append("&move=up");
				valueChanged = true;
			}
			else if (values[1] < -20)
			{
				builder.Append("&move=down");
				valueChanged = true;
			}

			if (values[2] > 0)
			{
				builder.Append("&zoom=");
				builder.Append("tele");
				valueChanged = true;
			}
			else if (values[2] < 0)
			{
				builder.Append("&zoom=");
				builder.Append("wide");
				valueChanged = true;
			}

			// A request is sent only when some axis passed its threshold; true is returned either
			// way.
			if (valueChanged)
			{
				string uri = builder.ToString();
				List<WebHeaderField> extraFields = new List<WebHeaderField>();
				extraFields.Add(new WebHeaderField(FieldType.FT_HOST, m_device.Address.ToString()));
				// Every control that uses camctrl.cgi adds a Keep-Alive header alongside Host.
				extraFields.Add(new WebHeaderField(FieldType.FT_CONNECTION, "Keep-Alive"));

				SendRequest(uri, extraFields);
			}
			
			return true;
		}

		[PtzControl("PTZ_MenuMoveUp")]
		private object MenuUp(string control, object value)
		{
			StringBuilder builder = new StringBuilder();
			if (m_oldFirmware)
			{
				builder.Append("/cgi-bin/camctrl.cgi?");
			}
			else
			{
				builder.Append("/cgi-bin/viewer/camctrl.cgi?channel=");
				builder.Append(m_camera);
				builder.Append("&camid=");
				builder.Append(Address);
			}
			builder.Append("&move=up");
			
			string uri = builder.ToString();
			List<WebHeaderField> extraFields = new List<WebHeaderField>();
			extraFields.Add(new WebHeaderField(FieldType.FT_HOST, m_device.Address.ToString()));
			extraFields.Add(new WebHeaderField(FieldType.FT_CONNECTION, "Keep-Alive"));
			
			SendRequest(uri, extraFields);
			
			return true;
		}
		
		[PtzControl("PTZ_MenuMoveDown")]
		private object MenuDown(string control, object value)
		{
			StringBuilder builder = new StringBuilder();
			if (m_oldFirmware)
			{
				builder.Append("/cgi-bin/camctrl.cgi?");
			}
			else
			{
				builder.Append("/cgi-bin/viewer/camctrl.cgi?channel=");
				builder.Append(m_camera);
				builder.Append("&camid=");
				builder.Append(Address);
			}
			builder.Append("&move=down");
			
			string uri = builder.ToString();
			List<WebHeaderField> extraFields = new List<WebHeaderField>();
			extraFields.Add(new WebHeaderField(FieldType.FT_HOST, m_device.Address.ToString()));
			extraFields.Add(new WebHeaderField(FieldType.FT_CONNECTION, "Keep-Alive"));
			
			SendRequest(uri, extraFields);
			
			return true;
		}
		
		[PtzControl("PTZ_MenuMoveLeft")]
		private object MenuLeft(string control, object value)
		{
			StringBuilder builder = new StringBuilder();
			if (m_oldFirmware)
			{
				builder.Append("/cgi-bin/camctrl.cgi?");
			}
			else
			{
				builder.Append("/cgi-bin/viewer/camctrl.cgi?channel=");
				builder.Append(m_camera);
				builder.Append("&camid=");
				builder.Append(Address);
			}
			builder.Append("&move=left");
						
			string uri = builder.ToString();
			List<WebHeaderField> extraFields = new List<WebHeaderField>();
			extraFields.Add(new WebHeaderField(FieldType.FT_HOST, m_device.Address.ToString()));
			extraFields.Add(new WebHeaderField(FieldType.FT_CONNECTION, "Keep-Alive"));
			
			SendRequest(uri, extraFields);
			
			return true;
		}
	
		[PtzControl("PTZ_MenuMoveRight")]
		private object MenuRight(string control, object value)
		{
			StringBuilder builder = new StringBuilder();
			if (m_oldFirmware)
			{
				builder.Append("/cgi-bin/camctrl.cgi?");
			}
			else
			{
				builder.Append("/cgi-bin/viewer/camctrl.cgi?channel=");
				builder.Append(m_camera);
				builder.Append("&camid=");
				builder.Append(Address);
			}
			builder.Append("&move=right");
						
			string uri = builder.ToString();
			List<WebHeaderField> extraFields = new List<WebHeaderField>();
			extraFields.Add(new WebHeaderField(FieldType.FT_HOST, m_device.Address.ToString()));
			extraFields.Add(new WebHeaderField(FieldType.FT_CONNECTION, "Keep-Alive"));
			
			SendRequest(uri, extraFields);
			
			return true;
		}

		[PtzControl("PTZ_PresetGetCount")]
		private object PresetGetCount(string control, object value)
		{
			if (control != "PTZ_PresetGetCount")
			{
				return 0;
			}
			else
			{
				// Reports a fixed count of 10 presets for the matching control name.
				return 10;
			}
		}
		
		[PtzControl("PTZ_PresetSeekPreset")]
		private object PresetSeekPreset(string control, object value)
		{
			if (control != "PTZ_PresetSeekPreset")
			{
				return false;
			}
			else
			{	
				// Recall is offered only on the new layout; on old firmware it returns false
				// without sending.
				if(m_oldFirmware)
				{
					return false;
				}
				// The value must be a boxed int, or the cast throws InvalidCastException. Preset 3
				// on camera "1" gives "/cgi-bin/viewer/recall.cgi?recall=PRESET3&channel=1".
				int presetNum = (int)value;			
				StringBuilder builder = new StringBuilder();
				builder.Append("/cgi-bin/viewer/recall.cgi?recall=");
				builder.Append("PRESET" + presetNum);
				builder.Append("&channel=");
				builder.Append(m_camera);
				SendRequest(builder.ToString());
				return true;
			}
		}
		[PtzControl("PTZ_PresetDefinePreset")]
		private object PresetDefinePreset(string control, object value)
		{
			if (control != "PTZ_PresetDefinePreset")
			{
				return false;
			}
			else
			{
				// Defining a preset takes two requests: first delete any existing position with
				// the same name, then add it at the current position. The preset.cgi URL is the
				// same on both layouts, and only the Host header differs.
				int presetNum = (int)value;
				StringBuilder builder = new StringBuilder();
				builder.Append("/cgi-bin/operator/preset.cgi?");
				builder.Append("channel=");
				builder.Append(m_camera);
				builder.Append("&delpos=PRESET" + presetNum);
				if (m_oldFirmware)
				{
					string uri = builder.ToString();
					List<WebHeaderField> extraFields = new List<WebHeaderField>();
					extraFields.Add(new WebHeaderField(FieldType.FT_HOST, m_device.Address.ToString()));
					
					// The delete uses GetResponse and discards the result, then the add follows.
					GetResponse(uri, extraFields);
				}
				else
				{
					GetResponse(builder.ToString());
				}
				
				// The delpos text appears once in the builder, so the replace turns
				// "&delpos=PRESET3" into "&addpos=PRESET3" and leaves the rest of the query
				// intact.
				builder.Replace("&delpos=PRESET" + presetNum, "&addpos=PRESET" + presetNum);
				if (m_oldFirmware)
				{
					string uri = builder.ToString();
					List<WebHeaderField> extraFields = new List<WebHeaderField>();
					extraFields.Add(new WebHeaderField(FieldType.FT_HOST, m_device.Address.ToString()));
					
					SendRequest(uri, extraFields);
				}
				else
				{
					SendRequest(builder.ToString());
				}
				return true;
			}
		}
		
		[PtzControl("PTZ_FocusNear")]
		private object FocusNear(string control, object value)
		{
			if (control != "PTZ_FocusNear")
			{
				return false;
			}
			
			return SetCamCtrl("focus", "near");
		}
		
		[PtzControl("PTZ_FocusFar")]
		private object FocusFar(string control, object value)
		{
			if (control != "PTZ_FocusFar")
			{
				return false;
			}
			
			return SetCamCtrl("focus", "far");
		}
		
		[PtzControl("PTZ_AutoFocusOff")]
		private object AutoFocusOff(string control, object value)
		{
			if (control != "PTZ_AutoFocusOff")
			{
				return false;
			}
			
			// Sends the same request as FocusNear.
			return SetCamCtrl("focus", "near");
		}
		
		[PtzControl("PTZ_AutoFocusOn")]
		private object AutoFocusOn(string control, object value)
		{
			if (control != "PTZ_AutoFocusOn")
			{
				return false;
			}
			
			return SetCamCtrl("focus", "auto");
		}

		[PtzControl("PTZ_IrisClose")]
		private object IrisClose(string control, object value)
		{
			if (control != "PTZ_IrisClose")
			{
				return false;
			}
			
			return SetCamCtrl("iris", "close");
		}
		
		[PtzControl("PTZ_IrisOpen")]
		private object IrisOpen(string control, object value)
		{
			if (control != "PTZ_IrisOpen")
			{
				return false;
			}
			
			return SetCamCtrl("iris", "open");
		}
		
		[PtzControl("PTZ_AutoIrisOff")]
		private object AutoIrisOff(string control, object value)
		{
			if (control != "PTZ_AutoIrisOff")
			{
				return false;
			}
			
			// Sends the same request as IrisOpen.
			return SetCamCtrl("iris", "open");
		}
		
		[PtzControl("PTZ_AutoIrisOn")]
		private object AutoIrisOn(string control, object value)
		{
			if (control != "PTZ_AutoIrisOn")
			{
				return false;
			}
			
			return SetCamCtrl("iris", "auto");
		}

		[PtzControl("PTZ_AutoPanOff")]
		private object AutoPanOff(string control, object value)
		{
			if (control != "PTZ_AutoPanOff")
			{
				return false;
			}
			
			return SetCamCtrl("auto", "stop");
		}
		
		[PtzControl("PTZ_AutoPanOn")]
		private object AutoPanOn(string control, object value)
		{
			if (control != "PTZ_AutoPanOn")
			{
				return false;
			}
			
			return SetCamCtrl("auto", "pan");
		}

		/// <summary>
		/// Shared by the focus, iris and auto-pan controls. It appends "&amp;param=value" to the
		/// current layout's camctrl URL, so AutoPanOn on camera "1" gives
		/// "/cgi-bin/viewer/camctrl.cgi?channel=1&amp;camid=&lt;Address&gt;&amp;auto=pan".
		/// </summary>
		private object SetCamCtrl(string param, string value)
		{
			// An empty value returns false without sending.
			if (string.IsNullOrEmpty(value))
			{
				return false;
			}
			
			StringBuilder builder = new StringBuilder();
			if (m_oldFirmware)
			{
				builder.Append("/cgi-bin/camctrl.cgi?");
			}
			else
			{
				builder.Append("/cgi-bin/viewer/camctrl.cgi?channel=");
				builder.Append(m_camera);
				builder.Append("&camid=");
				builder.Append(Address);
			}
			builder.Append("&");
			builder.Append(param);
			builder.Append("=");
			builder.Append(value);
			
			string uri = builder.ToString();
			List<WebHeaderField> extraFields = new List<WebHeaderField>();
			extraFields.Add(new WebHeaderField(FieldType.FT_HOST, m_device.Address.ToString()));
			extraFields.Add(new WebHeaderField(FieldType.FT_CONNECTION, "Keep-Alive"));
			
			SendRequest(uri, extraFields);
			
			return true;
		}
	}
}

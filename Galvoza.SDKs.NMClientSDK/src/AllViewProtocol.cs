using System;
using System.Collections;
using Galvoza.Core.Data;
using Galvoza.Core.Utilities;
using Galvoza.Core.Ptz;
using Galvoza.Shared;


namespace Galvoza.SDKs.NMClientSDK
{
	/// <summary>
	/// Bidirectional protocol: commands go out on the data provider and every reply is queued from
	/// the data client for RequestPacket to pick up.
	/// </summary>
	internal class AllViewProtocol : PTZProtocol
	{
		#region Members

		private ushort m_destAddr = 1;
		private ushort m_srcAddr = 0x555;

		private Hashtable m_messTypes = new Hashtable();
		private BlockingQueue m_messQueue = new BlockingQueue();

		#endregion

		#region Construct

		internal AllViewProtocol(IDataProvider dataout, IDataClient datain, NamedValue[] options) :
			base(dataout, datain, options)
		{
			// Get the process id.
			if (m_options != null)
			{
				foreach (NamedValue opt in m_options)
				{
					if (opt.Name == "ptzDestAddress")
					{
						// The option values must be boxed ushorts; any other boxed type makes this
						// unboxing cast throw.
						m_destAddr = (ushort)opt.Value;
					}
					if (opt.Name == "ptzSrcAddress")
					{
						m_srcAddr = (ushort)opt.Value;
					}
				}
			}
			// Register an event handler to listen for both sink and source
			// traffic.
			datain.DataReceived += new DataEventHandler(OnDataReceived);
		}
		#endregion

		#region Public Methods

		public override bool SetAddress(int address)
		{
			// Values outside 0..65535 wrap silently in the cast.
			m_destAddr = (ushort) address;
			return true;
		}

		#endregion

		#region Implementation of PTZProtocol

		/// <summary>
		/// Directly sets the camera direction
		/// </summary>
		/// <param name="pan">Angle about the Z-Axis</param>
		/// <param name="tilt">Angle about the X-Axis</param>
		/// <param name="zoom">Focal Length</param>
		/// <returns></returns>
		public override bool SetDirection(double pan, double tilt, double zoom)
		{
			byte panBits = DegreesToAllView(pan);
			byte tiltBits = DegreesToAllView(tilt);
			byte zoomBits = 0;
			// Zoom is sent only as a direction: negative, positive or stop, whatever its size.
			if (zoom < 0)
			{
				zoomBits = 0xc0;
			}
			else if (zoom > 0)
			{
				zoomBits = 0x40;
			}

			AllViewMotionControl cmd = new AllViewMotionControl();
			cmd.AddressMode16Bit = true;
			cmd.DestNodeType = 2;	// Multiplexer
			cmd.DestNodeAddress = m_destAddr;
			cmd.ContentType = false;
			cmd.PanValue = panBits;
			cmd.TiltValue = tiltBits;
			cmd.ZoomValue = zoomBits;
			SendPacket(cmd);
			return true;
		}


		/// <summary>
		/// Returns {pan, tilt, zoom}; all three stay 0 when no matching reply arrives in time.
		/// </summary>
		[PtzControl("PTZ_AbsoluteGetPosition")]
		private object GetPosition(string control, object args)
		{
			double pan;
			double tilt;
			double zoom;

			PrivGetPosition(out pan, out tilt, out zoom);
			double[] ret = {pan, tilt, zoom};
			return ret;
		}

		[PtzControl("PTZ_AbsoluteSeekPosition")]
		private object SeekPosition(string control, object args)
		{
			double[] pos = args as double[];
			// Missing or short arrays are refused with false instead of throwing.
			if (pos == null || pos.Length < 3)
			{
				return false;
			}
			double pan = pos[0];
			double tilt = pos[1];
			double zoom = pos[2];

			return PrivSeekPosition(pan, tilt, zoom);
		}

		[PtzControl("PTZ_PresetGetCount")]
		private object GetPresetCount(string control, object args)
		{
			// There's 360 available presets, but UI is hard coded to 24
			return 24;
		}

		[PtzControl("PTZ_PresetSeekPreset")]
		private object SeekPreset(string control, object args)
		{
            // User preset 1 becomes device preset 9, so requests from -7 up to 352 are accepted.
            int preset = Convert.ToInt32(args);

			// The Presets work differently to all the other PTZ protocols.
			// All the other PTZ protocols view preset 1 as the leftmost 
			// preset when viewing the PTZ from above.   With All View, 
			// preset 1 is the "North" position.   So the first 8 presets 
			// are ignored
			preset += 8;
			if ( preset < 1 || preset > 360 )
			{
				return false;
			}
			PrivSeekPreset(preset);
			return true;
		}

		[PtzControl("PTZ_MenuSelectItem")]
		private object MenuSelectItem(string command, object args)
		{
			// Preset 1 is used to 'Enter' a menu item
			PrivSeekPreset(1);
			return null;
		}

		[PtzControl("PTZ_MenuDisplayMenu")]
		private object MenuDisplayMenu(string command, object args)
		{
			// Preset 95 is 'Reset Home'
			PrivSeekPreset(95);
			return null;
		}

		// Offset used when navigating menus
		private static readonly double MenuDirectionOffset = 5d;


		[PtzControl("PTZ_MenuMoveLeft")]
		[PtzControl("PTZ_MenuMoveRight")]
		[PtzControl("PTZ_MenuMoveUp")]
		[PtzControl("PTZ_MenuMoveDown")]
		private object MenuMoveDirection(string command, object args)
		{
			double pan = 0;
			double tilt = 0;
			double zoom = 0;

			switch (command)
			{
				case "PTZ_MenuMoveUp":
					tilt += MenuDirectionOffset;
					break;
				case "PTZ_MenuMoveDown":
					tilt -= MenuDirectionOffset;
					break;
				case "PTZ_MenuMoveLeft":
					pan -= MenuDirectionOffset;
					break;
				case "PTZ_MenuMoveRight":
					pan += MenuDirectionOffset;
					break;
				default:
					return null;
			}
			// A short nudge followed by an immediate stop moves the menu cursor one step.
			this.SetDirection(pan, tilt, zoom);
			this.SetDirection(0, 0, 0);
			return null;
		}
		#endregion

		#region Private Methods

		private void PrivSeekPreset(int preset)
		{
			AllViewPresetControl cmd = new AllViewPresetControl();
			cmd.AddressMode16Bit = true;
			cmd.DestNodeType = 2;	// Multiplexer
			cmd.DestNodeAddress = m_destAddr;
			cmd.ContentType = false;
			cmd.PresetCommand = 2;
			cmd.PresetData = (ushort) preset;
			this.SendPacket(cmd);
		}

		private void PrivGetPosition(out double pan, out double tilt, out double zoom)
		{
			pan = 0;
			tilt = 0;
			zoom = 0;

			AllViewPositionRequest cmd = new AllViewPositionRequest();
			// This request uses 8-bit addressing and carries a source address, unlike the other
			// commands, so the reply can be matched to it.
			cmd.AddressMode16Bit = false;
			cmd.DestNodeType = 2;	// Multiplexer
			cmd.DestNodeAddress = m_destAddr;
			cmd.SourceNodeType = 14;	// Controller???
			cmd.SourceNodeAddress = m_srcAddr;
			cmd.ContentType = false;
			AllViewPositionRequest resp = this.RequestPacket(cmd) as AllViewPositionRequest;
			// A reply not addressed to this controller, or an error packet, leaves the outputs at
			// zero.
			if ((resp != null) && (resp.DestNodeAddress == cmd.SourceNodeAddress))
			{
				// Device units: hundredths of a degree for pan and tilt, zoom offset by 1000 at
				// 240 per step; raw zoom 1480 gives 2.0.
				pan = resp.PanPosition / 100d;
				tilt = resp.TiltPostion / 100d;
				zoom = (resp.ZoomPosition - 1000) / 240d;
			}
		}

		private bool PrivSeekPosition(double pan, double tilt, double zoom)
		{
			AllViewPositionSeek cmd = new AllViewPositionSeek();
			cmd.AddressMode16Bit = true;
			cmd.DestNodeType = 2;	// Multiplexer
			cmd.DestNodeAddress = m_destAddr;
			cmd.ContentType = false;
			// Inverse of PrivGetPosition: pan 12.34 sends 1234 and zoom 2.0 sends 1480; negative
			// values wrap in the ushort cast.
			cmd.PanPosition = (ushort) Math.Round(pan * 100, 0);
			cmd.TiltPostion = (ushort) Math.Round(tilt * 100, 0);
			cmd.ZoomPosition = (ushort) Math.Round(1000 + (zoom * 240), 0);
			this.SendPacket(cmd);
			return true;
		}

		private void SendPacket(AllViewPacket pkt)
		{
			// Lock the instance
			lock (SyncRoot)
			{
				byte[] data = pkt.Serialise();
				m_dataout.SendData(data, 0, data.Length);
			}
		}

		private AllViewPacket RequestPacket(AllViewPacket pkt)
		{
			// Lock the instance
			lock (SyncRoot)
			{

				// The lock spans send and wait so no other request's reply can be taken; late replies
				// and unsolicited packets left over from earlier traffic are dropped first.
				while (m_messQueue.Dequeue(0) != null)
				{
				}

				byte[] data = pkt.Serialise();
				m_dataout.SendData(data, 0, data.Length);
				// Waits up to 1000 ms; a timeout yields null.
				return m_messQueue.Dequeue(1000) as AllViewPacket;
			}
		}

		#endregion

		#region Event Handling

		/// <summary>
		/// Used to monitor data transfers.  This is used to monitor device responses
		/// </summary>
		private void OnDataReceived(object sender, DataEventArgs e)
		{
			// Undecodable data becomes an error packet so a waiting request wakes up instead of
			// timing out.
			AllViewPacket packet = AllViewPacket.Deserialise(e.Data);
			if (packet == null)
			{
				packet = new AllViewError();
			}
			m_messQueue.Enqueue(packet);

		}


		#endregion

		#region Utility Methods

		/// <summary>
		/// Utility method to convert Degrees for AllView
		/// </summary>
		/// <param name="deg"></param>
		/// <returns></returns>
		private byte DegreesToAllView(double deg)
		{
			// Piecewise scale: 0.5 gives 5, 5 gives 30, 50 gives 85.8 then 85, 90 gives 116.5 then
			// 116; 104 or more gives 0.
			int sign = Math.Sign(deg);
			double value = 0;
			deg = Math.Abs(deg);
			if (deg < 1)
			{
				value = deg * 10;
			}
			else if (deg < 10)
			{
				value = ((deg - 1) * 5) + 10;
			}
			else if (deg < 79)
			{
				value = ((deg - 10) * 0.77) + 55;
			}
			else if (deg < 104)
			{
				value = ((deg - 79) * 0.769) + 108;
			}
			// A negative value cast to byte wraps, so -5 degrees gives 226 (two's complement of
			// 30).
			value *= sign;
			return (byte) value;
		}
        #endregion
    }
}

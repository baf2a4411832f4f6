/*
 * Turns PTZ requests into Pelco-P packets and sends them through the base class's SendData.
 * SetDirection maps pan, tilt and zoom values to direction bits and speed bytes. The methods
 * tagged with PtzControlAttribute build motion or extended packets for presets, patterns, focus,
 * iris, menu navigation and flip. Every packet goes through SendPacket, which stamps the stored
 * address, serialises it, sends it under SyncRoot and then pauses. Until SetAddress succeeds the
 * byte address keeps its default of 0, the same value SetAddress(1) stores.
 */
using System;
using System.Threading;
using Galvoza.Core.Utilities;
using Galvoza.Shared;

namespace Galvoza.Core.Ptz
{
	/// <summary>
	/// PelcoPProtocol implements an object that knows how to command
	/// a com port so that it can command Pelco Camera PTZ units.
	/// <seealso cref="SerialPortIO">serial port IO</seealso>
	/// </summary>
	internal class PelcoPProtocol: PTZProtocol
	{
		#region private members
		/// <summary>
		/// Zero-based device address; SetAddress stores the caller's 1-based number minus one.
		/// </summary>
		private byte m_destAddr;
		private BlockingQueue m_messQueue = new BlockingQueue();
		#endregion

		#region methods
		/// <summary>
		/// SetAddress - implementation of PTZProtocol Function
		/// </summary>
		/// <param name="address">address of the camera to command</param>
		public override bool SetAddress(int address)
		{
			// Only 1 to 32 is accepted; out-of-range input returns false and leaves the previous
			// address in place.
			if (address < 1 || address > 32)
				return false;

			// Shifts to zero-based: 1 becomes 0 and 32 becomes 31.
			m_destAddr = (byte)(address - 1);
			return true;
		}//END SetAddress

		/// <summary>
		/// SetDirection - implementation of PTZProtocol Function
		/// </summary>
		/// <param name="pan">amount of pan to do</param>
		/// <param name="tilt">amount of tilt to do</param>
		/// <param name="zoom">amount of zoom to do</param>
		public override bool SetDirection(double pan, double tilt, double zoom)
		{
			// Values strictly between -10 and 10 count as zero, so small inputs send no direction
			// bit and speed 0; for example, pan 9.5 becomes 0 and stops panning.
			if (pan > -10 && pan < 10)
				pan = 0;
			if (tilt > -10 && tilt < 10)
				tilt = 0;
			
			byte btPanSpeed = DegreesToPelcoPan (pan);
			byte btTiltSpeed = DegreesToPelcoTilt (tilt);
			
			PelcoPMotionControl pkt = new PelcoPMotionControl();
			
			// Direction comes only from the sign; zero leaves both bits clear, which tells the
			// unit to stop on that axis.
			int nPan = Math.Sign (pan);
			if (nPan < 0)
				pkt.PanLeft = true;
			else if (nPan > 0)
				pkt.PanRight = true;
			
			int nTilt = Math.Sign (tilt);
			if (nTilt < 0)
				pkt.TiltDown = true;
			else if (nTilt > 0)
				pkt.TiltUp = true;

			// Zoom has no dead zone and no speed, so any non-zero value sets a zoom bit.
			int nZoom = Math.Sign (zoom);
			if (nZoom < 0)
				pkt.ZoomWide = true;
			else if (nZoom > 0)
				pkt.ZoomTele = true;
				
			//set the speed
			pkt.PanSpeed = btPanSpeed;
			pkt.TiltSpeed = btTiltSpeed;
			
			//and send the command
			SendPacket (pkt);
			
			return true;
		}//END SetDirection
		#endregion

		#region constructors
		/// <summary>
		/// Constructor <see cref="PTZControl"/>
		/// </summary>
		internal PelcoPProtocol()
		{
		}//END PelcoPProtocol
		#endregion

		#region Handler functions
		[PtzControlAttribute ("PTZ_PresetGetCount")]
		object GetPresetCount (string control, object args)
		{
			// Advertises 255 presets; callers number them from 0, as DefinePreset and SeekPreset
			// show.
			return 255;
		}//END GetPresetCount

		[PtzControlAttribute ("PTZ_PresetDefinePreset")]
		object DefinePreset (string control, object args)
		{
			// The caller's zero-based preset is shifted by one, so 0 to 254 becomes 1 to 255 and
			// anything else returns false without sending. Convert.ToInt32 throws on arguments
			// that are not numbers.
			int tempVal = Convert.ToInt32 (args);
			tempVal++;
			if (tempVal < 1 || tempVal > 255)
				return false;

			PelcoPExtended pkt = new PelcoPExtended ();
			pkt.Command = PPCmd.SET_PRESET;
			pkt.CommandData = (byte) tempVal;
			SendPacket (pkt);

			return true;
		}//END DefinePreset

		[PtzControlAttribute ("PTZ_PresetSeekPreset")]
		object SeekPreset (string control, object args)
		{
			int tempVal = Convert.ToInt32 (args);
			tempVal++;
			if (tempVal < 1 || tempVal > 255)
				return false;

			PelcoPExtended pkt = new PelcoPExtended ();
			pkt.Command = PPCmd.GO_PRESET;
			pkt.CommandData = (byte) tempVal;
			SendPacket (pkt);

			return true;
		}//END SeekPreset

		[PtzControlAttribute ("PTZ_MimicGetCount")]
		object GetPatternCount (string control, object args)
		{
			return 1;
		}//END GetPatternCount

		[PtzControlAttribute ("PTZ_MimicStartRecording")]
		object SetStartPattern (string control, object args)
		{
			// Only pattern 0 is accepted, matching the single pattern GetPatternCount reports; the
			// 0 is also sent as the packet data.
			int tempVal = Convert.ToInt32 (args);
			if (tempVal != 0)
				return false;

			PelcoPExtended pkt = new PelcoPExtended ();
			pkt.Command = PPCmd.PATTERN_START;
			pkt.CommandData = (byte) tempVal;
			SendPacket (pkt);
			
			return true;
		}//END SetStartPattern

		/// <summary>
		/// One handler serves both stop-recording and stop-playback, since both send PATTERN_STOP.
		/// </summary>
		[PtzControlAttribute ("PTZ_MimicStopRecording")]
		[PtzControlAttribute ("PTZ_MimicStopPlayback")]
		object SetStopPattern (string control, object args)
		{
			int tempVal = Convert.ToInt32 (args);
			if (tempVal != 0)
				return false;

			PelcoPExtended pkt = new PelcoPExtended ();
			pkt.Command = PPCmd.PATTERN_STOP;
			pkt.CommandData = (byte) tempVal;
			SendPacket (pkt);
			
			return true;
		}//END SetStopPattern

		[PtzControlAttribute ("PTZ_MimicStartPlayback")]
		object RunPattern (string control, object args)
		{
			int tempVal = Convert.ToInt32 (args);
			if (tempVal != 0)
				return false;

			PelcoPExtended pkt = new PelcoPExtended ();
			pkt.Command = PPCmd.RUN_PATTERN;
			pkt.CommandData = (byte) tempVal;
			SendPacket (pkt);
			
			return true;
		}//END RunPattern

		[PtzControlAttribute ("PTZ_FocusFar")]
		object FocusFar (string control, object args)
		{
			PelcoPMotionControl pkt = new PelcoPMotionControl();

			pkt.FocusFar = true;
			pkt.FocusNear = false;
			
			SendPacket (pkt);
			
			return null;
		}//END FocusFar
		
		[PtzControlAttribute ("PTZ_FocusNear")]
		object FocusNear (string control, object args)
		{
			PelcoPMotionControl pkt = new PelcoPMotionControl();

			pkt.FocusNear = true;
			
			SendPacket (pkt);
			
			return null;
		}//END FocusNear

		[PtzControlAttribute ("PTZ_FocusStop")]
		object FocusStop (string control, object args)
		{
			PelcoPMotionControl pkt = new PelcoPMotionControl();

			pkt.FocusFar = false;
			pkt.FocusNear = false;
			
			SendPacket (pkt);
			
			return null;
		}//END FocusStop

		[PtzControlAttribute ("PTZ_IrisClose")]
		object IrisClose (string control, object args)
		{
			PelcoPMotionControl pkt = new PelcoPMotionControl();

			pkt.IrisClose = true;
			pkt.IrisOpen = false;
			
			SendPacket (pkt);
			
			return null;
		}//END IrisClose
		
		[PtzControlAttribute ("PTZ_IrisOpen")]
		object IrisOpen (string control, object args)
		{
			PelcoPMotionControl pkt = new PelcoPMotionControl();

			pkt.IrisClose = false;
			pkt.IrisOpen = true;
			
			SendPacket (pkt);
			
			return null;
		}//END IrisOpen

		[PtzControlAttribute ("PTZ_IrisStop")]
		object IrisStop (string control, object args)
		{
			PelcoPMotionControl pkt = new PelcoPMotionControl();

			pkt.IrisClose = false;
			pkt.IrisOpen = false;
			
			SendPacket (pkt);
			
			return null;
		}//END IrisStop

		[PtzControlAttribute ("PTZ_MenuDisplayMenu")]
		object DisplayMenu (string control, object args)
		{
			// Sends a set-preset command with the fixed data 95 instead of a menu-specific
			// command.
			PelcoPExtended pkt = new PelcoPExtended ();
			pkt.Command = PPCmd.SET_PRESET;
			pkt.CommandData = 95;
			SendPacket (pkt);
			
			return null;			
		}//END DisplayMenu

		[PtzControlAttribute ("PTZ_MenuSelectItem")]
		object MenuSelect (string control, object args)
		{
			// Sends an iris-open packet with both speeds at zero; unlike the move handlers, no
			// clearing packet follows.
			PelcoPMotionControl pkt = new PelcoPMotionControl();
			pkt.IrisOpen = true;
			pkt.PanSpeed = 0;
			pkt.TiltSpeed = 0;
			SendPacket (pkt);
			
			return true;
		}//END MenuSelect

		[PtzControlAttribute ("PTZ_MenuMoveDown")]
		object MenuDown (string control, object args)
		{
			// Sends the direction with speed 16 and then the same packet with the bit cleared,
			// giving a short pulse. The 50 ms pause in SendPacket separates the two sends.
			PelcoPMotionControl pkt = new PelcoPMotionControl();
			pkt.TiltDown = true;
			pkt.PanSpeed = 0;
			pkt.TiltSpeed = 16;
			SendPacket (pkt);
			pkt.TiltDown = false;
			SendPacket (pkt);
			
			return true;
		}//END MenuDown

		[PtzControlAttribute ("PTZ_MenuMoveUp")]
		object MenuUp (string control, object args)
		{
			PelcoPMotionControl pkt = new PelcoPMotionControl();
			pkt.TiltUp = true;
			pkt.PanSpeed = 0;
			pkt.TiltSpeed = 16;
			SendPacket (pkt);
			pkt.TiltUp = false;
			SendPacket (pkt);

			return true;
		}//END MenuUp

		[PtzControlAttribute ("PTZ_MenuMoveLeft")]
		object MenuLeft (string control, object args)
		{
			PelcoPMotionControl pkt = new PelcoPMotionControl();
			pkt.PanLeft = true;
			pkt.PanSpeed = 16;
			pkt.TiltSpeed = 0;
			SendPacket (pkt);
			pkt.PanLeft = false;
			SendPacket (pkt);
			
			return true;
		}//END MenuLeft

		[PtzControlAttribute ("PTZ_MenuMoveRight")]
		object MenuRight (string control, object args)
		{
			PelcoPMotionControl pkt = new PelcoPMotionControl();
			pkt.PanRight = true;
			pkt.PanSpeed = 16;
			pkt.TiltSpeed = 0;
			SendPacket (pkt);
			pkt.PanRight = false;
			SendPacket (pkt);
			
			return true;
		}//END MenuRight

		[PtzControlAttribute ("PTZ_Flip")]
		object Flip (string control, object args)
		{
			// Sends a go-to-preset command with the fixed data 33.
			PelcoPExtended pkt = new PelcoPExtended ();
			pkt.Command = PPCmd.GO_PRESET;
			pkt.CommandData = 33;
			SendPacket (pkt);
			
			return true;
		}//END Flip
		#endregion

		#region packet functions
		private void SendPacket (PelcoPPacket pkt)
		{
			// The lock orders packets from concurrent callers. Because the sleep is inside the
			// lock, consecutive packets are at least 50 ms apart, and each caller blocks about 50
			// ms per packet, or about 100 ms for a menu move.
			lock (SyncRoot)
			{
				// The address is applied here, so handlers never set it on their own packets.
				pkt.DestAddress = m_destAddr;
				byte[] bytes = pkt.Serialise();
				SendData(bytes);
				Thread.Sleep(50);
			}
		}//END SendPacket
		#endregion

		#region Incoming data handler
		/// <summary>
		/// Bytes received from the device are discarded.
		/// </summary>
		protected override void OnDataReceived(object sender, byte[] buffer)
		{
		}
		#endregion

		#region helper functions
		/// <summary>
		/// The magnitude is clamped to 100, scaled by 0.64 and truncated by the byte cast. For
		/// example, 100 gives 64, 50 gives 32 and 15.7 gives 10.
		/// </summary>
		private byte DegreesToPelcoPan (double deg)
		{
			double speed = 00.0;
			
			deg = Math.Abs(deg);
			
			//Set to the max if we go beyond
			if (deg > 100)
				deg = 100;
			
			speed = 0.64*deg;
			
			return (byte)speed;
		}//END DegreesToPelcoPan
		
		/// <summary>
		/// Same as pan but scaled by 0.63, so 100 gives 63 and 10 gives 6 after truncation.
		/// </summary>
		private byte DegreesToPelcoTilt (double deg)
		{
			double speed = 00.0;
			
			deg = Math.Abs(deg);
			
			//Set to the max if we go beyond
			if (deg > 100)
				deg = 100;
			
			speed = 0.63*deg;

			return (byte)speed;
		}//END DegreesToPelcoTilt
		#endregion
	}//END class
}//END namespace

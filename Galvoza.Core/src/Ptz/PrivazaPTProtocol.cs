/*
 * Drives a pan-tilt head by turning PTZ requests into short opcode/data packets. Each request,
 * whether the continuous move from SetDirection or a named control method found by its PtzControl
 * attribute, builds a PrivazaPTPacket addressed to m_rxID and sends it through one SendPacket
 * overload. That overload serialises and transmits the packet, then sleeps while still holding
 * SyncRoot. As a result, commands from different threads go out one at a time, each followed by a
 * pause. Replies from the device are not used, so query controls return fixed values or only
 * report that the request was sent.
 */
namespace Galvoza.Core.Ptz
{
	using System;
	using System.Threading;
	using Galvoza.Core;
	using Galvoza.Core.Utilities;
	using Galvoza.Shared;
	using Galvoza.NetMedEx.Utility;

	/// <summary>
	/// Privaza pan-tilt driver. Commands are fire-and-forget: incoming data is ignored, and every send
	/// sleeps while holding the lock to pace the device.
	/// </summary>
	internal class PrivazaPTProtocol : PTZProtocol
    {
#region Member Variables

		/// <summary>
		/// Pan and tilt speeds are the absolute input divided by 15 and truncated; for example, 45
		/// gives speed 3 and 100 gives 6.
		/// </summary>
		private const double SPEED_DIVISOR = 15.0;
		private const double ZOOM_DIVISOR = 120;

		private const double ZOOM_MAXSPEED = 8.0;
        /// <summary>
        /// This is the default pause in milliseconds after each packet; SetDirection's tilt-stop
        /// packet uses 20 instead.
        /// </summary>
        private const int INTERMESSAGE_SLEEP = 120;

		private byte m_rxID = 1;
		private byte m_txID;
		BlockingQueue m_messQueue = new BlockingQueue();

		private bool m_OSDVisible = false;

#endregion Member Variables
    
		internal PrivazaPTProtocol() : base()
        {
        	
        }

        #region Public
        public override bool SetAddress(int address)
        {
            // Only the low byte of the address is kept, so 257 becomes 1.
            m_rxID = (byte)address;
            return true;
        }

		/// <summary>
		/// Always sends three packets in the order tilt, pan, zoom, each followed by its pause. A
		/// full move therefore blocks for about 360 ms, or about 260 ms when tilt is stopped. Pan
		/// directions are 0 and 1 and tilt directions are 2 and 3, both under opcode 0x18; opcodes
		/// 0x14 and 0x13 stop tilt and pan.
		/// </summary>
		public override bool SetDirection( double pan, double tilt, double zoom )
		{
            byte panDir, panSpeed;

            bool bPanMove = CalPan(pan, out panDir, out panSpeed);

            byte tiltDir, tiltSpeed;

            bool bTiltMove = CalTilt(tilt, out tiltDir, out tiltSpeed);

            byte zoomDir, zoomSpeed;
            CalZoom(zoom, out zoomDir, out zoomSpeed);

            //------------------------------------
            //send tilt packet
            if ( bTiltMove == true )
            {
                SendPacket(0x18 , tiltDir , tiltSpeed);
            }
            else
            {
                SendPacket(0x14, 0, 0, 20);  //need wait for continous use.
            }
            
            //send pan packet
            if (bPanMove == true)
            {
                SendPacket(0x18 , panDir, panSpeed);
            }
            else
            {
                SendPacket(0x13, 0,0);
            }

            //send zoom packet
            SendPacket(0x24, zoomDir, 0);

			return true;
		}

        #endregion
        
        #region Menus

        [PtzControl("PTZ_MenuSelectItem")]
        private object MenuSelectItem(string command, object args)
        {
            SendPacket(0x28, 4, 0);
            return true;
        }

        [PtzControl("PTZ_MenuDisplayMenu")]
		private object MenuDisplayMenu(string command, object args)
        {
            // A bool argument sets the state so that the toggle below ends on the requested value.
            // For example, true makes m_OSDVisible false, sends 4, then flips it to true and
            // returns true. Without a bool, the call simply toggles the current state.
            if (args is bool)
            {
                m_OSDVisible = !((bool)args);
            }

            byte val = (m_OSDVisible == true) ? (byte)5 : (byte)4;

            SendPacket(0x28, val, 0);

            m_OSDVisible = !m_OSDVisible;

            return m_OSDVisible;
        }

		[PtzControl("PTZ_MenuMoveUp")]
		[PtzControl("PTZ_MenuMoveLeft")]
		[PtzControl("PTZ_MenuMoveDown")]
		[PtzControl("PTZ_MenuMoveRight")]
		private object MenuMoveDirection(string command, object args)
        {
            byte dir = 0;

			// Menu navigation uses opcode 0x28 with Data1 0 to 3 for up, down, left and right; 4
			// and 5 are also used under 0x28 by MenuSelectItem and MenuDisplayMenu.
			switch (command)
			{
				case "PTZ_MenuMoveUp":
                    dir = 0;
					break;
				case "PTZ_MenuMoveDown":
					dir = 1;
					break;
				case "PTZ_MenuMoveLeft":
					dir = 2;
					break;
				case "PTZ_MenuMoveRight":
					dir = 3;
					break;
				default:
					return false;
			}

            SendPacket(0x28, dir, 0);
            return true;
        }
        #endregion

        #region Private Methods

        private void SendPacket(byte opCode, byte Data1, byte Data2, int sleeptime)
        {
			PrivazaPTPacket pkt = new PrivazaPTPacket(m_rxID,m_txID,opCode,Data1,Data2);

            SendPacket(pkt, sleeptime);
        }

        private void SendPacket(byte opCode, byte Data1, byte Data2)
        {
			PrivazaPTPacket pkt = new PrivazaPTPacket(m_rxID,m_txID,opCode,Data1,Data2);

            SendPacket(pkt);
        }

        private void SendPacket(PrivazaPTPacket pkt)
        {
            SendPacket(pkt, INTERMESSAGE_SLEEP);
        }

        private void SendPacket(PrivazaPTPacket pkt ,int sleeptime)
        {
            byte[] data;

            // The sleep happens inside the lock, so the next command from any thread waits out the
            // full pause.
            lock (SyncRoot)
            {
                data = pkt.Serialise();

                SendData(data);
                
				Thread.Sleep(sleeptime);
            }
        }

		protected override void OnDataReceived( object sender, byte[] buffer )
        {
		}

        /// <summary>
        /// This method is designed to be used to send a command to the device
        /// and to wait for a response.
        /// 
        /// Unfortunatly, this wasn't implemented in this way and therefore it
        /// will not work. The mechanism will be rather lengthy if the need
        /// arises to implement it.
        /// </summary>
        private PrivazaPTPacket RequestPacket(PrivazaPTPacket pkt)
        {
            SendPacket(pkt);
            return null;
        }

        private PrivazaPTPacket RequestPacket(byte opCode, byte Data1, byte Data2)
        {
			PrivazaPTPacket pkt = new PrivazaPTPacket(m_rxID,m_txID,opCode,Data1,Data2);
            return RequestPacket(pkt);
        }
#endregion private methods

        #region Presets
        /// <summary>
        /// This control returns the number of presets that this device supports. 
        /// Needs to be updated if any other device types are supported.
        /// </summary>
        [PtzControl("PTZ_PresetGetCount")]
        private object GetPresetCount(string control, object args)
        {
            return 256;
        }

        [PtzControl("PTZ_PresetDefinePreset")]
        private object DefinePreset(string control, object args)
        {
            int preset = Convert.ToInt32(args);

            // Presets 0 to 255 are accepted, matching the 256 reported by PTZ_PresetGetCount;
            // anything else returns false without sending.
            if (preset < 0 || preset > 255)
            {
                return false;
            }
            
            SendPacket(0x1D, 0, (byte)preset);

            return true;
        }

        [PtzControl("PTZ_PresetSeekPreset")]
        private object SeekPreset(string control, object args)
        {
            int preset = Convert.ToInt32(args);
            
            if (preset < 0 || preset > 255)
            {
                return false;
            }

            // Opcode 0x11 is shared by preset seek, mimic playback and auto pan, and Data1 chooses
            // between them: 3 for preset, 1 for mimic, 2 for auto pan. Data2 carries the number.
            SendPacket(0x11, 3, (byte)preset);

            return true;
        }
        #endregion

        #region Mimic
        [PtzControl("PTZ_MimicGetCount")]
		private object MimciGetCount(string control, object args)
		{
            //at this time the device only supports 8 mimic's
            return 8;
		}

		[PtzControl("PTZ_MimicStartPlayback")]
		private object MimicStartPlayback(string control, object args)
		{
            int mimic = Convert.ToInt32(args);

            if (mimic < 0 || mimic > 7)
            {
                return false;
            }

            SendPacket(0x11, 1, (byte)mimic);

            return true;
        }

        [PtzControl("PTZ_MimicStopPlayback")]
        private object MimicStopPlayback(string control, object args)
        {
            // This is the same packet AutoPanOff sends, opcode 0x12 with zero data.
            SendPacket(0x12, 0, 0);

            return true;
        }
        #endregion

        #region Iris Control
        [PtzControl("PTZ_IrisOpen")]
        private object IrisOpen(string control, object args)
        {
            SendPacket(0x23, 2, 0);

            return true;
        }

        [PtzControl("PTZ_IrisClose")]
        private object IrisClose(string control, object args)
        {
            SendPacket(0x23, 3, 0);

            return true;
        }

        [PtzControl("PTZ_IrisStop")]
        private object IrisStop(string control, object args)
        {
            // Iris uses opcode 0x23 with Data1 2 open, 3 close, 4 auto on and 5 stop; AutoIrisOff
            // sends the same 5.
            SendPacket(0x23, 5, 0);

            return true;
        }
        #endregion

        #region Focus Control
        [PtzControl("PTZ_FocusFar")]
        private object FocusFar(string control, object args)
        {
            // Focus uses opcode 0x25: far is 1,1, near is 0,1 and stop is 4,0.
            SendPacket(0x25, 1, 1);

            return true;
        }

        [PtzControl("PTZ_FocusNear")]
        private object FocusNear(string control, object args)
        {
            SendPacket(0x25, 0, 1);

            return true;
        }

        [PtzControl("PTZ_FocusStop")]
        private object FocusStop(string control, object args)
        {
            SendPacket(0x25, 4, 0);
            return true;
        }
        #endregion

		#region Auto Pan
		[PtzControl("PTZ_AutoPanOn")]
		private object AutoPanOn(string control, object args)
		{
			SendPacket(0x11, 2, 0);

			return true;
		}

		[PtzControl("PTZ_AutoPanOff")]
		private object AutoPanOff(string control, object args)
		{
			SendPacket(0x12, 0, 0);

			return true;
		}
		#endregion

        #region Auto Focus
        [PtzControl("PTZ_AutoFocusOff")]
        private object AutoFocusOff(string control, object args)
        {
            // Auto focus uses opcode 0x26 with Data1 6 for on and 7 for off.
            SendPacket(0x26, 7, 0);
            return true;
        }

        [PtzControl("PTZ_AutoFocusOn")]
        private object AutoFocusOn(string control, object args)
        {
            SendPacket(0x26, 6, 0);
            return true;
        }
        #endregion

        #region Auto IRIS
        [PtzControl("PTZ_AutoIrisOff")]
        private object AutoIrisOff(string control, object args)
        {
            SendPacket(0x23, 5, 0);
            return true;
        }

        [PtzControl("PTZ_AutoIrisOn")]
        private object AutoIrisOn(string control, object args)
        {
            SendPacket(0x23, 4, 0);
            return true;
        }
        #endregion

		#region Auxillaries
		[PtzControl("PTZ_AuxGetCount")]
		private object GetAuxCount(string control, object args)
		{
			// The device has 8 aux's
			return 8;
		}

        [PtzControl("PTZ_AuxSetOff")]
        private object AuxSetOff(string control, object args)
        {
            int aux = System.Convert.ToInt32(args);

            if (aux < 0 || aux > 7)
            {
                return false;
            }

            // Under opcode 0x48, Data1 0 switches an aux on, 1 switches it off and 2 reads it;
            // Data2 is the aux number 0 to 7.
            SendPacket(0x48, 1, (byte)aux);

            return true;
        }

        [PtzControl("PTZ_AuxSetOn")]
        private object AuxSetOn(string control, object args)
        {
            int aux = System.Convert.ToInt32(args);

            if (aux < 0 || aux > 7)
            {
                return false;
            }
            
            SendPacket(0x48, 0, (byte)aux);

            return true;
        }

        [PtzControl("PTZ_AuxGetValue")]
        private object AuxGetValue(string control, object args)
        {
            int aux = System.Convert.ToInt32(args);

            // Aux 0 is not queried: 0x48 with Data1 = 2 and aux 0 is the infrared command
            // (INFRARED_AUTO has the value of AUX_READ), so the query would switch the infrared.
            if (aux < 1 || aux > 7)
            {
                return false;
            }

            // The result is true once the request is sent; the aux value itself is not returned.
            RequestPacket(0x48, 2, (byte)aux);

            return true;
        }

        [PtzControl("PTZ_InfraRedOff")]
        private object InfraRedOff(string control, object args)
        {
            // Infrared shares opcode 0x48 with the aux commands, using Data1 2 or 3 with aux
            // number 0.
            SendPacket(0x48, 2, 0);
            return true;
        }

        [PtzControl("PTZ_InfraRedOn")]
        private object InfraRedOn(string control, object args)
        {
            SendPacket(0x48, 3, 0);
            return true;
        }
        #endregion

		#region Absolute Positioning
		[PtzControl("PTZ_AbsoluteGetPosition")]
		private object AbsoluteGetPosition(string control, object args)
		{
			// The position cannot be read back, because incoming data is ignored.
			return false;
		}

		[PtzControl("PTZ_AbsoluteSeekPosition")]
		private object AbsoluteSeekPosition(string control, object args)
		{
			// Expects at least three doubles in degrees; only pan and tilt are used. Out-of-range
			// pan (0–360°) or tilt (0–90°) is replaced by 0.
			double[] f = args as double[];

			if (f == null || f.Length < 3)
			{
				return false;
			}

			// Units of degrees
			double pan = f[0] * 10.0;

			if (pan < 0.0 || pan > 3600.0)
            {
                pan = 0.0;
            }

			double tilt = f[1] * 10.0;

			if (tilt < 0.0 || tilt > 900.0)
            {
                tilt = 0.0;
            }

			// Tenths of a degree are split into a high and a low byte. For example, 123.4° becomes
			// 1234, sent as 4 (1234 / 256 truncated) and 210 (1234 % 256).
			SendPacket(0x29 , (byte)((pan / 0x100)) , (byte)((pan % 0x100)));
			SendPacket(0x2a , (byte)((tilt / 0x100)) , (byte)((tilt % 0x100)));

			return true;
		}
		#endregion

        #region Protected / Private Methods
        private byte CalWeightedSpeed(double speed)
        {
            double spd = Math.Abs(speed);
            double div = SPEED_DIVISOR;
            // The cast truncates toward zero, so inputs below 15 give speed 0 even though CalPan
            // or CalTilt still report movement.
            byte panSpeed = (byte)(spd / div);

            return panSpeed;
        }

        private byte CalWeigthedZoom(double speed)
        {
            double spd = Math.Abs(speed);
            double div = ZOOM_DIVISOR;

            double res = spd / div;
            // Zoom speed is the absolute value divided by 120 and capped at 8; for example, 600
            // gives 5 and 1200 gives 8.
            if (res > 8)
                res = 8;

            byte zoomSpeed = (byte)(res);
            return zoomSpeed;
        }

        private bool CalPan(double pan, out byte panDir, out byte panSpeed)
        {
            panDir = 0;
            panSpeed = 0;

            // Zero means no movement: the method returns false and SetDirection sends the stop
            // packet instead of a move.
            if (pan == 0)
                return false;

            if (pan > 0)
                panDir = 0;
            else
                panDir = 1;

            panSpeed = CalWeightedSpeed(pan);

            return true;
        }

        private bool CalTilt(double tilt, out byte tiltDir, out byte tiltSpeed)
        {
            tiltDir = 0;
            tiltSpeed = 0;

            if (tilt == 0)
                return false;

            if (tilt > 0)
                tiltDir = 2;
            else
                tiltDir = 3;            
            
            tiltSpeed = CalWeightedSpeed(tilt);
            
            return true;
        }

        /// <summary>
        /// Direction codes are 1 for in, 0 for out and 4 for stop; SetDirection sends the direction
        /// only.
        /// </summary>
        private bool CalZoom(double zoom, out byte zoomDir, out byte zoomSpeed)
        {
            zoomDir = 0;
            zoomSpeed = 0;

            if (zoom == 0)
            {
                zoomDir = 4; //zoom stop
                return false;
            }
            
            if (zoom > 0)
                zoomDir = 1; //zoom in
            else
                zoomDir = 0; //zoom out            
            
            zoomSpeed = CalWeigthedZoom(zoom);

            return true;
        }
#endregion Protected / Private Methods
    
    }
}

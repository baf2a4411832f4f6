/*
 * Drives a Vicon pan-tilt-zoom head. Every command is a Vicon packet sent in two steps that must
 * stay paired. SendHeader takes SyncRoot, clears stale replies, sends the header and waits up to
 * 1000 ms for a reply. SendPacket then sends the data and releases the lock. OnDataReceived turns
 * each incoming buffer into a packet, or a ViconError if parsing fails, and queues it for the
 * waiting SendHeader.
 */
namespace Galvoza.Core.Ptz
{
	using System;
	using Galvoza.Core;
	using Galvoza.Core.Utilities;
	using Galvoza.NetMedEx.Utility;
	using Galvoza.Shared;
	

	internal class ViconProtocol : PTZProtocol
	{
        /// <summary>
        /// After scaling by DegreesToViconSpeed, 15 gives a menu-move speed of 153.6.
        /// </summary>
        private const double MenuDirectionOffset = 15.0;

		private byte m_destAddr = 1;
        private BlockingQueue m_messQueue = new BlockingQueue();

        internal ViconProtocol() : base()
        {
        }

        public override bool SetAddress(int address)
        {
            m_destAddr = (byte)address;
            return true;
        }

		public override bool SetDirection( double pan, double tilt, double zoom )
        {
            // Speeds come only from the magnitudes; the signs choose the direction flags below,
            // and zero leaves both flags of that axis unset.
            double radPan = DegreesToViconSpeed(pan);
            double radTilt = DegreesToViconSpeed(tilt);
            ViconMotionControl cmd = new ViconMotionControl();
            cmd.DestAddress = m_destAddr;

            if (pan > 0.0)
            {
                cmd.PanRight = true;
            }
            else if (pan < 0.0)
            {
                cmd.PanLeft = true;
            }

            if (tilt > 0.0)
            {
                cmd.TiltUp = true;
            }
            else if (tilt < 0.0)
            {
                cmd.TiltDown = true;
            }

            if (zoom < 0.0)
            {
                cmd.ZoomOut = true;
            }
            else if (zoom > 0.0)
            {
                cmd.ZoomIn = true;
            }

            cmd.TiltSpeed = radTilt;
            cmd.PanSpeed = radPan;

            // SendHeader leaves SyncRoot held, so it must always be followed by SendPacket on the
            // same thread to release it.
            SendHeader(cmd);
            SendPacket(cmd);

            return true;
        }

        #region Presets
        /// <summary>
        /// This control will return the number of vicon presets
        /// that this device supports.
        /// </summary>
        [PtzControl("PTZ_PresetGetCount")]
        private object GetPresetCount(string control, object args)
        {
            return 99;
        }

        [PtzControl("PTZ_PresetDefinePreset")]
        private object DefinePreset(string control, object args)
        {
            int preset = Convert.ToInt32(args);
            
            // Callers count presets from 0 and the device from 1, so argument 0 becomes preset 1.
            // Define accepts arguments 0 to 88 and seek accepts 0 to 98.
            preset++;

            if (preset < 1 || preset > 89)
            {
                return false;
            }

            ViconPresetControl cmd = new ViconPresetControl();
            cmd.DestAddress = m_destAddr;
            cmd.DefinePreset = (uint)preset;
            
            SendHeader(cmd);
            SendPacket(cmd);

            return true;
        }

        [PtzControl("PTZ_PresetSeekPreset")]
        private object SeekPreset(string control, object args)
        {
            int preset = Convert.ToInt32(args);
            
            preset++;

            if (preset < 1 || preset > 99)
            {
                return false;
            }

            ViconPresetControl cmd = new ViconPresetControl();
            cmd.DestAddress = m_destAddr;
            cmd.SeekPreset  = (uint)preset;
            
            SendHeader(cmd);
            SendPacket(cmd);

            return true;
        }
        #endregion

        #region Menu
        [PtzControl("PTZ_MenuDisplayMenu")]
        private object MenuEnter(string control, object args)
        {
            ViconPresetControl cmd = new ViconPresetControl();
            cmd.DestAddress = m_destAddr;
            // The menu is opened by defining preset 94.
            cmd.DefinePreset = 94;

            SendHeader(cmd);
            SendPacket(cmd);

            return true;
        }

        [PtzControl("PTZ_MenuMoveUp")]
		[PtzControl("PTZ_MenuMoveRight")]
		[PtzControl("PTZ_MenuMoveDown")]
		[PtzControl("PTZ_MenuMoveLeft")]
		private object MenuMoveDirection(string command, object args)
        {
            double pan =0.0;
            double tilt=0.0;
            double zoom=0.0;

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

            // A menu step is a short move at speed 15 for 300 ms, then a stop. Each SetDirection
            // call takes and releases the lock on its own, and the method returns null in every
            // case.
            SetDirection(pan,tilt,zoom);
            System.Threading.Thread.Sleep(300);
            SetDirection(0,0,0);

            return null;
        }

		[PtzControl("PTZ_AutoPanOn")]
		[PtzControl("PTZ_AutoPanOff")]
		[PtzControl("PTZ_MenuSelectItem")]
		private object AutoPan(string control, object args)
        {
            // All three controls send the same pair of packets: one with AutoPan set, then an
            // empty extra-control packet. Which control name was used does not change what is
            // sent.
            ViconExtraControl cmd = new ViconExtraControl();
            cmd.DestAddress = m_destAddr;
            cmd.AutoPan = true;

            SendHeader(cmd);
            SendPacket(cmd);

            cmd = new ViconExtraControl();
            cmd.DestAddress = m_destAddr;

            SendHeader(cmd);
            SendPacket(cmd);

            return true;
        }

		[PtzControl("PTZ_AutoIrisOn")]
		[PtzControl("PTZ_AutoIrisOff")]
        private object AutoIris(string control, object args)
        {
			ViconExtraControl cmd = new ViconExtraControl();
			cmd.DestAddress = m_destAddr;
			cmd.AutoIris = true;

			SendHeader(cmd);
			SendPacket(cmd);

            // The 300 ms pause between the auto-iris packet and the empty packet is not taken
            // under SyncRoot, because each packet pair has already released the lock.
            System.Threading.Thread.Sleep(300);

            cmd = new ViconExtraControl();
            cmd.DestAddress = m_destAddr;

            SendHeader(cmd);
            SendPacket(cmd);

            return true;
        }

		[PtzControl("PTZ_FocusFar")]
		private object FocusFar(string control, object args)
        {
            return ExtraCommand(ViconCommands.FocusFar);
        }

		[PtzControl("PTZ_FocusNear")]
		private object FocusNear(string control, object args)
        {
            return ExtraCommand(ViconCommands.FocusNear);
        }

		[PtzControl("PTZ_IrisClose")]
		private object IrisClose(string control, object args)
		{
            return ExtraCommand(ViconCommands.IrisClose);
        }

		[PtzControl("PTZ_IrisOpen")]
		private object IrisOpen(string control, object args)
		{
            return ExtraCommand(ViconCommands.IrisOpen);
		}

		[PtzControl("PTZ_FocusStop")]
		[PtzControl("PTZ_IrisStop")]
		private object Empty(string control, object args)
		{
			// An extra-control packet with no command set is what stops focus and iris motion, and
			// it ends the auto pan and auto iris sequences.
			ViconExtraControl cmd = new ViconExtraControl();
			cmd.DestAddress = m_destAddr;
			
			SendHeader(cmd);
			SendPacket(cmd);

            return true;
		}

        #endregion

        #region Mimic
        [PtzControl("PTZ_MimicGetCount")]
		private object GetMimicCount(string control, object args)
		{
			return 9;
		}

        [PtzControl("PTZ_MimicStartPlayback")]
		private object MimicStartPlayback(string control, object args)
		{
			int mimic = Convert.ToInt32(args);

			// Mimics 0 to 8 map to presets 80 to 88 and are started by seeking that preset, which
			// matches the count of 9.
			mimic += 80;

			if (mimic < 80 || mimic > 88)
			{
				return false;
			}

			ViconPresetControl cmd = new ViconPresetControl();
			cmd.DestAddress = m_destAddr;
			cmd.SeekPreset  = (uint)mimic;

			SendHeader(cmd);
			SendPacket(cmd);

			return true;
		}
        #endregion

        #region Auxillaries
        [PtzControl("PTZ_AuxGetCount")]
		private object AuxGetCount(string control, object args)
		{
			return 6;
		}

		[PtzControl("PTZ_AuxSetOn")]
		private object AuxSetOn(string control, object args)
		{
			int aux = Convert.ToInt32(args);

			return AuxCommand(aux, true);
		}

		[PtzControl("PTZ_AuxSetOff")]
		private object AuxSetOff(string control, object args)
		{
			int aux = Convert.ToInt32(args);

			return AuxCommand(aux, false);
		}
        #endregion


		/// <summary>
		/// Sends the data packet and releases the SyncRoot hold taken by SendHeader, so the header
		/// and data are not interleaved with another thread's command.
		/// </summary>
		private void SendPacket(ViconPacket pkt)
		{
			try
			{
				byte[] data = pkt.SerialiseData();
				SendData(data);
			}
			finally
			{
				// The release is in finally, so the lock is freed even when serialising or sending
				// throws.
				System.Threading.Monitor.Exit(SyncRoot);
			}
		}

		/// <summary>
		/// Returns the reply read from m_messQueue, or whatever Dequeue gives after its 1000 ms
		/// timeout. Stale replies from earlier timeouts are dropped before the header is sent.
		/// </summary>
		private ViconPacket SendHeader(ViconPacket pkt)
		{
			ViconPacket rx = null;

			// SyncRoot stays held after return; the following SendPacket releases it.
			System.Threading.Monitor.Enter(SyncRoot);
			try
			{
				// Drop late replies left over from earlier commands.
				while (m_messQueue.Dequeue(0) != null)
				{
				}

				byte[] data = pkt.SerialiseHeader();
				SendData(data);

				// The reply is read while the lock is still held, so replies cannot be taken by
				// another command sequence.
				rx = (ViconPacket)m_messQueue.Dequeue(1000);
			}
			catch
			{
				System.Threading.Monitor.Exit(SyncRoot);
				throw;
			}

			return rx;
		}

		protected override void OnDataReceived( object sender, byte[] buffer )
        {
            ViconPacket pkt = ViconPacket.Deserialise(buffer);

            if (pkt == null)
            {
                // A failed parse still queues a ViconError, so a waiting SendHeader gets a packet
                // instead of waiting out its timeout.
                pkt = new ViconError();
            }
            
            m_messQueue.Enqueue(pkt);
        }

        private double DegreesToViconSpeed(double deg)
		{
			double result = 0.0;

			deg = Math.Abs(deg);

            if (deg > 100.0)
            {
                deg = 100.0;
            }

			// Input is clamped to 0–100 and scaled to 0–1024; for example, 50 gives 512 and -150
			// gives 1024.
			result = 10.24 * deg;

			return result;
		}

		private object ExtraCommand(ViconCommands command)
		{
			ViconExtraControl cmd = new ViconExtraControl();
			cmd.DestAddress = m_destAddr;
            cmd.SetCommand(command);

			SendHeader(cmd);
			SendPacket(cmd);

            return true;
		}

		private object AuxCommand(int aux, bool val)
		{
			// Aux numbers 0 to 5 from callers become device aux 1 to 6, matching the count of 6;
			// anything else returns false without sending.
			aux++;

			if (aux < 1 || aux > 6)
			{
				return false;
			}

			ViconAuxControl cmd = new ViconAuxControl();
			cmd.DestAddress = m_destAddr;
			cmd.SetAux((uint)aux, val);

			SendHeader(cmd);
			SendPacket(cmd);

			return true;
		}
    }
}

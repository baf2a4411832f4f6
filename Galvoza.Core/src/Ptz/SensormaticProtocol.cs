/*
 * Turns pan, tilt and zoom requests and named PTZ controls into protocol packets addressed to a
 * single device. SetDirection and the handlers tagged with PtzControl names each build a
 * SensorCommand or a SensorExtended, and all of them go out through SendPacket. SendPacket stamps
 * the current address, serialises the packet and passes it to SendData under the SyncRoot lock, so
 * packets from different threads never interleave. The only state the senders share is m_destAddr,
 * which SetAddress changes and which takes effect from the next packet. Nothing is read back from
 * the device.
 */
using System;
using System.Threading;
using Galvoza.Shared;

namespace Galvoza.Core.Ptz
{
	/// <summary>
	/// Integrates the sensormatic protocol
	/// </summary>
	internal class SensormaticProtocol : PTZProtocol
	{
        /// <summary>
        /// Device address, kept within 1 to 99 by SetAddress.
        /// </summary>
        private byte m_destAddr = 1;
        private Galvoza.Core.Utilities.BlockingQueue  m_messQueue = new Galvoza.Core.Utilities.BlockingQueue();

        internal SensormaticProtocol()
		{
		}

		public override bool SetAddress(int address)
		{
            // An address outside 1 to 99 returns false and leaves the stored address unchanged.
            if (address < 1 || address > 99) { return false; }
			m_destAddr = (byte)address;
			return true;
        }

        public override bool SetDirection(double pan, double tilt, double zoom)
		{
            // Becomes false as soon as any pan, tilt or zoom movement is sent. It decides whether
            // ALL_STOP follows.
            bool allStop = true;

            // Lockout bandwidth
            if (pan < 10 && pan > -10) { pan = 0; }
            // Pan and tilt inside ±10 count as no movement. Zoom gets no dead band.
            if (tilt < 10 && tilt > -10) { tilt = 0; }


            // The speed byte is the truncated magnitude. Values above 255 wrap, so for example 300
            // sends 44.
            byte npan = (byte)(Math.Abs(pan));
            byte ntilt = (byte)(Math.Abs(tilt));
            // Each axis sends at most one packet per call. For example, pan 5, tilt -40 and zoom 0
            // zero the pan, send TILT_UP at speed 40, then send ZOOM_STOP, and skip ALL_STOP
            // because tilt moved.
            int panSign = Math.Sign(pan);
            if (panSign < 0)
            {
                Move((byte)SMCmd.PAN_LEFT, npan);
                allStop = false;
            }
            else if (panSign > 0)
            {
                Move((byte)SMCmd.PAN_RIGHT, npan);
                allStop = false;
            }

            int tiltSign = Math.Sign(tilt);
            if (tiltSign < 0)
            {
                // A negative tilt maps to TILT_UP and a positive tilt maps to TILT_DOWN.
                Move((byte)SMCmd.TILT_UP, ntilt);
                allStop = false;
            }
            else if (tiltSign > 0)
            {
                Move((byte)SMCmd.TILT_DOWN, ntilt);
                allStop = false;
            }

            // Only the sign of zoom is used. Its magnitude never reaches the packet.
            int zoomSign = Math.Sign(zoom);
            if (zoomSign < 0)
            {
                SensorCommand command = new SensorCommand();
                command.Command = SMCmd.ZOOM_OUT;
                SendPacket(command);
                allStop = false;
            }
            else if (zoomSign > 0)
            {
                SensorCommand command = new SensorCommand();
                command.Command = SMCmd.ZOOM_IN;
                SendPacket(command);
                allStop = false;
            }
            else
            {
                // Zoom 0 sends ZOOM_STOP on every call, even while pan or tilt is moving.
                SensorCommand command = new SensorCommand();
                command.Command = SMCmd.ZOOM_STOP;
                SendPacket(command);
            }

            // With pan, tilt and zoom all zero, both ZOOM_STOP and ALL_STOP are sent, spaced 50 ms
            // apart by SendPacket.
            if (allStop) 
            {
                SensorCommand command = new SensorCommand();
                command.Command = SMCmd.ALL_STOP;
                SendPacket(command);
            }
            // The result is true for every input.
            return true;
        }

        private void Move(byte dir, byte speed)
        {
            SensorExtended command = new SensorExtended();
            command.Command = SMExt.RELATIVE_PTZ;
            // The plain command code rides as the first data byte of a RELATIVE_PTZ extended
            // packet, followed by the speed byte.
            command.AddData(new byte[] { dir, speed });
            this.SendPacket(command);
        }

        [PtzControl("PTZ_PresetGetCount")]
        private object GetPresetCount(string control, object args)
        {
            // The device exposes 96 presets, numbered from 0 to 95 by callers.
            return 96;
        }

        [PtzControl("PTZ_PresetDefinePreset")]
        private object DefinePreset(string control, object args)
        {
            // Convert.ToByte throws for numbers outside 0 to 255 and for text that is not numeric,
            // so no packet is sent in those cases.
            byte lpreset = Convert.ToByte(args);
            // Caller preset n goes out as n+1. Values that end up above 95, including 255 wrapping
            // to 0, are rejected.
            lpreset++;
            // For example, caller preset 94 goes out as 95, while caller preset 95 becomes 96 and
            // returns false.
            if (lpreset < 0 || lpreset > 95) { return false; }
            SensorExtended command = new SensorExtended();
            command.Command = SMExt.SET_PRESET;
            command.AddData(new byte[] { lpreset });
            this.SendPacket(command);
            return true;
        }

        [PtzControl("PTZ_PresetSeekPreset")]
        private object SeekPreset(string control, object args)
        {
            byte lpreset = Convert.ToByte(args);
            // Uses the same n+1 mapping and range check as DefinePreset, but sends GO_PRESET.
            lpreset++;
            if (lpreset < 0 || lpreset > 95) { return false; }
            SensorExtended command = new SensorExtended();
            command.Command = SMExt.GO_PRESET;
            command.AddData(new byte[] { lpreset });
            this.SendPacket(command);
            return true;
        }

        [PtzControl("PTZ_MimicGetCount")]
        private object GetPatternCount(string control, object args)
        {
            // Matches the three pattern slots that SetStartPattern and RunPattern accept, indexed
            // 0 to 2.
            return 3;
        }

        [PtzControl("PTZ_MimicStartRecording")]
        private object SetStartPattern(string control, object args)
        {
            int lpattern = Convert.ToInt32(args);
            // An index outside 0 to 2 returns false before any packet is built. The switch below
            // therefore always assigns a command.
            if (lpattern < 0 || lpattern > 2) { return false; }
            SensorCommand command = new SensorCommand();
            switch (lpattern)
            {
                case 0:
                    command.Command = SMCmd.DEFINE_PATTERN1;
                    break;
                case 1:
                    command.Command = SMCmd.DEFINE_PATTERN2;
                    break;
                case 2:
                    command.Command = SMCmd.DEFINE_PATTERN3;
                    break;
            }
            this.SendPacket(command);
            return true;
        }

        [PtzControl("PTZ_MimicStopRecording")]
        private object SetStopPattern(string control, object args)
        {
            SensorCommand command = new SensorCommand();
            // A single PATTERN_END closes the recording whichever slot was started.
            command.Command = SMCmd.PATTERN_END;
            this.SendPacket(command);
            return true;
        }

        [PtzControl("PTZ_MimicStartPlayback")]
        private object RunPattern(string control, object args)
        {
            int lpattern = Convert.ToInt32(args);
            // Same range check and slot mapping as SetStartPattern, but it selects the RUN_PATTERN
            // commands.
            if (lpattern < 0 || lpattern > 2) { return false; }
            SensorCommand command = new SensorCommand();
            switch (lpattern)
            {
                case 0:
                    command.Command = SMCmd.RUN_PATTERN1;
                    break;
                case 1:
                    command.Command = SMCmd.RUN_PATTERN2;
                    break;
                case 2:
                    command.Command = SMCmd.RUN_PATTERN3;
                    break;
            }
            this.SendPacket(command);
            return true;
        }

        [PtzControl("PTZ_IrisStop")]
        [PtzControl("PTZ_FocusStop")]
        [PtzControl("PTZ_MimicStopPlayback")]
        private object StopGeneral(string control, object args)
        {
            SensorCommand command = new SensorCommand();
            // Iris stop, focus stop and pattern playback stop all send the same ALL_STOP packet
            // that SetDirection sends when every axis is zero.
            command.Command = SMCmd.ALL_STOP;
            this.SendPacket(command);
            return true;
        }

        [PtzControl("PTZ_IrisOpen")]
        private object IrisOpen(string control, object args)
        {
            SensorCommand command = new SensorCommand();
            // Iris and focus commands carry no speed or duration. They are ended through
            // StopGeneral.
            command.Command = SMCmd.IRIS_OPEN;
            this.SendPacket(command);
            return true;
        }

        [PtzControl("PTZ_IrisClose")]
        private object IrisClose(string control, object args)
        {
            SensorCommand command = new SensorCommand();
            command.Command = SMCmd.IRIS_CLOSE;
            this.SendPacket(command);
            return true;
        }

        [PtzControl("PTZ_FocusFar")]
        private object FocusFar(string control, object args)
        {
            SensorCommand command = new SensorCommand();
            command.Command = SMCmd.FOCUS_FAR;
            this.SendPacket(command);
            return true;
        }

        [PtzControl("PTZ_FocusNear")]
        private object FocusNear(string control, object args)
        {
            SensorCommand command = new SensorCommand();
            command.Command = SMCmd.FOCUS_NEAR;
            this.SendPacket(command);
            return true;
        }

        [PtzControl("PTZ_MenuDisplayMenu")]
        private object MenuDisplay(string control, object args)
        {
            SensorExtended command = new SensorExtended();
            command.Command = SMExt.ENTER_MENU;
            this.SendPacket(command);
            return true;
        }

        [PtzControl("PTZ_MenuSelectItem")]
        private object MenuSelect(string control, object args)
        {
            SensorExtended command = new SensorExtended();
            // Selecting a menu item sends EXIT_MENU.
            command.Command = SMExt.EXIT_MENU;
            this.SendPacket(command);
            return true;
        }

        [PtzControl("PTZ_MenuMoveDown")]
        private object MenuDown(string control, object args)
        {
            SensorCommand command = new SensorCommand();
            // Menu navigation reuses the pan and tilt codes as plain commands without a speed
            // byte, unlike Move, which wraps them in RELATIVE_PTZ.
            command.Command = SMCmd.TILT_DOWN;
            this.SendPacket(command);
            return true;
        }

        [PtzControl("PTZ_MenuMoveUp")]
        private object MenuUp(string control, object args)
        {
            SensorCommand command = new SensorCommand();
            command.Command = SMCmd.TILT_UP;
            this.SendPacket(command);
            return true;
        }

        [PtzControl("PTZ_MenuMoveLeft")]
        private object MenuLeft(string control, object args)
        {
            SensorCommand command = new SensorCommand();
            command.Command = SMCmd.PAN_LEFT;
            this.SendPacket(command);
            return true;
        }

        [PtzControl("PTZ_MenuMoveRight")]
        private object MenuRight(string control, object args)
        {
            SensorCommand command = new SensorCommand();
            command.Command = SMCmd.PAN_RIGHT;
            this.SendPacket(command);
            return true;
        }

        private void SendPacket(SensorPacket pkt)
        {
            lock (this.SyncRoot)
            {
                // The address is read when the packet is sent, not when it is built.
                pkt.DestAddress = this.m_destAddr;
                byte[] pktData = pkt.Serialise();
                SendData(pktData);
                // Successive packets are spaced at least 50 ms apart while the lock is held.
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Incoming bytes are ignored, so no acknowledgement or status is parsed.
        /// </summary>
        protected override void OnDataReceived(object sender, byte[] buffer)
        {
        }
	}
}

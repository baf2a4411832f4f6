using System;
using System.IO.Ports;
using System.Threading;
using Galvoza.NetMedEx.Utility;
using Galvoza.Shared;
using Galvoza.Core.Logging;

namespace Galvoza.Core.Ptz
{
    /// <summary>
    /// Speaks the BBV serial protocol: each control builds a motion or extended packet and sends it
    /// to the one camera address set by SetAddress.
    /// </summary>
    internal class BBVProtocol : PTZProtocol
    {
        // The value to add to an existing direction in order to get pan/tilt.
        // Should be considered a *magic number* as I have no idea why the custom
        // IR based remote control works like this...
        const double MenuDirectionOffset = 15.0;

        // The PTZ device address
        byte m_destAddr;

        internal BBVProtocol()
        {
        }

        public override bool SetAddress(int address)
        {
            // Addresses outside 0..31 are refused and leave the previous address in place, so a
            // failed call keeps talking to the old camera.
            if (address < 0 || address > 31)
                return false;

            this.m_destAddr = (byte)address;

            return true;
        }

        public override bool SetDirection(double pan, double tilt, double zoom)
        {
            // Apply the -10 - +10 degree deadzone first
            if (pan > -10.0 && pan < 10.0)
                pan = 0.0;

            // Both axes share the same deadzone, so a value of, say, 9.9 degrees sends no movement
            // on that axis at all.
            if (tilt > -10.0 && tilt < 10.0)
                tilt = 0.0;

            // Convert into BBV units
            byte bSpanSpeed = DegreesToBBVPan(pan);
            byte bTiltSpeed = DegreesToBBVTilt(tilt);

            BBVMotionControl pkt = new BBVMotionControl();

            // The sign picks the direction bit and the magnitude sets the speed, so a negative pan
            // gives PanLeft with a positive speed byte.
            int nSign = Math.Sign(pan);

            if (nSign < 0)
                pkt.PanLeft = true;
            else if (nSign > 0)
                pkt.PanRight = true;

            int tSign = Math.Sign(tilt);

            if (tSign < 0)
                pkt.TiltDown = true;
            else if (tSign > 0)
                pkt.TiltUp = true;

            // Zoom has no speed field here, only its sign counts, so 0.1 and 100 zoom in the same
            // way.
            int zSign = Math.Sign(zoom);

            if (zSign < 0)
                pkt.ZoomWide = true;
            else if (zSign > 0)
                pkt.ZoomTele = true;

            pkt.PanSpeed = bSpanSpeed;
            pkt.TiltSpeed = bTiltSpeed;

            SendPacket(pkt);

            return true;
        }

        [PtzControlAttribute("PTZ_PresetGetCount")]
        private object GetPresetCount(string control, object args)
        {
            return 32;
        }

        [PtzControlAttribute("PTZ_PresetDefinePreset")]
        private object DefinePreset(string control, object args)
        {
            int nPreset = Convert.ToInt32(args);

            // Callers count presets from zero while the camera counts from one, so index 0 is sent
            // as preset 1 and 31 as preset 32.
            nPreset++;

            if (nPreset < 1 || nPreset > 32)
                return false;

            BBVExtended pkt = new BBVExtended();

            pkt.Command = BBVCmd.PRESET_SET;
            pkt.DataNum = (byte)nPreset;

            SendPacket(pkt);

            return true;
        }

        [PtzControlAttribute("PTZ_PresetSeekPreset")]
        private object SeekPreset(string control, object args)
        {
            int nPreset = Convert.ToInt32(args);

            // Same zero-based to one-based shift as DefinePreset, giving the same accepted range
            // of 0..31.
            nPreset++;

            if (nPreset < 1 || nPreset > 32)
                return false;

            BBVExtended pkt = new BBVExtended();

            pkt.Command = BBVCmd.PRESET_GO;
            pkt.DataNum = (byte)nPreset;

            SendPacket(pkt);

            return true;
        }

        [PtzControlAttribute("PTZ_LightOn")]
        private object LightRelayOn(string control, object args)
        {
            BBVExtended pkt = new BBVExtended();

            pkt.Command = BBVCmd.AUX_ON;
            // Relay 1 is used as the light, the same relay number AuxSetOn reaches with index 0.
            pkt.DataNum = 1;

            SendPacket(pkt);

            return true;
        }

        [PtzControlAttribute("PTZ_LightOff")]
        private object LightRelayOff(string control, object args)
        {
            BBVExtended pkt = new BBVExtended();

            pkt.Command = BBVCmd.AUX_OFF;
            pkt.DataNum = 1;

            SendPacket(pkt);

            return true;
        }

        [PtzControlAttribute("PTZ_WiperOn")]
        private object WiperRelayOn(string control, object args)
        {
            BBVExtended pkt = new BBVExtended();

            pkt.Command = BBVCmd.AUX_ON;
            // Relay 2 is used as the wiper, the same relay number AuxSetOn reaches with index 1.
            pkt.DataNum = 2;

            SendPacket(pkt);

            return true;
        }

        [PtzControlAttribute("PTZ_WiperOff")]
        private object WiperRelayOff(string control, object args)
        {
            BBVExtended pkt = new BBVExtended();

            pkt.Command = BBVCmd.AUX_OFF;
            pkt.DataNum = 2;

            SendPacket(pkt);

            return true;
        }

        [PtzControlAttribute("PTZ_AutoPanOn")]
        private object AutoPanOn(string control, object args)
        {
            BBVExtended pkt = new BBVExtended();

            pkt.Command = BBVCmd.PRESET_GO;
            // Auto pan is started by going to preset 99, which lies outside the 1..32 range users
            // can seek.
            pkt.DataNum = 99;

            SendPacket(pkt);

            return true;
        }

        [PtzControlAttribute("PTZ_AutoPanOff")]
        private object AutoPanOff(string control, object args)
        {
            BBVExtended pkt = new BBVExtended();

            pkt.Command = BBVCmd.PRESET_GO;
            // Going to preset 1 ends the auto pan, which also moves the camera to that preset.
            pkt.DataNum = 1;

            SendPacket(pkt);

            return true;
        }

        /// <summary>
        /// Displays the menu
        /// </summary>
        /// <param name="control"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        [PtzControlAttribute("PTZ_MenuDisplayMenu")]
        private object MenuEnter(string control, object args)
        {
            BBVExtended pkt = new BBVExtended();

            pkt.Command = BBVCmd.PRESET_SET;
            // The menu is opened by a preset-set command carrying a special data value, not by a
            // dedicated menu command.
            pkt.Data = BBVPreset.ENTER_MENU;

            SendPacket(pkt);

            return true;
        }

        /// <summary>
        /// Moves the menu around as if you had pressed the directional pad
        /// Since the sony menu is, um, "ubiquitous" this is the only way I can move the
        /// actual selection around the menu.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        [PtzControlAttribute("PTZ_MenuMoveLeft")]
        [PtzControlAttribute("PTZ_MenuMoveDown")]
        [PtzControlAttribute("PTZ_MenuMoveUp")]
        [PtzControlAttribute("PTZ_MenuMoveRight")]
        private object MenuMoveDirection(string command, object args)
        {
            double pan = 0.0;
            double tilt = 0.0;
            double zoom = 0.0; // always zero

            switch (command)
            {
                case "PTZ_MenuMoveUp":
                    // The offset of 15 sits just past the 10 degree deadzone in SetDirection, so
                    // it moves slowly; anything under 10 would send nothing.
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
                    // Only the four registered menu controls reach this method, so any other name
                    // simply does nothing.
                    return null;
            }

            // Send the direction now, sleep for 1/3 seconds and cancel it
            // else you'll just scroll around the menu rather than moving
            // one item. How very useful.
            SetDirection(pan, tilt, zoom);

            // This blocks the calling thread for 300 ms on top of the 50 ms wait each packet adds
            // in SendPacket.
            Thread.Sleep(300);

            SetDirection(0, 0, 0);

            return null;
        }

        /// <summary>
        /// Closes the iris (darkens video)
        /// </summary>
        /// <param name="command"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        [PtzControlAttribute("PTZ_IrisClose")]
        private object IrisClose(string command, object args)
        {
            BBVMotionControl pkt = new BBVMotionControl();

            pkt.IrisClose = true;

            SendPacket(pkt);

            return true;
        }

        /// <summary>
        /// Opens the iris (lightens video)
        /// </summary>
        /// <param name="command"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        [PtzControlAttribute("PTZ_IrisOpen")]
        private object IrisOpen(string command, object args)
        {
            BBVMotionControl pkt = new BBVMotionControl();

            pkt.IrisOpen = true;

            SendPacket(pkt);

            return true;
        }

        /// <summary>
        /// Moves the focus to infinity (default)
        /// </summary>
        /// <param name="command"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        [PtzControlAttribute("PTZ_FocusFar")]
        private object FocusFar(string command, object args)
        {
            BBVMotionControl pkt = new BBVMotionControl();

            pkt.FocusFar = true;

            SendPacket(pkt);

            return true;
        }

        /// <summary>
        /// Moves the focus to optimal camera distance (closer)
        /// </summary>
        /// <param name="command"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        [PtzControlAttribute("PTZ_FocusNear")]
        private object FocusNear(string command, object args)
        {
            BBVMotionControl pkt = new BBVMotionControl();

            pkt.FocusNear = true;

            SendPacket(pkt);

            return true;
        }

        [PtzControlAttribute("PTZ_AuxGetCount")]
        private object AuxGetCount(string control, object args)
        {
            return 8;
        }

        [PtzControlAttribute("PTZ_AuxSetOn")]
        private object AuxSetOn(string control, object args)
        {
            int nRelay = Convert.ToInt32(args);

            nRelay++;

            // Zero-based relay index, so the accepted inputs are 0..7, giving the 8 reported by
            // AuxGetCount.
            if (nRelay < 1 || nRelay > 8)
                return false;

            BBVExtended pkt = new BBVExtended();

            pkt.Command = BBVCmd.AUX_ON;
            pkt.DataNum = (byte)nRelay;

            SendPacket(pkt);

            return true;
        }

        [PtzControlAttribute("PTZ_AuxSetOff")]
        private object AuxSetOff(string control, object args)
        {
            int nRelay = Convert.ToInt32(args);

            nRelay++;

            if (nRelay < 1 || nRelay > 8)
                return false;

            BBVExtended pkt = new BBVExtended();

            pkt.Command = BBVCmd.AUX_OFF;
            pkt.DataNum = (byte)nRelay;

            SendPacket(pkt);

            return true;
        }

        [PtzControlAttribute("PTZ_MimicGetCount")]
        private object GetTourCount(string control, object args)
        {
            return 2;
        }

        [PtzControlAttribute("PTZ_MimicStartPlayback")]
        private object StartTour(string control, object args)
        {
            int nTour = Convert.ToInt32(args);

            nTour++;

            if (nTour < 1 || nTour > 2)
                return false;

            BBVExtended pkt = new BBVExtended();

            pkt.Command = BBVCmd.PRESET_GO;
            // Tours are started by going to the reserved presets 97 and 98 rather than through a
            // separate tour command.
            pkt.DataNum = nTour == 1 ? (byte)97 : (byte)98; //97=Playback1, 98=PlayBack2

            SendPacket(pkt);

            return true;
        }

        private void SendPacket(BBVPacket pkt)
        {
            // The lock keeps the address write, serialisation and send together, and the sleep
            // inside it spaces out packets from every thread by at least 50 ms.
            lock(this.SyncRoot)
            {
                // Set the camera address
                pkt.DestAddress = m_destAddr;

                // Serialise the packet
                byte[] data = pkt.Serialise();

                // And send it away but rate limit back to camera
                SendData(data);

                Thread.Sleep(50);
            }
        }

        protected override void OnDataReceived(object sender, byte[] buffer)
        {
            // We don't care right now...
        }

        /// <summary>
        /// Converts degrees into BBV pan speed units
        /// </summary>
        /// <param name="deg"></param>
        /// <returns></returns>
        byte DegreesToBBVPan(double deg)
        {
            double dPanSpeed = 0.0;

            deg = Math.Abs(deg);

            if (deg > 100.0)
                deg = 100.0;

            // Hardcoded for now...
            // BBV 0 = 0, maximum is 0x40 = 100 degrees

            dPanSpeed = (0.64 * deg);

            // The cast truncates, so 100 degrees becomes 64 (0x40) and 15 degrees becomes 9.
            return (byte)(dPanSpeed);
        }

        /// <summary>
        /// Converts degrees into BBV tilt speed units
        /// </summary>
        byte DegreesToBBVTilt(double deg)
        {
            double dTiltSpeed = 0.0;

            // Hardcoded for now...
            // BBV 0 = 0, BBV_MAXSPEED = 100.0 degrees

            deg = Math.Abs(deg);

            if (deg > 100.0)
                deg = 100.0;

            // Tilt uses 0.63 rather than 0.64, so 100 degrees becomes 63 and 15 degrees becomes 9.
            dTiltSpeed = (0.63 * deg);

            return (byte)(dTiltSpeed);
        }
    }
}

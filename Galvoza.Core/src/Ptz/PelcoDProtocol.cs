/*
 * Translates generic PTZ requests into Pelco D packets. SetDirection builds a PelcoDMotionControl
 * from signed pan, tilt and zoom values. Methods tagged with PtzControl names build either
 * motion-control packets with fixed flags and speeds, or PelcoDExtended packets with a command and
 * a data byte. Every packet goes through SendPacket, which stamps the address stored by
 * SetAddress, serialises and sends the packet, then waits 50 ms while holding SyncRoot. Zero-based
 * preset, pattern and aux indexes from callers are shifted to one-based before their range checks.
 */
using System;
using Galvoza.Shared;
namespace Galvoza.Core.Ptz
{
    internal class PelcoDProtocol : PTZProtocol
    {
        /// <summary>
        /// The destination address stays 0 until SetAddress succeeds, and afterwards lies in 0..31.
        /// </summary>
        private byte m_destAddr;
        private Galvoza.Core.Utilities.BlockingQueue m_messQueue =
            new Galvoza.Core.Utilities.BlockingQueue();

        internal PelcoDProtocol()
        {
        }

        //no feedback from camera in pelco d
        public override bool SetAddress(int address)
        {
            // An out-of-range address returns false and leaves the previous address in place.
            if (address < 0 || address > 31)
                return false;
            m_destAddr = (byte)address;
            return true;
        }

        public override bool SetDirection(double pan, double tilt, double zoom)
        {
            // Values strictly between -10 and 10 count as zero, so small inputs produce no pan or
            // tilt flag and zero speed. Zoom has no such dead zone.
            if (pan > -10.0 && pan < 10.0)
                pan = 0.0;
            if (tilt > -10.0 && tilt < 10.0)
                tilt = 0.0;
            // Example: pan 50 gives speed (byte)(0.64 × 50) = 32. Pan -150 is clamped to 100 and
            // gives 64 with PanLeft. Tilt 50 gives (byte)31.5 = 31.
            byte panSpeed = DegreesToPelcoPan(pan);
            byte tiltSpeed = DegreesToPelcoTilt(tilt);
            PelcoDMotionControl control = new PelcoDMotionControl();
            control.DestAddress = m_destAddr;
            //set the directional flags
            int signPan = Math.Sign(pan);
            // Direction flags come only from the sign of each value, while the magnitude goes into
            // the speed bytes set below.
            if (signPan < 0)
                control.PanLeft = true;
            else if (signPan > 0)
                control.PanRight = true;
            int signTilt = Math.Sign(tilt);
            if (signTilt < 0)
                control.TiltDown = true;
            else if (signTilt > 0)
                control.TiltUp = true;
            // Negative zoom sets ZoomWide, positive zoom sets ZoomTele, and zero sets neither.
            // Zoom carries no speed in this packet.
            int signZoom = Math.Sign(zoom);
            if (signZoom < 0)
                control.ZoomWide = true;
            else if (signZoom > 0)
                control.ZoomTele = true;
            control.PanSpeed = panSpeed;
            control.TiltSpeed = tiltSpeed;
            SendPacket(control);
            return true;
        }

        [PtzControl("PTZ_PresetGetCount")]
        private object GetPresetCount(string control, object args)
        {
            // Matches the 1..255 range that the preset methods accept after shifting.
            return 255;
        }

        [PtzControl("PTZ_PresetDefinePreset")]
        private object DefinePreset(string control, object args)
        {
            // Null converts to 0 and so defines preset 1, and the accepted inputs are 0..254.
            // Example: 9 becomes 10 and goes into CommandAuxData, while 255 becomes 256 and
            // returns false without sending.
            int preset = Convert.ToInt32(args);
            //argument is zero-based, target is trackingserver guivals
            preset++;
            if (preset < 1 || preset > 255)
                return false;
            PelcoDExtended cmd = new PelcoDExtended();
            cmd.Command = PDCmd.SET_PRESET;
            cmd.CommandAuxData = (byte)preset;
            SendPacket(cmd);
            return true;
        }

        [PtzControl("PTZ_PresetSeekPreset")]
        private object SeekPreset(string control, object args)
        {
            // Same shift and range as DefinePreset, but the number goes into CommandData.
            int preset = Convert.ToInt32(args);
            //argument is zero-based, target is trackingserver guivals
            preset++;
            if (preset < 1 || preset > 255)
                return false;
            PelcoDExtended cmd = new PelcoDExtended();
            cmd.Command = PDCmd.GO_PRESET;
            cmd.CommandData = (byte)preset;
            SendPacket(cmd);
            return true;
        }

        [PtzControl("PTZ_MimicGetCount")]
        private object GetPatternCount(string control, object args)
        {
            return 4;
        }

        [PtzControl("PTZ_MimicStartRecording")]
        private object SetStartPattern(string control, object args)
        {
            // Inputs 0..3 become patterns 1..4, and any other input returns false without sending.
            int start = Convert.ToInt32(args);
            //argument is zero-based, target is trackingserver guivals
            start++;
            if (start < 1 || start > 4)
                return false;
            PelcoDExtended cmd = new PelcoDExtended();
            cmd.Command = PDCmd.PATTERN_START;
            cmd.CommandData = (byte)start;
            SendPacket(cmd);
            return true;
        }

        [PtzControl("PTZ_MimicStopRecording")]
        private object SetStopPattern(string control, object args)
        {
            // Same 0..3 to 1..4 mapping as recording start, sent with PATTERN_STOP.
            int stop = Convert.ToInt32(args);
            //argument is zero-based, target is trackingserver guivals
            stop++;
            if (stop < 1 || stop > 4)
                return false;

            PelcoDExtended cmd = new PelcoDExtended();
            cmd.Command = PDCmd.PATTERN_STOP;
            cmd.CommandData = (byte)stop;
            SendPacket(cmd);
            return true;
        }

        [PtzControl("PTZ_MimicStartPlayback")]
        private object RunPattern(string control, object args)
        {
            // Same mapping again, sent with RUN_PATTERN.
            int pattern = Convert.ToInt32(args);

            //argument is zero-based, target is trackingserver guivals
            pattern++;
            if (pattern < 1 || pattern > 4)
                return false;
            PelcoDExtended cmd = new PelcoDExtended();
            cmd.Command = PDCmd.RUN_PATTERN;
            cmd.CommandData = (byte)pattern;
            SendPacket(cmd);
            return true;
        }

        [PtzControl("PTZ_MimicStopPlayback")]
        [PtzControl("PTZ_IrisStop")]
        [PtzControl("PTZ_AutoPanOff")]
        [PtzControl("PTZ_FocusStop")]
        private object StopGeneral(string control, object args)
        {
            // Clears every direction, focus and iris flag and both speeds, so one packet halts
            // everything at once. Four control names share this method, including auto-pan off and
            // pattern playback stop.
            PelcoDMotionControl cmd = new PelcoDMotionControl();
            cmd.FocusFar = false;
            cmd.FocusNear = false;
            cmd.IrisClose = false;
            cmd.IrisOpen = false;
            cmd.PanLeft = false;
            cmd.PanRight = false;
            cmd.TiltDown = false;
            cmd.TiltUp = false;
            cmd.ZoomTele = false;
            cmd.ZoomWide = false;
            cmd.PanSpeed = 0;
            cmd.TiltSpeed = 0;
            SendPacket(cmd);
            return true;
        }

        [PtzControl("PTZ_IrisOpen")]
        private object IrisOpen(string control, object args)
        {
            // Both speeds are zeroed, so the iris flag is the only motion request in the packet.
            PelcoDMotionControl cmd = new PelcoDMotionControl();
            cmd.IrisOpen = true;
            cmd.IrisClose = false;
            cmd.PanSpeed = 0;
            cmd.TiltSpeed = 0;
            SendPacket(cmd);
            return true;
        }

        [PtzControl("PTZ_IrisClose")]
        private object IrisClose(string control, object args)
        {
            PelcoDMotionControl cmd = new PelcoDMotionControl();
            cmd.IrisClose = true;
            cmd.IrisOpen = false;
            cmd.PanSpeed = 0;
            cmd.TiltSpeed = 0;
            SendPacket(cmd);
            return true;
        }

        [PtzControl("PTZ_Flip")]
        private object Flip(string control, object args)
        {
            PelcoDExtended cmd = new PelcoDExtended();
            cmd.Command = PDCmd.GO_PRESET;
            // Flip uses go-preset with the fixed data value 33 instead of a caller index, so it
            // skips the shift and range check that SeekPreset applies.
            cmd.CommandData = 33;
            SendPacket(cmd);
            return true;
        }

        [PtzControl("PTZ_FocusFar")]
        private object FocusFar(string control, object args)
        {
            PelcoDMotionControl cmd = new PelcoDMotionControl();
            cmd.FocusFar = true;
            cmd.FocusNear = false;
            cmd.PanSpeed = 0;
            cmd.TiltSpeed = 0;
            SendPacket(cmd);
            return true;
        }

        [PtzControl("PTZ_FocusNear")]
        private object FocusNear(string control, object args)
        {
            PelcoDMotionControl cmd = new PelcoDMotionControl();
            cmd.FocusNear = true;
            cmd.FocusFar = false;
            cmd.PanSpeed = 0;
            cmd.TiltSpeed = 0;
            SendPacket(cmd);
            return true;
        }

        [PtzControl("PTZ_AutoFocusOn")]
        private object AutoFocusOn(string control, object args)
        {
            PelcoDExtended cmd = new PelcoDExtended();
            cmd.Command = PDCmd.AUTO_FOCUS;
            // Auto-focus on and off differ only in the data byte: 0x1 here and 0x2 in
            // AutoFocusOff.
            cmd.CommandData = 0x1;
            SendPacket(cmd);
            return true;
        }

        [PtzControl("PTZ_AutoFocusOff")]
        private object AutoFocusOff(string control, object args)
        {
            PelcoDExtended cmd = new PelcoDExtended();
            cmd.Command = PDCmd.AUTO_FOCUS;
            cmd.CommandData = 0x2;
            SendPacket(cmd);
            return true;
        }

        [PtzControl("PTZ_AutoIrisOn")]
        private object AutoIrisOn(string control, object args)
        {
            PelcoDExtended cmd = new PelcoDExtended();
            cmd.Command = PDCmd.AUTO_IRIS;
            // Same on/off data-byte pattern as auto focus, using the AUTO_IRIS command.
            cmd.CommandData = 0x1;
            SendPacket(cmd);
            return true;
        }

        [PtzControl("PTZ_AutoIrisOff")]
        private object AutoIrisOff(string control, object args)
        {
            PelcoDExtended cmd = new PelcoDExtended();
            cmd.Command = PDCmd.AUTO_IRIS;
            cmd.CommandData = 0x2;
            SendPacket(cmd);
            return true;
        }


        [PtzControl("PTZ_MenuDisplayMenu")]
        private object MenuDisplay(string control, object args)
        {
            PelcoDExtended cmd = new PelcoDExtended();
            cmd.Command = PDCmd.GO_PRESET;
            // Menu display reuses go-preset with the fixed data value 0x5F.
            cmd.CommandData = 0x5F;
            SendPacket(cmd);
            return true;
        }

        [PtzControl("PTZ_MenuSelectItem")]
        private object MenuSelect(string control, object args)
        {
            PelcoDMotionControl cmd = new PelcoDMotionControl();
            // Menu select is sent as an iris-open motion packet with both speeds at zero.
            cmd.IrisOpen = true;
            cmd.PanSpeed = 0;
            cmd.TiltSpeed = 0;
            SendPacket(cmd);
            return true;
        }

        [PtzControl("PTZ_MenuMoveDown")]
        private object MenuDown(string control, object args)
        {
            PelcoDMotionControl cmd = new PelcoDMotionControl();
            cmd.TiltDown = true;
            cmd.PanSpeed = 0;
            // Menu moves use a fixed speed of 0x10 on the axis they move and zero on the other
            // axis.
            cmd.TiltSpeed = 0x10;
            SendPacket(cmd);
            return true;
        }

        [PtzControl("PTZ_MenuMoveUp")]
        private object MenuUp(string control, object args)
        {
            PelcoDMotionControl cmd = new PelcoDMotionControl();
            cmd.TiltUp = true;
            cmd.PanSpeed = 0;
            cmd.TiltSpeed = 0x10;
            SendPacket(cmd);
            return true;
        }

        [PtzControl("PTZ_MenuMoveLeft")]
        private object MenuLeft(string control, object args)
        {
            PelcoDMotionControl cmd = new PelcoDMotionControl();
            cmd.PanLeft = true;
            cmd.PanSpeed = 0x10;
            cmd.TiltSpeed = 0;
            SendPacket(cmd);
            return true;
        }

        [PtzControl("PTZ_AutoPanOn")]
        [PtzControl("PTZ_MenuMoveRight")]
        private object MenuRight(string control, object args)
        {
            // Auto-pan on shares this packet with menu right: a pan right at speed 0x10, with no
            // separate auto-pan command.
            PelcoDMotionControl cmd = new PelcoDMotionControl();
            cmd.PanRight = true;
            cmd.PanSpeed = 0x10;
            cmd.TiltSpeed = 0;
            SendPacket(cmd);
            return true;
        }

        [PtzControl("PTZ_AuxGetCount")]
        private object AuxGetCount(string control, object args)
        {
            return 8;
        }

        [PtzControl("PTZ_AuxSetOff")]
        private object AuxSetOff(string control, object args)
        {
            // Inputs 0..7 become outputs 1..8. Null converts to 0 and so clears output 1.
            int aux = System.Convert.ToInt32(args);
            //argument is zero-based, target is trackingserver guivals
            aux++;
            if (aux < 1 || aux > 8)
                return false;
            PelcoDExtended cmd = new PelcoDExtended();
            cmd.Command = PDCmd.CLEAR_AUX;
            cmd.CommandData = (byte)aux;
            SendPacket(cmd);
            return true;
        }

        [PtzControl("PTZ_AuxSetOn")]
        private object AuxSetOn(string control, object args)
        {
            // Same mapping as AuxSetOff, sent with SET_AUX.
            int aux = System.Convert.ToInt32(args);
            //argument is zero-based, target is trackingserver guivals
            aux++;
            if (aux < 1 || aux > 8)
                return false;
            PelcoDExtended cmd = new PelcoDExtended();
            cmd.Command = PDCmd.SET_AUX;
            cmd.CommandData = (byte)aux;
            SendPacket(cmd);
            return true;
        }

        private void SendPacket(PelcoDPacket pkt)
        {
            lock (SyncRoot)
            {
                // The address is stamped here so every packet goes to the current address,
                // including extended packets whose builders never set it.
                pkt.DestAddress = m_destAddr;
                byte[] buff = pkt.Serialise();
                SendData(buff);
                // The 50 ms sleep runs inside the lock, so packets from any thread leave at least
                // 50 ms apart and each caller blocks for that long.
                System.Threading.Thread.Sleep(50);
            }
        }

        protected override void OnDataReceived(object sender, byte[] buffer)
        {
        }

        /// <summary>
        /// Clamps the magnitude to 100, then truncates 0.64 × the value, so pan speed spans 0..64.
        /// The caller handles the sign through the direction flags.
        /// </summary>
        private byte DegreesToPelcoPan(double deg)
        {
            double dst = 0.0;
            deg = Math.Abs(deg);
            if (deg > 100.0)
                deg = 100.0;
            dst = 0.64 * deg;
            return (byte)dst;
        }

        /// <summary>
        /// Same as the pan conversion but with factor 0.63, giving 0..63. For example, 100 gives 63
        /// and 9 gives (byte)5.67 = 5.
        /// </summary>
        private byte DegreesToPelcoTilt(double deg)
        {
            double dst = 0.0;
            deg = Math.Abs(deg);
            if (deg > 100.0)
                deg = 100.0;
            dst = 0.63 * deg;
            return (byte)dst;
        }

    }
}

/*
 * Drives a Pelco P camera over a byte channel by packing motion, set-preset and go-preset commands
 * into Pelco P packets, serialising them and writing them to the outbound provider. SetDirection
 * applies a dead zone, then splits each axis into a direction flag taken from its sign and a speed
 * taken from its magnitude. Each write holds SyncRoot and then pauses 50 ms, which spaces out
 * consecutive packets from all callers. Inbound data is subscribed to but ignored.
 */
using System;
using System.Threading;
using Galvoza.Core.Data;

namespace Galvoza.SDKs.NMClientSDK
{
    /// <summary>
    /// Summary description for PelcoPProtocol.
    /// </summary>
    internal class PelcoPProtocol : PTZProtocol
    {
        /// <summary>
        /// Destination address, held within 0 to 31 by the constructor and by SetAddress.
        /// </summary>
        byte m_destAddr = 0;
        private Galvoza.Core.Utilities.BlockingQueue m_messQueue = new Galvoza.Core.Utilities.BlockingQueue();

        internal PelcoPProtocol(IDataProvider dataout, IDataClient datain, NamedValue[] options)
            : base(dataout, datain, options)
        {
            // Only ptzDestAddress is read; a value above 31 throws ArgumentOutOfRangeException
            // during construction.
            if (m_options != null)
            {
                foreach (NamedValue nv in m_options)
                {
                    if (nv.Name == "ptzDestAddress")
                    {
                        byte DestAddress = (byte)nv.Value;
                        if ( DestAddress < 0 || DestAddress > 31)
                            throw new ArgumentOutOfRangeException("PTZ DEST ADDRESS", DestAddress, "Pelco P Address must be between 0 and 31");
                        m_destAddr = DestAddress;
                    }
                }
            }
            datain.DataReceived += new DataEventHandler(OnDataReceived);
        }

        #region PTZProtocol

        public override bool SetAddress(int address)
        {
            // An out-of-range address returns false and leaves the current address unchanged.
            if (address < 0 || address > 31)
                return false;
            m_destAddr = (byte)address;
            return true;
        }

        public override bool SetDirection(double pan, double tilt, double zoom)
        {
            // Dead zone: a pan or tilt magnitude under 10 is zeroed, so that axis sets no
            // direction flag and gets speed 0. For example, pan 9.5 stops panning, while pan 10
            // moves at speed 6.
            if (pan > -10 && pan < 10) pan = 0;
            if (tilt > -10 && tilt < 10) tilt = 0;

            byte panSpeed = DegreesToPelcoPan(pan);   // Pan degrees -100 to +100
            byte tiltSpeed = DegreesToPelcoTilt(tilt);   // Tilt degrees -100 to +100

            PelcoPMotionControl motionCtrl = new PelcoPMotionControl();
            motionCtrl.DestAddress = m_destAddr;

            // Direction comes from the sign alone; zero sets neither flag for that axis.
            int sign = Math.Sign(pan);
            if (sign < 0)
                motionCtrl.PanLeft = true;
            else if (sign > 0)
                motionCtrl.PanRight = true;

            sign = Math.Sign(tilt);
            if (sign < 0)
                motionCtrl.TiltDown = true;
            else if (sign > 0)
                motionCtrl.TiltUp = true;

            // Zoom has no speed field here; its sign alone chooses wide, tele or neither.
            sign = Math.Sign(zoom);
            if (sign < 0)
                motionCtrl.ZoomWide = true;
            else if (sign > 0)
                motionCtrl.ZoomTele = true;

            motionCtrl.PanSpeed = panSpeed;
            motionCtrl.TiltSpeed = tiltSpeed;
            SendPacket(motionCtrl);
            return true;
        }

        [Galvoza.Shared.PtzControl(Galvoza.Shared.PtzCommands.PresetGetCount)]
        private object GetPresetCount(string control, object args)
        {
            // Fixed count matching DefinePreset's accepted caller indexes 0 to 31.
            return 32;
        }

        [Galvoza.Shared.PtzControl(Galvoza.Shared.PtzCommands.PresetDefinePreset)]
        private object DefinePreset(string control, object args)
        {
            int preset = Convert.ToInt32(args);
            // Caller indexes are zero-based and the packet carries them one-based, so index 0
            // stores preset 1.
            ++preset;
            if (preset < 1 || preset > 32)
                return false;
            PelcoPExtended pp = new PelcoPExtended();
            pp.Command = PPCmd.SET_PRESET;
            pp.CommandData = (byte)preset;
            SendPacket(pp);
            return true;
        }

        [Galvoza.Shared.PtzControl(Galvoza.Shared.PtzCommands.PresetSeekPreset)]
        private object SeekPreset(string control, object args)
        {
            int preset = Convert.ToInt32(args);
            ++preset;
            // Seeking accepts caller indexes 0 to 254, a wider range than DefinePreset's 0 to 31.
            if (preset < 1 || preset > 255)
                return false;
            PelcoPExtended pp = new PelcoPExtended();
            pp.Command = PPCmd.GO_PRESET;
            pp.CommandData = (byte)preset;
            SendPacket(pp);
            return true;
        }
        #endregion

        private void SendPacket(PelcoPPacket pkt)
        {
            lock (SyncRoot)
            {
                byte[] bytes = pkt.Serialise();
                m_dataout.SendData(bytes, 0, bytes.Length);
                // The pause happens while SyncRoot is still held, so the next SendPacket from any
                // thread starts at least 50 ms after this one.
                Thread.Sleep(50);
            }
        }

        private void OnDataReceived(object sender, DataEventArgs e)
        {
            // Pelco P doesn't send data back on the same interface AFAIK
            return;
        }

        #region PELCOP_to_DEGREE_Conversions

        /// <summary>
        /// Pan speed is 0.64 per degree of magnitude, capped at 100 degrees and truncated toward
        /// zero: 50 gives 32, and anything from 100 up gives 64.
        /// </summary>
        private byte DegreesToPelcoPan(double deg)
        {
            double pp = 0;
            deg = Math.Abs(deg);
            if (deg > 100)
                deg = 100;
            pp = 0.64 * deg;
            return (byte)pp;
        }

        /// <summary>
        /// Same as the pan mapping but with a factor of 0.63: 50 gives 31.5, sent as 31, and the
        /// cap gives 63.
        /// </summary>
        private byte DegreesToPelcoTilt(double deg)
        {
            double pp = 0;
            deg = Math.Abs(deg);
            if (deg > 100)
                deg = 100;
            pp = 0.63 * deg;
            return (byte)pp;
        }
        #endregion PELCOP_to_DEGREE_Conversions
    }
}

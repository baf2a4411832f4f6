/*
 * Drives a PTZ dome over a byte data channel. Each operation fills a CDome packet with the
 * destination address and its motion, preset, mimic or position fields, serialises it and writes
 * it to the outbound provider. Private handlers carry PtzControl attributes naming the commands
 * they serve, while SetDirection and SetAddress override the base protocol. Inbound data is
 * decoded and queued, and only position queries wait for a reply: they drain stale packets, send,
 * then dequeue with a timeout. Writes and request/reply exchanges share the SyncRoot lock, so they
 * never interleave.
 */
using System;
using System.Collections;
using Galvoza.Core.Data;
using Galvoza.Core.Utilities;
using Galvoza.Shared;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.SDKs.NMClientSDK
{
    #region PLAFORM INVOKES
    #endregion 
    /// <summary>
    /// Summary description for CDomeProtocol.
    /// </summary>
    internal class CDomeProtocol : PTZProtocol
    {
        /// <summary>
        /// Degrees applied on one axis for each menu navigation step; 5 maps to a CDome speed of (5
        /// - 1) * 5 + 10 = 30 through DegreesToCDome.
        /// </summary>
        private const double MenuDirectionOffset = 5;

        /// <summary>
        /// Destination node address written into every outgoing packet; the ptzDestAddress option
        /// or SetAddress replace it.
        /// </summary>
        private ushort m_destAddr = 1;
        /// <summary>
        /// Source address sent in position requests; a reply is accepted only when it is addressed
        /// back to this value.
        /// </summary>
        private ushort m_srcAddr = 0x0555;

        private Hashtable m_messTypes = new Hashtable();
        /// <summary>
        /// Holds decoded inbound packets from OnDataReceived until RequestPacket dequeues them.
        /// </summary>
        private BlockingQueue m_messQueue = new BlockingQueue();


        internal CDomeProtocol(IDataProvider dataout, IDataClient datain, NamedValue[] options)
            : base(dataout, datain, options)
        {
            // Options named ptzDestAddress and ptzSrcAddress override the default addresses, other
            // names are ignored, and a later duplicate wins.
            if (m_options != null)
            {
                foreach (NamedValue nv in m_options)
                {
                    if (nv.Name == "ptzDestAddress")
                        m_destAddr = (ushort)nv.Value;
                    else if (nv.Name == "ptzSrcAddress")
                        m_srcAddr = (ushort)nv.Value;
                }
            }
            // Subscribed for the object's whole lifetime, so every reply is queued even when no
            // request is waiting; RequestPacket discards such leftovers.
            datain.DataReceived += new DataEventHandler(OnDataReceived);
        }

        #region PTZProtocol

        public override bool SetAddress(int address)
        {
            // The int is cast to ushort without a range check, and the call always reports
            // success.
            m_destAddr = (ushort)address;
            return true;
        }

        public override bool SetDirection(double pan, double tilt, double zoom)
        {
            byte bPanSpeed = DegreesToCDome(pan);   // Pan degrees -100 to +100
            byte bTiltSpeed = DegreesToCDome(tilt);   // Tilt degrees -100 to +100
            // Zoom uses only the sign of its argument: negative sends 0xc0, positive 0x40, and
            // zero leaves 0, so zoom speed never varies.
            byte bZoomSpeed = 0;
            if (zoom < 0)
                bZoomSpeed = 0xc0;
            else if (zoom > 0)
                bZoomSpeed = 0x40;

            // Motion packets use 16-bit addressing with the dome as destination node type 2 and,
            // unlike position requests, set no source node.
            CDomeMotionControl motionCtrl = new CDomeMotionControl();
            motionCtrl.AddressMode16Bit = true;
            motionCtrl.DestNodeType = 2;        // PTZ
            motionCtrl.DestNodeAddress = m_destAddr;
            motionCtrl.ContentType = false;     // Installation specific
            motionCtrl.PanValue = bPanSpeed;
            motionCtrl.TiltValue = bTiltSpeed;
            motionCtrl.ZoomValue = bZoomSpeed;

            SendPacket(motionCtrl);

            // Returns true once the packet is written; delivery is not confirmed.
            return true;
        }

        [PtzControl(PtzCommands.AbsoluteGetPosition)]
        private object GetPosition(string control, object args)
        {
            double gPan, gTilt, gZoom;
            // All three values stay zero when no valid reply arrives, so a failed query looks the
            // same as position 0, 0, 0.
            PrivGetPosition(out gPan, out gTilt, out gZoom);
            return new double[] { gPan, gTilt, gZoom };
        }

        [PtzControl(PtzCommands.AbsoluteSeekPosition)]
        private object SeekPosition(string control, object args)
        {
            double[] pos = args as double[];
            // A null argument, a non-double[] argument or fewer than three values returns false
            // without sending; extra elements are ignored.
            if (pos == null || pos.Length < 3)
                return false;
            double pan = pos[0];
            double tilt = pos[1];
            double zoom = pos[2];
            return PrivSeekPosition(pan, tilt, zoom);
        }

        [PtzControl(PtzCommands.PresetGetCount)]
        private object GetPresetCount(string control, object args)
        {
            // Fixed count; caller indexes 0 to 23 become device presets 8 to 31 through the offset
            // of 8 used below.
            return 24;
        }

        [PtzControl(PtzCommands.PresetDefinePreset)]
        private object DefinePreset(string control, object args)
        {
            int preset = Convert.ToInt32(args);
            // Caller indexes are shifted by 8, so index 0 stores device preset 8; after the check,
            // accepted caller indexes run from -7 to 352.
            preset += 8;
            if (preset < 1 || preset > 360)
                return false;
            CDomePresetControl pre = new CDomePresetControl();
            pre.AddressMode16Bit = true;
            pre.DestNodeType = 2;       // PTZ
            pre.DestNodeAddress = m_destAddr;
            pre.ContentType = false;    // Installation specific
            pre.PresetCommand = 1;      // Set preset
            pre.PresetData = (ushort)preset;

            SendPacket(pre);
            return true;
        }

        [PtzControl(PtzCommands.PresetSeekPreset)]
        private object SeekPreset(string control, object args)
        {
            int preset = Convert.ToInt32(args);
            // Same shift and range as DefinePreset; only the preset command differs, since it
            // moves to the preset rather than setting it.
            preset += 8;
            if (preset < 1 || preset > 360)
                return false;
            PrivSeekPreset(preset);
            return true;
        }

        [PtzControl(PtzCommands.MimicGetCount)]
        private object MimicGetCount(string control, object args)
        {
            // Fixed count of mimic tours; the packets number them from 1.
            return 4;
        }

        [PtzControl(PtzCommands.MimicStartRecording)]
        private object MimicDefineStart(string control, object args)
        {
            int mimic = Convert.ToInt32(args);
            ParamCheck.WithinRange(0, mimic, 4);

            CDomeMimicControl mc = new CDomeMimicControl();
            mc.AddressMode16Bit = true;
            mc.DestNodeType = 2;        // PTZ
            mc.DestNodeAddress = m_destAddr;
            mc.ContentType = false;     // Installation specific
            mc.MimicCommand = 1;        // Record
            // The zero-based index is sent one-based, so mimic 0 goes out as 1.
            mc.MimicData = (byte)(mimic + 1);
            SendPacket(mc);
            // Returns null rather than a success flag, unlike the preset handlers.
            return null;
        }

        [PtzControl(PtzCommands.MimicStopRecording)]
        private object MimicDefineStop(string control, object args)
        {
            int mimic = Convert.ToInt32(args);
            ParamCheck.WithinRange(0, mimic, 4);

            CDomeMimicControl mc = new CDomeMimicControl();
            mc.AddressMode16Bit = true;
            mc.DestNodeType = 2;        // PTZ
            mc.DestNodeAddress = m_destAddr;
            mc.ContentType = false;     // Installation specific
            mc.MimicCommand = 2;        // Stop recording
            mc.MimicData = (byte)(mimic + 1);
            SendPacket(mc);
            return null;
        }

        [PtzControl(PtzCommands.MimicStartPlayback)]
        private object MimicPlaybackStart(string control, object args)
        {
            int mimic = Convert.ToInt32(args);
            ParamCheck.WithinRange(0, mimic, 4);

            CDomeMimicControl mc = new CDomeMimicControl();
            mc.AddressMode16Bit = true;
            mc.DestNodeType = 2;        // PTZ
            mc.DestNodeAddress = m_destAddr;
            mc.ContentType = false;     // Installation specific
            mc.MimicCommand = 3;        // Playback
            mc.MimicData = (byte)(mimic + 1);
            SendPacket(mc);
            return null;
        }

        [PtzControl(PtzCommands.MimicStopPlayback)]
        private object MimicPlaybackStop(string control, object args)
        {
            int mimic = Convert.ToInt32(args);
            ParamCheck.WithinRange(0, mimic, 4);

            CDomeMimicControl mc = new CDomeMimicControl();
            mc.AddressMode16Bit = true;
            mc.DestNodeType = 2;        // PTZ
            mc.DestNodeAddress = m_destAddr;
            mc.ContentType = false;     // Installation specific
            mc.MimicCommand = 6;        // Stop
            mc.MimicData = (byte)(mimic + 1);
            SendPacket(mc);
            return null;
        }

        [PtzControl(PtzCommands.MenuDisplayMenu)]
        private object MenuDisplayMenu(string command, object args)
        {
            // Moves to device preset 7, which non-negative caller indexes cannot reach through
            // SeekPreset because of its offset of 8.
            PrivSeekPreset(7);
            return null;
        }

        [PtzControl(PtzCommands.MenuMoveUp)]
        [PtzControl(PtzCommands.MenuMoveDown)]
        [PtzControl(PtzCommands.MenuMoveLeft)]
        [PtzControl(PtzCommands.MenuMoveRight)]
        private object MenuMoveDirection(string command, object args)
        {
            double gPan = 0, gTilt = 0, gZoom = 0;
            // Each menu command nudges one axis by MenuDirectionOffset and leaves zoom at 0; for
            // example, MenuMoveLeft gives pan -5 and tilt 0.
            switch (command)
            {
                case PtzCommands.MenuMoveUp:
                    gTilt += MenuDirectionOffset;
                    break;
                case PtzCommands.MenuMoveDown:
                    gTilt -= MenuDirectionOffset;
                    break;
                case PtzCommands.MenuMoveLeft:
                    gPan -= MenuDirectionOffset;
                    break;
                case PtzCommands.MenuMoveRight:
                    gPan += MenuDirectionOffset;
                    break;
                default:
                    // Unrecognised commands send nothing.
                    return null;
            }
            // PTZProtocol SetDirection, then reset
            SetDirection(gPan, gTilt, gZoom);
            SetDirection(0, 0, 0);  // Make sure we stop
            return null;
        }
        #endregion

        #region PRIVATE_XXX

        /// <summary>
        /// Shared by SeekPreset and MenuDisplayMenu; it takes a device preset number that is
        /// already offset and does no range check of its own.
        /// </summary>
        private void PrivSeekPreset(int preset)
        {
            CDomePresetControl pre = new CDomePresetControl();
            pre.AddressMode16Bit = true;
            pre.DestNodeType = 2;       // PTZ
            pre.DestNodeAddress = m_destAddr;
            pre.ContentType = false;    // Installation specific
            pre.PresetCommand = 2;      // Move to preset
            pre.PresetData = (ushort)preset;
            SendPacket(pre);
        }

        private void PrivGetPosition(out double pan, out double tilt, out double zoom)
        {
            pan = 0;
            tilt = 0;
            zoom = 0;

            CDomePositionRequest req = new CDomePositionRequest();
            // Position requests use 8-bit addressing and identify this side as control panel node
            // type 14 at m_srcAddr, which the reply check below compares against.
            req.AddressMode16Bit = false;
            req.DestNodeType = 2;       // PTZ Unit
            req.DestNodeAddress = m_destAddr;
            req.SourceNodeType = 14;    // Control Panel
            req.SourceNodeAddress = m_srcAddr;
            req.ContentType = false;

            // A missing, undecodable or differently typed reply gives null here and leaves the
            // zeros set above.
            CDomePositionRequest resp = RequestPacket(req) as CDomePositionRequest;
            // Position fields are scaled to degrees and a zoom factor; for example, PanPosition
            // 9000 gives 90.0 and ZoomPosition 1240 gives (1240 - 1000) / 240 = 1.0.
            if (resp != null && resp.DestNodeAddress == req.SourceNodeAddress)
            {
                // Response from the right device and to the right address
                pan = resp.PanPosition / 100.0;   // 1 - 36000 (0.01 degree per bit)
                tilt = resp.TiltPostion / 100.0;  // 1 - 9000  (100 = horizontal 90 = straight down, 1 = 90.00 past vertical)
                zoom = (resp.ZoomPosition - 1000) / 240.0;    // 1000 - 2999 (1000 - 4x zoom 2999 - 16.6*4x zoom)
            }
        }

        /// <summary>
        /// Inverse of PrivGetPosition's scaling: pan 90 becomes 9000, tilt 45 becomes 4500 and zoom
        /// 1 becomes 1240. Each value is rounded before the ushort cast, and the result is always
        /// true.
        /// </summary>
        private bool PrivSeekPosition(double pan, double tilt, double zoom)
        {
            CDomePositionSeek ps = new CDomePositionSeek();
            ps.AddressMode16Bit = true;
            ps.DestNodeType = 2;        // PTZ
            ps.DestNodeAddress = m_destAddr;
            ps.ContentType = false;     // Installation specific
            ps.PanPosition = (ushort)Math.Round( pan * 100, 0);
            ps.TiltPostion = (ushort)Math.Round(tilt * 100, 0);
            ps.ZoomPosition = (ushort)Math.Round( 1000 + zoom * 240, 0);
            SendPacket(ps);
            return true;
        }

        private void SendPacket(CDomePacket pkt)
        {
            // SyncRoot serialises these writes with RequestPacket, so a command cannot be written
            // between a request and its reply.
            lock (SyncRoot)
            {
                byte[] bytes = pkt.Serialise();
                m_dataout.SendData(bytes, 0, bytes.Length);
            }
        }

        private CDomePacket RequestPacket(CDomePacket pkt)
        {
            // The lock is held across the drain, the send and the wait, so other commands are
            // blocked for up to the 1000 timeout passed to Dequeue.
            lock (SyncRoot)
            {
                // Drop packets left over from earlier requests before sending this one.
                while (m_messQueue.Dequeue(0) != null)
                {
                }

                byte[] bytes = pkt.Serialise();
                m_dataout.SendData(bytes, 0, bytes.Length);

                // A dequeued item that is not a CDomePacket becomes null here; the drain loop
                // above depends on Dequeue returning null once the queue is empty.
                return m_messQueue.Dequeue(1000) as CDomePacket;
            }
        }

        private void OnDataReceived(object sender, DataEventArgs e)
        {
            // Each DataReceived call is decoded as one packet, and data that does not decode is
            // queued as a CDomeError, so a waiting request gets an item instead of waiting out its
            // timeout.
            CDomePacket pkt = CDomePacket.Deserialise(e.Data);
            if (pkt == null)
                pkt = new CDomeError();
            m_messQueue.Enqueue(pkt);
        }
        #endregion

        #region CDOME_to_DEGREE_Conversions

        /// <summary>
        /// Maps a signed speed in degrees to a signed CDome speed byte in four linear segments:
        /// below 1 gives 0 to 10, 1 to 10 gives 10 to 55, 10 to 79 gives 55 to about 108, and 79 to
        /// 104 gives 108 to about 127. For example, 50 gives (50 - 10) * 0.77 + 55 = 85.8, sent as
        /// 85, and -50 gives -85.8, sent as 171.
        /// </summary>
        private byte DegreesToCDome(double deg)
        {
            int sign = Math.Sign(deg);
            double cdome = 0;
            deg = Math.Abs(deg);    // We need to record the sign

            // We have a step function between 1 and 79 degrees we need this to be linear
            if (deg < 1)
            {
                cdome = deg * 10;
            }
            else if (deg < 10)
            {
                cdome = (deg - 1) * 5 + 10;
            }
            else if (deg < 79)
            {
                cdome = (deg - 10) * 0.77 + 55;
            }
            else if (deg < 104)
            {
                cdome = (deg - 79) * 0.769 + 108;
            }

            cdome *= sign;                  // Restore the sign
            // Negative speeds become two's-complement bytes through the cast to int first; for
            // example, -10 becomes 246.
            return unchecked((byte)(int)cdome);
        }

        #endregion CDOME_to_DEGREE_Conversions
    }
}

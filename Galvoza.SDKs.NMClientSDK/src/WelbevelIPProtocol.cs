/*
 * Turns pan, tilt, zoom, iris, focus and preset requests into KTPTZMessage packets and writes each
 * one, serialised, to the data provider. SetDirection first sends any pending pan, tilt or zoom
 * stop. It then starts at most one new motion and records its stop. Zoom wins over pan and tilt,
 * and otherwise the axis with the larger magnitude wins. Iris and focus keep their own pending
 * stops, which the matching stop handler sends once and then clears. All pending-stop state is
 * read and written under SyncRoot, and PTZ_BAD means nothing is pending.
 */
using System;
using Galvoza.Core;
using Galvoza.Core.Data;
using Galvoza.Core.Messaging;
using Galvoza.Shared;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.SDKs.NMClientSDK
{
    /// <summary>
    /// Drives a camera over the Welbevel IP protocol. Each start command records the matching stop
    /// command so that the next stop, or the next motion request, can end the move.
    /// </summary>
    internal class WelbevelIPProtocol
        : PTZProtocol
    {
        #region "Construction/Destruction"

        /// <summary>
        /// Constructor - identifies the interface
        /// </summary>
        internal WelbevelIPProtocol(IDataProvider dataout, IDataClient datain, NamedValue[] options)
            : base(dataout, datain, options)
        {
            datain.DataReceived +=new DataEventHandler(OnDataReceived);
        }
        #endregion //"Construction/Destruction"

        /// <summary>
        /// GetPresetCount reports this value, and DefinePreset and SeekPreset accept only indices 0
        /// to 15, one slot for each preset.
        /// </summary>
        private const int PresetCount = 16;

        /// <summary>
        /// Processes data stored in the input buffer
        /// </summary>
        private void OnDataReceived(object sender, DataEventArgs e)
        {
        }


        /// <summary>
        /// Stop command for the pan, tilt or zoom move now running. PTZ_BAD means no move is
        /// pending, so SetDirection sends nothing before starting.
        /// </summary>
        private KTPTZG m_nNextStopCommand = KTPTZG.PTZ_BAD;
        /// <summary>
        /// Pending iris stop, set by IrisOpen or IrisClose and consumed by IrisStop.
        /// </summary>
        private KTPTZG m_nNextIrisStopCommand = KTPTZG.PTZ_BAD;
        /// <summary>
        /// Pending focus stop, set by FocusNear or FocusFar and consumed by FocusStop.
        /// </summary>
        private KTPTZG m_nNextFocusStopCommand = KTPTZG.PTZ_BAD;

        private SafeLock m_lock = new SafeLock();


        #region "PTZProtocol Overrides"

        /// <summary>
        /// Sets the direction of motion for the camera
        /// </summary>
        public override bool SetDirection(double pan, double tilt, double zoom)
        {
            object _lock;
            // Monitor.Enter with try/finally releases SyncRoot on the early returns in the
            // all-zero and zoom paths as well as at the end.
            System.Threading.Monitor.Enter(_lock = this.SyncRoot);
            try
            {
                // The previous move is always ended before a new one starts, so two motions never
                // run at once. The pending stop is cleared, so it is sent only once.
                if (m_nNextStopCommand != KTPTZG.PTZ_BAD)
                {
                    KTPTZMessage pkt = new KTPTZMessage();
                    pkt.PTZCommand = m_nNextStopCommand;
                    SendPacket(pkt);

                    m_nNextStopCommand = KTPTZG.PTZ_BAD;
                    pkt.Dispose();
                }

                // An all-zero request is therefore a pure stop: the pending stop, if any, has just
                // been sent and nothing new starts.
                if (pan == 0 && tilt == 0 && zoom == 0)
                    return true;

                // A non-zero zoom ignores pan and tilt entirely, and the zoom packet carries no
                // speed.
                if (zoom != 0)
                {
                    KTPTZMessage pkt = new KTPTZMessage();

                    if (zoom > 0)
                    {
                        pkt.PTZCommand = KTPTZG.ZOOM_IN;
                        m_nNextStopCommand = KTPTZG.STOP_ZOOMIN;
                    }
                    else
                    {
                        pkt.PTZCommand = KTPTZG.ZOOM_OUT;
                        m_nNextStopCommand = KTPTZG.STOP_ZOOM_OUT;
                    }
                    SendPacket(pkt);
                    // The thread sleeps 250 ms with SyncRoot still held, so other callers of this
                    // object wait at least that long after each start packet.
                    System.Threading.Thread.Sleep(250);

                    pkt.Dispose();
                    return true;
                }

                // Ties go to tilt. For example, pan 10 and tilt -20 picks tilt, and
                // DegreesToWelbevelSpeed(-20) gives -4, so START_DOWN is sent at speed 4. Here the
                // winning axis is never zero, because the all-zero case has already returned.
                bool bPanInsteadOfTilt = Math.Abs(pan) > Math.Abs(tilt);
                if (bPanInsteadOfTilt)
                {
                    KTPTZMessage pkt = new KTPTZMessage();

                    int nSpeed = DegreesToWelbevelSpeed(pan);

                    // The packet speed is the magnitude, 1 to 8, and the sign of nSpeed picks the
                    // direction: positive pan is right and positive tilt is up.
                    pkt.Speed = (byte) Math.Abs(nSpeed);
                    if (nSpeed > 0)
                    {
                        pkt.PTZCommand = KTPTZG.START_RIGHT;
                        m_nNextStopCommand = KTPTZG.STOP_RIGHT;
                    }
                    else
                    {
                        pkt.PTZCommand = KTPTZG.START_LEFT;
                        m_nNextStopCommand = KTPTZG.STOP_LEFT;
                    }
                    SendPacket(pkt);
                    System.Threading.Thread.Sleep(250);

                    pkt.Dispose();
                }
                else
                {
                    KTPTZMessage pkt = new KTPTZMessage();

                    int nSpeed = DegreesToWelbevelSpeed(tilt);

                    pkt.Speed = (byte) Math.Abs(nSpeed);
                    if (nSpeed > 0)
                    {
                        pkt.PTZCommand = KTPTZG.START_UP;
                        m_nNextStopCommand = KTPTZG.STOP_UP;
                    }
                    else
                    {
                        pkt.PTZCommand = KTPTZG.START_DOWN;
                        m_nNextStopCommand = KTPTZG.STOP_DOWN;
                    }
                    SendPacket(pkt);
                    System.Threading.Thread.Sleep(250);

                    pkt.Dispose();
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(_lock);
            }
            return true;
        }

        [PtzControlAttribute("PTZ_PresetGetCount")]
        private object GetPresetCount(string control, object args)
        {
            return PresetCount;
        }

        [PtzControlAttribute("PTZ_PresetDefinePreset")]
        private object DefinePreset(string control, object args)
        {
            // Convert.ToInt32 throws if args cannot be converted. A null args converts to 0 and so
            // targets preset 0.
            int index = Convert.ToInt32(args);

            if (index < 0 || index > 15)
                return false;

            KTPTZMessage pkt = new KTPTZMessage();

            pkt.PTZCommand = KTPTZG.STORE_PRESET;
            // The preset index is carried in the CameraNumber field of the packet.
            pkt.CameraNumber = (byte)index;

            SendPacket(pkt);

            pkt.Dispose();

            return true;
        }


        [PtzControlAttribute("PTZ_PresetSeekPreset")]
        private object SeekPreset(string control, object args)
        {
            int index = Convert.ToInt32(args);

            if (index < 0 || index > 15)
                return false;

            KTPTZMessage pkt = new KTPTZMessage();

            pkt.PTZCommand = KTPTZG.GOTO_PRESET;
            pkt.CameraNumber = (byte)index;
            SendPacket(pkt);

            pkt.Dispose();
            return true;
        }


        #region "IPTZControl Members"

        [PtzControlAttribute("PTZ_IrisOpen")]
        private object IrisOpen(string command, object args)
        {
            // The packet is built outside the lock. Only the send and the recording of the stop
            // happen together under SyncRoot, so IrisStop sees the stop that matches the last
            // command sent.
            KTPTZMessage pkt = new KTPTZMessage();
            pkt.PTZCommand = KTPTZG.IRIS_OPEN;

            lock(SyncRoot)
            {
                SendPacket(pkt);
                m_nNextIrisStopCommand = KTPTZG.IRIS_OPEN_STOP;
            }

            pkt.Dispose();
            return true;
        }


        [PtzControlAttribute("PTZ_IrisClose")]
        private object IrisClose(string command, object args)
        {
            KTPTZMessage pkt = new KTPTZMessage();
            pkt.PTZCommand = KTPTZG.IRIS_CLOSE;

            lock(SyncRoot)
            {
                SendPacket(pkt);
                m_nNextIrisStopCommand = KTPTZG.IRIS_CLOSE_STOP;
            }

            pkt.Dispose();
            return true;
        }


        [PtzControlAttribute("PTZ_IrisStop")]
        private object IrisStop(string command, object args)
        {
            KTPTZMessage pkt = new KTPTZMessage();

            lock(SyncRoot)
            {
                // With no pending iris stop, nothing is sent, yet the handler still returns true.
                pkt.PTZCommand = m_nNextIrisStopCommand;
                if (m_nNextIrisStopCommand != KTPTZG.PTZ_BAD)
                {
                    SendPacket(pkt);
                    m_nNextIrisStopCommand = KTPTZG.PTZ_BAD;
                }
            }

            pkt.Dispose();
            return true;
        }


        [PtzControlAttribute("PTZ_FocusNear")]
        private object FocusNear(string command, object args)
        {
            KTPTZMessage pkt = new KTPTZMessage();
            pkt.PTZCommand = KTPTZG.FOCUS_NEAR;
            lock(SyncRoot)
            {
                SendPacket(pkt);
                m_nNextFocusStopCommand = KTPTZG.FOCUS_NEAR_STOP;
            }

            pkt.Dispose();
            return true;
        }


        [PtzControlAttribute("PTZ_FocusFar")]
        private object FocusFar(string command, object args)
        {
            KTPTZMessage pkt = new KTPTZMessage();
            pkt.PTZCommand = KTPTZG.FOCUS_FAR;

            lock(SyncRoot)
            {
                SendPacket(pkt);
                m_nNextFocusStopCommand = KTPTZG.FOCUS_FAR_STOP;
            }

            pkt.Dispose();
            return true;
        }


        [PtzControlAttribute("PTZ_FocusStop")]
        private object FocusStop(string command, object args)
        {
            KTPTZMessage pkt = new KTPTZMessage();

            lock(SyncRoot)
            {
                // Same pattern as IrisStop: the stop is sent at most once for each FocusNear or
                // FocusFar.
                pkt.PTZCommand = m_nNextFocusStopCommand;
                if (m_nNextFocusStopCommand != KTPTZG.PTZ_BAD)
                {
                    SendPacket(pkt);
                    m_nNextFocusStopCommand = KTPTZG.PTZ_BAD;
                }
            }

            pkt.Dispose();
            return true;
        }

        #endregion


        #endregion //"PTZProtocol Overrides"

        #region "Internals"

        /// <summary>
        /// Sends a codec packet
        /// </summary>
        private void SendPacket(KTMessage pkt)
        {
            // Serialising happens outside the lock, and only the write to m_dataout is serialised
            // against other senders. Monitor locks are re-entrant, so calls made from inside
            // SetDirection's lock do not block.
            byte[] buff = pkt.Serialise(true);

            lock(SyncRoot)
            {
                m_dataout.SendData(buff, 0, buff.Length);
            }
        }


        /// <summary>
        /// Translates speed from degrees per second to value accepted by Welbevel
        /// The Welbevel drivers define 0..8 as 0 .. 48 degrees per second, linear scale
        /// We round up the value as a protection
        /// </summary>
        private int DegreesToWelbevelSpeed(double nDeg)
        {
            // The sign is set aside so that clamping and rounding work on the magnitude alone. For
            // example, -10 gives a magnitude of 10, which becomes 2 and then -2.
            int nSign = Math.Sign(nDeg);

            nDeg = Math.Abs(nDeg);
            if (nDeg > 48.0)
                nDeg = 48.0;

            // Clamps to 48 first, then one speed step per 6 deg/s, rounded up. For example, 10
            // deg/s gives ceil(1.67), which is 2, and 48 or more gives 8. Any non-zero input
            // gives at least 1.
            double nSpeed = Math.Ceiling(nDeg / 6.0);

            // Zero input stays 0, since Math.Sign(0) is 0 and multiplying is skipped.
            if (nSpeed != 0)
                nSpeed *= nSign;

            return (int)nSpeed;
        }
        #endregion

    }

}

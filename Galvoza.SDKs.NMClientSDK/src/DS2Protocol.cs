#region --- Imports ---

using System;

using Galvoza.Core.Data;
using Galvoza.Core.Utilities;
using Galvoza.Core.Logging;
using Galvoza.Shared;

#endregion

namespace Galvoza.SDKs.NMClientSDK
{
    /// <summary>
    /// Provides control of a DS2 MKII rotary camera system
    /// </summary>
    internal class DS2Protocol : PTZProtocol
    {
        #region --- Private Fields ---

        private const int PresetCount = 32;

        int m_nCameraNumber;
        DateTime m_lastCmdTime = DateTime.UtcNow;

        #endregion

        #region --- Construction ---

        /// <summary>
        /// Builds DS2 command packets for one camera, whose number comes from the last hop of the
        /// sink target path.
        /// </summary>
        internal DS2Protocol(IDataProvider dataout, string strSinkTarget, NamedValue[] options)
            :
            base(dataout, null, options)
        {
            // A null target is rejected here because the path parsing below has nothing to work on
            // without it.
            if (strSinkTarget == null) throw new ArgumentException("No sink target provided");

            ResPath path = new ResPath(strSinkTarget);
            // The last path hop must parse as an integer; Convert.ToInt32 throws on anything else,
            // so construction fails rather than addressing a wrong camera.
            m_nCameraNumber = Convert.ToInt32(path[path.HopCount - 1]);
            // The path index counts from zero while the camera number sent in SELECT_CAMERA counts
            // from one, so index 0 addresses camera 1.
            m_nCameraNumber++;
        }

        #endregion

        #region --- Public Methods ---

        /// <summary>
        /// Sends pan, tilt and zoom as one packet, at most once every half second. A call with all
        /// three at zero is a stop and is never throttled.
        /// </summary>
        public override bool SetDirection(double pan, double tilt, double zoom)
        {
            DS2Message msg = new DS2Message();
            int dirn;

            // Movement requests that arrive within 0.5 s of the last sent command are dropped. The
            // timestamp only moves forward when a packet goes out through this branch.
            if (DateTime.UtcNow.Subtract(m_lastCmdTime) > TimeSpan.FromSeconds(0.5))
            {
                m_lastCmdTime = DateTime.UtcNow;
                msg.AddPTZOperation(DS2Command.SELECT_CAMERA, m_nCameraNumber);
                // Each packet starts with the camera number followed by a null operation (STOP_ALL_MOTORS).
                msg.AddPTZOperation(DS2Command.STOP_ALL_MOTORS);

                // Are we stopping

                if (pan == 0.0 && tilt == 0.0 && zoom == 0.0)
                {
                    // A stop sends a second null operation and no direction or speed, so the
                    // packet has the same shape as the throttled stop below.
                    msg.AddPTZOperation(DS2Command.STOP_ALL_MOTORS);
                }
                else
                {
                    // Do tilt
                    if (tilt != 0.0)
                    {
                        // The result is from -16 to 16 and is never 0 here, because tilt is
                        // nonzero. For example, 20 degrees gives 3 and -20 gives -3.
                        dirn = DegreesToDS2(tilt);

                        // Convert sign to direction

                        if (dirn > 0)
                        {
                            // Speed is sent zero-based, so the values 1-16 go out as 0-15.
                            msg.AddPTZOperation(DS2Command.TILT_SPEED, dirn - 1);
                            msg.AddPTZOperation(DS2Command.TILT_UP_ONE);
                        }
                        else
                        {
                            msg.AddPTZOperation(DS2Command.TILT_SPEED, Math.Abs(dirn) - 1);
                            msg.AddPTZOperation(DS2Command.TILT_DOWN_ONE);
                        }
                    }

                    // Do pan
                    if (pan != 0.0)
                    {
                        // The same sign convention as tilt applies: a positive pan gives PAN_LEFT_ONE
                        // and a negative pan gives PAN_RIGHT_ONE.
                        dirn = DegreesToDS2(pan);

                        // Convert sign to direction

                        if (dirn > 0)
                        {
                            msg.AddPTZOperation(DS2Command.PAN_SPEED, dirn - 1);
                            msg.AddPTZOperation(DS2Command.PAN_LEFT_ONE);
                        }
                        else
                        {
                            msg.AddPTZOperation(DS2Command.PAN_SPEED, Math.Abs(dirn) - 1);
                            msg.AddPTZOperation(DS2Command.PAN_RIGHT_ONE);
                        }
                    }

                    // Do zoom
                    if (zoom != 0.0)
                    {
                        // A positive zoom maps to ZOOM_OUT (wide) and a negative zoom to ZOOM_IN (tele).
                        if (zoom > 0.0) msg.AddPTZOperation(DS2Command.ZOOM_OUT);
                        else msg.AddPTZOperation(DS2Command.ZOOM_IN);
                    }
                }

                // Send message
                SendPacket(msg);
            }
            else if (pan == 0.0 && tilt == 0.0 && zoom == 0.0)
            {
                // A stop that falls inside the throttle window is still sent, so the camera is
                // never left moving. It does not reset the throttle timestamp.
                msg.AddPTZOperation(DS2Command.SELECT_CAMERA, m_nCameraNumber);
                msg.AddPTZOperation(DS2Command.STOP_ALL_MOTORS);
                msg.AddPTZOperation(DS2Command.STOP_ALL_MOTORS);

                // Send message
                SendPacket(msg);
            }

            // The method always returns true, including when a movement request was dropped by the
            // throttle.
            return true;
        }

        // Focus In : PTZ_FocusNear
        // Focus Out : PTZ_FocusFar
        // Focus Stop : PTZ_FocusStop
        // Iris Open : PTZ_IrisOpen
        // Iris Close : PTZ_IrisClose
        // Iris Stop : PTZ_IrisStop

        /// <summary>
        /// Send focus near command
        /// </summary>
        /// <returns></returns>
        [PtzControl("PTZ_FocusNear")]
        private object FocusNear(string control, object args)
        {
            DS2Message msg = new DS2Message();

            msg.AddPTZOperation(DS2Command.SELECT_CAMERA, m_nCameraNumber);
            msg.AddPTZOperation(DS2Command.FOCUS_NEAR);

            // Send message
            SendPacket(msg);

            return true;
        }
        /// <summary>
        /// Send focus far command
        /// </summary>
        /// <returns></returns>
        [PtzControl("PTZ_FocusFar")]
        private object FocusFar(string control, object args)
        {
            DS2Message msg = new DS2Message();

            msg.AddPTZOperation(DS2Command.SELECT_CAMERA, m_nCameraNumber);
            msg.AddPTZOperation(DS2Command.FOCUS_FAR);

            // Send message
            SendPacket(msg);

            return true;
        }

        /// <summary>
        /// Send focus stop command
        /// </summary>
        /// <returns></returns>
        [PtzControl("PTZ_FocusStop")]
        private object FocusStop(string control, object args)
        {
            DS2Message msg = new DS2Message();

            msg.AddPTZOperation(DS2Command.SELECT_CAMERA, m_nCameraNumber);
            msg.AddPTZOperation(DS2Command.STOP_IRIS_AND_FOCUS);

            // Send message
            SendPacket(msg);

            return true;
        }

        /// <summary>
        /// Sends command to open camera iris
        /// </summary>
        /// <returns></returns>
        [PtzControl("PTZ_IrisOpen")]
        private object IrisOpen(string control, object args)
        {
            DS2Message msg = new DS2Message();

            msg.AddPTZOperation(DS2Command.SELECT_CAMERA, m_nCameraNumber);
            msg.AddPTZOperation(DS2Command.IRIS_OPEN);

            // Send message
            SendPacket(msg);

            return true;
        }

        /// <summary>
        /// Sends command to close camera iris
        /// </summary>
        /// <returns></returns>
        [PtzControl("PTZ_IrisClose")]
        private object IrisClose(string control, object args)
        {
            DS2Message msg = new DS2Message();

            msg.AddPTZOperation(DS2Command.SELECT_CAMERA, m_nCameraNumber);
            msg.AddPTZOperation(DS2Command.IRIS_CLOSE);

            // Send message
            SendPacket(msg);

            return true;
        }
        /// <summary>
        /// Sends command to stop camera iris
        /// </summary>
        /// <returns></returns>
        [PtzControl("PTZ_IrisStop")]
        private object IrisStop(string control, object args)
        {
            DS2Message msg = new DS2Message();

            msg.AddPTZOperation(DS2Command.SELECT_CAMERA, m_nCameraNumber);
            // IrisStop sends the focus-stop code, because DS2 uses one stop command for both iris
            // and focus.
            msg.AddPTZOperation(DS2Command.STOP_IRIS_AND_FOCUS);  // shared between IRIS and FOCUS

            // Send message
            SendPacket(msg);

            return true;
        }

        /// <summary>
        /// Get Preset Count
        /// </summary>
        /// <returns></returns>
        [PtzControl("PTZ_PresetGetCount")]
        private object GetPresetCount(string control, object args)
        {
            return PresetCount;
        }

        /// <summary>
        /// Define preset at supplied index
        /// </summary>
        /// <returns></returns>
        [PtzControl("PTZ_PresetDefinePreset")]
        private object DefinePreset(string control, object args)
        {
            // Preset indexes are zero-based on input, with a valid range of 0 to PresetCount-1.
            // Out-of-range values return false and send nothing.
            int nIndex = Convert.ToInt32(args);
            if (nIndex < 0 || nIndex >= PresetCount) return false;
            // DS2 presets are one-based, so index 0 is sent as preset 1 and index 31 as preset 32.
            nIndex++;

            DS2Message msg = new DS2Message();

            msg.AddPTZOperation(DS2Command.SELECT_CAMERA, m_nCameraNumber);
            // Defining a preset sends the number twice, once with STORE_PRESET and once with
            // PTZ_PRESETNO.
            msg.AddPTZOperation(DS2Command.STORE_PRESET, nIndex);
            msg.AddPTZOperation(DS2Command.PTZ_PRESETNO, nIndex);

            // Send message
            SendPacket(msg);

            return true;
        }

        /// <summary>
        /// Recall preset at supplied index
        /// </summary>
        /// <returns></returns>
        [PtzControl("PTZ_PresetSeekPreset")]
        private object SeekPreset(string control, object args)
        {
            int nIndex = Convert.ToInt32(args);
            if (nIndex < 0 || nIndex >= PresetCount) return false;
            nIndex++;

            DS2Message msg = new DS2Message();

            msg.AddPTZOperation(DS2Command.SELECT_CAMERA, m_nCameraNumber);
            msg.AddPTZOperation(DS2Command.GOTO_PRESET_POSITION, nIndex);

            // Send message
            SendPacket(msg);

            return true;
        }

        #endregion

        #region --- Private Methods ---

        void SendPacket(DS2Message pkt)
        {
            byte[] buf;
            // The lock keeps each command sequence whole on the output, so concurrent callers
            // cannot interleave their bytes.
            lock (this.SyncRoot)
            {
                buf = pkt.GetCmdSequence;
                m_dataout.SendData(buf, 0, buf.Length);
            }
        }

        /// <summary>
        /// Maps a signed degree rate onto the signed DS2 speed steps. Magnitudes are clamped to
        /// 120, which is 16 steps of 7.5 degrees; for example, 200 gives 16. Zero gives 0.
        /// </summary>
        int DegreesToDS2(double nDeg)
        {
            // Get the sign of the number
            int nSign = Math.Sign(nDeg);
            nDeg = Math.Abs(nDeg);

            // Values of DS2 are 1 - 16
            if (nDeg > 120) nDeg = 120.0;

            // 0-7.5 => 1
            // 7.5-15 => 2
            double n = Math.Ceiling(nDeg / 7.5);
            // Math.Sign restores the direction after the magnitude has been quantised.
            n *= nSign;

            return (int)n;
        }

        #endregion
    }
}

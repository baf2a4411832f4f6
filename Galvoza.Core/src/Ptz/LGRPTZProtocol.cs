/*
 * Turns generic PTZ requests into LGR command packets. SetDirection and each method tagged with a
 * PtzControl name pick one or more LGRPTZCommand codes and pass them to SendPacket. SendPacket
 * wraps each code, the camera number and an argument in an LGRPTZMessage and hands the serialised
 * bytes to SendData. Several operations rely on ordered sequences, such as a stop before a menu
 * command, a speed before a direction, or a move followed by a sleep and a stop. Zero-based preset
 * and pattern indexes from callers are shifted to one-based before sending.
 */
using System;
using Galvoza.Shared;
using Galvoza.NetMedEx.Utility;
using System.Threading;

//arguments for ptz commands are zero based
//modules internally render them the actual hardware count(1) based
namespace Galvoza.Core.Ptz
{
    internal class LGRPTZProtocol : PTZProtocol
    {   
        /// <summary>
        /// Callers may address presets 0..31. DefinePreset and SeekPreset reject any other index
        /// and send 1..32 on the wire.
        /// </summary>
        private const int PresetCount = 32;
        /// <summary>
        /// Callers use pattern indexes 0..3, which are sent as 1..4.
        /// </summary>
        private const int MimicCount = 4;

        //hardware constants
        private const int FOCUS_TIME = 250;
        /// <summary>
        /// Milliseconds the calling thread sleeps between a menu move and the stop that ends it.
        /// FOCUS_TIME plays the same role for focus steps.
        /// </summary>
        private const int MENU_TIME = 50;

        //camera number
        private int m_nCameraNumber;
        
        //main constructor
        internal LGRPTZProtocol()
        {
            // The camera number is set to 0 here and nothing else in this class reassigns it, so
            // every packet's channel field is 0.
            m_nCameraNumber =Convert.ToInt32(0);
        }
        
        /// <summary>
        /// Incoming bytes are discarded, and no command here waits for a reply.
        /// </summary>
        protected override void OnDataReceived(object sender, byte[] buffer)
        {
        }

        //pan is forward motion in vector terms(but camera presents this as right/left)
        //tilt is side-motion in vector terms(camera presents this as up/down)
        public override bool SetDirection(
            double pan,
            double tilt,
            double zoom)
        {
            //if pan and tilt and zoom all 0, we send stop and return
            if (pan == 0.0 && tilt == 0.0 && zoom == 0.0)
            {
                SendPacket(LGRPTZCommand.PTZ_STOP, 0);
                return true;
            }
            //we now know that we have some nonzero directional data
            //we have priority zoom
            if (zoom > 0.0)
                SendPacket(LGRPTZCommand.PTZ_ZOOM_IN, 0);
            else if (zoom < 0.0)
                SendPacket(LGRPTZCommand.PTZ_ZOOM_OUT, 0);
            else if (Math.Abs(pan) >= Math.Abs(tilt))
            {
                //we have priority pan
                if (pan == 0.0)
                    return true;
                // Reached only when zoom is 0, because any nonzero zoom sends a single zoom
                // command and drops pan and tilt. Pan also wins when its magnitude equals tilt's.
                // Example: pan 30 gives speed ceil(30 / 7.5) = 4, which is sent before PTZ_RIGHT.
                // Pan -30 gives -4, which is sent as 4 before PTZ_LEFT.
                int istep = DegreesToSpeed(pan);
                if (istep > 0)
                {
                    SendPacket(LGRPTZCommand.PTZ_STATUS_SPEED, (uint)istep);
                    SendPacket(LGRPTZCommand.PTZ_RIGHT, 0);
                }
                else
                {
                    SendPacket(LGRPTZCommand.PTZ_STATUS_SPEED, (uint)Math.Abs(istep));
                    SendPacket(LGRPTZCommand.PTZ_LEFT, 0);
                }
            }
            else
            {
                if (tilt == 0.0)
                    return true;
                // Tilt is used only when its magnitude is strictly greater than pan's. It uses the
                // same speed scale, with positive mapping to PTZ_UP and negative to PTZ_DOWN.
                int istep = DegreesToSpeed(tilt);
                if (istep > 0)
                {
                    SendPacket(LGRPTZCommand.PTZ_STATUS_SPEED, (uint)istep);
                    SendPacket(LGRPTZCommand.PTZ_UP, 0);
                }
                else
                {
                    SendPacket(LGRPTZCommand.PTZ_STATUS_SPEED, (uint)Math.Abs(istep));
                    SendPacket(LGRPTZCommand.PTZ_DOWN, 0);
                }
            }
            return true;
        }


        [PtzControl("PTZ_IrisOpen")]
        private object IrisOpen(string control, object args)
        {
            // Manual iris mode goes out before the open command as a separate packet, and each
            // packet takes the lock on its own.
            SendPacket(LGRPTZCommand.PTZ_IRIS_MANUAL, 0);
            SendPacket(LGRPTZCommand.PTZ_IRIS_OPEN, 0);
            return null;
        }

        [PtzControl("PTZ_IrisClose")]
        private object IrisClose(string control, object args)
        {
            SendPacket(LGRPTZCommand.PTZ_IRIS_MANUAL, 0);
            SendPacket(LGRPTZCommand.PTZ_IRIS_CLOSE, 0);
            return null;
        }

        [PtzControl("PTZ_IrisStop")]
        private object IrisStop(string control, object args)
        {
            // Iris stop reuses the general PTZ_STOP code, so it also halts any other motion in
            // progress.
            SendPacket(LGRPTZCommand.PTZ_STOP, 0);
            return null;
        }

        [PtzControl("PTZ_FocusNear")]
        private object FocusNear(string control, object args)
        {
            SendPacket(LGRPTZCommand.PTZ_FOCUS_MANUAL, 0);
            SendPacket(LGRPTZCommand.PTZ_FOCUS_IN, 0);
            // Blocks the caller for FOCUS_TIME ms, so each call moves focus for a fixed burst
            // before the stop packet ends it.
            Thread.Sleep(FOCUS_TIME);
            SendPacket(LGRPTZCommand.PTZ_STOP, 0);   
            return null;
        }

        [PtzControl("PTZ_FocusFar")]
        private object FocusFar(string control, object args)
        {
            SendPacket(LGRPTZCommand.PTZ_FOCUS_MANUAL, 0);
            SendPacket(LGRPTZCommand.PTZ_FOCUS_OUT, 0);
            Thread.Sleep(FOCUS_TIME);
            SendPacket(LGRPTZCommand.PTZ_STOP, 0);
            return null;
        }

        [PtzControl("PTZ_PresetGetCount")]
        private object GetPresetCount(string control, object args)
        {
            return PresetCount;
        }

        [PtzControl("PTZ_PresetDefinePreset")]
        private object DefinePreset(string control, object args)
        {
            // Convert.ToInt32 returns 0 for a null argument, so null defines index 0 (sent as 1),
            // while an unconvertible value throws. Example: 5 is sent as PTZ_SET with argument 6,
            // and 32 returns false without sending anything.
            int preset = Convert.ToInt32(args);
            if (preset < 0 || preset >= PresetCount)
                return false;
            SendPacket(LGRPTZCommand.PTZ_SET, (uint)(preset + 1));
            return true;
        }

        [PtzControl("PTZ_PresetSeekPreset")]
        private object SeekPreset(string control, object args)
        {
            //will throw a exception if cast fails
            int preset = Convert.ToInt32(args);
            if (preset < 0 || preset >= PresetCount)
                return false;
            // Same shift and range as DefinePreset, sent with PTZ_PRESET.
            SendPacket(LGRPTZCommand.PTZ_PRESET, (uint)(preset + 1));
            return true;
        }

        [PtzControl("PTZ_MimicGetCount")]
        private object MimicGetCount(string control, object args)
        {
            return MimicCount;
        }
        
        [PtzControl("PTZ_MimicStartRecording")]
        private object MimicDefineStart(string control, object args)
        {
            int which = Convert.ToInt32(args);
            ParamCheck.WithinRange(0, which, MimicCount);
            // Example: index 2 goes out as PTZ_PATTERN_START with argument 3.
            SendPacket(LGRPTZCommand.PTZ_PATTERN_START, (uint)(which + 1));
            return null;
        }

        [PtzControl("PTZ_MimicStopRecording")]
        private object MimicDefineStop(string control, object args)
        {
            int which = Convert.ToInt32(args);
            ParamCheck.WithinRange(0, which, MimicCount);
            SendPacket(LGRPTZCommand.PTZ_PATTERN_STOP, (uint)(which + 1));
            return null;
        }

        [PtzControl("PTZ_MimicStartPlayback")]
        private object MimicPlaybackStart(string control, object args)
        {
            int which = Convert.ToInt32(args);
            ParamCheck.WithinRange(0, which, MimicCount);
            SendPacket(LGRPTZCommand.PTZ_PATTERN_RUN, (uint)(which + 1));
            return null;
        }

        [PtzControl("PTZ_MimicStopPlayback")]
        private object MimicPlaybackStop(string control, object args)
        {
            // Playback stop sends the general stop code and ignores args, so the pattern index
            // plays no part.
            SendPacket(LGRPTZCommand.PTZ_STOP, 0);
            return null;
        }

        [PtzControl("PTZ_MenuSelectItem")]
        private object MenuSelectItem(string command, object args)
        {
            //lg needs to send stop before command
            SendPacket(LGRPTZCommand.PTZ_STOP, 0);
            // The enter code is sent right after the stop, as a separate packet.
            SendPacket(LGRPTZCommand.PTZ_CAMERA_ENTER, 0);

            return null;
        }

        [PtzControl("PTZ_MenuDisplayMenu")]
        private object MenuDisplayMenu(string command, object args)
        {
            // Holding SyncRoot across both sends keeps the stop and menu packets back to back.
            // SendPacket locks the same object again, which a C# lock allows on the thread that
            // already owns it.
            lock (SyncRoot)
            {
                SendPacket(LGRPTZCommand.PTZ_STOP, 0);
                SendPacket(LGRPTZCommand.PTZ_CAMERA_MENU, 0);
                return null;
            }
            
        }

        [PtzControl("PTZ_MenuMoveUp")]
        [PtzControl("PTZ_MenuMoveDown")]
        [PtzControl("PTZ_MenuMoveLeft")]
        [PtzControl("PTZ_MenuMoveRight")]
        private object MenuMoveDirection(string command, object args)
        {
            //lg needs to send stop before command
            SendPacket(LGRPTZCommand.PTZ_STOP, 0);
            // One method serves four control names, so the incoming name picks the direction. An
            // unrecognised name returns after sending only the leading stop.
            switch (command)
            {
                case "PTZ_MenuMoveUp":
                    SendPacket(LGRPTZCommand.PTZ_UP, 0);
                    break;
                case "PTZ_MenuMoveDown":
                    SendPacket(LGRPTZCommand.PTZ_DOWN, 0);
                    break;
                case "PTZ_MenuMoveLeft":
                    SendPacket(LGRPTZCommand.PTZ_LEFT, 0);
                    break;
                case "PTZ_MenuMoveRight":
                    SendPacket(LGRPTZCommand.PTZ_RIGHT, 0);
                    break;
                default:
                    return null;
            }
            //menu commands require a delay before sending stop
            Thread.Sleep(MENU_TIME);
            SendPacket(LGRPTZCommand.PTZ_STOP, 0);
            return null;
        }

        [PtzControl("PTZ_AutoIrisOn")]
        private object AutoIrisOn(string command, object args)
        {
            SendPacket(LGRPTZCommand.PTZ_IRIS_AUTO, 0);
            return null;
        }

        [PtzControl("PTZ_AutoIrisOff")]
        private object AutoIrisOff(string command, object args)
        {
            SendPacket(LGRPTZCommand.PTZ_IRIS_MANUAL, 0);
            return null;
        }

        [PtzControl("PTZ_AutoFocusOn")]
        private object AutoFocusOn(string command, object args)
        {
            SendPacket(LGRPTZCommand.PTZ_FOCUS_AUTO, 0);
            return null;
        }

        [PtzControl("PTZ_AutoFocusOff")]
        private object AutoFocusOff(string command, object args)
        {
            SendPacket( LGRPTZCommand.PTZ_FOCUS_MANUAL, 0);
            return null;
        }

        [PtzControl("PTZ_AutoPanOn")]
        private object AutoPanOn(string command, object args)
        {
            SendPacket(LGRPTZCommand.PTZ_AUTOPAN, 0);
            return null;
        }

        [PtzControl("PTZ_AutoPanOff")]
        private object AutoPanOff(string command, object args)
        {
            SendPacket(LGRPTZCommand.PTZ_AUTOPAN_STOP, 0);
            return null;
        }

        //locks since some commands must send two values
        private void SendPacket(LGRPTZCommand ptzCommand, uint nArg)
        {
            // Each packet is built fresh from the channel, code and argument, then serialised to
            // 12 bytes. The lock ensures that building and sending happen one packet at a time
            // across threads.
            lock (SyncRoot)
            {
                LGRPTZMessage ptzMsg = new LGRPTZMessage();
                ptzMsg.ChannelNumber = (uint)m_nCameraNumber;
                ptzMsg.CommandType = (uint)ptzCommand;
                ptzMsg.CommandArg = nArg;

                byte[] buff = ptzMsg.Serialise();
                SendData(buff);
            }
        }

        /// <summary>
        /// Turns a signed degree value into a signed speed step. The magnitude is capped at 120,
        /// divided by 7.5 and rounded up, which gives 1..16 for any nonzero input. Examples: 0.5
        /// gives 1, 120 or 500 gives 16, and -8 gives -2.
        /// </summary>
        private int DegreesToSpeed(double nDeg)
        {
            int nSign = Math.Sign(nDeg);
            nDeg = Math.Abs(nDeg);
            if (nDeg > 120.0)
                nDeg = 120.0;
            double dSpeed = Math.Ceiling(nDeg / 7.5);
            dSpeed *= nSign;
            return (int)dSpeed;
        }
    }
}

using Galvoza.Core.Ptz;
using Galvoza.Core.Data;
using Galvoza.Core.Utilities;
using Galvoza.Core.Logging;
using Galvoza.Shared;

namespace Galvoza.SDKs.NMClientSDK
{
    /// <summary>
    /// Sends PTZ commands as serialised XML through the data provider and matches replies from the
    /// data client to requests in arrival order.
    /// </summary>
    class IPBasedProtocol : PTZProtocol
    {
        internal IPBasedProtocol(IDataProvider dataout, IDataClient datain, NamedValue[] options): base(dataout, datain, options)
        {
            // Every incoming message is queued, including replies to commands that are sent
            // without waiting for a response.
            datain.DataReceived += new DataEventHandler(OnDataReceived);
        }

        /// <summary>
        /// Holds deserialised replies until RequestCommand takes them, one reply per request.
        /// </summary>
        private BlockingQueue m_messQueue = new BlockingQueue();

        // PTZProtocol: Required by base class

        #region PTZProtocol Overrides

        #region Address control

        public override bool SetAddress(int address)
        {
            PTZXMLCommand cmd = new PTZXMLCommand();
            cmd.Command = PTZXMLType.SetAddress;
            cmd.Address = address;
            SendCommand(cmd);
            // Always returns true because the command is sent without waiting for any
            // acknowledgement.
            return true;
        }

        #endregion

        #region Directional controls

        public override bool SetDirection(double pan, double tilt, double zoom)
        {
            PTZXMLCommand cmd = new PTZXMLCommand();
            cmd.Command = PTZXMLType.SetDirection;
            cmd.Pan = pan;
            cmd.Tilt = tilt;
            cmd.Zoom = zoom;
            SendCommand(cmd);

            return true;
        }

        #endregion

        #region Equipment-specific controls

        /// <summary>
        /// A single handler serves every listed control name and forwards the name as it is.
        /// </summary>
        [PtzControl("PTZ_MenuMoveDown")]
        [PtzControl("PTZ_MenuDisplayMenu")]
        [PtzControl("PTZ_AbsoluteGetPosition")]
        [PtzControl("PTZ_MenuMoveLeft")]
        [PtzControl("PTZ_MenuMoveRight")]
        [PtzControl("PTZ_FocusNear")]
        [PtzControl("PTZ_FocusFar")]
        [PtzControl("PTZ_FocusStop")]
        [PtzControl("PTZ_IrisOpen")]
        [PtzControl("PTZ_IrisClose")]
        [PtzControl("PTZ_IrisStop")]
        [PtzControl("PTZ_MenuSelectItem")] 
        [PtzControl("PTZ_MenuMoveUp")]
        [PtzControl("PTZ_AbsoluteSeekPosition")]
        [PtzControl("PTZ_PresetGetCount")]
        [PtzControl("PTZ_PresetDefinePreset")]
        [PtzControl("PTZ_PresetSeekPreset")]
        [PtzControl("PTZ_MimicGetCount")] 
        [PtzControl("PTZ_MimicStartRecording")]
        [PtzControl("PTZ_MimicStopRecording")]
        [PtzControl("PTZ_MimicStartPlayback")]
        [PtzControl("PTZ_MimicStopPlayback")]
        private object SendControl(string control, object args)
        {
            // create xml command
            PTZXMLCommand xmlcom = new PTZXMLCommand();
            xmlcom.Command = PTZXMLType.Control;
            xmlcom.Control = control;
            xmlcom.Args = args;

            // request command
            PTZXMLCommand xmlret = RequestCommand(xmlcom);

            // return args
            return xmlret.Args;
        }

        #endregion

        #endregion

        /// <summary>
        /// Sends a command.
        /// </summary>
        /// <param name="cmd">The command to send.</param>
        private void SendCommand(PTZXMLCommand cmd)
        {
            lock (SyncRoot)
            {
                // get command as bytes
                byte[] bytes = cmd.Serialise();

                // send blindly
                m_dataout.SendData(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Sends a command and awaits response
        /// </summary>
        /// <param name="cmd">The command to send.</param>
        private PTZXMLCommand RequestCommand(PTZXMLCommand cmd)
        {
            lock (SyncRoot)
            {
                // drop replies left over from earlier commands
                while (m_messQueue.Dequeue(0) != null)
                {
                }

                // get command as bytes
                byte[] bytes = cmd.Serialise();

                // send blindly
                m_dataout.SendData(bytes, 0, bytes.Length);

                // expect response
                return (PTZXMLCommand)m_messQueue.Dequeue(1000);
            }
        }

        private void OnDataReceived(object sender, DataEventArgs e)
        {
            // Data that cannot be parsed is still queued as an Error command, so a waiting request
            // gets a reply slot instead of waiting for the timeout.
            PTZXMLCommand cmd = PTZXMLCommand.Deserialise(e.Data);

            if (cmd == null)
            {
                cmd = new PTZXMLCommand();
                cmd.Command = PTZXMLType.Error;
            }

            // queue things up
            m_messQueue.Enqueue(cmd);
        }
    }

}

/*
 * Sends camera PTZ bytes as framed serial messages over a data channel opened through the access
 * router. EnablePtzChannel issues a start command for the device's /raldetor data path and keeps
 * the resulting media source in m_mChan. OnSendPtzData then wraps each buffer with SetSerial and
 * delivers it with SendData. Until the channel has been enabled, m_mChan is null and SendData
 * silently drops every message.
 */
namespace Galvoza.Raldetor
{
    using System;
    using System.Timers;
    using System.Net.Sockets;
    using System.Collections.Generic;

    using Galvoza.Core.Media;
    using Galvoza.Core.Ptz;
    using Galvoza.Core.Utilities;
    using Galvoza.Core.Access;
    using Galvoza.Core.Media.RTSP;

    public class RaldetorPtzSrcCtrl : BasePtzSrcCtrl
    {
        /// <summary>
        /// Channel source found after the start command; null until EnablePtzChannel finds one.
        /// </summary>
        IMediaSource m_mChan;
        NetNode m_devAddr;

        //Needed to open the ptz chanel
        string m_strUserName;
        string m_strPassword;
        string m_nCamera;


        /// <summary>
        /// Initialization of class members
        /// </summary>
        /// <param name="devAddr"></param>
        public RaldetorPtzSrcCtrl(NetNode devAddr, string strUsername, string strPassword, string strCamera)
            : base(null)
        {
            // Keyframe requests are accepted and ignored.
            SetKeyFrameRequestHandler(new KeyframeRequestHandler(OnKeyframeRequest));

            m_devAddr = devAddr;
            m_strUserName = strUsername;
            m_strPassword = strPassword;
            m_nCamera = strCamera;
        }

        /// <summary>
        /// Passive delegate
        /// </summary>
        private void OnKeyframeRequest()
        {
        }

        protected override void OnSendPtzData(object sender, byte[] buffer)
        {
            SetSerial(buffer);
        }

        /// <summary>
        /// The start command's response is not examined; success is judged only by whether the
        /// router can then return a source for the same path.
        /// </summary>
        protected override bool EnablePtzChannel()
        {
            if (Protocol == null)
                throw new ArgumentException("Protocol can not be null!");

            string strTarget = string.Format("/{0}/{1}/data/source/data",
                "raldetor",
                m_devAddr);

            AccCmd ptzCmd = new AccCmd("start", strTarget);
            ptzCmd.AddParam("srcType", "raldetorsrc");
            ptzCmd.AddParam("username", m_strUserName);
            ptzCmd.AddParam("password", m_strPassword);
            AccRouter ar = AccRouter.GetInstance();
            ar.SendCommand(ptzCmd);
            // If the start fails, this may be null, and the channel is then reported as not enabled.
            m_mChan = ar.GetMediaSource(strTarget);
            return m_mChan != null;
        }

        protected override bool DisablePtzChannel()
        {
            if (Protocol == null)
                throw new ArgumentException("Protocol can not be null!");

            return false;
        }

        /// <summary>
        /// Returns a copy of the offered list unchanged, so every protocol stays available.
        /// </summary>
        protected override string[] FilterProtocols(string[] protocols)
        {
            List<string> filteredProtocols = new List<string>(protocols);

            return filteredProtocols.ToArray();
        }

        #region Command writing functions
        /// <summary>
        /// Frame layout: four header bytes, the fourth holding the payload length, then the
        /// payload, then one checksum byte. Example: a 3-byte payload gives an 8-byte frame with
        /// the payload at indexes 4 to 6 and the checksum at 7. Payloads over 50 bytes and send
        /// failures return false, and success returns true, boxed as object.
        /// </summary>
        private object SetSerial(byte[] abSerialData)
        {
            if (abSerialData.Length > 50)
                return false;

            byte[] abMess = new byte[abSerialData.Length + 5];
            abMess[0] = 255;
            abMess[1] = 65;
            abMess[2] = 0;
            abMess[3] = (byte) abSerialData.Length;

            //將數據抄到數組中

            Array.Copy(abSerialData, 0, abMess, 4, abSerialData.Length);
            
            abMess[abMess.Length-1] = CheckSum(abMess);
            try
            {
                SendData(abMess);
            }
            catch
            {
                return false;
            }
            return true;
        }
        private void SendData(byte[] message)
        {
            // "ptzdata" is the RTSP data stream's own control; its SourceControl is the session's.
            if (m_mChan is ClientMediaSession)
                ((ClientMediaSession)m_mChan).Control("ptzdata", message);
            else if (m_mChan != null)
                m_mChan.SourceControl.Control("ptzdata", message);
        }

        /// <summary>
        /// XORs every byte; the last slot is still zero when SetSerial calls this, so the result
        /// equals the XOR of the header and payload bytes.
        /// </summary>
        private byte CheckSum(byte[] data)
        {
            byte checkSum = 0;
            try 
            {
            for (int i = data.Length-1; i >= 0; i--)
                checkSum ^= data[i];
            return checkSum;
            }
            catch 
            {
                return 0x00;
            }
        }

        #endregion
    }
}

using System;
using System.Text;
using System.Net.Sockets;
using JaldeMex.CCTV;
using Galvoza.Shared;

namespace JaldeMex.CCTV.NetDevice.Ixravel
{
    /// <summary>
    /// A Devices class.
    /// Support one 4 Encoder Tx branch, with a fixed 1:1 relationship
    /// </summary>
    [RCNetDeviceAttribute(DevTypeID, "PelviVel.Devices.SubType.DVR")]
    internal sealed class IxravelDev4Tx1Input : IxravelDev
    {
        public const string DevTypeID = "7564DA462D574e56A3257C4168CCC1D2";

        /// <summary>
        /// Fixed layout of four video inputs and sixteen trigger inputs. Both services are sized
        /// from these counts before they are registered.
        /// </summary>
        public IxravelDev4Tx1Input(RCDevice device) : base(device)
        {
            m_vidInputs = 4;
            m_trigInputs = 16;
            m_liveSvc = new IxravelLiveSvc(m_vidInputs);
            m_trigSvc = new IxravelTrigSvc((uint)m_trigInputs);
        
            RegisterService(m_liveSvc);
            RegisterService(m_trigSvc);

        }
        #region Internal Functions

        /// <summary>
        /// The start time is converted to local time and then to ticks, so the same UTC instant
        /// gives different targets on hosts in different time zones.
        /// </summary>
        internal override string GetPlaybackTarget(int index, string playID, DateTime startTimeUtc)
        {
            // The ixravel devices has a fixed structure of 4 encoders on 1 server, 
            // This should be the encoders item in the video resource group
            return string.Format("/ixravel/{0}/video/source/adv601/{1}/{2}/{3}", NetworkAddress, index, startTimeUtc.ToLocalTime().Ticks, playID);
        }



        /// <summary>
        /// non-verifying function for retriving target for stream requests
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        internal override string GetDeviceTarget(int index)
        {
            // The index is put into the path without a check, so a bad index gives a bad target
            // instead of an error.
            return string.Format("/ixravel/{0}/video/source/adv601/{1}", NetworkAddress, index); 
        }

        #endregion
    }
}

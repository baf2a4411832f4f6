/*
 * Camera device that checks whether the device can be reached by building an RTSP client session
 * over UDP and then disposing it. The constructor fills in a missing username or password with a
 * default, publishes a configuration page address, registers the live and state services, and
 * starts the keepalive check last. Both the liveness probe and reconnection call QueryDevice,
 * which updates the connected state and raises a comms event on every call.
 */
using System;
using System.Net;
using Galvoza.Core.DataConn;
using Galvoza.Core.Media;
using Galvoza.Core.Media.RTSP;
using Galvoza.Core.Media.RTP;
using JaldeMex.CCTV;

namespace JaldeMex.CCTV.NetDevice.Drabevex {
    [RCDevConfigNetworkAddress(2), RCDevConfigUsername(0), RCDevConfigPassword(1)]
	[RCNetDevice(DevTypeID, DevSubType)]
	internal sealed class DrabevexDevice : RCNetDeviceBase {

		public const string DevTypeID = "3C2F7450D4CD4950A0162DD8AC597CC8";
		public const string DevSubType = "PelviVel.Devices.SubType.Camera";
        private const string DEFAULT_USERNAME = "admin";
        private const string DEFAULT_PASSWORD = "admin";
        public const int VideoInputs = 1;

		private DrabevexLiveService m_liveSvc;
		private DrabevexStateService m_stateSvc;

		public DrabevexDevice(RCDevice device) : base(device) {
			m_liveSvc = new DrabevexLiveService(VideoInputs);
			m_stateSvc = new DrabevexStateService();

            // A missing parameter is replaced by the default and written back with SetParam, so
            // later GetStringParam reads return it.
            string username = GetStringParam("PelviVel.Devices.Param.Username.String");
            if (username == null)
            {
                username = DEFAULT_USERNAME;
                SetParam(RCParam.FromStringPair("PelviVel.Devices.Param.Username.String", username));
            }

            string password = GetStringParam("PelviVel.Devices.Param.Password.String");
            if (password == null)
            {
                password = DEFAULT_PASSWORD;
                SetParam(RCParam.FromStringPair("PelviVel.Devices.Param.Password.String", password));
            }

            RCParam conf = new RCParam("PelviVel.Devices.Param.ConfigUrl.String", 
                string.Format("http://{0}/adm/index.html", NetworkAddress));
            SetParam(conf);

			// The keepalive check starts only after the parameters and both services are in place.
			RegisterService(m_liveSvc);
			RegisterService(m_stateSvc);

			StartKeepaliveCheck();
		}

		protected internal override bool DoDeviceReconnect() {
			return QueryDevice();
		}


		protected internal override bool IsDeviceAlive {
			get { return QueryDevice(); }
		}


		private void QueryCallback(object o) {
		}

		/// <summary>
		/// Returns true when an RTSP session can be constructed against the device. The session is
		/// disposed in finally either way and is never used for media.
		/// </summary>
		private bool QueryDevice() {
			RtspClientSession session = null;
            try
            {
                // Setup
                string remoteAddress = string.Format("{0}:{1}", this.NetworkAddress,
                    NetworkPort != -1 ? NetworkPort : RCTransportConst.RTSP.DefaultPort);
                string controlPath = "/mpeg4/media.amp";

                // prefix with RTSP, name with IPAddress
                // No really, this is required
                string fileAddress = string.Format("/RTSP/UDP/{0}/video/source{1}",
                    remoteAddress, controlPath);

                // For address cam1 with NetworkPort 8554, remoteAddress is cam1:8554 and
                // fileAddress is /RTSP/UDP/cam1:8554/video/source/mpeg4/media.amp, which then
                // gains the /mediastream prefix; a NetworkPort of -1 uses the RTSP default port
                // instead.
                string fileAddressRtsp = string.Format("/mediastream{0}", fileAddress);

                session = new RtspClientSession(ConnectionProtocol.UDP, remoteAddress, controlPath,
                    fileAddressRtsp, fileAddress, Username, Password);
            }
            catch
            {
                // if our calls to GetState/SetState are missing locks/mutexes,
                // that is their problem, not ours.
                if (m_stateSvc.GetState("PelviVel.Devices.States.Connected"))
                    m_stateSvc.SetState("PelviVel.Devices.States.Connected", false);

                // The connected flag is written only when it changes, but CommsLost is raised on
                // every failed query.
                RaiseEvent(DeviceID, "PelviVel.Devices.Event.CommsLost");

                return false;
            }
            finally
            {
                if (session != null)
                    session.Dispose();
            }

            if (!m_stateSvc.GetState("PelviVel.Devices.States.Connected"))
                m_stateSvc.SetState("PelviVel.Devices.States.Connected", true);

            // CommsRestored is likewise raised on every successful query, not only on the
            // transition.
            RaiseEvent(DeviceID, "PelviVel.Devices.Event.CommsRestored");

            return true;
        }
	}
}

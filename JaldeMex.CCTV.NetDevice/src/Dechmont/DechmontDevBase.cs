/*
 * Base for Dechmont device types. The constructor builds a live service sized by the input count
 * and a state service, and registers both. It publishes a config URL made from the network
 * address, creates the Ping and starts a keepalive check with a 2000 ms period. DoDeviceReconnect
 * and IsDeviceAlive both end in QueryDevice, which pings the device and keeps the Connected state
 * in the state service. IsDeviceAlive first tries an HTTP motion-result query whose failures are
 * ignored.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Timers;
using System.Text.RegularExpressions;

using Timer = System.Timers.Timer;
using JaldeMex.CCTV;

namespace JaldeMex.CCTV.NetDevice.Dechmont
{
	internal abstract class DechmontDevBase : RCNetDeviceBase
	{
		/// <summary>
		/// Keepalive period in milliseconds, passed to StartKeepaliveCheck.
		/// </summary>
		private const int DEVICE_QUERY_PERIOD_MS = 2000;

		#region Members
        private DechmontLiveService m_liveSvc;
        private DechmontStateService m_stateSvc;
        private Ping m_ping;
		#endregion

		#region Construction
		protected DechmontDevBase(RCDevice device, int videoInputs) : base(device) {
			
			// Build our internal services and register them
            m_liveSvc = new DechmontLiveService(videoInputs);
            m_stateSvc = new DechmontStateService();

			RegisterService(m_liveSvc);
			RegisterService(m_stateSvc);
			
			// Set the relevant params
			RCParam configUrl = new RCParam(RCConst.Param.Device.ConfigUrl, String.Format("http://{0}/", NetworkAddress));
			SetParam(configUrl);

			// Start the alarm monitor
            m_ping = new Ping();
			// The Ping is created before StartKeepaliveCheck so that m_ping is already set before
			// any call to QueryDevice that the check may lead to.
			StartKeepaliveCheck(DEVICE_QUERY_PERIOD_MS);
		}

		/// <summary>
		/// A ping is only treated as failed if two sends in a row fail. Connected is cleared and
		/// CommsLost raised only when it was set, and CommsRestored is raised only when it goes
		/// from false to true. Repeated failures or successes therefore raise no further events.
		/// Returns whether the device answered.
		/// </summary>
		private bool QueryDevice() {
            PingReply reply = m_ping.Send(base.NetworkAddress);
            if (reply.Status != IPStatus.Success) {
                reply = m_ping.Send(base.NetworkAddress);   // Try again immediately - prevents false negative!
                if (reply.Status != IPStatus.Success) {
                    if (m_stateSvc.GetState(RCConst.DevStates.Connected)) {
                        m_stateSvc.SetState(RCConst.DevStates.Connected, false);
                        RaiseEvent(DeviceID, RCDevConst.Events.CommsLost);
                    }

                    return false;
                }
            }

            // Didn't exit if not connected - we are fine
            if (!m_stateSvc.GetState(RCConst.DevStates.Connected)) {
                m_stateSvc.SetState(RCConst.DevStates.Connected, true);
                RaiseEvent(DeviceID, RCDevConst.Events.CommsRestored);
            }

            return true;
		}
		#endregion

		#region RCNetDeviceBase overrides
		protected override void Dispose(bool isDisposing) {
			try {
			} finally {
				base.Dispose(isDisposing);
			}
		}

		protected override internal bool DoDeviceReconnect() {
            return QueryDevice();
		}
		
		/// <summary>
		/// Any exception from the motion check is discarded, so the returned liveness depends only
		/// on QueryDevice.
		/// </summary>
		protected override internal bool IsDeviceAlive {
            get {

                try {
                    CheckForMotionAlarm();
                }
                catch {
                }

                return QueryDevice();
            }
		}
		#endregion

		#region Private methods
        /// <summary>
        /// Sends a GET for /get?mdresult with the device credentials. It reads a text/plain body of
        /// positive Content-Length as ASCII and takes everything after "mdresult=". Any value other
        /// than exactly "no motion" raises a MotionDetection event. For example, "mdresult=no
        /// motion" raises nothing. All errors are swallowed.
        /// </summary>
        protected void CheckForMotionAlarm() {

            HttpWebResponse webResponse = null;
            try {

                // We need to query the device in a shamelessly hacked way to get motion alarms
                string queryUrl = String.Format("http://{0}/get?mdresult", NetworkAddress);
                HttpWebRequest webRequest = WebRequest.Create(queryUrl) as HttpWebRequest;
                webRequest.Credentials = new NetworkCredential(Username, Password);
                webResponse = webRequest.GetResponse() as HttpWebResponse;

                // A missing, empty, unknown-length (-1) or non-text/plain response is ignored
                // without raising anything.
                if (webResponse != null && webResponse.ContentType == "text/plain" && webResponse.ContentLength > 0) {
                    System.IO.Stream s = webResponse.GetResponseStream();
                    byte[] buff = new byte[webResponse.ContentLength];
                    s.Read(buff, 0, (int) webResponse.ContentLength);
                    string resultData = System.Text.Encoding.ASCII.GetString(buff);

                    Regex regex = new Regex("mdresult=(.*)$");
                    Match match = regex.Match(resultData);
                    // If the body has no "mdresult=" the match fails, Captures[0] throws, and the
                    // catch below drops it, so no event is raised.
                    string motionDetection = match.Groups[1].Captures[0].Value.ToString();

                    if (motionDetection != "no motion") {
                        // This is the shamelessly dodgy bit - rais a motion detection alarm
                        RaiseEvent(DeviceID, RCConst.CoreEvents.MotionDetection);
                    }
                }

            } catch {
            } finally {
                // The response is closed in finally so that it is released even when reading or
                // parsing throws.
                if (webResponse != null) webResponse.Close();
            }
        }
        #endregion
	}
}

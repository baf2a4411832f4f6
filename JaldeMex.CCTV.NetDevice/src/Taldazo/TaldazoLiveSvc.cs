using Galvoza.Taldazo;

namespace JaldeMex.CCTV.NetDevice.Taldazo
{
    /// <summary>
    /// Exposes the recorder's cameras as live sources. Count, names, types and states are replaced
    /// together under SyncRoot so readers see a consistent set.
    /// </summary>
    sealed class TaldazoLiveSvc : RCLiveServiceBase
    {
        private uint m_nCamCount;
        private string[] m_aCamNames;
        private uint[] m_aCamTypes;
        private uint[] m_aCamStates;

        public TaldazoLiveSvc()
        {
        }

        public TaldazoLiveSvc(uint camCount, string[] camNames, uint[] camTypes, uint[] camStates)
        {
            m_nCamCount = camCount;
            m_aCamNames = camNames;
            m_aCamTypes = camTypes;
            m_aCamStates = camStates;
        }

        protected override string GetDeviceTarget(int index)
        {
            return string.Format("/taldazo/{0}/video/source/mjpeg/{1}",
                this.FullNetworkAddress,
                index);
        }

        /// <summary>
        /// The camera events that TaldazoDev16Input raises for a camera.
        /// </summary>
        public override string[] GetRaisableEvents(int index)
        {
            return new string[]
            {
                "PelviVel.Devices.Event.VideoLost",
                "PelviVel.Devices.Event.VideoRestored",
                "PelviVel.Devices.Event.MotionDetection",
                "PelviVel.Devices.Event.MotionStopped",
                "PelviVel.Recording.Event.RCRecording.Started",
                "PelviVel.Recording.Event.RCRecording.Stopped"
            };
        }

        /// <summary>
        /// Stores the caller's arrays by reference, as TaldazoTrigSvc does.
        /// </summary>
        public void UpdateCameraInformation(uint camCount, string[] camNames, uint[] camTypes, uint[] camStates)
        {
            using (SyncRoot.Enter())
            {
                m_nCamCount = camCount;
                m_aCamNames = camNames;
                m_aCamTypes = camTypes;
                m_aCamStates = camStates;
            }
        }

        public override int Count
        {
            get
            {
                int source;
                using (SyncRoot.Enter())
                {
                    source = (int)m_nCamCount;
                }
                return source;
            }
        }

        public void UpdateCameraState(uint nCamID, uint nNewState)
        {
            using (SyncRoot.Enter())
            {
                // IDs outside the known cameras, or before any states are set, are ignored.
                if (m_aCamStates != null && nCamID < m_aCamStates.Length)
                {
                    m_aCamStates[nCamID] = nNewState;
                }
            }
        }

        /// <summary>
        /// A camera is active unless its state reports no signal, disabled or not connected;
        /// unknown indexes are inactive.
        /// </summary>
        public bool IsDeviceActive(int nIndex)
        {
            using (SyncRoot.Enter())
            {
                if (m_aCamStates == null || nIndex < 0 || nIndex >= m_aCamStates.Length)
                {
                    return false;
                }
                return (m_aCamStates[nIndex] &
                    (uint)(CMS_CMASTATE.NOSIGANL | CMS_CMASTATE.DISABLED | CMS_CMASTATE.NOTCON)) == 0;
            }
        }
    }
}

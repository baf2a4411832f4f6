using System;

using Galvoza.Core.Data;
using Galvoza.Core.Media;
using Galvoza.Shared;

namespace Galvoza.Daldalia {
    /// <summary>
    /// Live video of one capture device, encoded into the source's media type.
    /// </summary>
    internal class WWoodMedSrc : BaseMedSrc {
        #region Member variables

        private int             m_iDevice;
        private NamedValue[]    m_nvHints;
        private DSCapture       m_capture = null;
        private DSEncoder       m_encoder = null;

        #endregion

        #region API

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Source name</param>
        /// <param name="iDevice">Index of the video capture device</param>
        /// <param name="desc">Media description of the encoded video</param>
        /// <param name="nvHints">Parameters of the start command (transFramerate, transWidth, transHeight and the encoder's)</param>
        public WWoodMedSrc (string name, int iDevice, MediaDescription desc, NamedValue[] nvHints) : base(name, desc) {
            m_iDevice = iDevice;
            m_nvHints = nvHints;
        }

        #endregion

        #region BaseMedSrc

        protected override bool IsStarted {
            get { return m_capture != null; }
        }

        /// <summary>
        /// Open the capture device and run it into the encoder
        /// </summary>
        protected override void StartStreaming () {
            int iFrameRate = 0, iWidth = 0, iHeight = 0;

            if (m_nvHints != null) {
                foreach (NamedValue nv in m_nvHints) {
                    switch (nv.Name) {
                        case PARAMS.TRANS_FRAMERATE: iFrameRate = Convert.ToInt32(nv.Value); break;
                        case PARAMS.TRANS_WIDTH: iWidth = Convert.ToInt32(nv.Value); break;
                        case PARAMS.TRANS_HEIGHT: iHeight = Convert.ToInt32(nv.Value); break;
                    }
                }
            }

            m_capture = new DSCapture(m_iDevice, iFrameRate, iWidth, iHeight);
            m_encoder = new DSEncoder(Description, m_capture.Width, m_capture.Height, m_nvHints, new OnMediaFrame(OnMediaFrame));
            m_capture.Start(m_encoder);
        }

        protected override void Dispose (bool disposing) {
            try {
                if (disposing) {
                    if (m_capture != null) {
                        m_capture.Dispose();
                        m_capture = null;
                    }
                    if (m_encoder != null) {
                        m_encoder.Dispose();
                        m_encoder = null;
                    }
                }
            }
            finally {
                base.Dispose(disposing);
            }
        }

        #endregion

        /// <summary>
        /// An encoded frame from the encoder
        /// </summary>
        private void OnMediaFrame (MediaPacket mPacket) {
            SendMediaToSinks(mPacket);
        }
    }
}

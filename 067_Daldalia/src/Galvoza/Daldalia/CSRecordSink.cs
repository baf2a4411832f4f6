/*
 * Binds a csrec recording to the life of its source. On registration it builds codec session
 * parameters from the source's description and creates and starts an encoded file node. Each later
 * media packet is transcoded into that node under SyncRoot. Unregistering the source disposes the
 * sink, which releases the node once. m_nEncodedFile is the state shared by these steps.
 */
using System;
using System.Collections;

using Galvoza.Core.Access;
using Galvoza.Core.Codecs;
using Galvoza.Core.Media;
using Galvoza.Shared;

namespace Galvoza.Daldalia {
    /// <summary>
    /// Writes the media of its source into a csrec file through the CodecManager. The file is
    /// created when the source registers and closed when it unregisters or the sink is disposed.
    /// </summary>
    internal class CSRecordSink : BaseMedSink {
        #region Member variables

        private string              m_strFileName;
        /// <summary>
        /// AUTO adds no SignalFormat parameter; any other value goes to the encoder as a 4-byte
        /// integer.
        /// </summary>
        private int                 m_nSignalFormat = (int)SignalFormat.AUTO;
        private MediaDescription    m_descIn;
        /// <summary>
        /// Handle of the CodecManager file node; -1 means none, either before registration, after a
        /// failed create or after disposal.
        /// </summary>
        private int                 m_nEncodedFile = -1;

        #endregion

        #region API

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="strTarget">Sink name (the access target)</param>
        /// <param name="strFileName">File to write</param>
        /// <param name="options">Parameters of the start command (AccParam); fileSignalFormat is used</param>
        public CSRecordSink (string strTarget, string strFileName, ICollection options) : base(strTarget) {
            m_strFileName = strFileName;

            if (options != null) {
                foreach (AccParam param in options) {
                    // When the same name appears more than once, the last value wins, since each
                    // match overwrites the field.
                    if (param.Name == "fileSignalFormat") m_nSignalFormat = Convert.ToInt32(param.Value);
                }
            }
        }

        #endregion

        #region BaseMedSink

        protected override void OnSourceRegister () {
            base.OnSourceRegister();
            m_descIn = AsIMediaSink.Source.Description;

            SessionParamBuilder sessionParms = new SessionParamBuilder();
            try {
                if (m_nSignalFormat != (int)SignalFormat.AUTO) {
                    sessionParms.AddEncodeParam("SignalFormat", BitConverter.GetBytes(m_nSignalFormat), 4);
                }
                // The decode side is described by the source's own format parameters, so the file
                // node can read the packets as they arrive.
                sessionParms.AddMediaSpecificDecodeParams(m_descIn, m_descIn.FormatParameters);

                m_nEncodedFile = CodecManager.CreateEncodedFile((int)m_descIn.MediaFamily, (int)m_descIn.MinorType, (int)m_descIn.MajorType,
                    (int)FileFormat.FFMT_CSREC, 0, 0,
                    sessionParms.DecoderParameters.ToArray(), sessionParms.DecoderParameters.Count,
                    sessionParms.EncoderParameters.ToArray(), sessionParms.EncoderParameters.Count,
                    1, m_strFileName, null, IntPtr.Zero);
                // Throwing here leaves m_nEncodedFile negative, so ImplSendMedia drops every
                // packet; the finally still disposes the builder.
                if (m_nEncodedFile < 0) {
                    throw new InvalidOperationException("CSRecordSink - Failed to create file " + m_strFileName);
                }

                // The codec information that Start returns is not needed by the file.
                IntPtr pCodecInfo;
                int nInfoLen;
                CodecManager.Start(m_nEncodedFile, 0, out pCodecInfo, out nInfoLen);
            }
            finally {
                sessionParms.Dispose();
            }
        }

        protected override void OnSourceUnregister () {
            base.OnSourceUnregister();
            // Disposing resets the handle to -1, so a later Dispose call finds nothing to release.
            Dispose();
        }

        protected override bool ImplCanHandle (MediaDescription desc) {
            return true;
        }

        protected override void ImplControlSink (MediaSnkCtrl ctrl, object data) {
        }

        /// <summary>
        /// Write one packet; format changes and RTP control packets are not media
        /// </summary>
        protected override void ImplSendMedia (MediaPacket mPacket) {
            // The packet is skipped if either flag bit is set, and this check runs before the lock
            // is taken.
            if ((mPacket.Type & (PacketType.FormatChange | PacketType.PKT_RTPCTRL)) != 0) return;

            lock (SyncRoot) {
                // Packets that arrive before registration or after disposal are dropped here
                // without logging.
                if (m_nEncodedFile < 0) return;

                SessionParamBuilder decodeParms = new SessionParamBuilder();
                try {
                    // The decode parameters come from each packet's own media parameters, not from
                    // the description taken at registration.
                    decodeParms.AddMediaDecodeParams(mPacket.MediaParameters);

                    IntPtr pOut, pInfo;
                    int nOutLen, nInfoLen;
                    uint wFlags;
                    ulong nTimestamp;
                    // The transcoder's output buffer, flags and timestamp are not used; only the
                    // success result is checked.
                    if (!CodecManager.TranscodeMediaDataEx(m_nEncodedFile, mPacket.MediaData, (int)mPacket.PayloadOffset, (int)mPacket.PayLoadLength,
                            1, mPacket.ProfileInformation.Timestamp, (uint)mPacket.Type,
                            decodeParms.DecoderParameters.ToArray(), decodeParms.DecoderParameters.Count,
                            out pOut, out nOutLen, out wFlags, out nTimestamp, out pInfo, out nInfoLen)) {
                        // A failed write is logged and the packet is lost; the sink keeps
                        // accepting later packets.
                        Core.Logging.LOG.ERROR_SDK("CSRecordSink - Failed to write to {0}", m_strFileName);
                    }
                }
                finally {
                    decodeParms.Dispose();
                }
            }
        }

        protected override void Dispose (bool disposing) {
            try {
                base.Dispose(disposing);
            }
            finally {
                // The lock makes sure ImplSendMedia cannot be using the handle while it is being
                // released. The finally releases the node even if the base Dispose throws.
                lock (SyncRoot) {
                    if (m_nEncodedFile >= 0) {
                        CodecManager.DisposeMediaNode(m_nEncodedFile);
                        m_nEncodedFile = -1;
                    }
                }
            }
        }

        #endregion
    }
}

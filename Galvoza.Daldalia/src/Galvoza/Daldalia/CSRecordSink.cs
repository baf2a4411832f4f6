using System;
using System.Collections;
using System.IO;
using System.Text;

using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Galvoza.Core.Media.Recording;
using Galvoza.Shared.Data;

namespace Galvoza.Daldalia {
    /// <summary>
    /// Records the media of its source into a temporary recording and, when the sink is disposed,
    /// writes it with its recording information into the file, in the form that the record server
    /// imports (as its ExportSessionToStream writes a session), and removes the temporary recording.
    /// The file is created with the sink, so an export that can't write it fails at its start.
    /// </summary>
    internal class CSRecordSink : BaseMedSink {
        #region Member variables

        private FileStream          m_output;
        private string              m_strRecID = Guid.NewGuid().ToString("N");
        private MediaPacket         m_last;
        private MediaRecorder       m_recorder;
        private MediaFileContainer  m_recFile;
        private NmrRecSet           m_recset;

        #endregion

        #region API

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="strTarget">Sink name (the access target)</param>
        /// <param name="strFileName">File to write</param>
        /// <param name="options">Parameters of the start command (AccParam); none is used by the recording</param>
        public CSRecordSink (string strTarget, string strFileName, ICollection options) : base(strTarget) {
            m_output = File.Create(strFileName);
        }

        #endregion

        #region BaseMedSink

        protected override void OnSourceRegister () {
            base.OnSourceRegister();

            // As the record server records a segment: one chunk, no throttle
            m_recorder = new MediaRecorder(UInt64.MaxValue, UInt32.MaxValue, UInt32.MaxValue, 0, 0,
                Path.Combine(Path.GetTempPath(), m_strRecID + ".rec"), SinkName, null, true, true, null, false, false);
            m_recFile = m_recorder.CreateRecorder();
            m_recorder.RegisterSource(AsIMediaSink.Source);
        }

        protected override void OnSourceUnregister () {
            base.OnSourceUnregister();
            Dispose();
        }

        protected override bool ImplCanHandle (MediaDescription desc) {
            return true;
        }

        /// <summary>
        /// The recorder takes the controls; the recording information that the record server's
        /// ExportSegment hands with ExportCancel at the end of the export is kept for the file
        /// </summary>
        protected override void ImplControlSink (MediaSnkCtrl ctrl, object data) {
            lock (SyncRoot) {
                if (m_recorder == null) return;

                m_recorder.ControlSink(ctrl, data);
                if (ctrl == MediaSnkCtrl.ExportCancel) m_recset = data as NmrRecSet;
            }
        }

        /// <summary>
        /// Write one packet; format changes and RTP control packets are not media
        /// </summary>
        protected override void ImplSendMedia (MediaPacket mPacket) {
            if ((mPacket.Type & (PacketType.FormatChange | PacketType.PKT_RTPCTRL)) != 0) return;

            lock (SyncRoot) {
                if (m_recorder != null) m_recorder.SendMedia(mPacket);
                m_last = mPacket;
            }
        }

        protected override void Dispose (bool disposing) {
            try {
                base.Dispose(disposing);
            }
            finally {
                lock (SyncRoot) {
                    if (m_recorder != null) {
                        try {
                            if (disposing) WriteExport();
                        }
                        finally {
                            m_recorder.Dispose();
                            m_recorder = null;

                            ArrayList files = m_recFile.MediaFileNames;
                            files.Add(m_recFile.IndexFileName);
                            m_recFile.Close();
                            foreach (string file in files) File.Delete(file);
                        }
                    }
                    // A sink whose file could not be created is finalized with none to close
                    if (m_output != null) m_output.Close();
                }
            }
        }

        /// <summary>
        /// Writes the recording with its information as the record server's ExportSessionToStream
        /// writes a session: "CS08", the total size, the file count, the information's XML, each
        /// file (the index file first) by name and size, and "END ".
        /// </summary>
        private void WriteExport () {
            // The recorder writes a frame once the next begins: two empty frames after the last write the last two
            for (ulong n = 1; m_last != null && n <= 2; n++) {
                SrcProfInfo info = m_last.ProfileInformation;
                MediaPacket end = new MediaPacket(new SrcProfInfo(info.Description, info.Timestamp + n * info.PacketFrameDuration), new byte[0]);
                end.Type = PacketType.PKT_STARTOFFRAME | PacketType.PKT_ENDOFFRAME;
                m_recorder.SendMedia(end);
            }
            m_recorder.StopRecording();

            // An export that hands no recording information (ExportClient's) gets one of what was recorded
            if (m_recset == null) {
                DateTime start = new DateTime((long)m_recFile.CreationTime).ToLocalTime();
                m_recset = new NmrRecSet();
                m_recset.Recs.AddRecsRow(m_strRecID, m_recFile.IndexFileName, start, start,
                    new DateTime((long)m_recFile.EndTime).ToLocalTime(), true, true, m_recorder.Source.SourceName);
            }
            m_recset.Recs[0].Location = m_recFile.IndexFileName;
            // The export is a recording of its own, named as its files are, which an import renames together
            m_recset.Recs[0].RecID = m_strRecID;
            StringWriter str = new StringWriter();
            m_recset.WriteXml(str);
            string strRecInf = str.ToString();

            ArrayList files = m_recFile.MediaFileNames;
            files.Insert(0, m_recFile.IndexFileName);

            long totalSz = 8 + Encoding.UTF8.GetByteCount(strRecInf) + 4 + 8 + 4 + 8;
            foreach (string file in files) {
                totalSz += new FileInfo(file).Length + Encoding.UTF8.GetByteCount(file) + 16;
            }

            using (FileStream output = m_output) {
                output.Write(Encoding.ASCII.GetBytes("CS08"), 0, 4);
                output.Write(BitConverter.GetBytes(totalSz), 0, 8);
                output.Write(BitConverter.GetBytes((long)files.Count), 0, 8);

                byte[] data = Encoding.UTF8.GetBytes(strRecInf);
                output.Write(BitConverter.GetBytes((long)data.Length), 0, 8);
                output.Write(data, 0, data.Length);

                foreach (string file in files) {
                    data = Encoding.UTF8.GetBytes(Path.GetFileName(file));
                    output.Write(BitConverter.GetBytes((long)data.Length), 0, 8);
                    output.Write(data, 0, data.Length);

                    using (FileStream fr = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                        output.Write(BitConverter.GetBytes(fr.Length), 0, 8);
                        fr.CopyTo(output);
                    }
                }

                output.Write(Encoding.ASCII.GetBytes("END "), 0, 4);
            }
        }

        #endregion
    }
}

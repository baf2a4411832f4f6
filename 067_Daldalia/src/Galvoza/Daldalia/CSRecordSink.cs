using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Text;

using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Galvoza.Core.Media.Recording;

namespace Galvoza.Daldalia {
    /// <summary>
    /// Records the media of its source (a segment of a recording) into a temporary recording, and
    /// writes it with the recording information it is handed at the end of the export into the
    /// file, in the form that the record server imports (as its ExportSessionToStream writes a
    /// session). The temporary recording is removed when the sink is disposed.
    /// </summary>
    internal class CSRecordSink : BaseMedSink {
        #region Member variables

        private string              m_strFileName;
        private MediaRecorder       m_recorder;
        private MediaFileContainer  m_recFile;

        #endregion

        #region API

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="strTarget">Sink name (the access target)</param>
        /// <param name="strFileName">File to write</param>
        /// <param name="options">Parameters of the start command (AccParam); none is used by the recording</param>
        public CSRecordSink (string strTarget, string strFileName, ICollection options) : base(strTarget) {
            m_strFileName = strFileName;
        }

        #endregion

        #region BaseMedSink

        protected override void OnSourceRegister () {
            base.OnSourceRegister();

            // As the record server records a segment: one chunk, no throttle
            m_recorder = new MediaRecorder(UInt64.MaxValue, UInt32.MaxValue, UInt32.MaxValue, 0, 0,
                Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".rec"), SinkName, null, true, true, null, false, false);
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
        /// The recorder takes the controls; at the end of the export the recording is written
        /// with the recording information (NmrRecSet) handed with ExportCancel
        /// </summary>
        protected override void ImplControlSink (MediaSnkCtrl ctrl, object data) {
            lock (SyncRoot) {
                if (m_recorder == null) return;

                m_recorder.ControlSink(ctrl, data);
                if (ctrl == MediaSnkCtrl.ExportCancel && data is DataSet) WriteExport((DataSet)data);
            }
        }

        /// <summary>
        /// Write one packet; format changes and RTP control packets are not media
        /// </summary>
        protected override void ImplSendMedia (MediaPacket mPacket) {
            if ((mPacket.Type & (PacketType.FormatChange | PacketType.PKT_RTPCTRL)) != 0) return;

            lock (SyncRoot) {
                if (m_recorder != null) m_recorder.SendMedia(mPacket);
            }
        }

        protected override void Dispose (bool disposing) {
            try {
                base.Dispose(disposing);
            }
            finally {
                lock (SyncRoot) {
                    if (m_recorder != null) {
                        m_recorder.Dispose();
                        m_recorder = null;

                        ArrayList files = m_recFile.MediaFileNames;
                        files.Add(m_recFile.IndexFileName);
                        m_recFile.Close();
                        foreach (string file in files) File.Delete(file);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the recording with its information as the record server's ExportSessionToStream
        /// writes a session: "CS08", the total size, the file count, the information's XML, each
        /// file (the index file first) by name and size, and "END ".
        /// </summary>
        private void WriteExport (DataSet recset) {
            m_recorder.StopRecording();

            recset.Tables["Recs"].Rows[0]["Location"] = m_recFile.IndexFileName;
            StringWriter str = new StringWriter();
            recset.WriteXml(str);
            string strRecInf = str.ToString();

            ArrayList files = m_recFile.MediaFileNames;
            files.Insert(0, m_recFile.IndexFileName);

            long totalSz = 8 + Encoding.UTF8.GetByteCount(strRecInf) + 4 + 8 + 4 + 8;
            foreach (string file in files) {
                totalSz += new FileInfo(file).Length + Encoding.UTF8.GetByteCount(file) + 16;
            }

            using (FileStream output = File.Create(m_strFileName)) {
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

using System;
using System.Collections;
using System.IO;

namespace Galvoza.Core.Media.RTSP.RTCP
{
    /// <summary>Real Time Control Protocol Source Description.
    /// Source Description is used to link SSRC with RTCP name meaning the
    /// originator of the bytes in a source stream</summary> 
    internal sealed class RTCPSDES : RTCPMsg
    {
        // assumption is made that chunks will be 32 bit payload packed.
        // i.e. a multiple of 4 bytes.
        private ArrayList m_chunks = new ArrayList ();

        // constructors
        public RTCPSDES ()
        {
            // 202 is the source description packet type; only this constructor sets it.
            SetPayloadType (202);
        }
        public RTCPSDES (Stream strm) : base (strm)
        {
            // BlockCount here is whatever the base constructor produced; each chunk reads its own
            // bytes from the stream in order.
            for (int i = 0; i < BlockCount; i ++)
                m_chunks.Add (new RTCPSDESChunk (strm));
        }

        // accessors
        protected override void UpdateLength ()
        {
            // The base length is set first, then every chunk's length is added to it.
            base.UpdateLength ();
            int arrayLen = 0;
            foreach (RTCPSDESChunk chunk in m_chunks)
                arrayLen += chunk.Length;
            SetLength (Length + arrayLen);
        }

        public void AddChunk (RTCPSDESChunk chunk)
        {
            m_chunks.Add (chunk);
        }

        public override void Serialise (Stream strm)
        {
            // The count must be set from the chunk list before the header is written, since the
            // header carries it.
            SetBlockCount (m_chunks.Count);
            base.Serialise (strm);

            foreach (RTCPSDESChunk chunk in m_chunks)
            {
                chunk.Serialise (strm);
            }
        }
    }
}

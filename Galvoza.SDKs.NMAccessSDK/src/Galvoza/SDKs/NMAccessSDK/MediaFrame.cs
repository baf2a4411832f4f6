/*
 * Holds one media frame: a media description plus its own byte array, filled either from a
 * packet's payload or from a memory stream's contents.
 */
using System;
using System.IO;
using Galvoza.Core.Media; 

namespace Galvoza.SDKs.NMAccessSDK
{
    public class MediaFrame
    {
        private MediaDescription m_desc;
        private byte[] m_data; 

        public MediaDescription Description
        {
            get { return m_desc; }
        }

        public byte[] Data
        {
            get { return m_data; }
        }

        public MediaFrame(MediaPacket pkt)
        {
            m_desc = pkt.ProfileInformation.Description;
            m_data = new byte[pkt.PayLoadLength]; 
      
            // Copies only PayLoadLength bytes starting at PayloadOffset, so any bytes in MediaData
            // before the offset are left out.
            Array.Copy (pkt.MediaData, pkt.PayloadOffset, m_data, 0, pkt.PayLoadLength); 
        }

        public MediaFrame(MemoryStream strm, MediaDescription desc)
        {
            m_desc = desc;
            m_data = strm.ToArray (); 
        }
    }
}

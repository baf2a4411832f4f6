/*
 * Copies the bytes of a PSI section it does not parse, from the stream's position up to EndPos,
 * into Data.
 */
using System.IO;


namespace Galvoza.Core.Media.Mpeg2TS.PSI
{
    public class IgnoreSect : PSISectBase
    {
		readonly private byte[] m_data;

        public IgnoreSect(Stream stream, byte id) : base(stream, id)
        {
			int len = (int)((EndPos - stream.Position));
			m_data = new byte[len];
			ReadBytes(m_data, 0, len);
        }

		public byte[] Data
		{
			get { return m_data; }
		}
    }
}

/*
 * Parses a payload that starts with a pointer field, then lets PSISectBase.GetSection read the
 * section from the same stream.
 */
using System.IO;

namespace Galvoza.Core.Media.Mpeg2TS.PSI{
	/// <summary>
	/// Payload carrying a PSI section.
	/// </summary>
	public sealed class PSIPayload:Mp2tsBase{

		private PSISectBase m_psiSect;

		#region constructor

		public PSIPayload(TSPacket tsPacket) : this(tsPacket.Payload){
		}
		
		public PSIPayload(byte[] bytes):this(new MemoryStream(bytes)){
		}

		public PSIPayload(Stream stream):base(stream){
			byte pointerFiled = ReadByte();
			// Skips the number of bytes the pointer field gives; with 0 the section starts at the
			// very next byte.
			SkipBytes(pointerFiled);

			m_psiSect = Galvoza.Core.Media.Mpeg2TS.PSI.PSISectBase.GetSection(stream);
		}

		#endregion

		#region public properties

		public PSISectBase PSISection{
			get{
				return m_psiSect;
			}
		}

		#endregion
	}
}

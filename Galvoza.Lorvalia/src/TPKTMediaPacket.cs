using System;
using System.IO;

namespace Galvoza.Lorvalia
{
	/// <summary>
	/// One RTP packet sent on a TCP media connection: the TPKT frame holds the RTP header and
	/// then the payload.
	/// </summary>
	internal class TPKTMediaPacket : LorvaliaMsg
	{
		public TPKTMediaPacket(byte[] abHeader, int nHeaderOffset, int nHeaderLength, byte[] abData, int nDataOffset, int nDataLength)
		{
			MemoryStream content = new MemoryStream(nHeaderLength + nDataLength);
			content.Write(abHeader, nHeaderOffset, nHeaderLength);
			content.Write(abData, nDataOffset, nDataLength);
			Content = content;
			ContentSize = (uint)content.Length;
		}
	}
}

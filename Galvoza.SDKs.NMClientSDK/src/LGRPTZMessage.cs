/*
 * Builds a 12-byte PTZ message from three unsigned 32-bit fields, written in the order channel
 * number, command type and command argument.
 */
using System;
using System.IO;
using System.Net.Sockets;

using Galvoza.Core.Logging;

namespace Galvoza.SDKs.NMClientSDK
{
	internal class LGRPTZMessage
	{
		private uint m_chanID;
		private uint m_nCommand;
		private uint m_nCommandArg;

		public uint ChannelNumber 
		{
			get {return m_chanID;}
			set {m_chanID = value;}
		}

		public uint CommandType 
		{
			get {return m_nCommand;}
			set {m_nCommand = value;}
		}

		public uint CommandArg 
		{
			get {return m_nCommandArg;}
			set {m_nCommandArg = value;}
		}

		public LGRPTZMessage()
		{
		}
		
		private void WriteData(byte[] abData, BinaryWriter writer)
		{
			writer.Write(abData, 0, abData.Length);
		}

		public byte[] Serialise()
		{
			MemoryStream memStream	= new MemoryStream();
			BinaryWriter binWriter	= new BinaryWriter(memStream);

			byte [] abData;

			// BitConverter.GetBytes uses the machine's byte order, so on little-endian hosts
			// channel 1 is written as 1, 0, 0, 0.
			abData	= BitConverter.GetBytes(m_chanID);

			WriteData(abData, binWriter);

			abData	= BitConverter.GetBytes(m_nCommand);
			WriteData(abData, binWriter);

			abData	= BitConverter.GetBytes(m_nCommandArg);
			WriteData(abData, binWriter);

			try
			{
				// The array is taken before the finally block closes both streams.
				return memStream.ToArray();
			}
			finally
			{
				memStream.Close();
				binWriter.Close();
			}
		}
	}
}

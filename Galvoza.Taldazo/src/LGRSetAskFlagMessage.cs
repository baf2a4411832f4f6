/*
 * Builds a set-ask-flag control request whose content is the 64-bit ask flags followed by the
 * 32-bit mode, and leaves the framing to the base LGRControlMessage serialiser.
 */
using System;
using System.Text;
using System.IO;
namespace Galvoza.Taldazo
{
	class LGRSetAskFlagMessage : LGRControlMessage
	{
		private UInt64	m_nAskFlags;

		public UInt64 AskFlags
		{
			get { return m_nAskFlags; }
			set { m_nAskFlags = value; }
		}

		private UInt32	m_nMode;

		public UInt32 AskMode
		{
			get { return m_nMode; }
			set { m_nMode = value; }
		}

		public LGRSetAskFlagMessage()
		{
			m_nCCode = Convert.ToUInt32(CMS_COMMANDCODE.REQ_RSP_SYSTEM) + 3;
			m_nCCode = m_nCCode;
			m_nSigNumber = (byte)Galvoza.Taldazo.CMS_SIGCODE.SET_ASK_FLAG;
		}

		public override byte[] Serialise(bool	fContent)
		{
			byte[]	abPacket = null;

			try
			{
				// The content is built only once, so AskFlags or AskMode changes made afterwards
				// do not appear in later packets.
				if(m_abContent == null)
				{
					MemoryStream	oMemStr = new MemoryStream();
					BinaryWriter	oBinWriter = new BinaryWriter(oMemStr);

					byte[]	abData = BitConverter.GetBytes(m_nAskFlags);
					WriteData(abData, oBinWriter);
					abData = BitConverter.GetBytes(m_nMode);
					WriteData(abData, oBinWriter);

					// Wraps only the 12 bytes written (8 for the flags and 4 for the mode) and
					// leaves out any spare buffer capacity.
					m_abContent = new MemoryStream(oMemStr.GetBuffer(), 0, (int)oMemStr.Length, true, true);

					oMemStr.Close();
					oBinWriter.Close();
				}
			}
			finally
			{
				abPacket = base.Serialise(true);
			}
			return abPacket;
		}
	}
}

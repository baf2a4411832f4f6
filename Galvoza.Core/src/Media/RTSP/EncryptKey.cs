/*
 * Converts an SDP encryption key line between its text form and a key method with optional key
 * text. Method names go both ways through table 1 of SessionDescription.Mapper, and the line
 * layouts come from SessionDescription.DescriptionTypes. The prompt method is written and read
 * without a key value. The clear, base64 and uri methods carry the key text after the method name.
 */
using System;

using Galvoza.Core.Utilities;

namespace Galvoza.Core.Media.RTSP
{
	/// <summary>
	/// Summary description for EncryptKey.
	/// </summary>
	public class EncryptKey : ISessionDescriptor
	{
		SessionAttributeType	m_nKey;
		string					m_strKey;

		public SessionAttributeType KeyType
		{
			get { return m_nKey; }
			set { m_nKey= value; }
		}

		public string Key
		{
			get { return m_strKey; }
			set { m_strKey=value; }
		}

		public void Encode(TextMsgBuffer Buf)
		{
			string strKeyType=null;
			string	strFormat=null;
			// Only these four methods are accepted. Any other value, including an unset 0, throws
			// before anything is written to the buffer.
			switch(m_nKey)
			{
				case SessionAttributeType.SAT_ENCRYPT_CLEAR:
					strKeyType=SessionDescription.Mapper.ValueToString(1,(ushort)SessionAttributeType.SAT_ENCRYPT_CLEAR);
					strFormat=(string)SessionDescription.DescriptionTypes[SessionDescriptionType.SD_ENCRYPTION_KEY_VALUE];
					break;
				case SessionAttributeType.SAT_ENCRYPT_PROMPT:
					strKeyType=SessionDescription.Mapper.ValueToString(1,(ushort)SessionAttributeType.SAT_ENCRYPT_PROMPT);
					strFormat=(string)SessionDescription.DescriptionTypes[SessionDescriptionType.SD_ENCRYPTION_KEY];
					break;
				case SessionAttributeType.SAT_ENCRYPT_BASE64:
					strKeyType=SessionDescription.Mapper.ValueToString(1,(ushort)SessionAttributeType.SAT_ENCRYPT_BASE64);
					strFormat=(string)SessionDescription.DescriptionTypes[SessionDescriptionType.SD_ENCRYPTION_KEY_VALUE];
					break;
				case SessionAttributeType.SAT_ENCRYPT_URI:
					strKeyType=SessionDescription.Mapper.ValueToString(1,(ushort)SessionAttributeType.SAT_ENCRYPT_URI);
					strFormat=(string)SessionDescription.DescriptionTypes[SessionDescriptionType.SD_ENCRYPTION_KEY_VALUE];
					break;
				default:
					throw new ArgumentException("EncryptKey::Encode - Invalid encrypt type specified");
			}

			
			string	strLine=null;
			// Every method except prompt needs key text. A null key throws, so no partial line is
			// written.
			if(m_nKey!=SessionAttributeType.SAT_ENCRYPT_PROMPT)
			{
				if(m_strKey!=null)
					strLine=String.Format(strFormat,strKeyType,m_strKey);
				else
					throw new ArgumentException("EncryptKey::Encode - No Key Specified");
			}
			else
				strLine=String.Format(strFormat,strKeyType);

			Buf.WriteText(strLine, TMBEOL.CRLF);
		}

		public void Decode(TextMsgBuffer ReadBuf)
		{
			// Advance until the encryption string
			if(ReadBuf.AdvanceTo('=',0)==false)
				throw new ArgumentException("EncryptKey::Decode - Failed to parse key");

			string strKeyType=null;
			
			// The method name is read up to the ':' separator and mapped back to its enum value.
			ReadBuf.ReadToken(":",ref strKeyType,TMBFLAGS.IGNOREWS);
			// Decode the data
			// Look up name from the mapper..
			m_nKey=(SessionAttributeType)(ushort)SessionDescription.Mapper.StringToValue(1,strKeyType);
			// A mapped value of 0 is treated as an unknown method name.
			if(m_nKey == 0x00)
				throw new ArgumentException("EncryptKey::Decode - Unkown encryption specified");

			// For prompt, m_strKey is not read, so it keeps whatever value it held before.
			if(m_nKey!=SessionAttributeType.SAT_ENCRYPT_PROMPT)
				ReadBuf.ReadToken("\r\n",ref m_strKey,TMBFLAGS.IGNOREWS);

		}
	
	}
}

/*
 * An exception for media recording failures that keeps an error text, an operation name and, when
 * given, a type name, and adds them to the base message. Its constructors chain to the base
 * message and inner-exception overloads, then set the extra fields. Serialization writes and reads
 * the three fields under matching keys, so they survive a round trip.
 */
using System;
using System.Runtime.Serialization;

namespace Galvoza.Core.Media.Recording
{
	[SerializableAttribute()]
	public sealed class MediaFileException : System.Exception, ISerializable
	{
		/// <summary>
		/// These three fields stay null unless a constructor sets them, and Message leaves out any
		/// that are null.
		/// </summary>
		private string m_strMessageType;
		private string m_strOperation;
		private string m_strError;

		public MediaFileException()
		{
		}

		public MediaFileException ( string message, string operation ) : this ( message ) 
		{
			m_strError		= message;
			m_strOperation	= operation;
		}

		public MediaFileException ( System.Type messageType, string message, string operation, Exception innerException ) : this( message, innerException )
		{
			if ( messageType != null )
			{
				// A null messageType leaves MessageType null, so Message omits that part.
				m_strMessageType = messageType.ToString();
			}
			m_strError		= message;
			m_strOperation	= operation;
		}

		public MediaFileException ( string message, string operation, Exception innerException ) : this ( message, innerException ) 
		{
			m_strError		= message;
			m_strOperation	= operation;
		}

		public MediaFileException ( string message ) : base ( message )
		{
		}

		public MediaFileException ( string message, Exception innerException) : base( message, innerException ) 
		{
		}

		public string MessageType
		{
			get
			{
				return m_strMessageType;
			}
		}

		public string ErrorString
		{
			get
			{
				return m_strError;
			}
		}

		public string OperationType
		{
			get 
			{
				return m_strOperation;
			}
		}

		public override string Message
		{
			get
			{
				// For example, message "Write failed" with operation "Open" gives "Write failed",
				// a newline, then "Media:Write failed Operation: Open".
				string str = base.Message;
				if (m_strError != null)
				{
					str += Environment.NewLine + "Media:" + m_strError;
				}
				if (m_strOperation != null)
				{
					str += " Operation: " + m_strOperation;
				}
				if ( m_strMessageType != null )
				{
					str += " MessageType: " + m_strMessageType;
				}
				return str;
			}
		}

		private MediaFileException(SerializationInfo info, StreamingContext context) : base(info, context) 
		{
			// These keys must match the ones written in GetObjectData, or the fields are not
			// restored.
			m_strOperation		= info.GetString("strOperation");
			m_strError			= info.GetString("strError");
			m_strMessageType	= info.GetString("strMessageType");
		}

		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("strOperation", m_strOperation);
			info.AddValue("strError", m_strError);
			info.AddValue("strMessageType", m_strMessageType);
			// The base call adds the standard exception data next to the three custom values.
			base.GetObjectData(info, context);
		}
	}
}

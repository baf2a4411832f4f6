using System;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Messaging
{
	#region ILSampleRequest
	// There is a coorelation between the 2 requests below
	public class ILSampleRequest : ILMessage
	{
		// Sample payload props
		private UInt32  m_nSample4ByteThing;
		private UInt16  m_nSample2ByteThing;
		public UInt32   Sample4ByteProp
		{
			get
			{
				return m_nSample4ByteThing;
			}
		}
		public UInt16   Sample2ByteProp
		{
			get
			{
				return m_nSample2ByteThing;
			}
		}
		

		// Constructor, Only when headers and payloads are constant
		// are these constructors provided
		public ILSampleRequest( UInt32 nSample4ByteThing, UInt16 nSample2ByteThing ) : base()
		{
			m_nMsgDir = ILMsgDirection.REQUEST;
			m_nMsgType = ILMsgType.NOTYPE;
			
			// New payload prop values
			m_nSample4ByteThing = nSample4ByteThing;
			m_nSample2ByteThing = nSample2ByteThing;
		}

	
		public override byte[] Serialise( bool fContent )
		{
			byte[] abBytes = null;

			// The finally block asks the base for header plus content even when building the
			// payload throws.
			try
			{
				// Content is built only on the first call, so later calls reuse the same six bytes
				// even if the fields change.
				if( null == m_abContent )
				{
					// This can only occur in request objects, but since I separated
					// responses anyway, might as well put it here, makes sense.

					// OK, now onto payload, no need to break this out
					// into separate function(s) right now	

					// Encode the payload properties as big endian.
					// Because we're *sending* our fields, we need to convert from host format to
					// network format (big endian).	

					m_abContent = new System.IO.MemoryStream();

					// The payload is six bytes: the four-byte value at offset 0, then the two-byte
					// value at offset 4, each converted to network order.
					m_abContent.Write( Galvoza.NetMedEx.Utility.Sys.HostToNetBytes( m_nSample4ByteThing ), 0, 4 );
					m_abContent.Write( Galvoza.NetMedEx.Utility.Sys.HostToNetBytes( m_nSample2ByteThing ), 0, 2 );
				}
			}
			finally
			{
				// Now ask base class to add header
				abBytes = base.Serialise( true );
			}		

			return abBytes;
		}

	} // ILSampleRequest class
	#endregion 

	#region ILSampleRequestReply
	public class ILSampleRequestReply : ILResponse
	{
		// Sample payload props
		private UInt32  m_nSample4ByteThing;
		private UInt16  m_nSample2ByteThing;
		public UInt32   Sample4ByteProp
		{
			get
			{
				return m_nSample4ByteThing;
			}
			set
			{
				m_nSample4ByteThing = value;
			}
		}
		public UInt16   Sample2ByteProp
		{
			get
			{
				return m_nSample2ByteThing;
			}
			set
			{
				m_nSample2ByteThing = value;
			}
		}


		/// <summary>
		/// This mirrors the request layout: four bytes at nOffset, then two at nOffset+4, each
		/// converted from network to host order.
		/// </summary>
		public ILSampleRequestReply( byte[] abData, int nOffset, int nDataSize ) : base()
		{

			// Copy in our two properties
			Sys.NetBytesToHost( abData, nOffset, out m_nSample4ByteThing );
			Sys.NetBytesToHost( abData, nOffset+4, out m_nSample2ByteThing );


		}
	
	} // ILSampleRequestReply class
	#endregion

} // cs namespace

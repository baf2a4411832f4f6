using System;
using System.Text;

namespace Galvoza.Core.Messaging
{
	/// <summary>
	/// This is a support class for Kaltel Time handling
	/// </summary>
	public class WelbevelDateTime{
		#region fields

		/// <summary>
		/// Ticks between year 1 and the 1960 reference. m_KTTime holds time since 1960 stored as if
		/// it were counted from year 1.
		/// </summary>
		private static long m_KTDiff;
		private DateTime m_KTTime;
		#endregion

		#region public properties

		public DateTime KTValue{
			get{
				return m_KTTime;
			}
			set{
				this.m_KTTime = value;
			}
		}
		
		/// <summary>
		/// Gets time stamp bytes in Big endian
		/// </summary>
		public byte[] TimeStampBytes{
			get{
				// Four bytes, since TotalSeconds is a uint. They are reversed on little-endian
				// hosts so the result is always big-endian.
				byte[] header = BitConverter.GetBytes(this.TotalSeconds);
				if(BitConverter.IsLittleEndian){
					Array.Reverse(header);
				}
				return header;
			}
		}

		/// <summary>
		/// Gets total seconds of current Kaltel Time (which has a different reference from 
		/// UTC)
		/// </summary>
		public uint TotalSeconds{
			get{
				// m_KTTime's ticks count from the 1960 reference, so this gives seconds since
				// then; one day after it gives 86400. A uint holds up to 4294967295 seconds, about
				// 136 years.
				TimeSpan span = new TimeSpan(m_KTTime.Ticks);
				return (uint)span.TotalSeconds;
			}
		}

		public DateTime ActualDateTime{
			get{
				// Adding the offset back turns the shifted value into a calendar date.
				return m_KTTime.AddTicks(m_KTDiff);
			}
		}
		
		#endregion

		static WelbevelDateTime(){
			DateTime now = new DateTime(1, 1, 1, 0, 0, 0, 0);
			DateTime kt = new DateTime(1960, 1, 1, 0, 0, 0, 0);

			m_KTDiff = kt.Ticks-now.Ticks;
		}

		#region public constructors
		
		/// <summary>
		/// Constructor 
		/// </summary>
		public WelbevelDateTime(){
			// Subtracting the offset shifts the current UTC time so that its ticks count from
			// 1960.
			m_KTTime = new DateTime(DateTime.UtcNow.Ticks-m_KTDiff);
		}
		
		/// <summary>
		/// Construct an instance with bytes in host byte order.
		/// </summary>
		/// <param name="abData"></param>
		/// <param name="nOffset"></param>
		public WelbevelDateTime(byte[] abData, int nOffset){
			// Reads four bytes in host byte order as seconds since the 1960 reference.
			uint seconds = BitConverter.ToUInt32(abData, nOffset);
			TimeSpan span = TimeSpan.FromSeconds(seconds);
			m_KTTime = new DateTime(span.Ticks);
		}

		/// <summary>
		/// Construct an instance with bytes in host byte order.
		/// </summary>
		/// <param name="abData"></param>
		public WelbevelDateTime(byte[] abData){
			uint seconds = BitConverter.ToUInt32(abData, 0);
			TimeSpan span = TimeSpan.FromSeconds(seconds);
			m_KTTime = new DateTime(span.Ticks);
		}

		/// <summary>
		/// Construct an instance with UTC-based ticks.
		/// </summary>
		/// <param name="nTicks"></param>
		public WelbevelDateTime(long nTicks){
			// nTicks counts from year 1 like DateTime.Ticks. Values before 1960 give negative
			// ticks, which the DateTime constructor rejects with an exception.
			m_KTTime = new DateTime(nTicks-m_KTDiff);
		}

		/// <summary>
		/// Construst an instance with the second tick of egg timer which timer
		/// refers 1960/01/01. 
		/// </summary>
		/// <param name="nKTTime"></param>
		public WelbevelDateTime(uint nKTTime){
			// For example, 3600 puts m_KTTime one hour after the reference, and ActualDateTime
			// reads 01:00 on the reference day.
			TimeSpan span = TimeSpan.FromSeconds(nKTTime);
			m_KTTime = new DateTime(span.Ticks);
		}

		#endregion

	}
}

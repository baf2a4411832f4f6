using System;
using Galvoza.Shared;

namespace Galvoza.Core.Messaging
{
    /// <summary>
    /// Summary description for UTime.
    /// This class encapsulates the Unsigned Time val.  The time val in EEMS 2.0
    /// is an unsigned 8 byte integer, which specifies elpased milliseceonds from 
    /// Jan 1st, 1601 00:00 GMT TCP value.  Note that this can be quite deceiving, 
    /// as in localtim without proper offset value, this does not correctly
    /// map to the calendar time.
    /// 
    /// The value is in file time format
    /// </summary>
    public class UTime
    {
       
        //The value is in UTC/GMT format in file time format.  To convert
        //it to nsqword
        private static readonly long FILETIME_MS  = 50522745600000L;
        /// <summary>
        /// Ticks are milliseconds times 10000, so this is the same offset in 100-nanosecond units,
        /// the unit used by DateTime.Ticks and file times.
        /// </summary>
        private static readonly long FILETIME_TCKS= FILETIME_MS * 10000L;
        
        private DateTime m_UTimeDT;

        public DateTime UValue
        {
            get
            {
                return m_UTimeDT;
            }
            set
            {
                m_UTimeDT = value;
            }//setter
        }//UValue

        public ulong TimeVal
        {
            get
            {
                //converts the 8 byte value to UInt64
                return System.BitConverter.ToUInt64(TimeStampBytes, 0);
            }
        }

        public byte[] TimeStampBytes
        {
            get
            {
                // This value is overwritten by the next line, so only the local-time file time is
                // used.
                long nTime = m_UTimeDT.ToFileTime();
                nTime = m_UTimeDT.ToLocalTime().ToFileTime();
                // Shifts the local file time by the fixed offset, still in 100-nanosecond ticks,
                // before it is reduced to whole milliseconds.
                long nCur = nTime + FILETIME_TCKS;
                TimeSpan ts = TimeSpan.FromTicks(nCur);

                // Fractional milliseconds are truncated by the cast, and the eight bytes follow
                // the machine's byte order as BitConverter defines it.
                byte[] arTime = System.BitConverter.GetBytes((ulong)ts.TotalMilliseconds);
                
                return arTime;                
            }

        }

        public System.DateTime ActualDateTime
        {
            get
            {
                return m_UTimeDT;
            }
        }//ActualDateTime

        public UTime()
        {
            m_UTimeDT = DateTime.UtcNow;
        }//constructor W/o args

        #region "Initialize from Byte []"

	    public UTime(Byte [] abData) 
        {
            // Needs at least eight bytes from index 0, or BitConverter throws.
            long nMS = BitConverter.ToInt64(abData, 0);
            // Treats the stored milliseconds as DateTime ticks after multiplying by 10000, the
            // reverse of the division in TimeStampBytes.
            DateTime dt = new DateTime(nMS * 10000);
            long nFileTime = dt.Ticks - FILETIME_TCKS;
            // FromFileTime gives local time and throws if the file time is negative, so values
            // below the offset are rejected here.
            m_UTimeDT = DateTime.FromFileTime(nFileTime);
            // Stored as UTC, so the ToLocalTime in TimeStampBytes yields a local wall-clock file
            // time again.
            m_UTimeDT = m_UTimeDT.ToUniversalTime();
        }//constructor


        /// <summary>
        /// The argument is DateTime ticks, not milliseconds or a file time.
        /// </summary>
        public UTime(long nTicks)
        {
            m_UTimeDT = new DateTime(nTicks);
        }

        #endregion

        /// <summary>
        /// this one to be used only when UTC DateTime is passed !
        /// </summary>
        public UTime(DateTime tm)
        {
            // The kind of the passed DateTime is kept as given; TimeStampBytes calls ToLocalTime,
            // which treats an Unspecified kind as UTC.
            m_UTimeDT = tm;
        }

      }//UTime
}//namespace

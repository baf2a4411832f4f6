/*
 * Parses the RTP JPEG payload header that comes before each fragment's image data, reading it once
 * from a byte buffer when the object is built and exposing its fields through properties.
 * Deserialise reads the fixed 8 bytes first and then a restart section when the type is above 63.
 * On the first fragment it either copies the quantization tables carried in the packet or builds
 * default ones from Q. HeaderLength then tells the caller where the JPEG payload bytes begin.
 */
using System;
using Galvoza.Core.Media;
using Galvoza.Core.Utilities;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Media.RTP
{
    /// <summary>
    /// 
    /// RTP/JPEG Header reference
    /// http://www.codeproject.com/library/RTPVideoDecoder.asp#xx1319489xx
    /// </summary>
    public class RFC2435MJPEGRtpHeader
    {
        /// <summary>
        /// Packed 32-bit word that holds the type-specific byte and the 24-bit fragment offset,
        /// unpacked by TypeSpecific and FragmentOffset.
        /// </summary>
        protected uint  m_nTypeFragOffset;
        protected byte  m_nType;
        protected byte  m_nQ;
        protected byte  m_nWidth;
        protected byte  m_nHeight;

        /// <summary>
        /// These three flags are set only by Deserialise and stay false for any section the packet
        /// did not carry.
        /// </summary>
        protected bool  m_fHasRestartSection;           // Frame
        protected bool  m_fHasQuantSection;             // Frame
        protected bool  m_fHasQuantTables;              // Frame   

        /// <summary>
        /// Number of bytes Deserialise consumed, from the starting offset to the end of the last
        /// section read.
        /// </summary>
        protected int   m_nHeaderLength;

        protected ushort m_nRestartInterval;

        /// <summary>
        /// Packed restart word: bit 15 is the first flag, bit 14 is the last flag, and bits 0 to 13
        /// are the restart count.
        /// </summary>
        protected ushort m_nFLRestartCount;

        protected byte   m_nMBZ;                        //  Frame
        protected byte   m_nPrecision;                  //  Frame
        protected ushort m_nQLength;                    //  Frame
        protected byte[] m_abYQuantTable;               //  Frame
        protected byte[] m_abUVQuantTable;              //  Frame

        #region Constructors

        public RFC2435MJPEGRtpHeader(byte[] abHeader, int nOffset)
        {
            Deserialise(abHeader, nOffset);
        }

        #endregion

        #region Public Properties

        public byte[]   LQT                 { get { return m_abYQuantTable;  } }
        public byte[]   CQT                 { get { return m_abUVQuantTable; } }

        public int      HeaderLength        { get { return m_nHeaderLength; } }

        public int      QuantPrecision      { get { return m_nPrecision;  } set { m_nPrecision = (byte)value; } }

        public ushort   QuantTableLength    { get { return m_nQLength;    } set { m_nQLength = value;         } }

        public byte     JpegType   
        { 
            get { return m_nType;    }
            set { m_nType = value;   }
        }

        public byte     Quant      
        { 
            get { return m_nQ;       }
            set { m_nQ = value;      }
        }
            
        /// <summary>
        /// The setter truncates to a byte, so 300 is stored as 44, and the getter returns the raw
        /// byte without scaling.
        /// </summary>
        public int      Width
        {
            get { return m_nWidth;   }
            set { m_nWidth = (byte)value;  }
        }
       
        public int      Height     
        { 
            get { return m_nHeight;  }
            set { m_nHeight = (byte)value; }
        }
        
        public uint     TypeSpecific    
        { 
            get { return Sys.GetValue( 24, 8, m_nTypeFragOffset);   }
            set { Sys.SetValue( 24, 8, value, ref m_nTypeFragOffset);    }
        }          
        
        public uint     FragmentOffset     
        { 
            get { return Sys.GetValue(  0, 24, m_nTypeFragOffset);  }
            set { Sys.SetValue(  0, 24, value, ref m_nTypeFragOffset);   }
        }  
               
        public bool     HasRestartHeader                     { get { return m_fHasRestartSection;    } }
        public bool     HasQuantHeader                       { get { return m_fHasQuantSection;      } }
        public bool     HasQuantTables                       { get { return m_fHasQuantTables;       } }

    
        public bool     IsRestartLast   { get { return Sys.GetBoolValue( 14, m_nFLRestartCount ); }   set { Sys.SetValue( 14, 1, value ? (ushort)1 : (ushort)0, ref m_nFLRestartCount ); } }
        public bool     IsRestartFirst  { get { return Sys.GetBoolValue( 15, m_nFLRestartCount ); }   set { Sys.SetValue( 15, 1, value ? (ushort)1 : (ushort)0, ref m_nFLRestartCount ); } }
        public ushort   RestartCount    { get { return Sys.GetValue(0, 14, m_nFLRestartCount);  }   set { Sys.SetValue( 0, 14, value, ref m_nFLRestartCount );  } } 
        public ushort   RestartInterval { get { return m_nRestartInterval;                      }   set { m_nRestartInterval = value;   } }


        /// <summary>
        /// Bit nTableNo of the precision byte selects 2-byte coefficients for that table, and a
        /// clear bit selects 1 byte, so precision 1 gives table 0 two bytes and table 1 one byte.
        /// </summary>
        public int      GetQuantCoeffLen( int nTableNo ) { return (Sys.GetBoolValue(nTableNo, m_nPrecision) ? 2 : 1); }

        #endregion

        /// <summary>
        /// Reads big-endian fields in wire order and advances nOffset past each one, so the
        /// sections must stay in this order because each starts where the last one ended.
        /// </summary>
        private void Deserialise(byte[] abData, int nOffset)
        {
            int nStartOffset = nOffset;

            Sys.NetBytesToHost(abData, nOffset, out m_nTypeFragOffset);
            nOffset += 4;
            m_nType     = abData[nOffset++];
            m_nQ        = abData[nOffset++];
            m_nWidth    = abData[nOffset++];
            m_nHeight   = abData[nOffset++];

            // Types 64 and up carry a 4-byte restart section right after the 8 fixed bytes.
            if (m_nType > 63)
            {
                m_fHasRestartSection = true;

                Sys.NetBytesToHost(abData, nOffset, out m_nRestartInterval);
                nOffset += 2;
                Sys.NetBytesToHost(abData, nOffset, out m_nFLRestartCount);
                nOffset += 2;
            }
            // Only the fragment at offset zero can carry quantization data; later fragments leave
            // both tables null and the header at 8 or 12 bytes.
            if (FragmentOffset == 0)
            {
                // A Q of 128 or more means a quantization header follows, while a Q below 128
                // means the tables are derived from Q instead.
                if (m_nQ >= 128)
                {
                    m_fHasQuantSection = true;

                    m_nMBZ       = abData[nOffset++];
                    m_nPrecision = abData[nOffset++];

                    Sys.NetBytesToHost(abData, nOffset, out m_nQLength);
                    nOffset += 2;

                    // A zero length sets HasQuantHeader but leaves HasQuantTables false and both
                    // tables null.
                    if (m_nQLength > 0)
                    {
                        m_fHasQuantTables = true;

                        if ((m_nType == 0) || (m_nType == 1) || (m_nType == 64) || (m_nType == 65))
                        {
                            // With precision 0 both tables are 64 bytes, so the declared length
                            // must be 128; with precision 1 it must be 192.
                            int nYLength  = (GetQuantCoeffLen(0) * 64);
                            int nUVLength = (GetQuantCoeffLen(1) * 64);

                            ParamCheck.AreEqual((nYLength + nUVLength), m_nQLength);

                            m_abYQuantTable = new byte[nYLength];
                            Array.Copy(abData, nOffset, m_abYQuantTable, 0, nYLength);
                            nOffset += nYLength;

                            m_abUVQuantTable = new byte[nUVLength];
                            Array.Copy(abData, nOffset, m_abUVQuantTable, 0, nUVLength);
                            nOffset += nUVLength;
                        }
                        else
                        {
                            // Tables carried for any type other than 0, 1, 64 or 65 are rejected
                            // here, after the restart section has already been read.
                            throw new NotSupportedException("Unknown JPEG type!");
                        }
                    }
                }
                else 
                {
                    // standard JPEG frame - tables not provided
                    // use a default quantization table

                    m_fHasQuantTables = true;

                    m_abYQuantTable  = new byte[64];
                    m_abUVQuantTable = new byte[64];
                    
                    JPEGBuilder.MakeQuantTables(m_nQ, m_abYQuantTable, m_abUVQuantTable);
                }
            }

            // For example, type 65 on the first fragment with Q 255, precision 0 and length 128
            // gives 8 + 4 + 4 + 128 = 144 bytes.
            m_nHeaderLength = nOffset - nStartOffset;
        }
    }
}

using System;
using System.IO;

namespace Galvoza.Core.Media.Mpeg2TS {
   /// <summary>
   /// Class which reads an entire Adaptation Field from a MPEG2 TS stream.  In order 
   /// to extract the data from a transport packet, an instance of this class should not 
   /// be constructed unless the Adaptation Orientation on the transport packet has 
   /// value binary10 or binary11.
   /// </summary>
   public sealed class AdaptField: Mp2tsBase {
      #region Member Variables

      private byte m_length      = 0;   // 8  bits
      
      // Member variables are prefixed with m_ and followable by the name of
      // the field of the standard they refer to
      private byte m_control       = 0;  // 8  bits
      private ulong m_pcrBase      = 0;  // 33 bits
      private ulong m_pcrExt       = 0;  // 9  bits     
      private ulong m_opcrBase     = 0;  // 33 bits     
      private ulong m_opcrExt      = 0;  // 9  bits    
      private int   m_spliceCountDown = 0; // 8 bits
      private AdaptFieldExt m_ext;
      
      private byte[] m_privData = new byte[0];

      #endregion

      #region Constructor

      /// <summary>
      /// Reads the whole adaptation field, including any stuffing, so that the stream is left at
      /// the first byte after it.
      /// </summary>
      public AdaptField(Stream stream) : base(stream) {
         ulong orig = 0;
         // A length of 0 means no flag byte and no optional fields follow.
         m_length  = this.ReadByte();

         // Begin to interpret the flags
         if ( m_length != 0 ) {
            // Read single byte containing flags for many of the fields within the
            // the header, this byte will be interpreted for Boolean field values by
            // the various properties of this class.
            orig = (ulong) stream.Position;
            m_control = this.ReadByte();

            if ( this.PCRFlag ) { 
               // PCR is 6 bytes: a 33-bit base at bit 15, 6 reserved bits, then a 9-bit extension
               // at bit 0.
               ulong temp = this.ReadUInt64(6);
               m_pcrBase = GetValue(15, 33, temp);
               m_pcrExt  = GetValue(0, 9,  temp);                
            }

            if ( this.OPCRFlag ) { 
               ulong temp = this.ReadUInt64(6);
               m_opcrBase = GetValue(15, 33, temp);
               m_opcrExt  = GetValue(0, 9,  temp);                
            }
         
            if ( this.SpliceFlag ) { 
               byte temp = this.ReadByte();
               // The countdown is stored as an 8-bit two's-complement value with the top bit as its sign.
               m_spliceCountDown = GetValue(0, 7, temp);

               if ( GetBoolValue(7, temp) ) { 
                  m_spliceCountDown -= 128;
               }
            }

            if ( this.PrivDataFlag ) { 
               // The first byte read here is the private data length and the bytes themselves
               // follow; at end of stream that read gives -1.
               m_privData = this.ReadBytes(stream.ReadByte());
            }

            if ( this.ExtFlag ) { 
               m_ext = new AdaptFieldExt(stream);
            }
         }
         
         // Skips the stuffing bytes left after the parsed fields. orig is taken after the length
         // byte, so the field's length byte counts only the bytes that follow it.
         int remain = m_length - (int) (stream.Position - (long) orig);
         for ( int i = 0; i < remain; ++i) { 
            if ( stream.ReadByte()  < 0 ) { 
               throw new InvalidOperationException("Not enough bytes in the stream");
            } 
         }

         return;
      }
      #endregion

      #region Property Members
      
      /// <summary>
      /// Returns the field length in bytes of the adaptation header.
      /// </summary>
      public int Length { 
         get { return m_length; }
      }

      /// <summary>
      /// Returns a boolean indicating whether the transport packet is of a discontinuity
      /// indicator.
      /// </summary> 
      public bool DisconFlag { 
         get { return GetBoolValue(7, m_control); }
      }

      /// <summary>
      /// Returns a boolean indicating whether the transport packet has a random access
      /// indicator flag.
      /// </summary>
      public bool RndAccFlag { 
         get { return GetBoolValue(6, m_control); }
      }
     
      /// <summary>
      /// Returns a boolean indicating whether the elementary stream within the 
      /// transport packet contains a high order priority.
      /// </summary>
      public bool ESPriorityFlag { 
         get { return GetBoolValue(5, m_control); }
      }

      /// <summary>
      /// Returns a boolean indicating whether the adapatation field contains program
      /// clock reference values.
      /// </summary>
      public bool PCRFlag { 
         get { return GetBoolValue(4, m_control); }
      }

      /// <summary>
      /// Returns a boolean indicating whether the adapatation field contains optional
      /// program clock reference values.
      /// </summary>
      public bool OPCRFlag { 
         get { return GetBoolValue(3, m_control); }
      }

      /// <summary>
      /// Returns a boolean indicating whether the adaptation field contains a 
      /// countdown variable in advance of a splice point.
      /// </summary>
      public bool SpliceFlag { 
         get { return GetBoolValue(2, m_control); }
      }

      /// <summary>
      /// Returns a boolean indicating whether the current adaptation field contains
      /// a length-byte field, preceeding a number of private data bytes.
      /// </summary>
      public bool PrivDataFlag { 
         get { return GetBoolValue(1, m_control); }
      }

      /// <summary>
      /// Returns a boolean indicating whether the adaptation field has an extra field
      /// extension.
      /// </summary>
      public bool ExtFlag { 
         get { return GetBoolValue(0, m_control); }
      }

      /// <summary>
      /// Returns the program clock reference base member variable.
      /// </summary>
      public ulong PCRBase { 
         get { return m_pcrBase; }
      }

      /// <summary>
      /// Returns the program clock reference extension member variable.
      /// </summary>
      public ulong PCRExt { 
         get { return m_pcrExt; }
      }

      /// <summary>
      /// Returns the optional program clock reference base member variable.
      /// </summary>
      public ulong OPCRBase { 
         get { return m_opcrBase; }
      }

      /// <summary>
      /// Returns the optional program clock reference extension member variable.
      /// </summary>
      public ulong OPCRExt { 
         get { return m_opcrExt; }
      }
    
      public int SpliceCountdown { 
         get { return Convert.ToSByte(m_spliceCountDown); }
      }
      #endregion
   };
}

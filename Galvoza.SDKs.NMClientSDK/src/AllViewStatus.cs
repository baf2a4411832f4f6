/*
 * Holds a five-byte AllView status body. It starts with a 16-bit word that packs a preset number,
 * a single-cycle flag and a 3-bit preset info value. Then come the tour or mimic number, the
 * sector ID and a byte of eight camera flags. Properties read and write the packed fields in place
 * through Sys helpers, so setting one field leaves the others' bits unchanged. InternalDeserialise
 * and InternalSerialise use the same order, writing the word high byte first.
 */
using System;
using System.Data;

using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

//Core
using Galvoza.Core;
using Galvoza.Core.Data;
using Galvoza.Core.XML;
using Galvoza.Core.IO;
using Galvoza.Core.API;
using Galvoza.Core.Net;
using Galvoza.Core.SDK;
using Galvoza.Core.SDK.CCL;
using Galvoza.Core.Logging;
using Galvoza.Core.Events;
using Galvoza.Core.FrontEnd;
using Galvoza.Core.Threading;
using CCL = Galvoza.Core.SDK.CCL;

using Galvoza.NetMedEx.Utility;

namespace Galvoza.SDKs.NMClientSDK
{
	internal class AllViewStatus : AllViewPacket
	{
		/// <summary>
		/// The (start, width) pairs passed to Sys below are (0,12) for PresetNumber, (12,1) for
		/// SingleCycle and (13,3) for PresetInfo; together they cover all 16 bits without overlap.
		/// </summary>
		private ushort m_presetMimicTourInfo;
		private byte m_tourMimicNumber;
		private byte m_sectorID;
		/// <summary>
		/// Each CI_ property below owns one position in this byte, from 7 down to 0.
		/// </summary>
		private byte m_camInfo;
		
		public ushort PresetInfo {
			get {
				return Sys.GetValue(13,3,m_presetMimicTourInfo);
			}
			set {
				Sys.SetValue(13,3,value,ref m_presetMimicTourInfo);
			}
		}

		public bool SingleCycle 
		{
			get { return Sys.GetBoolValue(12,m_presetMimicTourInfo); }
			// The bool is turned into a width-1 value of 0 or 1 before being stored at position
			// 12.
			set { Sys.SetValue(12,1,(ushort)((value) ? 1 : 0),ref m_presetMimicTourInfo); }
		}

		public ushort PresetNumber {
			get {
				return (ushort) Sys.GetValue(0,12,m_presetMimicTourInfo);
			}
			set {
				Sys.SetValue(0,12,value,ref m_presetMimicTourInfo);
			}
		}
		
		public byte TourMimicNumber 
		{
			get {return m_tourMimicNumber;}
			set {m_tourMimicNumber = value;}
		}
		
		public byte SectorID 
		{
			get {return m_sectorID;}
			set {m_sectorID = value;}
		}
		
		public bool CI_FastShutterState 
		{
			get {return Sys.GetBoolValue(7,m_camInfo);}
			set {Sys.SetValue(7,1,(byte)((value) ? 1 : 0),ref m_camInfo);}
		}
		
		public bool CI_ExternalSyncState 
		{
			get {return Sys.GetBoolValue(6,m_camInfo);}
			set {Sys.SetValue(6,1,(byte)((value) ? 1 : 0),ref m_camInfo);}
		}
		
		public bool CI_AutoFlipState 
		{
			get {return Sys.GetBoolValue(5,m_camInfo);}
			set {Sys.SetValue(5,1,(byte)((value) ? 1 : 0),ref m_camInfo);}
		}
		
		public bool CI_DigitalZoomState 
		{
			get {return Sys.GetBoolValue(4,m_camInfo);}
			set {Sys.SetValue(4,1,(byte)((value) ? 1 : 0),ref m_camInfo);}
		}
		
		public bool CI_ColourMonoState 
		{
			get {return Sys.GetBoolValue(3,m_camInfo);}
			set {Sys.SetValue(3,1,(byte)((value) ? 1 : 0),ref m_camInfo);}
		}
		
		public bool CI_AutoIcrState 
		{
			get {return Sys.GetBoolValue(2,m_camInfo);}
			set {Sys.SetValue(2,1,(byte)((value) ? 1 : 0),ref m_camInfo);}
		}
		
		public bool CI_AutoIrisState 
		{
			get {return Sys.GetBoolValue(1,m_camInfo);}
			set {Sys.SetValue(1,1,(byte)((value) ? 1 : 0),ref m_camInfo);}
		}
		
		public bool CI_AutoFocusState 
		{
			get {return Sys.GetBoolValue(0,m_camInfo);}
			set {Sys.SetValue(0,1,(byte)((value) ? 1 : 0),ref m_camInfo);}
		}
		
		internal AllViewStatus() : base()
		{
			this.InternalContentCode = 16385;
		}

		public AllViewStatus(byte[] buff) : base(buff)
		{}
		
		protected override int InternalDeserialise(byte[] data)
		{
			int i = base.InternalDeserialise(data);
			// Consumes 5 bytes after the base offset, mirroring the order InternalSerialise writes
			// them.
			m_presetMimicTourInfo = BitConverter.ToUInt16(Sys.GetReverseBytes(data,i,2),0); i += 2;
			m_tourMimicNumber = data[i++];
			m_sectorID = data[i++];
			m_camInfo = data[i++];
			return i;
		}
		
		protected override byte[] InternalSerialise()
		{
			// The packed word goes out high byte first, and the three single bytes follow
			// unchanged.
			byte[] data = new byte[5];
			data[0] = (byte) ((m_presetMimicTourInfo >> 8) & 255);
			data[1] = (byte) (m_presetMimicTourInfo & 255);
			data[2] = m_tourMimicNumber;
			data[3] = m_sectorID;
			data[4] = m_camInfo;
			return data;
		}
	}
}

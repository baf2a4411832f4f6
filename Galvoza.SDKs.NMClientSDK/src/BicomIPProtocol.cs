/*
 * Drives a camera head over the Bicom protocol by sending serialised packets through the data
 * provider and matching replies that arrive on the data client. Before sending, each request
 * registers a MsgRspHandler in a synchronised table under its object-ID:operation-code key.
 * OnDataReceived decodes incoming data, removes the matching handler and completes it, which
 * releases the waiting caller. Because the key is only that pair, one request per pair can be
 * pending at a time.
 */
using System;
using System.Collections;

using Galvoza.SDKs.NMClientSDK;
using Galvoza.Core.Data;
using Galvoza.Core.Messaging;
using Galvoza.Core.Logging;
using Galvoza.Shared;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.SDKs.NMClientSDK
{
	internal class BicomIPProtocol : PTZProtocol
	{				
		/// <summary>
		/// Hashtable.Add throws ArgumentException when the key is already present, so a second
		/// request with the same key, made while one is pending, fails before sending.
		/// </summary>
		Hashtable m_cmdRspTable = Hashtable.Synchronized(new Hashtable());

		internal BicomIPProtocol(IDataProvider dataout, IDataClient datain, NamedValue[] options) : base(dataout, datain, options)
		{
			datain.DataReceived += new DataEventHandler(OnDataReceived);
		}

		/// <summary>
		/// Send a move command to the camera head.
		/// </summary>
		/// <param name="pan"></param>
		/// <param name="tilt"></param>
		/// <param name="zoom"></param>
		public override bool SetDirection(double pan, double tilt, double zoom)
		{
			// The lock keeps direction commands one at a time across build, send and wait.
			lock(SyncRoot)
			{
				MsgRspHandler cmdRsp = new MsgRspHandler();
				BicomCVSPTZPacket cmdVariableSpeed = new BicomCVSPTZPacket();
			
				if(pan != 0)
				{
					int biCompanSpeed = DegreesToBiComSpeed(pan);

					// DegreesToBiComSpeed returns speeds starting at 1, so subtracting 1 maps them
					// to 0-15; for example, 30 degrees gives 4, which is sent as 3.
					cmdVariableSpeed.PanSpeed = (byte)(Math.Abs(biCompanSpeed)-1);

					if(biCompanSpeed > 0)
						cmdVariableSpeed.PanDirection = BiComPTZMovement.RIGHT;
					else
						cmdVariableSpeed.PanDirection = BiComPTZMovement.LEFT;
				}
				else
				{
					cmdVariableSpeed.PanSpeed = 0;
					cmdVariableSpeed.PanDirection = BiComPTZMovement.LEFT;
				}
				
				if(tilt != 0)
				{
					int biCompanSpeed = DegreesToBiComSpeed(tilt);

					cmdVariableSpeed.TiltSpeed = (byte)(Math.Abs(biCompanSpeed)-1);

					if(biCompanSpeed > 0)
						cmdVariableSpeed.TiltDirection = BiComPTZMovement.RIGHT;
					else
						cmdVariableSpeed.TiltDirection = BiComPTZMovement.LEFT;
				}
				else
				{
					cmdVariableSpeed.TiltSpeed = 0;
					cmdVariableSpeed.TiltDirection = BiComPTZMovement.LEFT;
				}

				if(zoom != 0)
				{
					// Zoom has no variable rate here; any non-zero value moves at a fixed speed of
					// 4, within the 3-bit range.
					cmdVariableSpeed.ZoomSpeed = 4;

					if(zoom > 0)
						cmdVariableSpeed.ZoomDirection = BiComPTZMovement.RIGHT;
					else
						cmdVariableSpeed.ZoomDirection = BiComPTZMovement.LEFT;
				}
				else
				{
					cmdVariableSpeed.ZoomSpeed = 0;
					cmdVariableSpeed.ZoomDirection = BiComPTZMovement.LEFT;
				}


				cmdRsp.RequestMessage = cmdVariableSpeed;
			
				
				string opID = BicomPacket.CreateOperationID(cmdVariableSpeed.ObjectID, cmdVariableSpeed.OperationCode);
				m_cmdRspTable.Add(opID, cmdRsp);

				try
				{
					SendPacket(cmdVariableSpeed);
				}
				catch
				{
					m_cmdRspTable.Remove(opID);
					return false;
				}
										
				// On a failed wait the entry is removed here, so the key can be registered again.
				if(MsgRspHandler.WaitForResponse(cmdRsp) == false)
				{
					m_cmdRspTable.Remove(opID);
					return false;
				}
			}

			return true;
		}


		[PtzControl("PTZ_AbsoluteGetPosition")]
		private object GetPosition(string control, object args)
		{
			MsgRspHandler rsp = new MsgRspHandler();
			
			double pan = 0;
			double tilt = 0;
			double zoom = 0;

			// Pan and tilt are read one after the other; zoom is never queried and stays 0.
			pan = Radiansx10kToDegrees(GetPosition(BicomPacket.PTZ_POSITION_PAN));
			tilt = Radiansx10kToDegrees(GetPosition(BicomPacket.PTZ_POSITION_TILT));

			double[] PTZ = new double[3] {pan, tilt, zoom};


			return PTZ;
		}


		[PtzControl("PTZ_PresetGetCount")]
		private object GetPresetCount(string control, object args)
		{
			return 256;
		}

		[PtzControl("PTZ_PresetDefinePreset")]
		private object DefinePreset(string control, object args)
		{
			return true;
		}


		[PtzControl("PTZ_PresetSeekPreset")]
		private object SeekPreset(string control, object args)
		{
			return true;
		}

		/// <summary>
		/// Returns the raw value from a GET on objectID, or 0 when sending or waiting fails, so a
		/// failure reads the same as position 0.
		/// </summary>
		ushort GetPosition(ushort objectID)
		{
			MsgRspHandler rsp = new MsgRspHandler();

			BicomGetUShortFromPosition request = new BicomGetUShortFromPosition();
			request.ObjectID = objectID;

			string opID = BicomPacket.CreateOperationID(request.ObjectID, request.OperationCode);
			m_cmdRspTable.Add(opID, rsp);

			try
			{
				SendPacket(request);
			}
			catch
			{
				m_cmdRspTable.Remove(opID);
				return 0;
			}

			try
			{
				if(MsgRspHandler.WaitForResponse(rsp, false) == true)
				{
					BicomGetUShortFromPosition response = rsp.ResponseMessage as BicomGetUShortFromPosition;
				
					return response.Value;
				}
				else
				{
					m_cmdRspTable.Remove(opID);
				}
			}
			finally
			{
				rsp.Dispose();
			}

			return 0;
		}

		/// <summary>
		/// Treats the value as radians times 10000: 15708 gives 1.5708 rad, about 90.0 degrees.
		/// Because the input comes from an unsigned value, results range from 0 to about 375
		/// degrees.
		/// </summary>
		private double Radiansx10kToDegrees(double nRads)
		{
			double c = 57.29577951308232;
			double f = c * nRads / 10000;
			return f;
		}

		/// <summary>
		/// Clamps the magnitude to 120, divides by 7.5, rounds up and restores the sign. For
		/// example, -10 gives -2, 120 gives 16, and 0.1 gives 1.
		/// </summary>
		private int DegreesToBiComSpeed(double nDeg)
		{
			int sign = Math.Sign(nDeg);
	
			nDeg = Math.Abs(nDeg);

			if(nDeg > 120)
				nDeg = 120;
	
			double speed = Math.Ceiling(nDeg/7.5);

			speed *= sign;

			return (int)speed;
		}

		private void SendPacket(BicomPacket pkt)
		{
			byte[] data = pkt.Serialise();
			m_dataout.SendData(data, 0, data.Length);
		}


		/// <summary>
		/// Data that does not decode, or that matches no pending key, is dropped. The entry is
		/// removed before Complete, and Complete runs in finally, so the waiter is released even if
		/// assigning the response throws.
		/// </summary>
		private void OnDataReceived(object sender, DataEventArgs e)
		{
			BicomPacket pkt = BicomPacket.Deserialise(e.Data);
			if(pkt == null)
				return;

			MsgRspHandler rsp = null;

			try
			{
				string opID = BicomPacket.CreateOperationID(pkt.ObjectID, pkt.OperationCode);
				rsp = m_cmdRspTable[opID] as MsgRspHandler;
				if(rsp == null)
					return;

				m_cmdRspTable.Remove(opID);

				rsp.ResponseMessage = pkt;
			}
			finally
			{
				if(rsp == null)
				{
					if(pkt != null && pkt is IDisposable)
						(pkt as IDisposable).Dispose();
				}
				else
					rsp.Complete();
			}
		}
	}
}

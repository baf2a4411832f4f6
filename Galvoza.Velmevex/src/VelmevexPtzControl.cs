/*
 * Maps named PTZ controls for one camera to commands sent through VelmevexSession.SendPTZMessage.
 * Each attributed handler picks an ILPTZCommand and a parameter and goes through SendMessage,
 * which narrows the camera number and parameters to bytes. SetDirection turns pan, tilt and zoom
 * rates into a single command. There is no raw data path: OnSendPtzData does nothing and only the
 * direct protocol is offered.
 */
using System;

using Galvoza.Core.Ptz;
using Galvoza.Shared;
using Galvoza.Core.Utilities;
using Galvoza.Core.Media;
using Galvoza.NetMedEx.Utility;
using Galvoza.Core.Messaging;

namespace Galvoza.Velmevex
{
	class VelmevexPtzControl : BasePtzSrcCtrl
	{
		/// <summary>
		/// Valid presets are 0 to 255, which fits the byte that SendMessage passes on.
		/// </summary>
		private static readonly int PRESET_COUNT = 256;

		private NetNode m_dest;
		private int m_nCameraNbr;
		private VelmevexSession m_session;
		private SafeLock m_lock = new SafeLock();

		internal VelmevexPtzControl(NetNode dest, VelmevexSession drSession, int nCamNbr) : base(null)
		{
			m_dest = dest;
			m_session = drSession;
			m_nCameraNbr = nCamNbr;
		}

		protected override bool EnablePtzChannel()
		{
			return true;
		}

		protected override bool DisablePtzChannel()
		{
			return false;
		}

		protected override void OnSendPtzData(object sender, byte[] buffer)
		{
		}

		protected override string[] FilterProtocols(string[] protocols)
		{
			return new string[] { "direct"};
		}

		void SendMessage(ILPTZCommand nPTZCmd, int nParam1)
		{
			SendMessage(nPTZCmd, nParam1, 0);
		}

		void SendMessage(ILPTZCommand nPTZCmd, int nParam1, int nParam2)
		{
			m_session.SendPTZMessage((byte)m_nCameraNbr, nPTZCmd, (byte)nParam1, (byte)nParam2);
		}

		/// <summary>
		/// Scales a magnitude of up to 120 onto 0 to 9, rounding up and keeping the sign. For
		/// example, 30 gives ceil(2.25) = 3, 0.1 gives 1, and -200 is clamped and gives -9.
		/// </summary>
		int DegreesToSpeed(double nDeg)
		{
			int nSign = Math.Sign(nDeg);
			nDeg = Math.Abs(nDeg);

			// Panning-specific implementation
			if (nDeg > 120.0)
				nDeg = 120;
			double nRet = Math.Ceiling((nDeg / 120) * 9);
			nRet = nRet * nSign;
			return (int)nRet;
		}

		/// <summary>
		/// Only one command is sent. All zero stops; any zoom wins over pan and tilt at a fixed
		/// speed of 5; otherwise the larger of pan and tilt is used, with ties going to pan.
		/// Positive tilt maps to PTZ_DOWN and negative tilt to PTZ_UP.
		/// </summary>
		public bool SetDirection(double pan, double tilt, double zoom)
		{
			if (pan == 0 && tilt == 0 && zoom == 0)
			{
				SendMessage(ILPTZCommand.PTZ_STOP, 0);
			}
			else if (zoom > 0)
			{
				SendMessage(ILPTZCommand.PTZ_ZOOM_TELE, 5);
			}
			else if (zoom < 0)
			{
				SendMessage(ILPTZCommand.PTZ_ZOOM_WIDE, 5);
			}
			else
			{
				if (Math.Abs(pan) >= Math.Abs(tilt))
				{	// right or left panning requested
					if (pan != 0)
					{
						int nSpeed = DegreesToSpeed(pan);
						if (nSpeed > 0)
						{
							SendMessage(ILPTZCommand.PTZ_RIGHT, nSpeed);
						}
						else
						{
							SendMessage(ILPTZCommand.PTZ_LEFT, Math.Abs(nSpeed));
						}
					}
				}
				else
				{	// up or down tilt requested
					if (tilt != 0)
					{
						int nSpeed = DegreesToSpeed(tilt);
						if (nSpeed > 0)
						{
							SendMessage(ILPTZCommand.PTZ_DOWN, nSpeed);
						}
						else
						{
							SendMessage(ILPTZCommand.PTZ_UP, Math.Abs(nSpeed));
						}
					}
				}
			}
			return true;
		}


		[PtzControlAttribute("PTZ_SetDirection")]
		object SetDirection(string control, object args)
		{
			// A non-null args of another type makes this cast throw, and null or anything other
			// than exactly three values returns false.
			double[] dblArgs = (double[])args;
			if (dblArgs == null || dblArgs.Length != 3)
				return false;

			SetDirection(dblArgs[0], dblArgs[1], dblArgs[2]);
			return true;
		}

		[PtzControlAttribute("PTZ_IrisOpen")]
		object IrisOpen(string control, object args)
		{
			SendMessage(ILPTZCommand.PTZ_IRIS_OPEN, 5);
			return null;
		}

		[PtzControlAttribute("PTZ_IrisClose")]
		object IrisClose(string control, object args)
		{
			SendMessage(ILPTZCommand.PTZ_IRIS_CLOSE, 5);
			return null;
		}

		[PtzControlAttribute("PTZ_IrisStop")]
		object IrisStop(string control, object args)
		{
			SendMessage(ILPTZCommand.PTZ_STOP, 0);
			return null;
		}

		[PtzControlAttribute("PTZ_FocusNear")]
		object FocusNear(string control, object args)
		{
			SendMessage(ILPTZCommand.PTZ_FOCUS_NEAR, 5);
			return null;
		}

		[PtzControlAttribute("PTZ_FocusFar")]
		object FocusFar(string control, object args)
		{
			SendMessage(ILPTZCommand.PTZ_FOCUS_FAR, 5);
			return null;
		}

		[PtzControlAttribute("PTZ_PresetGetCount")]
		object GetPresetCount(string control, object args)
		{
			return PRESET_COUNT;
		}

		[PtzControlAttribute("PTZ_PresetDefinePreset")]
		object DefinePreset(string control, object args)
		{
			// Presets outside 0 to 255 return false without sending anything.
			int nPreset = Convert.ToInt32(args);
			if ((nPreset < 0) || (nPreset >= PRESET_COUNT))
				return false;

			SendMessage(ILPTZCommand.PTZ_PRESET_SET, nPreset);
			return true;
		}

		[PtzControlAttribute("PTZ_PresetSeekPreset")]
		object SeekPreset(string control, object args)
		{
			int nPreset = Convert.ToInt32(args);
			if ((nPreset < 0) || (nPreset >= PRESET_COUNT))
				return false;

			SendMessage(ILPTZCommand.PTZ_PRESET_RUN, nPreset);
			return true;
		}

		[PtzControlAttribute("PTZ_MenuSelectItem")]
		object MenuSelectItem(string command, object args)
		{
			SendMessage(ILPTZCommand.PTZ_FOCUS_NEAR, 0);
			return null;
		}

		[PtzControlAttribute("PTZ_MenuMoveDown")]
		[PtzControlAttribute("PTZ_MenuMoveUp")]
		[PtzControlAttribute("PTZ_MenuMoveLeft")]
		[PtzControlAttribute("PTZ_MenuMoveRight")]
		object MenuMoveDirection(string command, object args)
		{
			// Each direction moves one step at speed 1 and is followed by a stop. An unknown
			// command returns before any message is sent.
			switch (command)
			{
				case "PTZ_MenuMoveUp": SendMessage(ILPTZCommand.PTZ_DOWN, 1); break;
				case "PTZ_MenuMoveDown": SendMessage(ILPTZCommand.PTZ_UP, 1); break;
				case "PTZ_MenuMoveLeft": SendMessage(ILPTZCommand.PTZ_LEFT, 1); break;
				case "PTZ_MenuMoveRight": SendMessage(ILPTZCommand.PTZ_RIGHT, 1); break;
				default: return null;
			}
			SendMessage(ILPTZCommand.PTZ_STOP, 1);
			return null;
		}

	}
}

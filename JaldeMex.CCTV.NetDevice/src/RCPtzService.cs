/*
 * Provides a generic PTZ service that addresses inputs × encodersPerInput channels through a
 * caller-supplied target pattern. The constructor fixes the channel count. Init then stores the
 * pattern and writes the device's PTZ parameters, so it must run before GetDeviceTarget, which
 * would otherwise format with an empty pattern and return an empty string. The PtzEnabledInputs
 * list that Init seeds is read by RCPtzServiceBase.SubGetDevices to decide which channels appear
 * as devices.
 */
using System;
using System.Collections.Generic;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.NetDevice
{
	internal class RCPtzService : RCPtzServiceBase 
	{
		private int m_inputs;
		private int m_encodersPerInput;
		private string m_pattern = string.Empty;
		public RCPtzService(int inputs) : base() 
		{
			ParamCheck.WithinRange(1, inputs, Int32.MaxValue);
			m_encodersPerInput = 1;
			m_inputs = inputs;
		}
		public RCPtzService(int inputs, int encodersPerInput) : base() 
		{
			ParamCheck.WithinRange(1, inputs, Int32.MaxValue);
			m_encodersPerInput = encodersPerInput;
			m_inputs = inputs;
		}
		private RCNetDeviceBase Device 
		{
			get 
			{
				return base.Device;
			}
		}

		/// <summary>
		/// Builds the input part of the target. With two encoders per input, index 5 gives 5/2 = 2
		/// and 5%2 = 1, so the result is "21". With a single encoder, index 5 gives "5".
		/// </summary>
		private string GetVideoTargetInput(int index)
		{
			if (m_encodersPerInput > 1)
			{
				return string.Format("{0}{1}", index / m_encodersPerInput, index % m_encodersPerInput);
			}
			return string.Format("{0}", index);
		}

		protected override int GetInputID(int index) 
		{
			ParamCheck.WithinRange(0, index, m_inputs * m_encodersPerInput);
			return index;
		}
		protected override string GetDeviceTarget(int index) 
		{
			return string.Format(m_pattern, NetworkAddress, GetVideoTargetInput(index));
		}

		/// <summary>
		/// Fills PtzEnabledInputs only when the device has none, so an existing list is kept. Each
		/// entry is Enabled, which makes every channel listed by SubGetDevices. The protocol list,
		/// protocol and address are overwritten on every call.
		/// </summary>
		public void Init(RCNetDeviceBase self, string pattern, string standardEnabled, int standardAddress, params RCDevPtzProtocol[] ptzProtocols)
		{
			m_pattern = pattern;
			RCParam param = self.GetParam(RCDevConst.Params.PtzEnabledInputs);
			if (param == null)
			{
				List<string> ptzEnabledIndex = new List<string>();
				for (int i=0; i < m_inputs * m_encodersPerInput; i++)
				{
					ptzEnabledIndex.Add(RCDevConst.State.Enabled);
				}

				param = new RCParam(RCDevConst.Params.PtzEnabledInputs, ptzEnabledIndex.ToArray());
				self.SetParam(param);
			}

			param = new RCParam(RCDevConst.Params.PtzProtocolSupported, new RCDevPtzProtocolList(ptzProtocols));
			self.SetParam(param);

			param = new RCParam(RCDevConst.Params.PtzProtocol, standardEnabled);
			self.SetParam(param);

			param = new RCParam(RCDevConst.Params.PtzAddress, standardAddress);
			self.SetParam(param);
		}

		/// <summary>
		/// Works like the other overload, but seeds PtzEnabledInputs with empty strings.
		/// SubGetDevices skips empty entries, so a fresh device lists no PTZ channels. The protocol
		/// is fixed to Direct and the address to 1.
		/// </summary>
		public void Init(RCNetDeviceBase self, string pattern, params RCDevPtzProtocol[] ptzProtocols)
		{
			m_pattern = pattern;
			RCParam param = self.GetParam(RCDevConst.Params.PtzEnabledInputs);
			if (param == null)
			{
				List<string> ptzEnabledIndex = new List<string>();
				for (int i=0; i < m_inputs * m_encodersPerInput; i++)
				{
					ptzEnabledIndex.Add(string.Empty);
				}

				param = new RCParam(RCDevConst.Params.PtzEnabledInputs, ptzEnabledIndex.ToArray());
				self.SetParam(param);
			}

			param = new RCParam(RCDevConst.Params.PtzProtocolSupported, new RCDevPtzProtocolList(ptzProtocols));
			self.SetParam(param);

			param = new RCParam(RCDevConst.Params.PtzProtocol, RCDevConst.State.Direct);
			self.SetParam(param);

			param = new RCParam(RCDevConst.Params.PtzAddress, 1);
			self.SetParam(param);
		}

		/// <summary>
		/// Counts every encoder channel, not only physical inputs. For example, 1 input with 2
		/// encoders per input gives 2.
		/// </summary>
		public override int Count 
		{
			get { return m_inputs * m_encodersPerInput; }
		}
	}
}

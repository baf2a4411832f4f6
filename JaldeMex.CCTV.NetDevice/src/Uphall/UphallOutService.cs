/*
 * Exposes numbered outputs and forwards set requests to the owning UphallDevBase by index. It
 * keeps its own on/off array, which GetOutput reads back.
 */
using System;
using System.Net.Sockets;

namespace JaldeMex.CCTV.NetDevice.Uphall
{
	internal sealed class UphallOutService : RCOutputServiceBase
	{
		#region Instance variables
		private int m_numOutputs;
		private bool[] m_stateMap;
		#endregion

		public UphallOutService(int outputs)
		{
			m_numOutputs = outputs;
			// Every output starts off; the array length fixes the valid index range 0 to outputs -
			// 1.
			m_stateMap = new bool[outputs];
			for (int i = 0; i < m_numOutputs; i++)
			{
				m_stateMap[i] = false;
			}
		}

		private UphallDevBase Device { get { return base.Device as UphallDevBase; } }

		protected override string GetDeviceTarget(int index)
		{
			return string.Format("/uphall/{0}/bio/sink/{1}", FullNetworkAddress, index);
		}

		#region IRCOutputService Members
		private void SetOutputDone(IAsyncResult asyncResult)
		{
			EndInvoke("Device.SetOutput", asyncResult);
		}

		public override int Count
		{
			get { return m_numOutputs; }
		}

		public string OutputTarget(int index)
		{
			return GetDeviceTarget(index);
		}

		public bool GetState(int index)
		{
			// Out-of-range indexes read as false instead of throwing.
			return (index < m_numOutputs) && (index >= 0) && m_stateMap[index];
		}

		public void SetState(int index, bool state)
		{
			// Out-of-range indexes are ignored without error.
			if ((index < m_numOutputs) && (index >= 0))
			{
				m_stateMap[index] = state;
			}
		}

		public override void BeginSetOutput(string endpointID, bool state, AsyncCallback callback, object asyncState)
		{
			// The asynchronous call is dispatched by the method name "SetOutput", so renaming
			// SetOutput needs this string changed too.
			BeginInvoke("SetOutput", new object[] { endpointID, state }, callback, asyncState);
		}

		public override void SetOutput(string endpointID, bool state)
		{
			int deviceIndex = GetDeviceIndex(endpointID);
			// GetDeviceIndex gives a negative value for an endpoint it doesn't know, and such
			// calls do nothing.
			if (deviceIndex >= 0)
			{
				Device.SetOutput(deviceIndex, state);
			}
		}

		public override void EndSetOutput(IAsyncResult asyncResult)
		{
			EndInvoke("SetOutput", asyncResult);
		}

		public override bool GetOutput(string endpointID)
		{
			int deviceIndex = GetDeviceIndex(endpointID);
			// The answer comes from m_stateMap, which only SetState changes, not from the device.
			return (deviceIndex >= 0) && GetState(deviceIndex);
		}
		#endregion
	}
}

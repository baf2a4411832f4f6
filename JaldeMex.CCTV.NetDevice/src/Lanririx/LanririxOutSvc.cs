/*
 * Output service for a fixed number of switchable outputs that caches an on/off flag for each
 * output index, reachable by index or by endpoint ID. SetOutput resolves an endpoint ID to an
 * index and forwards the request to the device, and the Begin/End pair runs SetOutput through the
 * base invoke helpers. The cached flags change only through SetState, and StateMask packs them
 * into one bitmask.
 */
using System;

namespace JaldeMex.CCTV.NetDevice.Lanririx {
	internal sealed class LanririxOutSvc : RCOutputServiceBase {

		private int m_numOutputs;
		private bool[] m_stateMap;

		public LanririxOutSvc(int outputs) {
			m_numOutputs = outputs;
			m_stateMap = new bool[outputs];
			for (int i = 0; i < m_numOutputs; i++) {
				m_stateMap[i] = false;
			}
		}

		/// <summary>
		/// The as cast yields null when the owning device is not a LanririxDevBase.
		/// </summary>
		private LanririxDevBase Device {
			get { return base.Device as LanririxDevBase; }
		}


		protected override string GetDeviceTarget(int index) {
            return string.Format("/lanririx/{0}/bio/sink/{1}", FullNetworkAddress, index);
		}


        private void SetOutputDone(IAsyncResult asyncResult) {
            EndInvoke("Device.SetOutput", asyncResult);
        }


		public override int Count {
			get { return m_numOutputs; }
		}

        public string OutputTarget(int index) {
            return GetDeviceTarget(index);
        }

		public bool GetState(int index) {
			// An index outside the range reads as false here, and SetState ignores it instead of
			// throwing.
			return index < m_numOutputs && index >= 0 ? m_stateMap[index] : false;
		}

		public void SetState(int index, bool state) {
			if (index < m_numOutputs && index >= 0)
				m_stateMap[index] = state;
		}

		public override void BeginSetOutput(string endpointID, bool state, System.AsyncCallback callback, object asyncState) {
            BeginInvoke("SetOutput", new object[] { endpointID, state }, callback, asyncState);
        }

        public override void SetOutput(string endpointID, bool state) {
            int index = GetDeviceIndex(endpointID);
            // A negative index from GetDeviceIndex skips the device call.
            if (index >= 0)
                Device.SetOutput(index, state);
        }


		public override void EndSetOutput(System.IAsyncResult asyncResult) {
            EndInvoke("SetOutput", asyncResult);
        }

		public override bool GetOutput(string endpointID) {
			int index = GetDeviceIndex(endpointID);
			return index >= 0 ? GetState(index) : false;
		}

		public uint StateMask {
			get {
				uint mask = 0;
				// Output idx sets bit idx, so with outputs 0 and 2 on the mask is 1 | 4 = 5.
				for (int idx = 0; idx < m_numOutputs; idx++) {
					if (m_stateMap[idx])
						mask |= (uint)(1 << idx);
				}
				return mask;
			}
		}

	} // class

} // namespace

/*
 * Output service for Velmevex devices that keeps one on/off flag per output. The base class maps
 * endpoint IDs to indexes. SetOutput passes the index to the owning VelmevexDev, and the Begin/End
 * pair runs SetOutput through the base's BeginInvoke and EndInvoke. GetState and SetState only
 * read or write the local flags.
 */
using System;

namespace JaldeMex.CCTV.NetDevice.Velmevex
{
    internal sealed class VelmevexOutService : RCOutputServiceBase
    {
        private int m_numOutputs;
        private bool[] m_stateMap;

        public VelmevexOutService(int outputs)
        {
            m_numOutputs = outputs;

            m_stateMap = new bool[outputs];
            // Every output starts off.
            for (int i = 0; i < m_numOutputs; ++i)
            {
                m_stateMap[i] = false;
            }
        }

        private VelmevexDev Device
        {
            get
            {
                return base.Device as VelmevexDev;
            }
        }

        protected override string GetDeviceTarget(int index)
        {
            // E.g. index 1 gives "/velmevex/<addr>/bio/sink/1".
            return string.Format("/velmevex/{0}/bio/sink/{1}",
                this.FullNetworkAddress, index);
        }

        void SetOutputDone(IAsyncResult asyncResult)
        {
            EndInvoke("Device.SetOutput", asyncResult);
        }

        public override int Count
        {
            get
            {
                return m_numOutputs;
            }
        }

        public string OutputTarget(int index)
        {
            return GetDeviceTarget(index);
        }

        public bool GetState(int index)
        {
            // An index out of range reads as off, and SetState ignores it.
            return (index < m_numOutputs) && (index >= 0)?
                m_stateMap[index]: false;
        }

        public void SetState(int index, bool state)
        {
            if (index < m_numOutputs && index >= 0 )
            {
                m_stateMap[index] = state;
            }
        }

        public override void BeginSetOutput(string endpointID, bool state, AsyncCallback callback, object asyncState)
        {
            BeginInvoke("SetOutput", new object[] { endpointID, state }, callback, asyncState);
        }

        public override void SetOutput(string endpointID, bool state)
        {
            int index = GetDeviceIndex(endpointID);
            // An unknown endpoint gives a negative index and is skipped; the local flag isn't
            // changed here.
            if (index >= 0)
            {
                Device.SetOutput(index, state);
            }
        }

        public override void EndSetOutput(IAsyncResult asyncResult)
        {
            EndInvoke("SetOutput", asyncResult);
        }

        public override bool GetOutput(string endpointID)
        {
            int index = GetDeviceIndex(endpointID);
            return (index >= 0) && GetState(index);
        }

        /// <summary>
        /// Bit i is set for each output that is on, so outputs 0 and 2 on give 5. Only indexes
        /// below 32 map to distinct bits, because C# masks the shift count to five bits.
        /// </summary>
        public uint StateMask
        {
            get
            {
                uint mask = 0;
                for (int i = 0; i < m_numOutputs; ++i)
                {
                    if (m_stateMap[i])
                    {
                        mask |= 1u << i;
                    }
                }
                return mask;
            }
        }
    }
}

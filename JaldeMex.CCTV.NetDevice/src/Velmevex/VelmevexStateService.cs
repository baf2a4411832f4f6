/*
 * Keeps named boolean device states in a dictionary, with Connected and Running seeded as false.
 * Unknown names read as false, and SetState adds any new name.
 */
using System.Collections.Generic;

using JaldeMex.CCTV;
using JaldeMex.CCTV.NetDevice;

namespace JaldeMex.CCTV.NetDevice.Velmevex
{
	internal sealed class VelmevexStateService : RCStateServiceBase
	{
		private Dictionary<string, bool> m_stateMap = new Dictionary<string, bool>();

		public VelmevexStateService()
		{
			m_stateMap[RCDevConst.States.Connected] = false;
			m_stateMap[RCDevConst.States.Running] = false;
		}

		public override void SetState( string stateName, bool state )
		{
			m_stateMap[stateName] = state;
		}

		public override bool GetState( string stateName )
		{
			return ( m_stateMap.ContainsKey( stateName ) && m_stateMap[stateName] );
		}

		/// <summary>
		/// Start and Stop do nothing; state changes only through SetState.
		/// </summary>
		public override void Start()
		{
		}

		public override void Stop()
		{
		}
	}
}

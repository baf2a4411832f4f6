namespace JaldeMex.CCTV.NetDevice.Lorvalia
{
	/// <summary>
	/// Trigger service for the alarm inputs of a Lorvalia device; its targets are the sources of the
	/// event manager's alarm events.
	/// </summary>
	internal sealed class LorvaliaTrigService : RCTriggerServiceBase
	{
		private int m_numTriggers;

		public LorvaliaTrigService( int triggers )
		{
			m_numTriggers = triggers;
		}

		/// <summary>
		/// For example, input 2 gives the path "/lorvalia/&lt;address&gt;/bio/source/2".
		/// </summary>
		protected override string GetDeviceTarget( int index )
		{
			return string.Format( "/lorvalia/{0}/bio/source/{1}", FullNetworkAddress, index );
		}

		public override int Count
		{
			get { return m_numTriggers; }
		}

		public string TriggerTarget( int index )
		{
			return GetDeviceTarget( index );
		}
	}
}

using JaldeMex.CCTV;

namespace JaldeMex.CCTV.NetDevice.Galvoza
{
	/// <summary>
	/// The event source of a complex alarm device: one source raising the ComplexAlarm custom
	/// event that AlarmDevice raises when its logic changes state.
	/// </summary>
	internal sealed class AlarmService : RCCustomEventServiceBase
	{
		public AlarmService()
		{
		}

		public override string[] GetRaisableEvents(int index)
		{
			return new string[] { RCConst.CoreEvents.CustomEventName("ComplexAlarm") };
		}

		public override int Count
		{
			get { return 1; }
		}
	}
}

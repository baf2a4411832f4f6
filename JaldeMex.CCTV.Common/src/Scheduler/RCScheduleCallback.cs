namespace JaldeMex.CCTV.Scheduler
{
	/// <summary>
	/// Called when a scheduled entry falls due.
	/// </summary>
	public delegate void RCScheduleCallback(RCScheduleArgs args);
}

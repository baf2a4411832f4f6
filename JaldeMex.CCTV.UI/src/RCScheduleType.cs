namespace JaldeMex.CCTV.UI
{

	/// <summary>
	/// Type of CCTV Schedule.
	/// </summary>
    public enum RCScheduleType
    {
        /// <summary>
        /// Weekly Type.
        /// </summary>
        WEEKLY,
        /// <summary>
        /// Daily Type
        /// </summary>
        DAILY
    }
}

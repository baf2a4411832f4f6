namespace JaldeMex.CCTV
{
	/// <summary>
	/// The kind of an <see cref="RCLogicNode"/>: a logic gate over its child nodes, or an input.
	/// </summary>
	public enum RCLogicType
	{
		NONE,
		AND,
		OR,
		NOT,
		BUFFER,
		STATEINPUT,
		TIMEDINPUT,
		FULLYTIMEDINPUT,
		SCHEDULE
	}
}

using System.Collections.Generic;

namespace JaldeMex.CCTV.Scheduler
{
	/// <summary>
	/// A simple sorted list that sorts-on-insert.
	/// </summary>
	internal class SortedEntryList : SortedList<RCScheduleArgs, RCScheduleArgs>
	{
		public void Add(RCScheduleArgs entry) { base.Add(entry, entry); }
	}
}

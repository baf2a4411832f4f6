/*
 * Typed list of RCAlarm values that can be created empty, with a starting capacity or from a
 * sequence.
 */
using System.Collections.Generic;

namespace JaldeMex.CCTV
{
	internal sealed class AlarmList : List<RCAlarm>
	{
		public AlarmList() {}
		public AlarmList(int capacity) : base(capacity) {}
		public AlarmList(IEnumerable<RCAlarm> collection) : base(collection) {}
	}
}

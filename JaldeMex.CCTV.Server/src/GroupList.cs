using System.Collections.Generic;

namespace JaldeMex.CCTV
{
	/// <summary>
	/// A list of groups with a shorter type name.
	/// </summary>
	internal sealed class GroupList : List<RCGroup>
	{
		public GroupList() {}
	}
}

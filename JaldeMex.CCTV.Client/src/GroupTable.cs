/*
 * Holds groups keyed by GroupID and lists their IDs.
 */
using System.Collections.Generic;
using JaldeMex.CCTV;

namespace JaldeMex.CCTV
{
	internal sealed class GroupTable : Dictionary<string,RCGroup>
	{
		public void Add(RCGroup group)
		{
            // Dictionary.Add throws if the GroupID is already present.
            Add(group.GroupID, group);
		}

		public void AddRange(IEnumerable<RCGroup> groups)
		{
			// A null sequence adds nothing.
			if (groups == null)
			{
				return;
			}

			foreach (RCGroup group in groups)
			{
                Add(group.GroupID, group);
			}
		}

		public string[] ToIdArray()
		{
			string[] array = new string[Count];		
			Keys.CopyTo(array,0);
			return array;
		}
	}
}

/*
 * Holds users keyed by UserID and lists their IDs.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using JaldeMex.CCTV;

namespace JaldeMex.CCTV
{
	internal sealed class UserTable : Dictionary<string,RCUser>
	{
		public void Add(RCUser user)
		{
            // Dictionary.Add throws if the UserID is already present.
            Add(user.UserID, user);
		}

		public void AddRange(IEnumerable<RCUser> users)
		{
			// A null sequence adds nothing.
			if (users == null)
			{
				return;
			}

			foreach (RCUser user in users)
			{
                Add(user.UserID, user);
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

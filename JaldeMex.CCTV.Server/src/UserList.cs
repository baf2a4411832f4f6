/*
 * Typed list of RCUser objects with only a parameterless constructor.
 */
using System.Collections.Generic;
using Galvoza.NetMedEx.Utility;
using Galvoza.NetMedEx.Utility.Logging;
using JaldeMex.CCTV;

namespace JaldeMex.CCTV
{
	internal sealed class UserList : List<RCUser>
	{
		public UserList() {}
	}
}

/*
 * Gives a dictionary of string keys to booleans its own internal type, adding no members.
 */
using System.Collections.Generic;

using JaldeMex.CCTV;

namespace JaldeMex.CCTV
{
	internal sealed class BoolTable : Dictionary<string,bool>
	{
	}
}

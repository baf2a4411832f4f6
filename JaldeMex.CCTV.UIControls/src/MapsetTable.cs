/*
 * Dictionary keyed by string holding RCMapset values, with no added members.
 */
using System.Collections.Generic;


namespace JaldeMex.CCTV
{
	internal sealed class MapsetTable : Dictionary<string, RCMapset>
	{
	}
}

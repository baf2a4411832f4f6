using System;

namespace JaldeMex.CCTV.Utility
{
	///<summary>
	///Looks up time zones by their key name and converts UTC times into them.
	///</summary>
	public static class RCTimeZone
	{
		///<summary>
		///Gets the time zone stored under the given key name (the system time zone ID).
		///</summary>
		public static TimeZoneInfo GetByKeyName(string id)
		{
			return TimeZoneInfo.FindSystemTimeZoneById(id);
		}

		///<summary>
		///Converts a UTC time into the local time of the given time zone.
		///</summary>
		public static DateTime ConvertUtcToTimeZone(DateTime utc, TimeZoneInfo tz)
		{
			return TimeZoneInfo.ConvertTimeFromUtc(utc, tz);
		}
	}
}

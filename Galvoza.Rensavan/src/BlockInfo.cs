using System;

namespace Galvoza.Rensavan
{
	/// <summary>
	/// Describes a recorded block on a disk volume, ordered by start time and then by block number
	/// </summary>
	internal class BlockInfo : IComparable
	{
		internal uint nBlockNumber;
		internal byte nDiskVolume;
		internal DateTime dtStartTime;
		internal DateTime dtEndTime;

		/// <summary>
		/// Orders blocks by start time, ties broken by block number; a null or non-BlockInfo
		/// argument throws here.
		/// </summary>
		int IComparable.CompareTo(object args)
		{
			BlockInfo other = args as BlockInfo;
			int nResult = dtStartTime.CompareTo(other.dtStartTime);
			if (nResult != 0)
			{
				return nResult;
			}
			return nBlockNumber.CompareTo(other.nBlockNumber);
		}
	}
}

namespace JaldeMex.CCTV.NetDevice
{
	/// <summary>An interface describing the the storage configurations appropriate for this recording library.</summary>
	public interface IRCRecordConfigService: IRCNetDevService
	{
		/// <summary>Returns an array of available partitions for this recording library.</summary>
		/// <returns>A list of available partitions in this recording library.</returns>
		RCRecPartition[] GetPartitions();

		/// <summary>Adds a new partition to the available list of partitions.</summary>
		/// <param name="partition">The new recording library partition to add.</param>
		void AddPartition(RCRecPartition partition);

		/// <summary>Removes the specified library recording partition with the specified ID.</summary>
		/// <param name="partitionID">ID of the library recording partition to remove.</param>
		/// <exception cref="JaldeMex.CCTV.NetDevice.RCNetDevException"> Thrown if there is a problem retrieving information.</exception>
		void RemovePartition(string partitionID);
	}
}

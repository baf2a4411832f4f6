/*
 * Declares the storage contract for recording jobs: listing all jobs, removing one by ID, and
 * adding or updating one, with the last two returning a string.
 */
using System.Diagnostics.CodeAnalysis;

using JaldeMex.CCTV;
using JaldeMex.CCTV.Server.Store;
using Galvoza.NetMedEx;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.Server.Store
{
	#region IRCRecJobStore interface

	public interface IRCRecJobStore : IRCServerStore
	{
		RCRecJob[] ListJobs();
		void RemoveJob(string recordingID);
		string UpdateJob(RCRecJob recJob);
		string AddJob(RCRecJob recJob);
	}

	#endregion
}

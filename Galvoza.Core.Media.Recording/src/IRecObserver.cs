/*
 * Callbacks through which a recording reports its progress, each carrying the recording ID and a
 * UTC time. RecordOperation numbers four operation kinds from 0 to 3.
 */
using System;

namespace Galvoza.Core.Media.Recording
{
	public interface IRecObserver
	{
		void	OnChunkStarted(string recID, DateTime recStartUtc);
		void	OnFileEnd(string recID, DateTime recEndUtc);
		void	OnRecRestart(string recID, DateTime endTimeUtc);
		void	OnRecMeta(string recID, string category, string data, DateTime timestampUtc);
	}

	enum RecordOperation
	{
		RECOP_NEW_CHUNK				= 0,
		RECOP_FINISHED				= 1,
		RECOP_RESTART				= 2,
		RECOP_REC_META				= 3
	}
}

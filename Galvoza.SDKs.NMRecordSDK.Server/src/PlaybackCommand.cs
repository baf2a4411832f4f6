/*
 * Carries a playback command type and payload from one thread to another, along with a completion
 * signal that the sender can wait on with a timeout. Complete marks the command done and wakes a
 * waiter; an explicit Dispose also completes it, so a waiting thread is released.
 */
using System;
using System.Threading;

using Galvoza.Shared;
using Galvoza.Shared.Data;

using Galvoza.Core.Logging;
using Galvoza.Core.Data;


using Galvoza.NetMedEx.Utility;


namespace Galvoza.SDKs.NMRecordSDK
{
    internal class PlaybackCommand : IDisposable
	{
		private PlaybackCommandType	m_Cmd;
		private	object			m_objData;
		private	bool			m_fComplete;
		private bool			m_fDisposed;

		internal PlaybackCommand(PlaybackCommandType cmdType, object cmdData)
		{
			m_Cmd		= cmdType;
			m_objData	= cmdData;
		}

		internal PlaybackCommandType CommandType
		{
			get	{ return m_Cmd; }			
		}

		internal object CommandData
		{
			get { return m_objData; }
		}

		internal object SyncRoot { get { return this; } }

		/// <summary>
		/// Returns true at once if already complete; otherwise waits up to nTimeOutMS, and false
		/// means the wait timed out.
		/// </summary>
		internal bool WaitForResponse(int nTimeOutMS)
		{
			bool fRv;

			lock(SyncRoot)
			{
				if(!m_fComplete)
				{
					fRv = Monitor.Wait(SyncRoot, nTimeOutMS);
				}
				else
					fRv = true;
			}

			return fRv;
		}

		internal void Complete()
		{
			lock(SyncRoot)
			{
				// The flag is set before Pulse, so a thread that calls WaitForResponse later sees
				// it and does not block.
				m_fComplete = true;
				Monitor.Pulse(SyncRoot);
			}
		}

		~PlaybackCommand()
		{
			this.InternalDispose(false);
		}

		protected void InternalDispose(bool fDisposing)
		{
			lock(SyncRoot)
			{
				// Only the first call acts; from the finalizer the command is marked disposed
				// without being completed.
				if (!m_fDisposed)
				{
					if (fDisposing) 
					{
						// Get rid of managed resources
						this.Complete();
					}
					m_fDisposed = true;
				}
			}
		}

		public void Dispose()
		{
			GC.SuppressFinalize(this);
			InternalDispose(true);
		}      
	}
}

namespace Galvoza.Core.Messaging
{
	using System;
	using System.Runtime.CompilerServices;
	using System.Threading;

	/// <summary>
	/// Boolean response object for web interaction. This object pools a
	/// WebMessage class est for a boolean flag check.
	/// </summary>
	public class WebMsgResponse : IDisposable
	{
		// CASPA client request message
		private WebMessage		m_webRequest	= null;

		// CASPA server response packet
		private WebMessage		m_webResponse	= null;

		// Is the response complete
		private bool			m_fComplete		= false;
		private bool			m_fDisposed		= false;

		public WebMsgResponse()
		{
		}

		public WebMessage WebRequest
		{
			get
			{
				return m_webRequest;
			}

			set
			{
				m_webRequest = value;
			}
		}

		public WebMessage WebResponse
		{
			get
			{
				return m_webResponse;
			}

			set
			{
				m_webResponse = value;
			}
		}




		/// <summary>
		/// Returns a reference to this object for synchronization
		/// </summary>
		public object SyncRoot
		{
			get
			{
				return this;
			}
		}

		/// <summary>
		/// Determines if the client request is complete
		/// </summary>
		public bool IsComplete
		{
			get
			{
				return m_fComplete;
			}
		}

		/// <summary>
		/// Waits for the client response to complete
		/// </summary>
		public bool WaitForResponse(int nTimeOutMS)
		{
			bool fResult;

			lock(SyncRoot)
			{
				if(!m_fComplete)
				{
					fResult = Monitor.Wait(SyncRoot, nTimeOutMS) && ( m_webResponse != null );
				}
				else
				{
					fResult = ( m_webResponse != null );
				}
			}

			return fResult;
		}

		public void Complete()
		{
			lock(SyncRoot)
			{
				Monitor.Pulse(SyncRoot);
				m_fComplete = true;
			}
		}

		~WebMsgResponse()
		{
			InternalDispose(false);
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		protected void InternalDispose(bool fDisposing)
		{
			if(!m_fDisposed)
			{
				if(fDisposing)
				{
					if(m_webRequest != null)
					{
						Complete();

						m_webRequest.Dispose();
						m_webRequest = null;
					}

					if(m_webResponse != null)
					{
						m_webResponse.Dispose();
						m_webResponse = null;
					}
				}

				m_fDisposed = true;
			}
		}

		public void Dispose()
		{
			GC.SuppressFinalize(this);
			InternalDispose(true);
		}
	}
}

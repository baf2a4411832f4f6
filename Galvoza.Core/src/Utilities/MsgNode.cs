namespace Galvoza.Core.Utilities
{
	using System;
	using System.Threading;
	using System.Runtime.CompilerServices;

	using Galvoza.Core.Logging;

	/// <summary>
	/// Generic message processing node. This class implements a simple
	/// message node that processes queued messages in a thread-safe
	/// manner.
	/// </summary>
	public abstract class MsgNode : IDisposable
	{
		public const int JOIN_TIMEOUT						= 3000;
		protected BlockingQueue m_CommandQ					= new BlockingQueue();
		protected bool m_fNodeEnabled						= false;
		protected Thread m_NodeMainThread					= null;
		protected object m_NodeSyncObject					= new object();
		protected bool m_fIsDisposed						= false;
		private static int m_sThreadID						= 0;
		protected int m_ThreadID							= 0;
		protected string m_strThreadName					= null;

		/// <summary>
		/// Constructor
		/// </summary>
		public MsgNode()
		{
			m_ThreadID = Interlocked.Increment(ref m_sThreadID);
		}

		public MsgNode(string strName)
		{
			m_ThreadID = Interlocked.Increment(ref m_sThreadID);
			m_strThreadName = strName;
		}

		private void StartThread()
		{
			StartThread(ThreadPriority.Normal);
		}

		private void StartThread(ThreadPriority threadPriority)
		{
			lock(m_NodeSyncObject)
			{
				if(m_CommandQ == null)
				{
					m_CommandQ = new BlockingQueue();
				}

				if(m_fNodeEnabled == false && m_fIsDisposed == false)
				{
					//
					// dynamic thread startup here
					//
					m_NodeMainThread = new Thread(new ThreadStart(MainThread));
					m_NodeMainThread.Priority = threadPriority;
					if(m_strThreadName != null)
					{
						m_NodeMainThread.Name = m_strThreadName;
					}
					else
					{
						m_NodeMainThread.Name = "MsgNode Thread (" + m_ThreadID + ")";
					}
					m_NodeMainThread.Start();

					m_fNodeEnabled = true;
				}
			}
		}

		/// <summary>
		/// Stops the background thread
		/// </summary>
		void StopThread()
		{
			bool fStopping = false;
			lock(m_NodeSyncObject)
			{
				if(m_fNodeEnabled)
				{
					TerminationNodeMessage msg = new TerminationNodeMessage();

					m_CommandQ.Clear();
					m_CommandQ.Enqueue(msg);
					fStopping = true;
				}
			}

			if(fStopping)
			{
				// see if thread terminates naturally
				// by consuming the termination command
				if(m_NodeMainThread.Join(JOIN_TIMEOUT) == false)
				{
					//
					// Unsuccessful in terminating main
					// thread within timeout, aborting
					// worker thread.
					//
					LOG.WARN_EX("Aborting thread '{0}'", m_NodeMainThread.Name);

					m_NodeMainThread.Abort();
				}

				lock(m_NodeSyncObject)
				{
					m_fNodeEnabled = false;

					//
					// Make sure command queue
					// is emptied before being
					// garbage collected
					//
					m_CommandQ.Clear();
					m_CommandQ.Close();
					m_CommandQ = null;
				}
			}
		}

		/// <summary>
		/// Activates this <see cref="MsgNode"/>.
		/// </summary>
		public virtual void Start()
		{
			lock(m_NodeSyncObject)
			{
				if(m_fNodeEnabled == false)
				{
					StartThread();
				}

				StartNodeMessage msg = new StartNodeMessage();
				m_CommandQ.Enqueue(msg);
			}
		}

		/// <summary>
		/// Sends a stop message to the node.
		/// </summary>
		public virtual void Stop()
		{
			lock(m_NodeSyncObject)
			{
				StopNodeMessage msg = new StopNodeMessage();
				m_CommandQ.Enqueue(msg);
			}
		}

		/// <summary>
		/// Posts a message to the message node thread for
		/// asynchronous processing.
		/// </summary>
		public void PostMessage(BaseNodeMessage msg)
		{
			lock(m_NodeSyncObject)
			{
				m_CommandQ.Enqueue(msg);
			}
		}

		/// <summary>
		/// Main Message Node Thread.
		/// </summary>
		private void MainThread()
		{
			try
			{
				while(true)
				{
					object msg = m_CommandQ.Dequeue();

					if(msg is BaseNodeMessage)
					{
						try
						{
							if(msg is TerminationNodeMessage)
							{
								// give user a chance to
								// terminate
								this.OnMessage(new StopNodeMessage());
								break;
							}

							OnMessage(msg as BaseNodeMessage);
						}
						catch(Exception e)
						{
							LOG.ERROR("MSG NODE Exception: " + e.ToString());
						}
					}
				}

				LOG.WARN("Exiting message node thread " + m_NodeMainThread.Name);
			}
			catch(Exception e)
			{
				LOG.WARN("Exception caught in message node thread", e);
			}
		}

		/// <summary>
		/// Called when the node processes a message.
		/// </summary>
		protected abstract void OnMessage(BaseNodeMessage msg);

		#region Dispose Pattern Implementation

		/// <summary>
		/// Disposes of this object
		/// </summary>
		public void Dispose()
		{
			GC.SuppressFinalize(this);
			InternalDispose(true);
		}

		/// <summary>
		/// Called to dispose of this object. 
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected virtual void InternalDispose(bool fDisposing)
		{
			if(m_fIsDisposed == false)
			{
				if(fDisposing)
				{
					StopThread();
				}

				m_fIsDisposed = true;
			}
		}

		#endregion Dispose Pattern Implementation

		/// <summary>
		/// Internal message that terminates the node thread.
		/// </summary>
		private class TerminationNodeMessage : BaseNodeMessage
		{
			public TerminationNodeMessage()
			{
			}
		}
	}
}

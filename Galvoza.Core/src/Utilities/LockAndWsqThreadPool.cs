using System;
using System.Collections;
using System.Threading;
using System.Security.Permissions;

namespace Galvoza.Core.Utilities
{

	///<summary>
	/// Lock and Work-Stealing based thread pool implementation
	///</summary>
	public class LockAndWsqThreadPool : IThreadPool, IDisposable
	{
		////////////////////////////////////////////////////////////////

		readonly int m_nConcurrencyLevel;
		readonly bool m_fFlowExecutionContext;
		
		///<summary># of threads
		///</summary>
		Thread[]      m_threads;

		///<summary>ThreadPool uses one queue shared by all threads
		///</summary>
		readonly Queue m_queue = new Queue();
		
		///<summary>Work-Stealing queues
		///</summary>
		WorkStealingQueue<WorkItem>[] m_wsQueues = new WorkStealingQueue<WorkItem>[Environment.ProcessorCount];

		///<summary>Number of threads waiting to steal a task
		///</summary>
		int  m_nThreadsWaiting;    
	    
		///<summary>Indicator to be shutdown
		///</summary>
		bool m_fShutdown;

		///<summary>Thread-private work-stealing queue of the current pool thread
		///</summary>
		[ThreadStatic] 
		static WorkStealingQueue<WorkItem> m_wsq;
		
		///<summary>LockAndWsqThreadPool contructor
		///</summary>
		public LockAndWsqThreadPool() : this(Environment.ProcessorCount, true)
		{
		}

		///<summary>LockAndWsqThreadPool contructor
		///</summary>
		public LockAndWsqThreadPool(int nConcurrencyLevel) : this(nConcurrencyLevel, true)
		{
		}

		///<summary>LockAndWsqThreadPool contructor
		///</summary>
		public LockAndWsqThreadPool(bool fFlowExecutionContext) : this(Environment.ProcessorCount, fFlowExecutionContext)
		{
		}

		public LockAndWsqThreadPool(int nConcurrencyLevel, bool fFlowExecutionContext)
		{
			// Rejects zero or negative counts, because EnsureStarted creates exactly this many
			// dispatch threads.
			if (nConcurrencyLevel <= 0)
				throw new ArgumentOutOfRangeException("nConcurrencyLevel");

			m_nConcurrencyLevel = nConcurrencyLevel;
			m_fFlowExecutionContext = fFlowExecutionContext;

			// Turning off context flow requires the Infrastructure permission, so this constructor
			// throws for callers that lack it.
			if (!fFlowExecutionContext)
				(new SecurityPermission(SecurityPermissionFlag.Infrastructure)).Demand();
		}


		// Queue delegate callback to run on ThreadPool 
		
		///<summary>The method enqueues a work item which runs a specified delegate in a thread pool thread.
		///</summary>
		public void QueueUserWorkItem(WaitCallback work)
		{
			QueueUserWorkItem(work, null);
		}
		
		///<summary>The method enqueues a work item which runs a specified delegate in a thread pool thread.
		///</summary>
		public void QueueUserWorkItem(WaitCallback work, Object obj)
		{
			WorkItem item = new WorkItem(work, obj);
			
			// Captured on the queueing thread so that the callback later runs under that caller's
			// context through ExecutionContext.Run.
			if (m_fFlowExecutionContext) 
				item.m_executionContext = ExecutionContext.Capture();

			EnsureStarted();

			// m_wsq is thread-static and is set only on this pool's dispatch threads. Work queued
			// from inside a callback therefore goes to that thread's own queue without taking the
			// global lock.
			WorkStealingQueue<WorkItem> wsq = m_wsq;
			if (wsq != null) {
				wsq.LocalPush(item);

				// Idle threads sleep on m_queue's monitor, so a local push must pulse it to wake
				// one that can steal the item.
				if (m_nThreadsWaiting > 0) {
					lock (m_queue) {
						Monitor.Pulse(m_queue);
					}
				}
			} else {		
				lock (m_queue) {
					m_queue.Enqueue(item);
							
					if (m_nThreadsWaiting > 0) {
						Monitor.Pulse(m_queue);
					}
				}
			}
		}		


		///<summary>Starts thread-pool if it was not yet started
		///</summary>
		void EnsureStarted()
		{
			// The outer test skips the lock once the pool has started. The inner test stops two
			// first callers from both creating threads.
			if (m_threads == null) {
				lock (m_queue) {
					if (m_threads == null) {

						m_threads = new Thread[m_nConcurrencyLevel];
						for (int i = 0; i < m_threads.Length; i++) {
							m_threads[i] = new Thread(new ThreadStart(DispatchLoop));
							m_threads[i].Start();
						}
					}
				}
			}
		}

		
		///<summary>This function is to add work stealing queue(wsq) to wsQueue
		///</summary>
		void AddWsq(WorkStealingQueue<WorkItem> wsq)
		{
			lock (m_wsQueues) {
				for (int i = 0; i < m_wsQueues.Length; i++) {
					if (m_wsQueues[i] == null) {
						m_wsQueues[i] = wsq;
						break;
					} else if (i == m_wsQueues.Length - 1) {
						//
						// no room left to add this element
						// try to resize m_wsQueues
						//
						WorkStealingQueue<WorkItem>[] queues 
							= new WorkStealingQueue<WorkItem>[m_wsQueues.Length * 2];
						Array.Copy(m_wsQueues, queues, i + 1);
						queues[i + 1] = wsq;
						m_wsQueues = queues;						
						break;
					}
				}
			}
		}     
	    
		///<summary>This function is to remove work stealing queue(wsq) to wsQueue
		///</summary>
		void RemoveWsq(WorkStealingQueue<WorkItem> wsq)
		{
			lock (m_wsQueues) {
				for (int i = 0; i < m_wsQueues.Length; i++) {
					if (m_wsQueues[i] == wsq) {					
						m_wsQueues[i] = null;
					}
				}
			}
		}
	    
		
		///<summary>This function defines thread-pool dispatch loop
		///</summary>		
		void DispatchLoop()
		{
		    // Each dispatch thread registers its queue so that other threads can steal from it.
		    // The finally block unregisters it when the thread exits.
		    WorkStealingQueue<WorkItem> wsq = new WorkStealingQueue<WorkItem>();
		    m_wsq = wsq;
		    AddWsq(wsq);
		    try {	
			while (true) {
			    WorkItem item = new WorkItem();
			    
			    // Work is taken from the thread's own queue first, then from the global queue
			    // under the lock, then by stealing from other threads.
			    if (!wsq.LocalPop(ref item)) {
				//
				// No more local work. Lock to protect the global queue
				//
				bool fSpin = false;
				while (true) {
				    lock (m_queue) {						
					if (m_fShutdown) {
					    return;
					}
					
					if (m_queue.Count > 0) {
					    item = (WorkItem)m_queue.Dequeue();
					    break;
					}
				        
					// On the first empty pass the thread only tries stealing. It waits on the
					// monitor only after a full steal round has found nothing.
					if (fSpin) {
					    // The counter is raised before Wait so producers see it and pulse. The
					    // finally block keeps the count right even if Wait throws.
					    m_nThreadsWaiting++;
					    try {
						Monitor.Wait(m_queue);
					    } finally {
						m_nThreadsWaiting--;
					    }
					    
					    // Dispose pulses all waiters, so shutdown is checked again right after
					    // waking.
					    if (m_fShutdown) {
						return;
					    }
					    fSpin = false;
					    continue;
					}
				    }
				    
				    //
				    // No local or global work. Try stealing.
				    //
				    WorkStealingQueue<WorkItem>[] queues = m_wsQueues;
				    int i;
				    for (i = 0; i < queues.Length; i++) {
				        if (queues[i] != null && queues[i] != wsq) {
					    if (queues[i].TrySteal(ref item, 0)) {
					        break;
					    }
				        }
				    }
				        
				    // i is below Length only when the loop broke on a successful steal.
				    if (i != queues.Length) {
				        break;
				    }
				    
				    //
				    // Nothing stolen
				    //
				    fSpin = true;
				}
			    }
					
			    //
			    // work item has been acquired from one of three places:
			    // thread queue, global queue and wsq
			    // dispatch item for execution.
			    //
			    item.Invoke();
			}
		    } finally {
			RemoveWsq(wsq);
		    }
		}

		
		///<summary>Signals the threadpool scheduler to shut down
		///</summary>
		public void Dispose()
		{	
			// Set before pulsing so woken threads see it and return. Join then blocks until every
			// dispatch thread has left its loop, including any item it is still running.
			m_fShutdown = true;
			if (m_queue != null) {
				lock (m_queue) {
					Monitor.PulseAll(m_queue);
				}
					
				for (int i = 0; m_threads != null && i < m_threads.Length; i++) {
					m_threads[i].Join();
				}
			}
		}
		
		
		///<summary>
		/// Tracks events for sequential execution.
		///</summary>
		struct WorkItem
		{
			//
			// user's delegate being callback
			//
			internal WaitCallback m_work;     
			// userdata (parameter for the user's delegate)
			internal Object       m_obj;    	
			internal ExecutionContext m_executionContext;

			internal WorkItem(WaitCallback work, Object obj)
			{
				m_work = work;
				m_obj = obj;
				
				//
				// ExecutionContext is related to local task store
				// will be captured on queueing if flow context is true
				//
				m_executionContext = null;
			}
			
			internal void Invoke() 
			{
				// Without a captured context the callback runs directly on the pool thread.
				if (m_executionContext == null) {
					m_work(m_obj);
				}
				else {
					ExecutionContext.Run(m_executionContext, s_contextInvoke, this);
				}
			}

			/// <summary>
			/// Static, so one delegate serves every item. The struct is boxed to pass it as the
			/// state object.
			/// </summary>
			static readonly ContextCallback s_contextInvoke = 
				(objWI) =>
				{
					WorkItem wi = (WorkItem) objWI;
					wi.m_work(wi.m_obj);
				};
		}
	}
}

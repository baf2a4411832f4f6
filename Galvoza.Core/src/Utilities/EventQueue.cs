/*
 * A Queue whose QueueEvent is signalled while items are waiting, so consumers can wait on it
 * instead of checking Count. Enqueue sets the event, Dequeue resets it after taking the last item,
 * and Clear resets it, all under SyncRoot. After Dispose, Enqueue drops items.
 */
namespace Galvoza.Core.Utilities {
	using System;
   using System.Threading;
   using System.Collections;

	public class EventQueue : Queue, IDisposable {
      #region internals

      private ManualResetEvent m_evQueue = new ManualResetEvent(false);
      private bool m_fIsDisposed = false;

      #endregion
		#region ctor/dtor

		public EventQueue() {
		}

      ~EventQueue() {
         // Does nothing, because InternalDispose acts only when disposing is true.
         InternalDispose(false);
      }
      #endregion
      #region Properties

      public override int Count {
         get{
            lock (SyncRoot) {
               return base.Count;
            }
         }
      }

      public WaitHandle QueueEvent {
         get{
            return m_evQueue;
         }
      }

      #endregion
      #region Queue override

      public override void Enqueue(object obj) {
         lock (SyncRoot) {
            if (!m_fIsDisposed) {
               base.Enqueue(obj);
               m_evQueue.Set();
            }
         }
      }

      /// <summary>
      /// Loops, taking the lock on each pass, until it removes a non-null item. The event is reset
      /// once the queue is empty, so waiters block again.
      /// </summary>
      public override object Dequeue() {
         object retval = null;
         while(retval == null) {
            lock (SyncRoot) {
               if (!m_fIsDisposed && Count > 0) {
                  try
                  {
							retval = base.Dequeue();
                  }
						catch(InvalidOperationException)
						{
							retval = null;
						}
                  if (Count <= 0) {
                     m_evQueue.Reset();
                  }
               }
            }
         }
         return retval;
      }

      public override void Clear() {
         lock (SyncRoot) {
            base.Clear();
            m_evQueue.Reset();
         }
      }

      #endregion
      #region IDisposable Members

      public void Dispose() {
         GC.SuppressFinalize(this);
         InternalDispose(true);
      }

      private void InternalDispose(bool disposing) {
         lock(SyncRoot) {
            if (disposing && !m_fIsDisposed) {
               m_evQueue.Reset();
               m_evQueue.Close();
               // From here on, Enqueue ignores new items.
               m_fIsDisposed = true;
            }
         }
      }

      #endregion
   }
}

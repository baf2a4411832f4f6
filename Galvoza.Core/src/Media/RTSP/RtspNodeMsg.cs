/*
 * Carries an RTSP session event and session ID, and lets one thread block on the message until
 * another thread disposes of it. WaitForEventSignal waits on the object's own monitor for up to
 * five seconds unless the message is already disposed. Dispose pulses that monitor and marks the
 * message disposed, so later waits return at once.
 */
using System;
using Galvoza.Core.Utilities;

namespace Galvoza.Core.Media.RTSP
{
	public class RtspNodeMsg : BaseNodeMessage
	{
    SessionEvent m_sessionEvent;
    string m_strSessionID;
    private bool m_fIsDisposed;

    private readonly int WAIT_TIMEOUT = 5000;

		public RtspNodeMsg()
		{
			
		}

    public RtspNodeMsg(SessionEvent evSession, string strSessionID) 
    {
      m_sessionEvent = evSession;
      m_strSessionID = strSessionID;
    }

    public SessionEvent Event 
    {
      get { return m_sessionEvent; }
      set { m_sessionEvent = value; }
    }

    public string SessionID 
    {
      get { return m_strSessionID; }
      set { m_strSessionID = value; }
    }

    ~RtspNodeMsg() {
      InternalDispose( false);
    }

    public void Dispose() {
      System.GC.SuppressFinalize( this);
      InternalDispose( true);
    }

    public object SyncRoot {
      get { return this; }
    }

    protected void InternalDispose( bool fDisposing) {
      lock (SyncRoot) 
      {
        if (!m_fIsDisposed) 
        {
          if ( fDisposing) 
          {        
            // Pulse wakes only one waiting thread, and it runs only from Dispose, because the
            // finalizer passes false.
            System.Threading.Monitor.Pulse(this);
          }
          m_fIsDisposed = true;
        }
      }
    }
    public void WaitForEventSignal() 
    {
      lock (SyncRoot) 
      {
        if (!m_fIsDisposed) 
        {
          // Returns when pulsed or when 5000 ms pass, and the caller cannot tell which happened.
          System.Threading.Monitor.Wait(this, WAIT_TIMEOUT);
        }
      }
    }


	}
}

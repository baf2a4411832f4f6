/*
 * Tracks connection state for media controls, while subclasses do the actual connecting, report
 * whether they are connected, supply the target and disconnect. Connect runs DoConnect on the
 * caller's thread. BeginConnect runs it asynchronously through a delegate and keeps the pending
 * result until EndConnect collects it, so only one asynchronous connect can be outstanding.
 * IsConnecting reports a connect of either kind in progress, and all state checks use the lock
 * object handed to the constructor.
 */
using System;
using Galvoza.Core;
using Galvoza.Core.Data;
using Galvoza.Core.Logging;
using Galvoza.Core.Media;

namespace Galvoza.SDKs.NMAccessSDK
{
	internal abstract class InternalControl : BaseDisposable, IMediaControl
	{
		//-----------------------------------------------------------------
		public InternalControl( object syncRoot ):base(syncRoot)
		{
		}
		//-----------------------------------------------------------------
		protected virtual void CheckCanConnect( string target ) 
		{
			CheckDisposed();
			// Null and empty targets are both rejected, each with ArgumentNullException.
			if ( target==null || target==String.Empty ) 
			{
				throw new ArgumentNullException("target");
			}
		}
		//-----------------------------------------------------------------
		public void Dispose() 
		{
			BaseDispose();
		}
		//-----------------------------------------------------------------
		protected abstract void DoConnect(string target, NamedValue[] options);
		delegate void ConnectHandler(string target, NamedValue[] options );
		IAsyncResult m_result;
		ConnectHandler m_handler;
		bool m_syncConnect;
		//-----------------------------------------------------------------
		public IAsyncResult BeginConnect(string target, NamedValue[] options,
			AsyncCallback callback, object asyncState)
		{
			lock( SyncRoot) 
			{
				CheckCanConnect( target );
				// m_result stays set until EndConnect clears it, so a second BeginConnect before
				// EndConnect throws.
				if ( m_result!=null ) 
				{
					throw new Exception("Can not call BeginConnect more then once at a time!");
				}
				m_handler = new ConnectHandler(this.DoConnect);
				m_result = m_handler.BeginInvoke( target, options, callback, asyncState);
				return(m_result);
			}
		}
		//-----------------------------------------------------------------
		public void EndConnect(IAsyncResult result) 
		{
			if ( result==null ) 
			{
				throw new ArgumentNullException("result");
			}
			lock( SyncRoot )
			{
				CheckDisposed();
				try 
				{
					// A mismatched result is only logged, and EndInvoke still runs on the result
					// passed in.
					if ( m_result!=result ) 
					{
						LOG.ERROR_SDK("Not the correct asynchronous result");
					}
					// EndInvoke rethrows any exception DoConnect raised. The finally block clears
					// the pending state either way, which allows a new BeginConnect.
					m_handler.EndInvoke(result);
				}
				finally 
				{
					m_result=null;
					m_handler=null;
				}
			}
		}
		//-----------------------------------------------------------------
		public bool IsConnecting
		{
			get
			{
				lock( SyncRoot ) 
				{
					return(!IsDisposed && (m_syncConnect || m_result!=null));
				}
			}
		}
		//-----------------------------------------------------------------
		public void Connect( string target ) 
		{
			Connect( target, null );
		}
		//-----------------------------------------------------------------
		public void Connect( string target, params NamedValue[] options) 
		{
			lock( SyncRoot ) 
			{
				CheckCanConnect( target );
				// The flag is set under the lock, but DoConnect runs outside it so IsConnecting
				// can be read while the connect is underway. The finally block resets the flag on
				// failure too.
				m_syncConnect = true;
			}
			try 
			{
				DoConnect( target, options );
			} 
			finally 
			{
				m_syncConnect = false;
			}
		}		//-----------------------------------------------------------------
		public bool IsConnected 
		{
			get 
			{
				lock( SyncRoot ) 
				{
					return( !IsDisposed && !IsDisposing && SubIsConnected );
				}
			}
		}
		//-----------------------------------------------------------------
		protected abstract bool SubIsConnected { get; }
		//-----------------------------------------------------------------
		public abstract string Target { get; }
		//-----------------------------------------------------------------
		public abstract void Disconnect();
	}
}

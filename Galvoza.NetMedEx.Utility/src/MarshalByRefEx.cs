using System;

namespace Galvoza.NetMedEx.Utility
{
	/// <summary>
	/// A MarshalByRefObject with an infinite remoting lease, a SafeLock for its state and the
	/// disposal pattern of BaseDisposable. Unlike BaseDisposable, CheckDisposed throws an
	/// ObjectDisposedException once the object is disposed, unless a derived class overrides
	/// OnCheckDisposedFailed.
	/// </summary>
	public abstract class MarshalByRefEx : MarshalByRefObject, System.IDisposable
	{
		#region Construction

		/// <summary>
		/// Constructor
		/// </summary>
		protected MarshalByRefEx()
		{
		}

		/// <summary>
		/// Call the virtual Dispose so that the inherited
		/// class can dispose properly and conditionalize using the
		/// isDisposing parameter.
		/// </summary>
		~MarshalByRefEx()
		{
			Dispose(false);
		}

		#endregion

		#region Override

		/// <summary>
		/// Provides the opportunity to cleanup managed and unmanaged
		/// resources specific to the inherited class.
		/// </summary>
		/// <param name="isDisposing">
		/// When false, only cleanup unmanaged resources and when true,
		/// cleanup both managed and unmanaged resources
		/// </param> 
		protected virtual void Dispose(bool isDisposing)
		{
		}

		/// <summary>
		/// Returning null gives the object an infinite lease, so remoting never disconnects it
		/// while the process runs.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Called by descendant classes to call the base Dispose prior
		/// to disposing itself.
		/// </summary>
		protected void BaseDispose()
		{
			((IDisposable) this).Dispose();
		}

		/// <summary>
		/// If the method executes without raising an exception, the caller
		/// knows the object has not been disposed yet.
		/// </summary>
		protected void CheckDisposed()
		{
			if ( IsDisposed )
			{
				OnCheckDisposedFailed();
			}
		}

		/// <summary>
		/// Called when a disposed object is called when it is not suppose
		/// to be disposed yet.
		/// </summary>
		protected virtual void OnCheckDisposedFailed()
		{
			throw new ObjectDisposedException(GetType().FullName);
		}

		/// <summary>
		/// Internally released all resources held by this instance once.
		/// </summary>
		private void InternalDispose()
		{
			if ( IsDisposed )
			{
				return;
			}

			GC.SuppressFinalize(this);

			Dispose(true);
			m_disposed = true;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Indicates whether Dispose has been called
		/// </summary>
		public bool IsDisposed
		{
			get
			{
				return m_disposed;
			}
		}

		/// <summary>
		/// The lock that guards the state of this object. It lets the holding thread in again.
		/// </summary>
		protected SafeLock SyncRoot
		{
			get
			{
				return m_syncRoot;
			}
		}

		#endregion

		#region IDisposable

		/// <summary>
		/// Releases all resources held by this instance. This method calls
		/// InternalDispose().
		/// </summary>
		void IDisposable.Dispose()
		{
			InternalDispose();
		}

		#endregion

		#region Members

		bool		m_disposed		= false;
		readonly SafeLock	m_syncRoot	= new SafeLock();

		#endregion
	}
}

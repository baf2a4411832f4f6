using System;

namespace Galvoza.NetMedEx.Utility
{
	/// <summary>
	/// Provides a skeletal implementation for managing disposal of inherited
	/// classes.
	/// 
	/// To prevent exception, programmer must ensure access to the base methods 
	/// and properties are *after* defining the Dispose method override in the 
	/// DerivedClass.
	/// </summary>
	public abstract class BaseDisposable : System.IDisposable
	{
		#region Construction

		/// <summary>
		/// Constructor
		/// </summary>
		protected BaseDisposable()
		{
		}

		/// <summary>
		/// Call the virtual Dispose so that the inherited
		/// class can dispose properly and conditionalize using the
		/// isDisposing parameter.
		/// </summary>
		~BaseDisposable()
		{
			// The destructor ensures that the virtual Dispose method is called
			Dispose(false);
		}

		#endregion

		#region Override

		/// <summary>
		/// Provides the opportunity to cleanup managed and unmanaged
		/// resources specific to the inherited class.  This method
		/// is called when the CLR garbage collects the object (if not
		/// already disposed) and when the user code call the Dispose
		/// method.
		/// </summary>
		/// <param name="isDisposing">
		/// When false, only cleanup unmanaged resources and when true,
		/// cleanup both managed and unmanaged resources
		/// </param> 

		protected virtual void Dispose(bool isDisposing)
		{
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
				// The base handler only logs, so execution carries on unless a derived class
				// overrides it to throw.
				OnCheckDisposedFailed();
			}
		}

		/// <summary>
		/// Called when a disposed object is called when it is not suppose
		/// to be disposed yet.
		/// </summary>
		protected virtual void OnCheckDisposedFailed()
		{	
			LOG.ObjectDisposed(GetType().FullName);
		}

		/// <summary>
		/// Internally released all resources held by this instance once.
		/// </summary>
		protected virtual void InternalDispose()
		{
			// Has the object already been disposed?
			if ( IsDisposed )
			{
				// Repeat calls return here, so Dispose(true) runs at most once once it has
				// completed normally.
				return;
			}

			// Removes the instance from the finalization queue, so the finalizer for this
			// instance does not run automatically
			GC.SuppressFinalize(this);

			// IsDisposing reports true from here on, including after disposal has finished.
			m_disposing = true;

			try
			{
				// Call the derived virtual Dispose with a flag to indicated unmanaged 
				// plus managed code should be released
				Dispose(true);

				// Mark this instant as being disposed
				m_disposed = true;
			}
			catch ( Exception )
			{
				// Rethrowing leaves m_disposed false, so a later Dispose call runs Dispose(true)
				// again, although the finalizer is already suppressed.
				throw;
			}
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
		/// Indicate whether Dispose is in progress
		/// </summary>
		public bool IsDisposing
		{
			get
			{
				return m_disposing;
			}
		}

		protected bool LogEverything
		{
			get
			{
				return m_log;
			}
			set
			{
				m_log = value;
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
			// Because this is an explicit interface implementation, callers must cast to
			// IDisposable or use a using block; BaseDispose does the cast for derived classes.
			InternalDispose();
		}

		#endregion

		#region Members

		/// <summary>
		/// Set only after Dispose(true) returns without throwing.
		/// </summary>
		bool		m_disposed		= false;
		bool		m_log			= false;
		bool		m_disposing		= false;

		#endregion
	}
}

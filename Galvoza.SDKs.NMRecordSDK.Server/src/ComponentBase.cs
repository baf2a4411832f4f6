namespace Galvoza.SDKs.NMRecordSDK
{
	using System;
	using Galvoza.Core.Data;
	using Galvoza.Core.Access;
	using Galvoza.NetMedEx.Utility;
	using System.Collections;
	using System.Runtime.CompilerServices;
	using System.IO;
	using System.Threading;

	/// <summary>
	/// Base class for Record SDK components. Provides a pattern and supporting
	/// infrastructure for SDK components to expose a consistent interface and
	/// behavior to the outside world.
	/// </summary>
	/// <remarks>
	/// <para>
	/// <see cref="ComponentBase"/> provides for consistency both within the 
	/// <see cref="Record class library"/> as well as for its external users. This
	/// partially derives from certain assumptions with regard to locking and
	/// subclassing that are made throughout the implementation. In turn, the 
	/// locking and subclassing decisions are made in order to allow external client 
	/// code to assume a consistent behavior from all <see cref="Record class library"/>
	/// sdk components. 
	/// Although derived classes are welcome to provide their
	/// own support for <see cref="IDisposable"/> this class is not intended for use 
	/// as a base class throughout the class library. Only those users who wish to add
	/// additional <see cref="Record class library"/> components should subclass from this
	/// class for consistency. Note that the streaming and reducing components are
	/// subclassed from <see cref="ComponentBase"/>, for example.
	/// </para>
	/// </remarks>
	[CLSCompliant(false)]
	internal abstract class ComponentBase : MarshalByRefObject, IDisposable
	{
		/// <summary>
		/// Property table that holds our properties.
		/// </summary>
		private IPropertyTable m_props;
		/// <summary>
		/// Have we been disposed?
		/// </summary>
		private bool m_disposed;
		/// <summary>
		/// Our lock.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This class holds the lock used throughout the Record SDKs. The supporting concept is that
		/// the lock is shared by all of the SDK components within a particular Record SDKClient instance.
		/// This allows for subset functionality while maintaining the warrantee of threadsafety for
		/// internal and external clients.
		/// </para>
		/// </remarks>
		private SafeLock m_sharedLock;
		/// <summary>
		/// The location of our running physical code on disk. This is where our configFile is.
		/// </summary>
		private string m_location;

		/// <summary>
		/// Standard entry point for disposal behavior. This method must be implemented
		/// by derived classes. The implementation of this method must also always
		/// call the base class method to ensure that the right things happen.
		/// </summary>
		/// <param name="disposing">
		/// If true, we are being called through the <see cref="IDisposable.Dispose"/>
		/// method, and it is safe to access "subordinate" objects that derive from the
		/// <see cref="IDisposable"/> interface. If false, we are being called via
		/// the <see cref="Finalize"/> method, and we should only clean up unmanaged resources.
		/// </param>
		/// <remarks>
		/// <para>
		/// Classes that derive from <see cref="ComponentBase"/> should implement this 
		/// method according to the standard Dispose pattern. Users of derived classes
		/// <b>do not</b> call this method, but instead are expected to call 
		/// <see cref="IDisposable.Dispose"/> on the base class, which calls this method.
		/// </para>
		/// </remarks>
		protected abstract void Dispose( bool disposing );

		/// <summary>
		/// Constructor for component base.
		/// </summary>
		/// <param name="props">Reference to property table.</param>
		/// <param name="sharedLock">Reference to shared lock.</param>
		/// <param name="location">Location of physical path of code.</param>
		public ComponentBase( IPropertyTable props, SafeLock sharedLock, string location )
		{
			// All three references are required; the exception carries no parameter name, so
			// callers cannot tell which one was null.
			if ( props == null || sharedLock == null || location == null )
				throw new ArgumentNullException();

			// A rooted location is required because GetAbsPath joins relative paths to it; a
			// relative base would make those results depend on the current directory.
			if ( !Path.IsPathRooted( location ) )
				throw new ArgumentException( "Must supply rooted location" );

			m_props = props;
			m_sharedLock = sharedLock;
			m_location = location;
		}

		/// <summary>
		/// Standard Finalize method.
		/// </summary>
		~ComponentBase()
		{
			// This runs on the finalizer thread without taking SyncRoot, so Dispose(false)
			// overrides must touch only unmanaged state.
			Dispose( false );
		}

		/// <summary>
		/// Provides access to absolute paths for out source code.
		/// </summary>
		/// <param name="path">Path to make absolute.</param>
		/// <returns>The absolute path to the source code.</returns>
		protected string GetAbsPath( string path )
		{
			// A relative path is joined to Location, so "cfg\x.xml" under "C:\app" becomes
			// "C:\app\cfg\x.xml". A rooted path, including one with no drive such as "\x", is
			// returned unchanged.
			if ( !Path.IsPathRooted( path ) )
				return Path.Combine( Location, path );
			else 
				return path;
		}

		/// <summary>
		/// Combines the passed in property values with the values in the property table,
		/// allowing the passed in property values to override those in the base table.
		/// </summary>
		/// <param name="values">The values to combine with the property table.</param>
		/// <returns>The <see cref="IDictionary"/>
		/// formed by combining the passed in values with those in the property table.</returns>
		/// <remarks>
		/// <para>
		/// The order of precedence is that the values specified as arguments to the method
		/// override values supplied in the property table.
		/// </para>
		/// </remarks>
		protected IDictionary CombineProps( NamedValue[] values )
		{
			// The property table supplies the defaults; caller values are written over them.
			IDictionary combinedProps = m_props.GetDictionary();

			if ( values != null )
			{
				// Later entries overwrite earlier ones, so with a duplicate Name the last value
				// wins. A null values array returns the table contents alone.
				foreach ( NamedValue val in values )
					combinedProps[val.Name] = val.Value;
			}

			return combinedProps;
		}
		
		/// <summary>
		/// Provides access to our Router singleton.
		/// </summary>
		protected AccRouter Router
		{
			get
			{
				return AccRouter.GetInstance();
			}
		}

		/// <summary>
		/// A reference to our shared lock. This object should serve as the implicit
		/// locking object for derived classes.
		/// </summary>
		protected SafeLock SyncRoot
		{
			get
			{
				return m_sharedLock;
			}
		}

		/// <summary>
		/// Are we disposed?
		/// </summary>
		protected bool IsDisposed
		{
			get
			{
				bool ret;

				// The flag is read under the same lock that Dispose holds while it is written.
				Monitor.Enter( SyncRoot );
				try
				{
					ret = m_disposed;
				}
				finally
				{
					Monitor.Exit( SyncRoot );
				}

				return ret;
			}
		}

		/// <summary>
		/// Throws an exception if we are already disposed.
		/// </summary>
		protected void CheckDisposed()
		{
			Monitor.Enter( SyncRoot );
			try
			{
				// Monitor is re-entrant, so IsDisposed takes SyncRoot again here without
				// deadlocking.
				if ( IsDisposed )
					throw new ObjectDisposedException( null );
			}
			finally
			{
				Monitor.Exit( SyncRoot );
			}
		}

		/// <summary>
		/// Provides access to our table of properties.
		/// </summary>
		protected IPropertyTable Props
		{
			get
			{
				return m_props;
			}
		}

		/// <summary>
		/// Provides access to our physical location and thus the location of configuration
		/// files.
		/// </summary>
		protected string Location
		{
			get
			{
				return m_location;
			}
		}

		/// <summary>
		/// Accesses the remoting infrastructure to allow our object to live indefinitely
		/// in remoting contexts.
		/// </summary>
		/// <returns>null causes our object to live indefinitely</returns>
		/// <remarks>
		/// <para>
		/// This is part of the remoting infrastructure and allows our objects to 
		/// live indefinitely when created remotely.
		/// </para>
		/// </remarks>
		public override object InitializeLifetimeService()
		{
			// A null lease means the remoted object never expires; it lives until it is
			// disconnected or its app domain unloads.
			return null;
		}

		#region IDisposable Members

		/// <summary>
		/// Part of the standard <see cref="IDisposable.Dispose"/> pattern. Calls the
		/// derived class implementation of <see cref="ComponentBase.Dispose( bool )"/>
		/// with a parameter value of true so that the implementation is free to call
		/// "subordinate" objects that use the <see cref="IDisposable"/> interface.
		/// </summary>
		void System.IDisposable.Dispose()
		{
			Monitor.Enter( SyncRoot );
			try
			{
				// A repeated Dispose call returns here, so Dispose(true) runs at most once per
				// successful disposal.
				if ( IsDisposed )
					return;

				// Finalization is suppressed before Dispose(true), so Dispose(false) never runs
				// after an explicit Dispose.
				GC.SuppressFinalize( this );

				Dispose( true );

				// The flag is set only after Dispose(true) returns. If the override throws, the
				// flag stays false while finalization remains suppressed.
				m_disposed = true;
			}
			finally
			{
				Monitor.Exit( SyncRoot );
			}
		}

		#endregion
	}
}

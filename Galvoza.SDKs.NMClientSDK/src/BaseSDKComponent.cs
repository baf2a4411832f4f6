using System;
using System.ComponentModel;
using Galvoza.Core.Media;

namespace Galvoza.SDKs.NMClientSDK
{
	/// <summary>
	/// Base component for all SDK components
	/// </summary>
	public class BaseSDKComponent : Component, ISupportInitialize
	{
		#region Members

		/// <summary>
		/// Track if disposed
		/// </summary>
		private bool m_isDisposed;

		#endregion

		#region Construct/Destruct

		/// <summary>
		/// Public constructor <see cref="BaseSDKComponent"/>
		/// </summary>
		public BaseSDKComponent() : this(null)
		{
		}
		#endregion

		#region Message Queue

		/// <summary>
		/// Private lock for instance
		/// </summary>
		private object m_lock = new object();

		/// <summary>
		/// Public Constructor <see cref="BaseSDKComponent"/>
		/// </summary>
		/// <param name="container"></param>
		public BaseSDKComponent(IContainer container)
		{
			// A null container leaves the component unowned, so the caller must dispose it.
			if ( container != null )
			{
				container.Add(this);
			}
		}

		/// <summary>
		/// Synchronisation object
		/// </summary>
		protected object SyncRoot
		{
			get { return m_lock; }
		}

		/// <summary>
		/// Check to ensure this class is not disposed
		/// </summary>
		/// <exception cref="ObjectDisposedException">The object has been disposed</exception>
		protected void CheckDisposed()
		{
			// Taken under the lock so a check does not interleave with Dispose setting the flag.
			lock ( SyncRoot )
			{
				if ( this.IsDisposed )
				{
					throw new ObjectDisposedException(this.GetType().FullName);
				}
			}
		}

		/// <summary>
		/// Returns true when the class is in design mode
		/// </summary>
		protected bool IsInDesign
		{
			get { return this.DesignMode || LicenseManager.UsageMode == LicenseUsageMode.Designtime; }
		}
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Dispose resources
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			lock ( SyncRoot )
			{
				// Only a runtime instance was registered in EndInit, so only a runtime instance is
				// unregistered here.
				if ( disposing && !IsInDesign )
				{
					if ( this is IMediaControl )
					{
						NMClientLib.RemoveMediaControl(this as IMediaControl);
					}
				}
				// The flag is set even when disposing is false, so later CheckDisposed calls throw
				// either way.
				m_isDisposed = true;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Returns true if the object has already been disposed
		/// </summary>
		public bool IsDisposed
		{
			get { lock ( SyncRoot ) { return m_isDisposed; } }
		}
		#endregion

		#region ISupportInitialize Members

		/// <summary>
		/// Explicit implementation forwards to the protected virtuals so derived classes can hook
		/// initialisation without exposing it publicly.
		/// </summary>
		void ISupportInitialize.BeginInit()
		{
			this.BeginInit();
		}

		void ISupportInitialize.EndInit()
		{
			this.EndInit();
		}

		#endregion

		/// <summary>
		/// Methods for ISupportInitialise
        /// This implementation adds all instances of IMediaControl
		/// to the client library.
		/// </summary>
		protected virtual void EndInit()
		{
			// Registration with the client library happens at the end of designer initialisation,
			// never in design mode, so a control created outside that sequence is not added unless
			// EndInit is called.
			if ( !this.IsInDesign && this is IMediaControl )
			{
				NMClientLib.AddMediaControl(this as IMediaControl);
			}
		}

		/// <summary>
		/// Methods for ISupportInitialise
		/// </summary>
		protected virtual void BeginInit()
		{
		}
	}
}

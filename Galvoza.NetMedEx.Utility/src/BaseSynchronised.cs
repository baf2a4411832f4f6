using System;

namespace Galvoza.NetMedEx.Utility
{
	/// <summary>
	/// A BaseDisposable that carries a SafeLock for guarding its state.
	/// </summary>
	public abstract class BaseSynchronised : BaseDisposable
	{
		private readonly SafeLock m_syncRoot = new SafeLock();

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
	}
}

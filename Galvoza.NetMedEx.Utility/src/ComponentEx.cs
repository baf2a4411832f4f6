using System;
using System.ComponentModel;

namespace Galvoza.NetMedEx.Utility
{
	/// <summary>
	/// A Component that carries a SafeLock for guarding its state.
	/// </summary>
	public class ComponentEx : Component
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

using System;

using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.Scheduler
{
	/// <summary>
	/// Contains parameters to use when scheduling events.
	/// </summary>
	/// <remarks>
	/// This class is immutable.
	/// </remarks>
	public sealed class RCScheduleArgs : IComparable<RCScheduleArgs>
	{
		// Constructs using the specified parameters.
		internal RCScheduleArgs(DateTime dueUtc, RCScheduleCallback callback, object state, long index)
		{
			ParamCheck.NotNull(callback);
			m_dueUtc = dueUtc;
			m_callback = callback;
			m_state = state;
			m_index = index;
		}

		// called from asynchronous event
		private void OnFired(IAsyncResult asyncResult)
		{
			try
			{
				//complete invoke
				m_callback.EndInvoke(asyncResult);
			}
			catch(Exception e)
			{
				LOG.ERROR(true, "Failed to call scheduled callback: {0}", e);
			}
		}


		// fires this scheduled event.
		internal void Fire()
		{
			//fire asynchronously
			try
			{
				m_callback.BeginInvoke(this, OnFired, null);
			}
			catch (Exception e)
			{
				LOG.ERROR(true, "Failed to begin asynchronous callback: {0}", e);
			}
		}


		/// <summary>
		/// The time that this event is due to be fired.
		/// </summary>
		public DateTime DueUtc { get { return m_dueUtc; } }

		/// <summary>
		/// Optional state object associated with the event.
		/// </summary>
		public object State { get { return m_state; } }


		// implements IComparable<RCScheduleArgs>
		int IComparable<RCScheduleArgs>.CompareTo(RCScheduleArgs other)
		{
			int ret = m_dueUtc.CompareTo(other.m_dueUtc);
			if (ret != 0) return ret; //if unequal then return

			//if we're at the same time, ensure ordered queue
			return m_index.CompareTo(other.m_index);
		}

		#region Private Members
		private DateTime m_dueUtc;
		private RCScheduleCallback m_callback;
		private object m_state;
		private long m_index;
		#endregion
	}

}

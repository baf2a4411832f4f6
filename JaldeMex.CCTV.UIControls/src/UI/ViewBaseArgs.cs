/*
 * Event data carriers for map, error and device-recording notifications, each fixed at
 * construction with no setters. Only RCErrorEventArgs rejects a null argument; the mapset and
 * recording may be null.
 */
using System;
using Galvoza.NetMedEx.Utility;


namespace JaldeMex.CCTV.UI
{
	#region RCMapEventArgs
	/// <summary>
	/// Carries the information from the maps control.
	/// </summary>
	public sealed class RCMapEventArgs : EventArgs
	{
		private RCMapset m_mapset;

		public RCMapEventArgs( RCMapset mapset )
		{
			m_mapset = mapset;
		}

		public RCMapset Mapset
		{
			get
			{
				return m_mapset;
			}
		}
	}
	#endregion
	#region RCErrorEventArgs
	/// <summary>
	/// Error data on the controls.
	/// </summary>
	public sealed class RCErrorEventArgs : EventArgs
	{
		private Exception m_exception;
		private bool m_fatal;

		public RCErrorEventArgs( Exception ex, bool fatal )
		{
      ParamCheck.NotNull( ex );
			m_exception = ex;
			m_fatal = fatal;
		}

		public Exception Exception
		{
			get
			{
				return m_exception;
			}
		}

		/// <summary>
		/// Passed through unchanged from the caller; it is not derived from the exception.
		/// </summary>
		public bool Fatal
		{
			get
			{
				return m_fatal;
			}
		}
	}
	#endregion
	#region RCDevRecEventArgs
	public sealed class RCDevRecEventArgs : EventArgs
	{
		private RCDevRec m_rec;

		public RCDevRecEventArgs( RCDevRec rec )
		{
			m_rec = rec;
		}

		public RCDevRec Recording
		{
			get
			{
				return m_rec;
			}
		}
	}
	#endregion
}

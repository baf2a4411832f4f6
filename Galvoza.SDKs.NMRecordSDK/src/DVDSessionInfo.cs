/*
 * Holds one DVD recording entry: a session ID, a clip name, a start and end time, and a button
 * rectangle. Each value is a read/write property over a private field, with no checks on set.
 */
namespace Galvoza.SDKs.NMRecordSDK {
	using System;
	using Galvoza.Core.Data;
	using System.Drawing;


	/// <summary>Information about DVD Recording.</summary>
	public class DVDSessionInfo {
		private string m_strSessionID;
		private DateTime m_startTime;
		private DateTime m_endTime;
		private string m_strClipName;
		private Rectangle m_rcBtnCoord;

		public string SessionID {
			get { return m_strSessionID; }
			set { m_strSessionID = value; }
		}

		public Rectangle BtnPosition {
			get { return m_rcBtnCoord; }
			set { m_rcBtnCoord = value; }
		}

		public DateTime StartTime {
			get { return m_startTime; }
			set { m_startTime = value; }
		}

		public DateTime EndTime {
			get { return m_endTime; }
			set { m_endTime = value; }
		}

		public string ClipName {
			get { return m_strClipName; }
			set { m_strClipName = value; }
		}

		/// <summary>
		/// Leaves every field at its default: null strings, DateTime.MinValue and an empty
		/// Rectangle.
		/// </summary>
		public DVDSessionInfo() {}

		/// <summary>
		/// Stores the arguments unchanged, so an endTime earlier than startTime is kept as given.
		/// </summary>
		public DVDSessionInfo(string strSessionID, DateTime startTime, DateTime endTime, 
			string strClipName, Rectangle rcBtn) {
			m_strSessionID = strSessionID;
			m_startTime = startTime;
			m_endTime = endTime;
			m_strClipName = strClipName;
			m_rcBtnCoord = rcBtn;
		}
	}
}

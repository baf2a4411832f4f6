using System;
using Galvoza.Core.Media;
using Galvoza.Core.Utilities;

namespace Galvoza.Evroza.Sources
{
	/// <summary>
	/// Playback of a recorder camera from a start time, as a motion JPEG push like the live
	/// source; on dispose it removes itself from the access layer's source table.
	/// </summary>
	internal sealed class RecordSource : LiveSource
	{
		private static readonly DateTime sm_epoch = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc );

		private DateTime m_startTime;
		private DateTime m_stopTime;
		private ISourceTable m_srcTable;

		public RecordSource( string name, NetNode node, int camIndex, DateTime startTime, DateTime stopTime,
			string resolution, string username, string password, ISourceTable srcTable )
			: base( name, node, camIndex, -1, resolution, username, password )
		{
			m_startTime = startTime;
			m_stopTime = stopTime;
			m_srcTable = srcTable;
		}

		/// <summary>
		/// The recorder takes a start in POSIX seconds and a length in seconds, as its events.cgi
		/// does; the target's times are local. Without a stop time the playback runs on.
		/// </summary>
		protected override string GetRequestUri()
		{
			long start = ToPosixTime( m_startTime );
			string uri = base.GetRequestUri() + "&time=" + start;
			if ( m_stopTime != DateTime.MaxValue )
			{
				uri += "&range=" + ( ToPosixTime( m_stopTime ) - start );
			}
			return uri;
		}

		private static long ToPosixTime( DateTime time )
		{
			return ( long )( time.ToUniversalTime() - sm_epoch ).TotalSeconds;
		}

		protected override void Dispose( bool disposing )
		{
			try
			{
				if ( disposing && m_srcTable != null )
				{
					m_srcTable.RemoveSource( SourceName );
				}
			}
			finally
			{
				base.Dispose( disposing );
			}
		}
	}
}

using System;

namespace Galvoza.Core.DataConn
{
	/// <summary>
	/// How to connect
	/// </summary>
	public enum ConnectionProtocol : byte
	{
		/// <summary>
		/// Interpret the source as a UDP address
		/// </summary>
		UDP = 0,
		
		/// <summary>
		/// Interpret the source as a UDP multicast address
		/// </summary>
		UDPM = 1,
		
		/// <summary>
		/// Interpret the source as a TCP address
		/// </summary>
		TCP = 2,

		/// <summary>
		/// Interpret the source as a TCP address of a dedicated streaming port where each connection streams
		/// </summary>
		DEDICATED_TCP = 3,

		/// <summary>
		/// Interpret the source as a UDP address the remote end chooses; the connection is opened towards it
		/// </summary>
		PassiveUDP = 4,

	};

	/// <summary>
	/// Handles received data
	/// </summary>
	/// <param name="buffer">The received data</param>
	/// <param name="count">The number of bytes received</param>
	/// <param name="utcTimestamp">The UTC time of reception</param>
	public delegate void RxDataHandler(
		byte[] buffer,
		int count,
		DateTime utcTimestamp
		);

	/// <summary>
	/// Handles received data along with its sender
	/// </summary>
	/// <param name="buffer">The received data</param>
	/// <param name="count">The number of bytes received</param>
	/// <param name="utcTimestamp">The UTC time of reception</param>
	/// <param name="remote">The remote sender</param>
	public delegate void RxDataHandler2(
		byte[] buffer,
		int count,
		DateTime utcTimestamp,
		object remote
		);

	/// <summary>
	/// Handles a TCP connection
	/// </summary>
	/// <param name="connection">The TCP connection</param>
	public delegate void TcpConnHandler(
		TcpConn connection
		);
}

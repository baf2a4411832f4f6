/*
 * Base for IP socket connections. A port of 0 on an address counts as unset and is filled from
 * overridable defaults. SendTo checks disposal, applies the default remote port, then hands off to
 * SendDataTo. Remote and local addresses are exposed as IPEndPoint.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Galvoza.Core.Utilities;

namespace Galvoza.Core.DataConn
{
	public abstract class IpConn : SockConn
	{
		protected IpConn(string connName)
			: base(connName)
		{
		}

		protected IpConn(string connName, int queueSize)
			: base(connName, queueSize)
		{
		}

		protected IpConn(string connName, bool fFlush, int queueSize)
			: base(connName, fFlush, queueSize)
		{
		}

		protected void SetDefLocalPort(NetNode locAddr)
		{
			// The default is written onto the passed node itself, so the caller's object keeps the
			// filled-in port.
			if (locAddr != null && locAddr.Port == 0)
				locAddr.Port = this.DefLocalPort;
		}

		protected void SetDefRemotePort(NetNode remAddr)
		{
			if (remAddr != null && remAddr.Port == 0)
				remAddr.Port = this.DefRemotePort;
		}

		/// <summary>
		/// Both defaults return 0 here, so unless a subclass overrides them a port of 0 stays 0.
		/// </summary>
		protected virtual int DefRemotePort
		{
			get
			{
				return 0;
			}
		}

		protected virtual int DefLocalPort
		{
			get
			{
				return 0;
			}
		}

		public sealed override Type RemoteObjectType
		{
			get
			{
				return typeof(IPEndPoint);
			}
		}

		public virtual void SendTo(byte[] buffer, int offset, int count, NetNode dest)
		{
			// Only the disposal check runs under SyncRoot; the lock is released before the send
			// itself.
			using (TimedLock.Lock(SyncRoot))
			{
				this.CheckDisposed();
			}

			SetDefRemotePort(dest);
			this.SendDataTo(buffer, offset, count, dest);
		}

		public void SendTo(byte[] buffer, NetNode dest)
		{
			SendTo(buffer, 0, buffer.Length, dest);
		}

		public IPEndPoint RemoteIPAddr
		{
			get
			{
				// Null when the remote address is not an IPEndPoint.
				return this.RemoteAddr as IPEndPoint;
			}
		}

		public IPEndPoint LocalIPAddr
		{
			get
			{
				return this.LocalAddr as IPEndPoint;
			}
		}
	}
}

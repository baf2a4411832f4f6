using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using Galvoza.Core.Logging;

namespace Galvoza.WebServer
{
	/// <summary>
	/// One client socket of a <see cref="CSWebServer"/>. Reads requests one after another and
	/// hands them to the server; sites and media sinks write the answers back through it. A
	/// MarshalByRefObject, so the ASP.NET host's AppDomain writes to it through a proxy.
	/// </summary>
	public class HttpConnection : MarshalByRefObject
	{
		#region PRIVATE MEMBERS
		private static int sm_nextId;
		private object m_lock = new object();
		private CSWebServer m_server;
		private Socket m_socket;
		private NetworkStream m_stream;
		private BufferedStream m_reader;
		private string m_connID;
		private IPEndPoint m_localEP;
		private IPEndPoint m_remoteEP;
		private bool m_closed;
		#endregion PRIVATE MEMBERS

		/// <summary>
		/// Raised once, when the connection closes from either end.
		/// </summary>
		public event ConnectionClosedEvent OnConnectionClosed;

		#region CONSTRUCTORS
		internal HttpConnection(CSWebServer server, Socket socket)
		{
			m_server = server;
			m_socket = socket;
			m_localEP = (IPEndPoint) socket.LocalEndPoint;
			m_remoteEP = (IPEndPoint) socket.RemoteEndPoint;
			m_stream = new NetworkStream(socket, false);
			m_reader = new BufferedStream(m_stream);
			m_connID = string.Format("{0}#{1}", m_remoteEP, Interlocked.Increment(ref sm_nextId));
		}
		#endregion CONSTRUCTORS

		#region PUBLIC PROPERTIES
		public string ConnectionID
		{
			get { return m_connID; }
		}

		public IPEndPoint LocalEndPoint
		{
			get { return m_localEP; }
		}

		public IPEndPoint RemoteEndPoint
		{
			get { return m_remoteEP; }
		}
		#endregion PUBLIC PROPERTIES

		#region PUBLIC METHODS
		/// <summary>
		/// Starts the thread that reads this connection's requests until the peer closes it.
		/// </summary>
		internal void Start()
		{
			Thread thread = new Thread(new ThreadStart(Run));
			thread.IsBackground = true;
			thread.Name = "HttpConnection " + m_connID;
			thread.Start();
		}

		/// <summary>
		/// Writes raw ASCII header text, status line included.
		/// </summary>
		public void WriteCustomHeaders(string headers)
		{
			byte[] data = Encoding.ASCII.GetBytes(headers);
			WriteBody(data, 0, data.Length);
		}

		public void WriteBody(byte[] data, int offset, int length)
		{
			lock(m_lock)
			{
				m_stream.Write(data, offset, length);
			}
		}

		public void Close()
		{
			lock(m_lock)
			{
				if(m_closed)
					return;
				m_closed = true;
			}

			try
			{
				m_socket.Shutdown(SocketShutdown.Both);
			}
			catch{}
			m_socket.Close();
			m_server.RemoveConnection(this);

			if(OnConnectionClosed != null)
				OnConnectionClosed(this, m_connID);
		}
		#endregion PUBLIC METHODS

		#region PRIVATE METHODS
		private void Run()
		{
			try
			{
				HttpRequest req;
				while((req = ReadRequest()) != null)
				{
					m_server.ProcessRequest(req);
				}
			}
			catch(Exception ex)
			{
				LOG.DEBUG_SDK("Connection {0} ended: {1}", m_connID, ex.Message);
			}
			finally
			{
				Close();
			}
		}

		/// <summary>
		/// Reads the header block up to the blank line, then Content-Length bytes of body.
		/// Returns null when the peer has closed the connection.
		/// </summary>
		private HttpRequest ReadRequest()
		{
			StringBuilder head = new StringBuilder();
			while(head.Length < 4 || head.ToString(head.Length - 4, 4) != "\r\n\r\n")
			{
				int b = m_reader.ReadByte();
				if(b < 0)
					return null;
				head.Append((char) b);
			}

			HttpRequest req = new HttpRequest(this, head.ToString());
			string length;
			if(req.Headers.TryGetValue("Content-Length", out length))
			{
				byte[] body = new byte[int.Parse(length)];
				int read = 0;
				while(read < body.Length)
				{
					int n = m_reader.Read(body, read, body.Length - read);
					if(n <= 0)
						return null;
					read += n;
				}
				req.Body = body;
			}
			return req;
		}
		#endregion PRIVATE METHODS
	}
}

/*
 * Runs a small HTTP/1.0 file server on a raw IPv4 TCP socket. The constructor binds, listens and
 * starts a background accept thread. Each accepted connection gets a ReqProc on its own background
 * thread and is registered in m_processors under SyncRoot, so the load checks can count live
 * connections. A ReqProc parses requests, lets ValidatingHeaders subscribers approve them, and
 * streams files from the document root. It keeps the connection open only when asked and when load
 * allows, and removes itself from the list when done.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;
using System.Collections;
using System.Reflection;
using Galvoza.NetMedEx.Utility;
using File = System.IO.File;

namespace JaldeMex.CCTV.Server
{
    // The HttpServer class is a stripped down http server. It serves webpages,
    // but does not have support for other capabilities. Most notable it doesn't have support
    // for executing programs on the server.
    // To use this, simply embed it in your application, then use the 
    // ValidatingHeaders to verify a users header. The header is first send
    // in the GET request
    // 
    // The http server constructor takes in an absolute path to the web server root,
    // a local address and a port to listen on, and a queue number, the number of pending connections
    // the OS should buffer

    internal sealed class HttpServer : BaseSynchronised
    {
        private string m_docRoot = null;
        private Thread m_thread = null;
        /// <summary>
        /// Cleared by Dispose, so the accept loop exits once closing the listening socket makes
        /// Accept fail.
        /// </summary>
        private bool m_continue = true;
        /// <summary>
        /// Live ReqProc instances. The accept thread adds to it and connection threads remove from
        /// it, so every access takes SyncRoot.
        /// </summary>
        private ArrayList m_processors = new ArrayList();
        private Socket m_listen;
        /// <summary>
        /// Once the live connection count reaches this value, keep-alive is no longer granted.
        /// </summary>
        private int m_keepAliveThresh;
        /// <summary>
        /// Once the live connection count reaches this value, requests get a 502 before being read.
        /// </summary>
        private int m_maxRequests;
        /// <summary>
        /// Set as each accepted socket's receive timeout, so a silent client ends its connection
        /// instead of holding its thread.
        /// </summary>
        private TimeSpan m_rxTimeout;

        /// <summary>
        /// Validates the settings, binds and listens, then starts the accept thread, so the server
        /// already accepts connections when the constructor returns. priority is cast straight to
        /// ThreadPriority and is also passed on to every connection thread.
        /// </summary>
        public HttpServer(string docRoot, string locAddrStr, int port, int backlog, int priority, 
            int keepAliveThresh, int maxRequests, TimeSpan rxTimeout)
        {
            ParamCheck.NotNullOrEmpty(docRoot);
            ParamCheck.NotNegative(backlog);
            ParamCheck.NotNullOrEmpty(locAddrStr);
            ParamCheck.NotNegative(rxTimeout);
            ParamCheck.NotNegative(maxRequests);
            ParamCheck.NotNegative(keepAliveThresh);
            ParamCheck.WithinRange(0, port, 65535);
            ParamCheck.CanCreateWritableDirectory (docRoot);
            m_docRoot = docRoot;
            m_keepAliveThresh = keepAliveThresh;
            m_maxRequests = maxRequests;
            m_rxTimeout = rxTimeout;
            IPEndPoint ep = new IPEndPoint (IPAddress.Parse(locAddrStr), port);

            // create a listening socket
            m_listen = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            m_listen.Bind (ep);
            m_listen.Listen (backlog);
            
            LOG.INFO (true, "HTTP Server listening on {0}", ep.ToString ());

            m_thread = new Thread (new ThreadStart (Listen));
            m_thread.Priority = (System.Threading.ThreadPriority) priority;
            m_thread.IsBackground = true;
            LOG.INFO (true, "Starting HTTP server thread");
            m_thread.Start ();
        }

        /// <summary>
        /// Subscribers run once per request, after its headers are read. A request they mark
        /// invalid gets 403.
        /// </summary>
        public event HttpHeaderValidator ValidatingHeaders
        {
            add { m_validator += value; }
            remove { m_validator -= value; }
        }

        private event HttpHeaderValidator m_validator = null;

        /// <summary>
        /// Called from each ReqProc's Process finally block. Exceptions are logged, not rethrown,
        /// so the connection cleanup that follows still runs.
        /// </summary>
        internal void ReqProcRemove(ReqProc completedProc)
        {
            try
            {
                using (SyncRoot.Enter ())
                {
                    m_processors.Remove(completedProc);
                }
            }
            catch (Exception e)
            {
                LOG.WARN (true, "Exception caught in HTTP Server while releasing request processor: {0}", e.Message);
                LOG.DEBUG (false, e.ToString ());
            }
        }

        /// <summary>
        /// With no subscribers, every request passes. Otherwise all subscribers share one args
        /// object, built from the decoded URL as a relative Uri, and the result is read from it
        /// after they have all run.
        /// </summary>
        private bool ValidateHeaders(string url, Hashtable nameValues)
        {
            if (m_validator != null)
            {
                HttpHeaderValidateArgs args = new HttpHeaderValidateArgs(new Uri (url, UriKind.Relative),  nameValues);
                m_validator (this, args);
                return args.IsValid;
            }
            return true;
        }

        /// <summary>
        /// The count includes the asking connection, because Listen registers each ReqProc before
        /// starting its thread. With maxRequests 5, a request is refused once five connections,
        /// this one among them, are registered. With maxRequests 0, every request is refused.
        /// </summary>
        private bool ServerUsageTooHigh
        {
            get
            {
                using (SyncRoot.Enter())
                {
                    return m_processors.Count >= m_maxRequests;
                }
            }
        }

        private bool AboveKeepAliveThreshold
        {
            get
            {
                using (SyncRoot.Enter())
                {
                    return m_processors.Count >= m_keepAliveThresh;
                }
            }
        }

        /// <summary>
        /// Runs on the accept thread. Any failure, including Accept throwing after Dispose closes
        /// the socket, is logged and the loop re-checks m_continue. A shutdown therefore ends the
        /// loop, while any other error drops only that connection.
        /// </summary>
        private void Listen()
        {
            while (m_continue)
            {
                try
                {
                    Socket sock = m_listen.Accept ();
                    sock.SetSocketOption (SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, (int) m_rxTimeout.TotalMilliseconds);
                    ReqProc proc = new ReqProc (m_docRoot, sock, this);
                                       
                    // Registered before its thread starts, so its own requests already count
                    // towards both load checks.
                    using (SyncRoot.Enter())
                    {
                        m_processors.Add (proc);
                    }

                    Thread procThread = new Thread (new ThreadStart (proc.Process));
                    procThread.IsBackground = true;
                    procThread.Priority = m_thread.Priority;
                    procThread.Start ();
                }
                catch (Exception e)
                {
                    LOG.WARN (true, "Exception caught in HTTP processor: {0}", e.Message);
                    LOG.WARN (false, e.ToString ());
                }
            }
        }

        /// <summary>
        /// m_continue is cleared before the listening socket is closed, so the Accept failure that
        /// follows ends the loop. Connections already running are left to finish on their own
        /// threads.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            try
            {
                if (isDisposing)
                {
                    m_continue = false;
                    try
                    {
                        m_listen.Close ();
                    }
                    catch (Exception e)
                    {
                        LOG.WARN (false, "Failed to close socket: {0}", e);
                    }
                }
            }
            finally
            {
                base.Dispose (isDisposing);
            }
        }

        public void Shutdown()
        {
            BaseDispose ();
        }

        /// <summary>
        /// Serves one connection on its own thread. Process creates the streams, then loops over
        /// request line, headers and response until either side ends it. Finally it deregisters
        /// from the server and closes the socket.
        /// </summary>
        internal sealed class ReqProc : BaseDisposable
        {
            private const string KeepAlive = "KeepAlive";
            private const string Connection = "Connection";
            private const string GetMethod = "GET";
            private const string HTTPStart = "HTTP/";
            private const char HeaderSep = ' ';
            private const string URLStart = "/";
            private const string URLEncChar = "%";

            private Socket m_sock;
            private Hashtable m_headers = new Hashtable();
            private NetworkStream m_ns;
            private StreamReader m_sr;
            private StreamWriter m_sw;
            private string m_method;
            private string m_url;
            private string m_protocol;
            private string m_request;
            /// <summary>
            /// Set when one request is granted keep-alive and never reset, so later responses on
            /// the same connection also say Keep-Alive.
            /// </summary>
            private bool m_keepalive = false;
            private int m_requestCount = 0;
            private string m_docRoot;
            private HttpServer m_server;
            private byte[] m_buffer = new byte[4096];
            private string m_contentType = null;
            private bool m_continue = true;

            public ReqProc(string docRoot, Socket sock, HttpServer server)
            {
                ParamCheck.NotNullOrEmpty(docRoot);
                ParamCheck.NotNull(sock);
                ParamCheck.NotNull(server);
                m_sock = sock;
                m_docRoot = docRoot;
                m_server = server;
            }

            /// <summary>
            /// A requested file whose name matches this assembly's file name is served from this
            /// path.
            /// </summary>
            private string MapControlDllPath
            {
                get { return typeof(MapControls.RCMapApplet).Assembly.Location; }
            }

            /// <summary>
            /// Reads and checks one request line, writing an error and returning false on failure.
            /// The load check comes first, so an overloaded server answers 502 without reading. A
            /// null line, from end of stream or a failed read such as the receive timeout, returns
            /// false quietly.
            /// </summary>
            private bool ParseRequest()
            {
                m_requestCount++;

                if (m_server.ServerUsageTooHigh)
                {
                    WriteError(502, "Server temporarily overloaded");
                    return false;
                }

                try
                {
                    m_request = null;
                    m_request = m_sr.ReadLine();
                }
                catch (Exception e)
                {
                    LOG.WARN (false, "Exception caught in ParseRequest: {0}", e);
                }

                if (m_request == null)
                {
                    LOG.DEBUG (false, "Keep-alive broken after {0} requests", m_requestCount);
                    return false;
                }

                // The request line must split on single spaces into exactly three parts, e.g. "GET
                // /a.html HTTP/1.1". A doubled space or a space inside the path gives 400.
                string[] tokens = m_request.Split(HeaderSep);

                if (tokens.Length != 3)
                {
                    WriteError(400, "Bad request");
                    return false;
                }

                m_method = tokens[0].Trim();

                // The comparison is ordinal and case-sensitive, so only upper-case GET is
                // accepted.
                if (!m_method.Equals(GetMethod))
                {
                    WriteError(501, m_method  + " is not implemented");
                    return false;
                }

                m_url = tokens[1].Trim();

                if (!m_url.StartsWith(URLStart))
                {
                    WriteError(400, "Bad URL");
                    return false;
                }

                // HexUnescape returns the decoded character and moves pos past a valid %XX, or
                // returns '%' and moves one place otherwise. For "/a%20b", pos 2 yields ' ' and
                // pos 5, giving "/a b" and resuming at 3, so a '%' decoded from %25 is not decoded
                // again.
                int pos = 0;
                while ((pos = m_url.IndexOf(URLEncChar, pos)) != -1)
                {
                    int start = pos;
                    m_url = m_url.Substring(0, pos) + Uri.HexUnescape(m_url, ref pos) + m_url.Substring(pos);
                    pos = start + 1;
                }

                m_protocol = tokens[2];

                if (!m_protocol.StartsWith(HTTPStart))
                {
                    WriteError(400, "Bad m_protocol: " + m_protocol);
                }

                return true;
            }

            /// <summary>
            /// Fills m_headers up to the blank line, then runs the validators. A line starting with
            /// whitespace is appended, untrimmed, to the previous value. A line without a colon
            /// gives 400. Returns false if the stream ended before the blank line.
            /// </summary>
            private bool ReadHeaders()
            {
                string hdrLine;
                string lastName = null;

                while ((hdrLine = m_sr.ReadLine()) != null && hdrLine != "")
                {
                    if (lastName != null && Char.IsWhiteSpace(hdrLine[0]))
                    {
                        m_headers[lastName] += hdrLine;
                    }
                    else
                    {
                        int pos = hdrLine.IndexOf(":");

                        if (pos != -1)
                        {
                            lastName = hdrLine.Substring(0, pos);
                            // Names keep their exact case and spacing, and Hashtable lookups are
                            // case-sensitive, so the Connection lookup in Process must match
                            // exactly.
                            string value = hdrLine.Substring(pos + 1).Trim();
                            LOG.DEBUG(false, "{0} : {1}", lastName, value);
                            m_headers[lastName] = value;
                        }
                        else
                        {
                            WriteError(400, "Bad header: " + hdrLine);
                            return false;
                        }
                    }
                }

                if (!m_server.ValidateHeaders (m_url, m_headers))
                {
                    WriteForbidden();
                    return false;
                }

                return hdrLine != null;
            }

            /// <summary>
            /// Maps m_url to a file and streams it. "/" becomes index.html, or else index.htm, if
            /// either exists in the doc root. A file named like the map control assembly is served
            /// from its own location without the doc-root check. A missing file gives 404 and a
            /// missing directory 403; any other exception reaches Process.
            /// </summary>
            private void WriteURL()
            {
                try
                {
                    // Turns URL slashes into the platform's separators. For example, "/img/a.png"
                    // becomes "\img\a.png" on Windows.
                    string file = m_url.Replace('/', Path.DirectorySeparatorChar);
                    if (file.Equals(Path.DirectorySeparatorChar.ToString()))
                    {
                        if (File.Exists(m_docRoot + Path.DirectorySeparatorChar + "index.html"))
                        {
                            file = Path.DirectorySeparatorChar + "index.html";
                        }
                        else if (File.Exists(m_docRoot + Path.DirectorySeparatorChar + "index.htm"))
                        {
                            file = Path.DirectorySeparatorChar + "index.htm";
                        }
                    }

                    if (Path.GetFileName(file).ToLower() == Path.GetFileName(MapControlDllPath).ToLower())
                    {
                        file = MapControlDllPath;
                    }
                    else
                    {
                        // Drops the leading separator so Path.Combine treats the rest as relative
                        // to the doc root, e.g. "\img\a.png" becomes "img\a.png".
                        int pos = file.IndexOf(Path.DirectorySeparatorChar);
                        if (pos >= 0)
                        {
                            file = file.Substring(pos + 1);
                        }
                        file = Path.Combine(m_docRoot, file);
                        // Resolving ".." before the check means "/../x" resolves to the root's
                        // parent and gets 403.
                        file = Path.GetFullPath(file);

                        if (!IsUnderDocRoot (file))
                        {
                            WriteForbidden();
                            return;
                        }
                    }

                    LOG.DEBUG (true, "Opening file '{0}'", file);

                    // .dll, .exe and .bin files get a download content type. For any other
                    // extension, no Content-Type header is sent.
                    switch (Path.GetExtension(file))
                    {
                        case ".dll":
                        case ".exe":
                        case ".bin":
                            m_contentType = "application/x-msdownload";
                            break;
                        default:
                            m_contentType = null;
                            break;
                    }

                    FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read);
                    FileInfo fi = new FileInfo(file);
                    long length = fi.Length;

                    // The headers go out first, with the length from FileInfo. The copy loop stops
                    // early if the file yields fewer bytes than that.
                    WriteSuccess(length);

                    BufferedStream bs = new BufferedStream(fs);

                    while (length > 0)
                    {
                        int bytesRead = bs.Read(m_buffer, 0, (int)Math.Min(length, m_buffer.Length));
                        if (bytesRead == 0)
                            break;

                        m_ns.Write(m_buffer, 0, bytesRead);
                        length -= bytesRead;
                    }
                    
                    m_ns.Flush();
                    bs.Close();
                }
                catch (FileNotFoundException)
                {
                    LOG.WARN (true, "File was not found");
                    WriteFailure();
                }
                catch (DirectoryNotFoundException)
                {
                    LOG.WARN (true, "Directory was not found");
                    WriteForbidden();
                }
            }
            
            /// <summary>
            /// Compares case-insensitively against the root with one trailing separator. With root
            /// C:\www, both C:\www\img\a.png and C:\www itself pass. C:\www2\a.png fails because
            /// the prefix ends in the separator.
            /// </summary>
            private bool IsUnderDocRoot(string fullPath)
            {
                string root = Path.GetFullPath(m_docRoot);
                string sep = Path.DirectorySeparatorChar.ToString();
                string prefix = root.EndsWith(sep) ? root : root + sep;
                return fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(fullPath.TrimEnd(Path.DirectorySeparatorChar), prefix.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase);
            }

            private void WriteSuccess(long length)
            {
                WriteResult(200, "OK", length);
            }

            private void WriteFailure()
            {
                WriteError(404, "File not found");
            }

            private void WriteForbidden()
            {
                WriteError(403, "Forbidden");
            }

            /// <summary>
            /// Content-Length is the HTML string's character count, which equals its byte count for
            /// ASCII text. For example, a 404 sends "&lt;h1&gt;HTTP/1.0 404 File not
            /// found&lt;/h1&gt;".
            /// </summary>
            private void WriteError(int status, string message)
            {
                string html = "<h1>HTTP/1.0 " + status + " " + message + "</h1>";
    
                WriteResult(status, message, html.Length);
                m_sw.Write(html);
                m_sw.Flush();
            }

            /// <summary>
            /// Writes the status line, Content-Length, the optional Content-Type and a Connection
            /// header, then the blank line. The flush matters: WriteURL writes file bodies to m_ns
            /// directly, and those bytes would otherwise get ahead of headers still buffered in
            /// m_sw.
            /// </summary>
            private void WriteResult(int status, string message, long length)
            {
                LOG.DEBUG (true, "{0} {1} {2}", m_request, status, m_requestCount);
                m_sw.Write("HTTP/1.0 " + status + " " + message + "\r\n");
                m_sw.Write("Content-Length: " + length + "\r\n");

                if (m_contentType != null)
                {
                    m_sw.Write("Content-Type: " + m_contentType + "\r\n");
                }

                if (m_keepalive)
                {
                    m_sw.Write("Connection: Keep-Alive\r\n");
                }
                else
                {
                    m_sw.Write("Connection: close\r\n");
                }
           
                m_sw.Write("\r\n");
                m_sw.Flush();
            }

            /// <summary>
            /// Clears m_continue, so Process stops after its current request line, then closes the
            /// socket and streams.
            /// </summary>
            protected override void Dispose(bool isDisposing)
            {
                try
                {
                    if (isDisposing)
                    {
                        m_continue = false;
                        m_sock.Shutdown(SocketShutdown.Both);
                        m_sock.Close();
                        m_ns.Close();
                        m_sr.Close();
                        m_sw.Close();
                    }
                }
                finally
                {
                    base.Dispose (isDisposing);
                }
            }

            /// <summary>
            /// A ReadHeaders failure has already sent its response or hit end of stream, so the
            /// loop just tries the next request line. After a response, the connection closes
            /// unless keep-alive was granted.
            /// </summary>
            public void Process()
            {
                try
                {
                    m_ns = new NetworkStream (m_sock, FileAccess.ReadWrite);
                    m_sr = new StreamReader (m_ns);
                    m_sw = new StreamWriter (m_ns);

                    while (ParseRequest() && m_continue)
                    {
                        if (ReadHeaders())
                        {
                            // The Connection header must equal "KeepAlive" exactly, and the server
                            // must be under the keep-alive threshold.
                            if (!m_server.AboveKeepAliveThreshold &&
                                KeepAlive.Equals(m_headers[Connection]))
                            {
                                m_keepalive = true;
                            }
                            WriteURL ();
        
                            if (!m_keepalive)
                                break;
                        }
                    }
                }
                catch (Exception e)
                {
                    LOG.WARN (false, "Exception caught in HTTP processor: {0}", e.ToString ());
                }
                finally
                {
                    // Deregisters first, so the slot is freed even if closing fails. The inner
                    // finally closes the socket whether or not the shutdown succeeds.
                    m_server.ReqProcRemove(this);
                    try
                    {
                        if (m_sr != null) m_sr.Close();
                        if (m_sw != null) m_sw.Close();
                        if (m_ns != null) m_ns.Close();
                        m_sock.Shutdown(SocketShutdown.Both);
                    }
                    catch (Exception e)
                    {
                        LOG.WARN (false, "Exception caught while closing HTTP connection: {0}", e.Message);
                    }
                    finally
                    {
                        m_sock.Close();
                    }
                }
            }
        }
    }   
}

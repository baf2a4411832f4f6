/*
 * Wraps the remote mapping service for a connected server client. At construction it reads the
 * mapping HTTP port from the server. It turns server mapset events into local added, updated and
 * deleted events, and offers each mapset operation as a synchronous call with Begin and End forms,
 * plus a one-way form for some. Every service call passes the session token from the base class,
 * and each Can property reports whether the base class allowed the user the service methods that
 * operation uses.
 */
namespace JaldeMex.CCTV.Client
{
	#region References

	using System;
	using System.CodeDom.Compiler;
	using System.IO;
	using System.Runtime.Remoting;
	using System.Security.Cryptography;

	using JaldeMex.CCTV.Utility;

	using Galvoza.NetMedEx.Utility;

	#endregion

	#region RCMapClient

	public class RCMapClient : RCServiceClient
	{
		#region Construction

		public RCMapClient(RCServerClient client, IRCClientService service)
			: base(client, typeof(IRCMapService), service)
		{
			RCParam[] p = null;
			try
			{
				 // Asks for exactly one parameter. Any failure is logged with the innermost
				 // exception's message and leaves the default port in place.
				 p = Service.GetParams(
				    Token, new string[]{"PelviVel.Mapping.Param.HttpPort.Integer"});
			}
			catch(Exception e)
			{
				while(e.InnerException != null) e = e.InnerException;
				LOG.WARN(false, "Failed to GetParams on MapService: {0}", e.Message);
			}
			// The reply is used only when it holds exactly one entry whose name matches the
			// request. Otherwise m_httpPort keeps its initializer value of 8080, which the warning
			// reports.
			if(p != null && p.Length == 1 && p[0].FullName == "PelviVel.Mapping.Param.HttpPort.Integer")
			{
				m_httpPort = p[0].AsInt32;
				LOG.INFO(true, "HTTP port is {0}", m_httpPort);
			}
			else
			{
				LOG.WARN(true, "Failed to get parameter '{0}' from server, using default: {1}", "PelviVel.Mapping.Param.HttpPort.Integer", m_httpPort);
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// Reads the mapset ID string from the event's parameters, so every mapset event gets the
		/// same argument shape whatever its kind.
		/// </summary>
		private RCMapClientEventArgs ArgsFromEvent(RCEvent evt, bool removed)
		{
			string mapsetID = ((RCParamObject)evt)["PelviVel.Mapping.Event.Param.MapsetID.String"].AsString;
			return new RCMapClientEventArgs(mapsetID);
		}

		/// <summary>
		/// These are local handler keys for AddHandler and CallEventAsync, distinct from the fully
		/// qualified event type strings the server sends.
		/// </summary>
		const string MapsetUpdatedEvent = "MapsetUpdated";
		const string MapsetDeletedEvent = "MapsetDeleted";
		const string MapsetAddedEvent = "MapsetAdded";

		public event RCMapClientEventHandler MapsetUpdated
		{
			add { this.AddHandler(MapsetUpdatedEvent, value); }
			remove { this.RemoveHandler(MapsetUpdatedEvent, value); }
		}
		public event RCMapClientEventHandler MapsetAdded
		{
			add { this.AddHandler(MapsetAddedEvent, value); }
			remove { this.RemoveHandler(MapsetAddedEvent, value); }
		}
		public event RCMapClientEventHandler MapsetDeleted
		{
			add { this.AddHandler(MapsetDeletedEvent, value); }
			remove { this.RemoveHandler(MapsetDeletedEvent, value); }
		}

		protected override void OnEvent(RCEvent evt)
		{
			// Event types other than the three mapset kinds fall through without raising anything.
			switch(evt.EventType)
			{
				case "PelviVel.Mapping.Event.MapsetUpdated":
					this.CallEventAsync(MapsetUpdatedEvent, this.ArgsFromEvent(evt, false));
					break;
				case "PelviVel.Mapping.Event.MapsetDeleted":
					this.CallEventAsync(MapsetDeletedEvent, this.ArgsFromEvent(evt, true));
					break;
				case "PelviVel.Mapping.Event.MapsetAdded":
					this.CallEventAsync(MapsetAddedEvent, this.ArgsFromEvent(evt, false));
					break;
			}
		}

		#endregion

		#region Service Reference

		private const int ReadBufferSize = 10240; // 10 kb
		/// <summary>
		/// Default used when the server does not report its mapping HTTP port; only the constructor
		/// may overwrite it.
		/// </summary>
		private int m_httpPort = 8080;

		private IRCMapService Service { get { return base.Service as IRCMapService; } }

		#endregion

		#region Service Methods

		// GetMapset
		public bool CanGetMapset { get { return this.CanCallMethod("GetMapset"); } }
		public IAsyncResult BeginGetMapset(string mapsetID, AsyncCallback callback, object asyncState)
		{ return this.BeginInvoke("GetMapset", new object[] { mapsetID }, callback, asyncState); }
		public RCMapset GetMapset(string mapsetID)
		{
			ParamCheck.NotNullOrEmpty(mapsetID);
			return this.Service.GetMapset(Token, mapsetID);
		}
		public RCMapset EndGetMapset(IAsyncResult asyncResult)
		{ return this.EndInvoke("GetMapset", asyncResult) as RCMapset; }

		// UpdateMapset
		public bool CanUpdateMapset { get { return this.CanCallMethod("UpdateMapset"); } }
		public IAsyncResult BeginUpdateMapset(string mapsetID, RCMapObject[] mapObjects, AsyncCallback callback, object asyncState)
		{ return this.BeginInvoke("UpdateMapset", new object[] { mapsetID, mapObjects }, callback, asyncState); }
		public void AsyncUpdateMapset(string mapsetID, RCMapObject[] mapObjects)
		{ this.OneWayInvoke("UpdateMapset", new object[] { mapsetID, mapObjects }); }
		public void UpdateMapset(string mapsetID, RCMapObject[] mapObjects)
		{
			ParamCheck.NotNull(mapsetID);
			this.Service.UpdateMapset(Token, mapsetID, mapObjects);
		}
		public void EndUpdateMapset(IAsyncResult asyncResult)
		{ this.EndInvoke("UpdateMapset", asyncResult); }

		// ListMapsets
		public bool CanListMapsets { get { return this.CanCallMethod("ListMapsets"); } }
		public IAsyncResult BeginListMapsets(AsyncCallback callback, object asyncState)
		{ return this.BeginInvoke("ListMapsets", new object[] { }, callback, asyncState); }
		public RCMapset[] ListMapsets()
		{ return this.Service.ListMapsets(Token); }
		public string DocRoot
		{
			get
			{
				using(this.SyncRoot.Enter())
				{
					this.CheckDisposed();
					return  String.Format("http://{0}:{1}",
					    this.ServerRef.Address, m_httpPort);
				}
			}
		}
		public RCMapset[] EndListMapsets(IAsyncResult asyncResult)
		{ return this.EndInvoke("ListMapsets", asyncResult) as RCMapset[]; }

		// UploadMapset
		public bool CanUploadMapset
		{
			get
			{
				// Uploading calls start, chunk and complete in turn, so missing permission for any
				// one of the three makes this false.
				return
					this.CanCallMethod("StartMapsetUpload") &&
					this.CanCallMethod("UploadChunk") &&
					this.CanCallMethod("CompleteMapsetUpload");
			}
		}
		public IAsyncResult BeginUploadMapset(string filepath, string mapsetName, string existID, RCProgressHandler handler, object userparam, AsyncCallback callback, object asyncState)
		{
			return this.BeginInvoke("UploadMapset", new object[] { filepath, mapsetName, existID, handler, userparam }, callback, asyncState);
		}
		public RCMapset UploadMapset(string filepath, string mapsetName, string existID, RCProgressHandler handler, object userparam)
		{
			ParamCheck.FileExists(filepath);
			ParamCheck.NotNull(handler);
			// The returned tracker ties every later chunk and the completion call to this upload.
			string tracker = this.Service.StartMapsetUpload(Token, mapsetName, existID);
			SHA1Managed sha = new SHA1Managed();
			sha.Initialize();
			int idx = 0;
			// The file is read in 4096-byte blocks. Each block is copied into an array of exactly
			// the read length, so a short final block sends no leftover bytes from the previous
			// read.
			byte[] block = new byte[4096];
			using(FileStream file = File.OpenRead(filepath))
			{
				int read;
				long total = 0;
				while((read = file.Read(block, 0, 4096)) > 0)
				{
					total += read;
					byte[] copy = new byte[read];
					Buffer.BlockCopy(block, 0, copy, 0, read);
					// Chunk indexes start at 0 and rise by one per block, and the hash covers the
					// same bytes in the same order as the chunks sent.
					this.Service.UploadChunk(Token, tracker, idx++, copy);
					sha.TransformBlock(copy, 0, read, copy, 0);
					// Fraction of the file sent so far; for example, a 10000-byte file reports
					// 0.4096, 0.8192 and 1.0. An empty file never enters the loop, so no progress
					// is reported and nothing is divided by its zero length.
					double progress = total / ((double)file.Length);
					handler(this, new RCProgressEventArgs(new RCProgress(progress), userparam));
				}
			}

			// Finalizing with an empty block makes sha.Hash available, and it is sent
			// Base64-encoded with the completion call.
			sha.TransformFinalBlock(new byte[0], 0, 0);
			RCProgressPoller poller = new RCProgressPoller(Service, handler, userparam, this);
			// The poller's ProgressID goes to the completion call. The finally block disposes the
			// poller whether completion returns or throws.
			try {return this.Service.CompleteMapsetUpload(Token, tracker, Convert.ToBase64String(sha.Hash), poller.ProgressID);}
			finally {poller.Dispose();}
		}
		public RCMapset EndUploadMapset(IAsyncResult asyncResult)
		{ return this.EndInvoke("UploadMapset", asyncResult) as RCMapset; }

		// DeleteMapset
		public bool CanDeleteMapset { get { return this.CanCallMethod("DeleteMapset"); } }
		public IAsyncResult BeginDeleteMapset(string mapsetID, AsyncCallback callback, object asyncState)
		{ return this.BeginInvoke("DeleteMapset", new object[] { mapsetID }, callback, asyncState); }
		public void AsyncDeleteMapset(string mapsetID)
		{ this.OneWayInvoke("DeleteMapset", new object[] { mapsetID }); }
		public void DeleteMapset(string mapsetID)
		{ this.Service.DeleteMapset(Token, mapsetID); }
		public void EndDeleteMapset(IAsyncResult asyncResult)
		{ this.EndInvoke("DeleteMapset", asyncResult); }

		// DownloadMapset
		public IAsyncResult BeginDownloadMapset(string mapsetID, string filename, AsyncCallback callback, object asyncState)
		{ return this.BeginInvoke("DownloadMapset", new object[] { mapsetID, filename }, callback, asyncState); }
		/// <summary>
		/// Create truncates an existing file, so no old trailing bytes remain past the downloaded
		/// data.
		/// </summary>
		public void DownloadMapset(string mapsetID, string filename)
		{
			using(FileStream fs = File.Create(filename))
			{
				// The whole mapset arrives as one byte array and is written in a single call.
				byte[] info =  this.Service.DownloadMapset(Token, mapsetID);
				fs.Write(info, 0, info.Length);
			}
		}

		public void EndDownloadMapset(IAsyncResult asyncResult)
		{ this.EndInvoke("DownloadMapset", asyncResult); }

		#endregion
	}

	#endregion
}

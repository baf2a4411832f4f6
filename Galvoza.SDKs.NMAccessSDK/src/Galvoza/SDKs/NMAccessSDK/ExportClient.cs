using System;
using Galvoza.SDKs.NMAccessSDK;
using Galvoza.Core.Access;
using Galvoza.Core.Data;
using Galvoza.Core.Media;
using Galvoza.Core.Logging;
using Galvoza.Shared;

namespace Galvoza.SDKs.NMAccessSDK
{
	/// <summary>
	/// A publically visible client that exports streaming media to a file.
	/// </summary>
	public sealed class ExportClient: BaseSDKComponent
	{
		AccessClient m_client;
		IMediaSink m_fileSink;
		FileFormat m_nFormat;
		string m_strFilePath;
		SignalFormat m_sigFormat;
		bool m_fCompleted;
		object m_objUser;
		string m_strOptWatermark;
		/// <summary>
		/// The file sink access target. This field is only valid if a file-lib sink was used, and not if we're using an SDK 'internal' sink.
		/// </summary>
		string m_strSinkTarget;
		/// <summary>
		/// FileExportProperties passed in to the ctor; used by the internal path as well as passed to the server.
		/// </summary>
		NamedValue[] m_aFileProps;
		/// <summary>
		/// The export has received some indication that it has completed.
		/// </summary>
		public event ExportCompletionStatus ExportCompletedEvent;
		/// <summary>
		/// The export has received some indication that it has started.
		/// </summary>
		public event EventHandler ExportStartedEvent;
		/// <summary>
		/// Progress update from the media source.
		/// </summary>
		public event ProgressUpdateHandler ProgressUpdateEvent;
		//-----------------------------------------------------------------
		/// <summary>
		/// Create an export client that will export media to a file.
		/// </summary>
		/// <param name="strExportFileName">The file to export to</param>
		/// <param name="format">File format that will be exported</param>
		/// <param name="startTime">Event start time (UTC)</param>
		/// <param name="tsExportDuration">Duration of the export</param>
		public ExportClient(
			string strExportFileName, 
			FileFormat format, 
			SignalFormat sigFormat,
			DateTime startTime, TimeSpan tsExportDuration,
			string strOptWatermark,
			NamedValue[] aFileProps ) 
		{
			ProgressUpdateHandler handler = new ProgressUpdateHandler(OnProgressUpdate);
			m_client = new AccessClient( handler, startTime, tsExportDuration );
			m_client.WatermarkPassword = strOptWatermark;
			m_nFormat = format;
			m_strFilePath = strExportFileName;
			m_sigFormat = sigFormat;
			m_strOptWatermark = strOptWatermark;
			m_aFileProps = aFileProps;
			// Only the local parameter changes; the client was already built with the value the
			// caller passed.
			tsExportDuration = tsExportDuration.Add(TimeSpan.FromSeconds(10));
			
			// The sink is attached before the close and start handlers are hooked up, and before
			// any connect call.
			RegisterFileSink();

			m_client.OnSrcClosed += new SourceEventHandler(this.OnSourceClosed);
			m_client.OnSrcStartEvent += new EventHandler(this.OnSourceStarted);
		}
		//-----------------------------------------------------------------
		/// <summary>
		/// Cancel the export
		/// </summary>
		public void CancelExport() 
		{
			CompleteExport(ExportStatus.ExportCancelled);
		}
		//-----------------------------------------------------------------
		void OnSourceClosed(object sender, SourceEventArgs evArgs)
		{
			// UserData is cast without a check, so a close event must carry an AccessDispReason
			// value or this throws.
			AccessDispReason reason = (AccessDispReason) evArgs.UserData;
			switch( reason ) 
			{
				case AccessDispReason.InvalidMediaTime:
					// The request was denied by the server
					CompleteExport(ExportStatus.ExportInvalidMediaTimes);
					break;
				case AccessDispReason.RxSrcComplete:
					// We're happy!
					CompleteExport(ExportStatus.ExportComplete);
					break;
				case AccessDispReason.RxTimeout:
					// Well, the media failed to load. Ugly...
					CompleteExport(ExportStatus.ExportMediaReceiveTimeout);
					break;
				// A close the user asked for, and any unlisted reason, raises no completion event.
				case AccessDispReason.UserDisposal:
				default:
					break;
			}
		}
		//-----------------------------------------------------------------
		void CompleteExport(ExportStatus status) 
		{
			lock( SyncRoot ) 
			{
				// Completion fires at most once, whichever comes first of a close, a cancel or a
				// failed connect.
				if ( !m_fCompleted )
				{
					if ( ExportCompletedEvent!=null ) 
					{
						try 
						{
							ExportCompletedEvent(this, status);
						} 
						catch 
						{
						}
					}
					// Set after the handler runs but under the lock, so a handler that triggers
					// another completion sees the flag still false.
					m_fCompleted=true;
					if ( !IsDisposed && IsConnected ) 
					{
						Disconnect();
					}
				}
			}
		}
		//-----------------------------------------------------------------
		void OnSourceStarted(object sender, EventArgs evArgs) 
		{
			if ( ExportStartedEvent!=null ) 
			{
				try 
				{
					ExportStartedEvent(this, evArgs );
				} 
				catch 
				{
				}
			}
		}
		//-----------------------------------------------------------------
		bool OnProgressUpdate(object sender, double fractionComplete) 
		{
			if ( ProgressUpdateEvent!=null ) 
			{
				try 
				{
					ProgressUpdateEvent(this,fractionComplete);
				} 
				catch 
				{
				}
			}
			// Always returns true, whatever the subscribers do.
			return true;
		}
		//-----------------------------------------------------------------
		void RegisterFileSink()
		{
			string strSinkName=null;
			bool fUseInternalSink=false;
			switch( m_nFormat ) 
			{
				case FileFormat.FFMT_ASF:
					strSinkName="asf";
					break;
				case FileFormat.FFMT_JPEG:
					strSinkName="jpeg";
					break;
				case FileFormat.FFMT_MP4:
					strSinkName="mp4";
					break;
				case FileFormat.FFMT_VCD:
					strSinkName="vcd";
					break;
				case FileFormat.FFMT_SVCD:
					strSinkName="svcd";
					break;
				case FileFormat.FFMT_DVD:
					strSinkName="dvd";
					break;
				case FileFormat.FFMT_QTMOV:
					strSinkName="mov";
					break;
				case FileFormat.FFMT_M4A:
					strSinkName="m4a";
					break;
				case FileFormat.FFMT_CSREC:
					strSinkName="csrec";
					break;
				case FileFormat.FFMT_RAW:
					fUseInternalSink=true;
					break;
			}
			if ( !fUseInternalSink ) 
			{
				// csrec goes under a different target root; every other format uses
				// "/calder/fileexport/sink/<name>/<path>".
				if( strSinkName != "csrec" )
					m_strSinkTarget = "/calder/fileexport/sink/"+strSinkName+"/"+Uri.EscapeDataString(m_strFilePath);
				else
					m_strSinkTarget = "/westwood/fileexport/sink/csrec/"+Uri.EscapeDataString(m_strFilePath);
				// The start command goes out before the sink is looked up. A failed send is only
				// logged; a missing sink then throws below.
				AccCmd cmd = new AccCmd("start", m_strSinkTarget);
				if( m_aFileProps != null ) 
				{
					for( int i=0;i<m_aFileProps.Length;i++ ) 
					{
						cmd.AddParam( m_aFileProps[i].Name, m_aFileProps[i].Value );		
					}
				}
				// Added after the caller's file properties, so a caller entry with the same name
				// comes first in the command.
				cmd.AddParam("fileSignalFormat", (int)m_sigFormat );
				try 
				{
					AccRouter.GetInstance().SendCommand(cmd);
				} 
				catch( Exception ex ) 
				{ 
					LOG.WARN("Failed to start the file export sink",ex);
				}
				m_fileSink = AccRouter.GetInstance().GetMediaSink(m_strSinkTarget);
				if ( m_fileSink==null ) 
				{
					throw new InvalidOperationException("Failed to create file sink");
				}
			}
			else 
			{
				// Create our own sink that writes whatever it gets to a file
				m_fileSink = new RawFileSink( m_strFilePath, m_aFileProps );
			}
			// Reached for both paths; an unmapped format leaves strSinkName null and builds a
			// target with an empty name.
			m_client.AddSink(m_fileSink);
		}
		//-----------------------------------------------------------------
		/// <summary>
		/// Export commands are not sent to the server until after this method is
		/// called and the BeginConnect() call has completed successfully
		/// </summary>
		/// <param name="callback">AsyncCallback</param>
		/// <param name="asyncState">This opaque object is passed to the AsyncCallback</param>
		/// <returns>An IAsyncResult object that represents the async operation</returns>
		public IAsyncResult BeginConnect(string target, NamedValue[] options, AsyncCallback callback, object asyncState) 
		{
			return m_client.BeginConnect(target,options,callback,asyncState);
		}
		//-----------------------------------------------------------------
		/// <summary>
		/// End the asynchronous connect call.
		/// </summary>
		/// <param name="result">IAsyncResult returned from the BeginConnect() call</param>
		public void EndConnect(IAsyncResult result) 
		{
			try 
			{
				if ( m_client!=null )
				{
					m_client.EndConnect(result);
				}
			} 
			catch
			{
				// The export is reported as failed before the exception is rethrown to the caller.
				CompleteExport(ExportStatus.ExportCannotConnect);
				Disconnect();
				throw;
			}
			// Sources that cannot start and stop send no start signal, so the started event is
			// raised here once connected.
			if ( !CanStartAndStop ) 
			{
				OnSourceStarted( this, new EventArgs() );
			}
		}
		//-----------------------------------------------------------------
		public bool IsConnecting 
		{
			get 
			{
				return(m_client.IsConnecting);
			}
		}
		//-----------------------------------------------------------------
		/// <summary>
		/// Blocking connect call. Does not return until the connection has been completed or an
		/// exception is thrown
		/// </summary>
		/// <param name="target">Media access target, well interesting thing to connect to</param>
		public void Connect(string target) 
		{
			Connect( target, null );
		}
		//-----------------------------------------------------------------
		/// <summary>
		/// Blocking connect call. Does not return until the connection has been completed or an
		/// exception is thrown
		/// </summary>
		/// <param name="target">Media access target, well interesting thing to connect to</param>
		/// <param name="options">Named options</param>
		public void Connect(string target, params NamedValue[] options) 
		{
			lock( SyncRoot ) 
			{
				CheckDisposed();
				if ( IsConnected ) 
				{
					throw new InvalidOperationException("Already connected");
				}
				try 
				{
					m_client.Connect(target, options);
				}
				catch 
				{
					LOG.ERROR_SDK("Failed to connect to target");
					CompleteExport(ExportStatus.ExportCannotConnect);
					Disconnect();
					throw;
				}
				if ( !CanStartAndStop )
				{
					OnSourceStarted( this, new EventArgs() );
				}
			}
		}
		//-----------------------------------------------------------------
		public bool IsConnected 
		{
			get 
			{
				return(m_client.IsConnected);
			}
		}
		//-----------------------------------------------------------------
		/// <summary>
		/// Access target media was streamed from
		/// </summary>
		public string Target 
		{
			get 
			{
				return(m_client.Target);
			}
		}
		//-----------------------------------------------------------------
		public void Disconnect() 
		{
			lock( SyncRoot ) 
			{
				CheckDisposed();
				// Only the client calls depend on the connection; the sink is released either way.
				bool fWasConnected = IsConnected;
				try 
				{
					try 
					{
						if ( fWasConnected )
						{
							m_client.Disconnect();
						}
					}
					finally 
					{
						// Remove sink before client is disposed to avoid null
						// ref exceptions in ConnectClient
						if ( m_fileSink!=null )
						{
							m_client.RemoveSink(m_fileSink);
						}
						// The client is disposed here, so after one disconnect this object cannot
						// connect again.
						if ( fWasConnected )
						{
							m_client.Dispose();
						}
					}
				}
				finally 
				{
					// Stop fileLib files. This has to happen regardless of whether we've completed
					// or were cancelled.
					if ( m_fileSink!=null ) 
					{
						// Server sinks are stopped by a command; the RAW sink is disposed to close
						// its local file.
						if( m_nFormat != FileFormat.FFMT_RAW )
						{
							AccCmd cmd = new AccCmd("stop", m_strSinkTarget);
							try 
							{
								AccRouter.GetInstance().SendCommand(cmd);
							} 
							catch( Exception ex ) 
							{ 
								LOG.WARN("Failed to stop the file export sink",ex);
							}
						}
						else
						{
							((IDisposable) m_fileSink).Dispose();
						}
						// Cleared so a later Disconnect or Dispose does not stop or dispose the
						// sink twice.
						m_fileSink=null;
					}
				}
			}
		}
		//-----------------------------------------------------------------
		protected override void Dispose(bool disposing)
		{
			lock( SyncRoot ) 
			{
				try 
				{
					if ( disposing )
					{
						try
						{
							// A failed disconnect must not stop disposal; its exception is
							// discarded.
							Disconnect();
						}
						catch 
						{
						}
						if ( m_client!=null ) 
						{
							m_client.Dispose();
							m_client=null;
						}
					}
				}
				finally 
				{
					base.Dispose(disposing);
				}
			}
		}
		//-----------------------------------------------------------------
		public object UserState 
		{
			get 
			{
				return(m_objUser);
			}
			set 
			{
				m_objUser=value;
			}
		}
		//-----------------------------------------------------------------
		/// <summary>
		/// Stop export and disposes underlying media sink. The export client should not be used after
		/// calling StopExport()
		/// </summary>
		public void StopExport() 
		{
			lock(SyncRoot)
			{
				CheckDisposed();
				if ( !IsConnected ) 
				{
					return;
				}
				Disconnect();
			}
		}
		//-----------------------------------------------------------------
		public bool CanStartAndStop 
		{
			get
			{
				return(m_client.CanStartAndStop);
			}
		}
		public bool CanPauseAndResume 
		{
			get
			{
				return(m_client.CanPauseAndResume);
			}
		}
		public bool CanAdjustPosition
		{
			get
			{
				return(m_client.CanAdjustPosition);
			}
		}
		public bool CanAdjustSpeed 
		{
			get
			{
				return(m_client.CanAdjustSpeed);
			}
		}
		public bool CanRequestKeyFrame 
		{
			get
			{
				return(m_client.CanRequestKeyFrame);
			}
		}
		public double MinSpeed 
		{
			get
			{
				return(m_client.MinSpeed);
			}
		}
		public double MaxSpeed
		{
			get
			{
				return(m_client.MaxSpeed);
			}
		}
		public bool IsStarted 
		{
			get
			{
				return(m_client.IsStarted);
			}
		}
		public bool IsPaused 
		{
			get
			{
				return(m_client.IsPaused);
			}
		}
		public double Position 
		{
			get
			{
				return(m_client.Position);
			}
			set 
			{
				lock( SyncRoot )
				{
					// When position cannot be adjusted, the value is dropped without an error.
					if ( CanAdjustPosition )
					{
						m_client.Position=value;
					}
				}
			}
		}
		public double Length
		{
			get
			{
				return(m_client.Length);
			}
		}
		public double Speed
		{
			get
			{
				return(m_client.Speed);
			}
			set
			{
				m_client.Speed=value;
			}
		}
		public void Start()
		{
			lock( SyncRoot )
			{
				if ( CanStartAndStop )
				{
					m_client.Start();
				}
			}
		}
		public void Stop()
		{
			lock( SyncRoot )
			{
				if ( CanStartAndStop ) 
				{
					m_client.Stop();
				}
				else 
				{
					// Without start and stop support, Stop ends the export by disconnecting.
					Disconnect();
				}
			}
		}
		public void RequestKeyFrame()
		{
			m_client.RequestKeyFrame();
		}
		public void Pause()
		{
			lock( SyncRoot )
			{
				m_client.Pause();
			}
		}
		public void Resume()
		{
			m_client.Resume();
		}
		public object GenericControl(string controlName, object controlData) 
		{
			return(m_client.GenericControl(controlName, controlData));
		}
		public bool IsGenericControlSupported(string controlName) 
		{
			return(m_client.IsGenericControlSupported(controlName));
		}
	}
}

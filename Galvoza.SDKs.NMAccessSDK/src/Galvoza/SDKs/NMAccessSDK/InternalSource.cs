using System;
using System.Collections;
using Galvoza.Core.Access;
using Galvoza.Core.Data;
using Galvoza.Core.Logging;
using Galvoza.Core.Media;

namespace Galvoza.SDKs.NMAccessSDK
{
	/// <summary>
	/// Connects one media source, found through the access router, to any number of sinks. Sinks
	/// added before the connect are attached when it is made, sinks added while connected at once.
	/// </summary>
	internal abstract class InternalSource : InternalControl
	{
		protected IMediaSource m_src;
		ArrayList m_sinks = new ArrayList();
		string m_target;
		string m_strWatermarkPW;
		//-----------------------------------------------------------------
		protected InternalSource() : base(new object())
		{
		}
		//-----------------------------------------------------------------
		/// <summary>
		/// Watermark password of the media
		/// </summary>
		public string WatermarkPassword
		{
			get { return m_strWatermarkPW; }
			set { m_strWatermarkPW = value; }
		}
		//-----------------------------------------------------------------
		public void AddSink( IMediaSink sink )
		{
			if ( sink==null )
			{
				throw new ArgumentNullException("sink");
			}
			lock( SyncRoot )
			{
				m_sinks.Add( sink );
				if ( m_src!=null )
				{
					m_src.AttachMediaSink( sink );
				}
			}
		}
		//-----------------------------------------------------------------
		public void RemoveSink( IMediaSink sink )
		{
			lock( SyncRoot )
			{
				if ( !m_sinks.Contains( sink ) ) return;
				m_sinks.Remove( sink );
				if ( m_src!=null )
				{
					Detach( m_src, sink );
				}
			}
		}
		//-----------------------------------------------------------------
		void Detach( IMediaSource src, IMediaSink sink )
		{
			try
			{
				src.DetachMediaSink( sink );
			}
			catch( ObjectDisposedException )
			{
				LOG.INFO_SDK("Source already closed");
			}
		}
		//-----------------------------------------------------------------
		/// <summary>
		/// "start" must succeed before the source can be looked up; the sinks are attached before
		/// "startstream" so no early media is lost.
		/// </summary>
		protected override void DoConnect( string target, NamedValue[] options )
		{
			LOG.INFO_SDK("Connecting to {0} with {1} option(s)", target, options==null?0:options.Length);
			AccCmd cmd = new AccCmd("start", target);
			for ( int i=0; options!=null && i<options.Length; i++ )
			{
				cmd.AddParam( new AccParam(options[i].Name, options[i].Value) );
			}
			AccResp resp = AccRouter.GetInstance().SendCommand(cmd);
			if ( !resp.Success )
			{
				LOG.ERROR_SDK("Command failed with message: {0}", resp.Message);
				throw new ApplicationException(resp.Message);
			}
			IMediaSource src = AccRouter.GetInstance().GetMediaSource(target);
			if ( src==null )
			{
				LOG.ERROR_SDK("No media source found");
				throw new ApplicationException("No media source found");
			}
			lock( SyncRoot )
			{
				m_target = target;
				m_src = src;
				try
				{
					foreach( IMediaSink sink in m_sinks )
					{
						src.AttachMediaSink( sink );
					}
				}
				catch
				{
					// Detaches those attached and stops the source again
					Disconnect();
					throw;
				}
			}
			if ( resp.StartRequired )
			{
				resp = AccRouter.GetInstance().SendCommand(new AccCmd("startstream", target));
				if ( resp.Message!="Cannot handle command" && !resp.Success )
				{
					LOG.ERROR_SDK("Command failed with message: {0}", resp.Message);
					throw new ApplicationException(resp.Message);
				}
			}
			LOG.INFO_SDK("Finished connecting");
		}
		//-----------------------------------------------------------------
		protected override bool SubIsConnected
		{
			get { return m_src!=null; }
		}
		//-----------------------------------------------------------------
		public override string Target
		{
			get
			{
				lock( SyncRoot )
				{
					if ( IsDisposed || IsDisposing || m_src==null )
					{
						return String.Empty;
					}
					return m_target;
				}
			}
		}
		//-----------------------------------------------------------------
		public override void Disconnect()
		{
			lock( SyncRoot )
			{
				if ( IsDisposed || m_src==null ) return;
				IMediaSource src = m_src;
				m_src = null;
				foreach( IMediaSink sink in m_sinks )
				{
					Detach( src, sink );
				}
				AccResp resp = AccRouter.GetInstance().SendCommand("stop", src.SourceName);
				if ( !resp.Success )
				{
					LOG.WARN_SDK("Command failed with message: {0}", resp.Message);
				}
			}
		}
	}
}

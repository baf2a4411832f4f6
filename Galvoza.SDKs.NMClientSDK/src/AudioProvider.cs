/*
 * Sends local audio to one or more targets through an InternalSender that owns the connections.
 * Connect creates an AudioSource on first use, applies the remembered mute state and registers the
 * source with the sender. The source is unregistered and disposed once no sink uses it: after a
 * failed first connect, after Disconnect of the last target, or after Disconnect of all. The mute
 * flag is kept apart from the source so that it survives the source being recreated. State changes
 * run under SyncRoot.
 */
using System;
using System.ComponentModel;

using Galvoza.Core.Data;
using Galvoza.Core.SDK;
using Galvoza.Core.Logging;
using Galvoza.Core.Media;
 
namespace Galvoza.SDKs.NMClientSDK
{
	/// <summary>
	/// Provides audio to a server
	/// </summary>
	public sealed class AudioProvider : BaseSDKComponent, IMediaControl
	{
		/// <summary>
		/// Interface to our audio source
		/// </summary>
		private AudioSource m_source;

		/// <summary>
		/// Control the connections to the server
		/// </summary>
		private InternalSender m_sender;

		/// <summary>
		/// Requested mute state; it is applied to each new source and reported by IsMuted when no
		/// source exists.
		/// </summary>
		private bool m_muted=false;
		
		public AudioProvider() : this(null) 
		{ 
		
		}

		public AudioProvider(System.ComponentModel.IContainer container) : base(container) 
		{
			m_sender = new InternalSender(SyncRoot);
		}		

		#region Dispose


		
		protected override void Dispose(bool disposing)
		{
			lock(SyncRoot)
			{
				if (!IsDisposed)
				{
					if (disposing)
					{
						// Disconnect failures are only logged so that the sender is still
						// disposed; C# locks are re-entrant, so Disconnect's own lock on SyncRoot
						// does not block here.
						try
						{
							Disconnect();
						}
						catch(Exception)
						{
							LOG.WARN_SDK("Failed to disconnect during object dispose");
						}
						
						if (m_sender != null)
						{
							m_sender.Dispose();
							m_sender = null;
						}
					}
					base.Dispose(disposing);
				}
			}
		}
		
		#endregion
		
		#region Asyncronous connection method

		public IAsyncResult BeginConnect(string target, NamedValue[] options, AsyncCallback callback,  object asyncState)
		{
			// Passes straight to the sender; unlike Connect, it does not take SyncRoot or create
			// an audio source.
			return m_sender.BeginConnect(target, options, callback, asyncState);
		}

		public void EndConnect(IAsyncResult result)
		{
			m_sender.EndConnect(result);
		}

		public bool IsConnecting
		{
			get
			{
				return m_sender.IsConnecting;
			}
		}

		#endregion
                
		#region Connector synchreonous interface method implementations
		
		public void Connect(string target)
		{
			Connect(target, null);
		}

		
		public void Connect(string target, params NamedValue[] options)
		{
			lock(SyncRoot)
			{
				if (m_source == null)
				{
					LOG.INFO_SDK("Creating audio source");
					// create our audio source
					m_source = new AudioSource();
					
					if (m_muted)
						m_source.MuteAudio();
					else
						m_source.UnMuteAudio();
					// set the source in our sender
					m_sender.SetSource(m_source);
				}
				else
				{
					LOG.INFO_SDK("Resuming current audio source");
				}
			
				// now connect the audio source to the specified branch
				try
				{
					m_sender.Connect(target, options);
				}
				catch(Exception e)
				{
					LOG.ERROR_SDK("Failed to start audio",e.Message);
					
					// A source that already feeds other targets is kept; only a source with no
					// sinks is torn down before the exception is rethrown.
					if (m_source.SinkCount == 0)
					{
						m_sender.UnsetSource(m_source);
						m_source.Dispose();
						m_source=null;
					}
				
					throw;
				}
			}
		}

		public bool IsConnected
		{
			get
			{
			
				// m_sender is null after Dispose, so a disposed provider reports not connected.
				return (m_sender != null && m_sender.IsConnected);
			}
		}

		public string Target
		{
			get
			{
				if (m_sender != null)
					return m_sender.Target;
					
				return string.Empty;
			}
		}
		
		public void Disconnect()
		{
			lock(SyncRoot)
			{
				if (!IsConnected)
				{
					LOG.INFO_SDK("Not connected");
					return;
				}

				// Drops every target at once, so the source is disposed without checking
				// SinkCount.
				m_sender.Disconnect();
				m_sender.UnsetSource(m_source);

				LOG.INFO_SDK("Disposing our audio source");
				m_source.Dispose();
				m_source=null;
			}
		}
		
		public void Disconnect(string target)
		{
			lock(SyncRoot)
			{
				if (!this.IsConnected)
				{
					LOG.INFO_SDK("Not connected");
					return;
				}
			
				m_sender.Disconnect(target);
				
				// check if the audio source is no longer in use
				if (m_source.SinkCount == 0)
				{
					LOG.INFO_SDK("Disposing our audio source");
					m_sender.UnsetSource(m_source);
					m_source.Dispose();
					m_source=null;
				}			
			}
		}

		public string[] Targets
		{
			get { return m_sender.Targets; }
		}

		public void Mute()
		{
			lock(SyncRoot)
			{
				if (m_source != null)
					m_source.MuteAudio();

				m_muted=true;
			}
		}

		public void Unmute()
		{
			lock(SyncRoot)
			{
				if (m_source != null)
					m_source.UnMuteAudio();

				m_muted=false;
			}
		}

		public bool IsMuted
		{
			get 
			{ 
				lock(SyncRoot)
				{
					if (m_source != null)
						return m_source.IsMuted;
					else
						return m_muted;
				}

			}
		}
		#endregion
	}
}

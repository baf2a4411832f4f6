using System;
using System.Collections;
using System.ComponentModel;
using Galvoza.Core.Access;
using Galvoza.Core.Logging;
using Galvoza.Core.Validate;
using Galvoza.Core.Media;
using Galvoza.Core.Utilities;
using System.Windows.Forms;
using Galvoza.Core.Data;
using Galvoza.Core.Codecs;
using Galvoza.Core.AccessLoader;

namespace Galvoza.SDKs.NMClientSDK
{
    /// <summary>
    /// This class provides functionality for initialising the MediaServer. Also is a factory class for the Stream.
    /// Connection and PTZ Controls
    /// </summary>
    public sealed class NMClientLib
    {
        /// <summary>
        /// Synchronisation object
        /// </summary>
	    private static ArrayList sm_medCtrls	= new ArrayList();
	    private static object sm_libLock	    = new object();
	    private static bool sm_init	    		= false;
	    private static bool sm_closing	    	= false;
	    private static bool sm_streamsOnly		= false;

        /// <summary>
        /// Working around a problem with the CliDispose function where sm_medCtrls did not have updated value in the delegate's thread 
        /// </summary>
		/// <param name="cli"></param>
		private delegate void CliDisposeDlg(Control cli);

		/// <summary>
		/// Hack to allow disposing of control options
		/// </summary>
		/// <param name="cli"></param>
		private static void CliDispose(Control cli)
		{
			// When called off the UI thread, this runs itself on the control's own thread and
			// waits for it, so the control is disposed before Shutdown goes on to shut down the
			// access layer and the codecs it uses.
			if (cli.InvokeRequired)
			{
				cli.Invoke(new CliDisposeDlg(NMClientLib.CliDispose), new object[] { cli });
				return;
			}
			else
				cli.Dispose();
		}

		/// <summary>
		/// Adds the client a collection of registered video clients. This is done so that if the client has not been disposed
		/// when the sdk is shutdown, the sdk can shut it down correctly so resources are not leaked.
		/// <param name="cli">Video client to add</param>
		/// </summary>
        internal static void AddMediaControl(IMediaControl cli)
        {
            LOG.DEBUG_SDK("Registering media control, currently {0}", sm_medCtrls.Count);
            lock (sm_libLock)
			{
				if(! sm_init)
				{
					LOG.ERROR_SDK("Library has not been initialised");
					throw new InvalidOperationException("NMClientLib: Library not initialised");
				}
				sm_medCtrls.Add(cli);

				LOG.DEBUG_SDK("New media control registered, now have {0}", sm_medCtrls.Count);
			}
        } // method AddMediaControl

		/// <summary>
		/// Removes the client from a collection of registered video clients.
		/// <param name="cli">Video client to remove</param>
		/// </summary>
		internal static void RemoveMediaControl(IMediaControl cli)
		{
			LOG.DEBUG_SDK("Unregistering media control, currently {0}", sm_medCtrls.Count);

			// This is read outside the lock. While Shutdown is disposing controls, their removal
			// is skipped because the list is rebuilt from a copy there.
			if(sm_closing)
			{
				LOG.INFO_SDK("Library is shutting down. No need to unregister");
				return;
			}
			lock (sm_libLock)
			{
				if(! sm_init)
				{
					LOG.WARN_SDK("Library not initialised");
					return;
				}

				sm_medCtrls.Remove(cli);

				LOG.DEBUG_SDK("Existing media control unregistered, now have {0}", sm_medCtrls.Count);
			}
		} // method RemoveMediaControl

		// Only called publically by the app using this library
		/// <summary>
        /// Initialises the NMClientSDK Libray 
        /// </summary>
        public static void Initialise()
        {
			LOG.INFO_SDK("Library initialisation called");
			
			lock (sm_libLock)
			{
				if(sm_init)
				{
					LOG.WARN_SDK("Library is already initialised");
					return;
				}

				// Force loading of the license
				LicInfoInternal NMClientLicInfoInternal= new LicInfoInternal();

				// Register local people
				LOG.INFO_SDK("Initialising library");
				AccRouter router = AccRouter.GetInstance();				//bootstraps
                router.RegisterAccessLayers(LayerLoader.AccessLayers, null);

				//register codec manager referring to DecodeLibLoaders
				LOG.INFO_SDK("Initialising codec libraries");
                
				DecodeLogger decLogger = new DecodeLogger();
                CodecManager.Initialise(decLogger);

                LOG.INFO_SDK("Codec libraries initialised");

				LOG.INFO_SDK("Initialisation of library complete");
				
				sm_init  = true;
			}
        } // method Initialise

		/// <summary>
        /// Indicates if the library has been initialised
        /// </summary>
        public static bool IsInitialised
        {
            get 
			{
				bool retVal;
				lock (sm_libLock)
				{
					retVal =sm_init;
				}
				return retVal;
			}
        } // property IsInitialised

		/// <summary>
		/// Shuts down the NMClientLib
		/// </summary>
		public static void Shutdown()
		{
			LOG.INFO_SDK("Shutting down Networked Media Client SDK");

			// This is set before the lock is taken so that controls disposed below do not try to
			// unregister themselves. On an early return because the library was never initialised,
			// the flag stays set.
			sm_closing = true;

			ArrayList cList;
			lock (sm_libLock)
			{
				if(!sm_init)
				{
					LOG.WARN_SDK("Library is not initialised");
					return;
				}

				//disposal of clients will cause them to be removed from this collection, hence require a copy
				cList = new ArrayList(sm_medCtrls);

				//need to dispose any controls that are left behind by application
				//Must be done before everything is shut down otherwise exceptions can be thrown
				foreach (object obj in cList)
				{
					if (obj is Control)
						CliDispose(obj as Control);
					else if (obj is IDisposable)	
						(obj as IDisposable).Dispose();
				}
				cList.Clear();
				sm_medCtrls.Clear();
				
				//shut down previously Initialised stuff
				LOG.INFO_SDK("Shutting down access layer");
				// Shutdown runs in the reverse order of Initialise: first the controls are
				// disposed, then the access layer, then the codecs.
				AccRouter.Shutdown();

				LOG.INFO_SDK("Shutting down decoder libraries");
				CodecManager.Shutdown();
				
				LOG.INFO_SDK("Library shutdown is complete");
				sm_init   = false;
				sm_closing = false;
			}
		} // method Shutdown
					
		/// <summary>
		/// Converts the required variable to and from a type and string
		/// Use to convert the value passed to the media control PropUpdates event
		/// </summary>
		/// <param name="obj">obj to convert</param>
		/// <param name="type">converted type wtih type string format from galvoza library</param>
		/// <param name="value">outgoing written as a string</param>
		public static void Convert(Object obj, out string type, out string value)
		{
			type = DC.GetType(obj);
			value = DC.ToString(obj);
		} // method Convert

		/// <summary>
		/// Converts the required variable to and from a type and string
		/// Use to convert the value passed to the media control PropUpdates event
		/// </summary>
		/// <param name="type">type string format from galvoza library</param>
		/// <param name="value">obj to convert written as a string</param>
		/// <returns>converted object</returns>
		public static object Convert(string type, string value)
		{
			return DC.FromString(value, type);
		} // method Convert

		/// <summary>
		/// Returns a collection of registered video clients.
		/// </summary>
		public static ICollection MediaClients
		{
			get
			{
				ICollection retVal;
				lock (sm_libLock)
				{
					if(! sm_init)
					{
						LOG.ERROR_SDK("Library has not been initialised");
						throw new InvalidOperationException("Library has not been initialised");
					}
					retVal = new ArrayList(sm_medCtrls);
				}
				return retVal;
			}
		}

		/// <summary>
		/// Return a collection of registered video clients.
		/// e.g. used to pause all the clients
		/// </summary>
		[Obsolete("Use the MediaClients property", true)]
		public static ICollection VideoClients
		{
			get
			{
				ICollection retVal;
				lock (sm_libLock)
				{
					if(! sm_init)
					{
						LOG.ERROR_SDK("Library has not been initialised");
						throw new InvalidOperationException("Library has not been initialised");
					}
					
					ArrayList vidCols = new ArrayList();
					foreach(IMediaClient cont in sm_medCtrls)
					{
						if (cont is VideoClient)
							vidCols.Add(cont);
					}
					retVal = vidCols;
				}
				return retVal;
			}
		}

		/// <summary>
		/// Creates a lightweight client capable of receiving data
		/// </summary>
		/// <returns></returns>
		public static IMediaClient CreateLightweightClient()
		{
			IMediaClient retVal;
			lock (sm_libLock)
			{
				if(! sm_init)
				{
					LOG.ERROR_SDK("Library has not been initialised");
					throw new InvalidOperationException("Library has not been initialised");
				}

				LightweightClient medCli = new LightweightClient();
				retVal = medCli;
			}
			return retVal;
		}

		/// <summary>
        /// Determines whether an API user has unlimited streams or only able to play custom streams
        /// </summary>
		public static bool StreamsOnly
		{
			get
			{
				bool retVal;
				lock (sm_libLock)
				{
					if(! sm_init)
					{
						LOG.ERROR_SDK("Library has not been initialised");
						throw new InvalidOperationException("Library has not been initialised");
					}
					retVal = sm_streamsOnly;
				}
				return retVal;
			}
		}

		#region INTERNAL CLASSES
		/// <summary>
		/// Class used to check that the license is ok
		/// </summary>
		[LicenseProvider(typeof(GalvozaLicenseProvider))]
		private sealed class LicInfoInternal : ICsLicInfo
		{
			/// <summary>
			/// Constructor
			/// </summary>
			public LicInfoInternal()
			{
				m_license = LicenseManager.Validate(GetType(), this) as INetMediaLicense;
			} // constructor

			/// <summary>
			/// Must exist to provide module name 
			/// </summary>
			public string LicenseString
			{ 
				get 
				{
					return "NMClientSDK"; 
				}
			} // property LicenseString

			/// <summary>
			/// Must exist
			/// </summary>
			public INetMediaLicense License
			{ 
				get
				{
					return m_license;
				}
			} // LicInfoInternal.License

			// License object (or null)
			private INetMediaLicense m_license;
		}
		#endregion
		/// <summary>
		/// Class cannot be instantiated
		/// </summary>
		private NMClientLib() 
		{
			throw new InvalidOperationException("Cannot instantiate this class");
		}
    } // class NMClientLib
} // namespace Galvoza.SDKs.NMClientSDK

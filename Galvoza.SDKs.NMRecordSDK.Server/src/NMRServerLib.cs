using System;
using System.IO;
using Galvoza.Core.Access;
using Galvoza.Core.AccessLoader;
using Galvoza.Core.Codecs;
using Galvoza.Core.Data;
using Galvoza.Core.Logging;
using Galvoza.Daldalia;

namespace Galvoza.SDKs.NMRecordSDK
{
	/// <summary>
	/// Singleton library class
	/// </summary>
    public sealed class NMRServerLib
    {
		/// <summary>
		/// Guarded by sm_libLock. It is true only between a successful initialise and Shutdown.
		/// </summary>
		private static bool sm_init =false;
		private static IServerInternal sm_svr = null;

		private static object sm_libLock = new object();
		
		/// <summary>
		/// Initialise the NMRec Library using default record engine/database name and streaming options
		/// </summary>
		/// <param name="configFile">path to XML config file (see SDK documentation)</param>
		public static void Initialise(string configFile)
		{
			DoInitialise(configFile,true,null,false,null);
		}

		/// <summary>
		/// Initialise the NMRec Library using default record engine and streaming protocol
		/// </summary>
		/// <param name="configFile">path to XML config file (see SDK documentation)</param>
		/// <param name="useRTSP">specify whether to use RTSP protocol for streaming(false=RTP)</param>
		public static void Initialise(string configFile, bool useRTSP)
		{
			DoInitialise(configFile,useRTSP,null, false,null);
		}

		/// <summary>
		/// Initialise the NMRec Library using, streaming protocol and database connection string
		/// </summary>
		/// <param name="configFile">path to XML config file (see SDK documentation)</param>
		/// <param name="useRTSP">specify whether to use RTSP protocol for streaming(false=RTP)</param>		
		/// ///<param name="connectStr">specify connection string for SQL record engine (see SDK doc.)</param>
		public static void Initialise(string configFile, bool useRTSP, string connectStr)
		{
			DoInitialise(configFile,useRTSP,connectStr,false,null);
		}

		/// <summary>
		/// Initialise the NMRec Library using, streaming protocol and database connection string
		/// </summary>
		/// <param name="configFile">path to XML config file (see SDK documentation)</param>
		/// <param name="useRTSP">specify whether to use RTSP protocol for streaming(false=RTP)</param>		
		/// ///<param name="connectStr">specify connection string for SQL record engine (see SDK doc.)</param>
		/// ///<param name="enableExport">specify whether export is to be enabled</param>
		public static void Initialise(string configFile, bool useRTSP, string connectStr, 
			bool enableExport)
		{
			DoInitialise(configFile,useRTSP,connectStr, enableExport,null);
		}

		/// <summary>
		/// Initialise the NMRec Library using, streaming protocol and database connection string
		/// </summary>
		/// <param name="propTable">property record containing configuration</param>
		/// <param name="useRTSP">specify whether to use RTSP protocol for streaming(false=RTP)</param>		
		/// ///<param name="connectStr">specify connection string for SQL record engine (see SDK doc.)</param>
		/// ///<param name="enableExport">specify whether export is to be enabled</param>
		public static void Initialise(IPropertyTable propTable, bool useRTSP, string connectStr,
			bool enableExport)
		{
			DoInitialise(propTable,useRTSP,connectStr, enableExport,null);
		}

		/// <summary>
		/// Initialise the NMRec Library using custom database engine, streaming protocol and database connection 
		/// string
		/// </summary>
		/// <param name="propTable">property record containing configuration</param>
		/// <param name="useRTSP">specify whether to use RTSP protocol for streaming(false=RTP)</param>		
		/// ///<param name="enableExport">specify whether export is to be enabled</param>
		/// ///<param name="database">database rec engine instance</param>
		public static void Initialise(IPropertyTable propTable, bool useRTSP, 
				bool enableExport, IRecDbInternal database)
		{
			DoInitialise(propTable,useRTSP,null, enableExport,database);
		}

		/// <summary>
		/// Initialise the NMRec Library using custom database engine, streaming protocol and database connection 
		/// string
		/// </summary>
		/// <param name="configFile">path to XML config file (see SDK documentation)</param>
		/// <param name="useRTSP">specify whether to use RTSP protocol for streaming(false=RTP)</param>		
		/// ///<param name="enableExport">specify whether export is to be enabled</param>		
		/// <param name="database">database rec engine instance</param>
		public static void Initialise(string configFile, bool useRTSP, 
            bool enableExport, IRecDbInternal database)
		{
			DoInitialise(configFile,useRTSP,null, enableExport,database);
		}

        /// <summary>
        /// The first successful call wins; later calls only log a warning. If an exception is
        /// thrown before sm_init is set, a retry is allowed.
        /// </summary>
        private static void DoInitialise(IPropertyTable propTable, bool useRTSP, string connectStr, bool enableExport,
            IRecDbInternal database)
        {
            LOG.INFO_SDK("Initialising NMR library");

            lock (sm_libLock)
            {
                if (sm_init)
                {
                    LOG.WARN_SDK("Already initialised");
                    return;
                }

                if (enableExport)
                {
                    CodecManager.Initialise(null);
                }

                // Relative paths in the configuration resolve from the directory of its persisted
                // file. A table with no file name fails here.
                string configDir = Path.GetDirectoryName(Path.GetFullPath(propTable.PersistedFileName));

                AccRouter router = AccRouter.GetInstance();

                //Register NEW access layers here
                router.RegisterAccessLayers(LayerLoader.AccessLayers);

                // The Westwood layer is optional. If it cannot be built or registered, startup
                // continues without it and the reason goes to the console.
                try
                {
                    IAccess pwestwood = new WestwoodAccess();

                    AccRouter.GetInstance().RegisterAccessLayer(pwestwood);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Not using Westwood access layer");
                    Console.WriteLine(e.ToString());
                }


                sm_svr = new Server(propTable, configDir, useRTSP, connectStr, database);

                sm_init = true;

                LOG.INFO_SDK("Initialisation complete");
            }
        }

        /// <summary>
        /// Same sequence as the property-table overload, except the table is loaded from configFile
        /// first.
        /// </summary>
        private static void DoInitialise(string configFile, bool useRTSP, string connectStr, bool enableExport,
            IRecDbInternal database)
        {
            LOG.INFO_SDK("Initialising NMR library");

            lock (sm_libLock)
            {
                if (sm_init)
                {
                    LOG.WARN_SDK("Already initialised");
                    return;
                }

                if (enableExport)
                {
                    CodecManager.Initialise(null);
                }

                PersistentTable propTable = new PersistentTable(configFile);


                string configDir = Path.GetDirectoryName(Path.GetFullPath(configFile));

                AccRouter router = AccRouter.GetInstance();

                //Register NEW access layers here
                router.RegisterAccessLayers(LayerLoader.AccessLayers);

                try
                {
                    IAccess pwestwood = new WestwoodAccess();

                    AccRouter.GetInstance().RegisterAccessLayer(pwestwood);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Not using Westwood access layer");
                    Console.WriteLine(e.ToString());
                }


                sm_svr = new Server(propTable, configDir, useRTSP, connectStr, database);

                sm_init = true;

                LOG.INFO_SDK("Initialisation complete");
            }
        }
        	
		/// <summary>
		/// Get handle to the main interface to the DLL. Use this to control the server (and access records)
		/// </summary>
		/// <returns>main server interface</returns>
		public static INmrServer GetServerInterface()
		{
			LOG.INFO_SDK("Getting main server interface");

			INmrServer svr;

			lock (sm_libLock)
			{
				if (!sm_init)
				{
					throw new InvalidOperationException("Library has not been initialised");
				}

				svr = sm_svr;
			}

			return svr;
		}

		/// <summary>
		/// Get an event listener. Use this to be notified about new session events.
		/// </summary>
		/// <returns>an event listener instance</returns>
		public static EventListener GetEventListener()
		{
			LOG.INFO_SDK("Get an instance of the EventListener");

			EventListener e;

			lock (sm_libLock)
			{
				if (!sm_init)
				{
					throw new InvalidOperationException("Library has not been initialised");
				}
				// Each call returns a new listener; instances are not shared.
				e = new EventListener();
			}

			return e;
		}

		/// <summary>
		/// Shutdown the record server and free up any resources used.
		/// </summary>
		public static void Shutdown()
		{
			LOG.INFO_SDK("Shutting down NMR library");

			lock (sm_libLock)
			{
				if (!sm_init)
				{
					LOG.WARN_SDK("Library is not initialised");
					return;
				}

				// The server is disposed before the router shuts down, so sessions can still reach
				// their access layers while closing. Setting sm_init false afterwards allows the
				// library to be initialised again.
				sm_svr.Dispose();

                AccRouter.Shutdown();

				sm_init = false;

				LOG.INFO_SDK("Library shutdown is complete");
			}
		}
		
		/// <summary>
		/// Throws so that reflection cannot build an instance either; the class exposes only static
		/// members.
		/// </summary>
		private NMRServerLib()
		{
			throw new InvalidOperationException("Cannot instantiate this class");
		}
    }
}

using System;
using System.Collections;
using System.Windows.Forms;
using Core = Galvoza.Core;
using Galvoza.Core.Access;
using Galvoza.Core.AccessLoader;
using Galvoza.Core.Codecs;
using Galvoza.Core.Logging;
using Galvoza.Core.Media;
using Galvoza.Core.Data;
using EWXXA = Galvoza.Daldalia.WestwoodAccess;

namespace Galvoza.SDKs.NMAccessSDK
{
    /// <summary>
    /// Network Medi Access library control class. This class provides methods to allow intialisation
    /// and shutdown of the library. It also provides static methods for converting data types.
    /// </summary>
    public sealed class NMAccessLib
    {

        /// <summary>
        /// Avoids the cross thread warning from the dispose method
        /// </summary>
        /// <param name="cli">The control to dispose</param>
        private static void CliDispose(Control cli)
        {
            // Dispose must run on the thread that owns the control's handle, so a call from
            // another thread is marshalled there instead of disposing directly.
            if (cli.InvokeRequired)
            {
                // BeginInvoke returns at once, so when Shutdown goes through this path the control
                // may still be alive after Shutdown returns.
                cli.BeginInvoke(new CliDisposeDlg (CliDispose), new object[] { cli });
            }
            else
            {
                cli.Dispose();
            }
        }

        private delegate void CliDisposeDlg(Control cli);

        /// <summary>
        /// Holds a list of all currently registered MediaControls
        /// </summary>
        private static ArrayList sm_medCtrls = new ArrayList ();

        /// <summary>
        /// Object to use for locking access to the library
        /// </summary>
        private static Object sm_libLock = new Object();

        /// <summary>
        /// Indicates whether the library is currently initialised
        /// </summary>
        private static bool sm_init = false;

        /// <summary>
        /// Indicates whether the library is currently shutting down, used
        /// to skip unregistering media controls while they are disposed
        /// </summary>
        private static bool sm_closing = false;

        #region Library

        /// <summary>
        /// Registers an MediaControl with the library
        /// </summary>
        /// <param name="cli">The MediaControl to be registered</param>
        internal static void AddMediaControl(IMediaControl cli)
        {
            // The count is read outside the lock, so the logged number can be stale when several
            // threads register at once.
            LOG.DEBUG_SDK("Registering media control, currently {0}", sm_medCtrls.Count);
            
            lock (sm_libLock)
            {
                // Registration is refused before Initialise and after Shutdown, so a media control
                // cannot be created while the library is down.
                if (!sm_init)
                {
                    LOG.ERROR_SDK("Library has not been initialised");
                    throw new InvalidOperationException("NMAccessLib: Library not initialised");
                }

                // ArrayList allows duplicates, so registering the same control twice keeps two
                // entries and one Remove takes out only one of them.
                sm_medCtrls.Add(cli);
                LOG.DEBUG_SDK("New media control registered, now have {0}", sm_medCtrls.Count); 
            }
        }

        /// <summary>
        /// Removed an MediaControl from the library
        /// </summary>
        /// <param name="cli">The MediaControl to be removed</param>
        internal static void RemoveMediaControl(IMediaControl cli)
        {
            LOG.DEBUG_SDK("Unregistering media control, currently {0}", sm_medCtrls.Count); 
            
            // Shutting down, no need to unregister
            if (sm_closing)
            {
                LOG.INFO_SDK("Library is shutting down. No need to unregister");
                return;
            }

            lock (sm_libLock)
            {
                // A control disposed after Shutdown finds the library uninitialised and just
                // returns, so late disposal does not throw.
                if (!sm_init)
                {
                    LOG.WARN_SDK("Library not initialised");
                    return;
                }

                sm_medCtrls.Remove(cli);
                LOG.DEBUG_SDK("Existing media control unregistered, now have {0}", sm_medCtrls.Count); 
            }
        }

        /// <summary>
        /// Initialises the library. This method is to be called before the actual use of the 
        /// library before any other library methods are called. Also, once the library is
        /// done with this method should be called to allow the library to clean up its connections.
        /// </summary>
        public static void Initialise()
        {
            LOG.INFO_SDK("Library initialisation called"); 
            
            lock (sm_libLock)
            {
                // A repeat call is ignored, so Initialise does not register access layers or
                // codecs a second time.
                if (sm_init)
                {
                    LOG.WARN_SDK("Library is already initialised"); 
                    return;
                }

                LOG.INFO_SDK("Initialising library"); 
                
                AccRouter r = AccRouter.GetInstance();
                r.RegisterAccessLayers(LayerLoader.AccessLayers, null);

                LOG.INFO_SDK("Initialising decoder libraries");
                
                DecodeLogger logger = new DecodeLogger();
			    CodecManager.Initialise(logger);

                LOG.INFO_SDK("Decoder libraries initialised");

                // The Westwood access layer is optional; if constructing or registering it fails,
                // initialisation still completes without it.
                try
                {
                    IAccess ari = new EWXXA ();
                    AccRouter.GetInstance ().RegisterAccessLayer(ari, null);
                }
                catch (Exception ex)
                {
                    Console.WriteLine ("Not using Westwood access layer"); 
                    Console.WriteLine (ex);
                }

                LOG.INFO_SDK("Initialisation of library complete"); 
                
                // This is set only at the end, so if an earlier step throws the library stays
                // uninitialised and Initialise can be called again.
                sm_init = true; 
            }
        }

        /// <summary>
        /// Gets whether the library has been initialised
        /// </summary>
        public static bool IsInitialised
        {
            get 
            {
                lock (sm_libLock) { return sm_init; }
            }
        }

        /// <summary>
        /// Gets a collection that holds all of the media controls that currently exist
        /// </summary>
        public static ICollection MediaClients
        {
            get 
            {
                lock (sm_libLock) 
                {
                    if (!sm_init)
                    {
                        LOG.ERROR_SDK("Library has not been initialised");
                        throw new InvalidOperationException ("Library has not been initialised"); 
                    }

                    // A copy is returned so callers can enumerate it while controls register or
                    // unregister on other threads.
                    return new ArrayList (sm_medCtrls); 
                }
            }
        }

        /// <summary>
        /// Shuts down the library. This method will close all connections of the library and get it
        /// into a valid state to be initialised again using the NMAccessLib.Initialise method.
        /// </summary>
        public static void Shutdown()
        {
            LOG.INFO_SDK("Shutting down Networked Media Access SDK");

            // To avoid cases where media controls are unregistering when shutting down.
            sm_closing = true;
            
            lock (sm_libLock)
            {
                // Close down all open server connections
                ArrayList l = new ArrayList (sm_medCtrls); 

                if (!sm_init) 
                {
                    LOG.WARN_SDK ("Library is not initialised");
                    // The flag is reset on the early return too; otherwise every later
                    // RemoveMediaControl would skip unregistering.
                    sm_closing = false;
                    return;
                }

                foreach (IMediaControl cli in l)
                {
                    // Controls go through CliDispose so that disposal happens on their UI thread;
                    // other disposables are disposed inline.
                    if (cli is Control)
                    {
                        CliDispose ((cli as Control));
                    }
                    else if (cli is IDisposable)
                    {
                        (cli as IDisposable).Dispose();
                    }
                }

                // All controls will have been disposed
                l.Clear();
                sm_medCtrls.Clear();

                // Shutdown the Access Layer
                LOG.INFO_SDK("Shutting down access layer");
                // The access layer and then the codecs are shut down only after every media
                // control has been asked to dispose.
                AccRouter.Shutdown();

                // Shutdown the decoder libraries
                LOG.INFO_SDK("Shutting down decoder libraries");
                CodecManager.Shutdown();

                LOG.INFO_SDK("Library shutdown is complete");
                // sm_medCtrls was cleared above, so no entries from before shutdown remain
                // in the list after a later Initialise.
                sm_init = false;
                sm_closing = false;
            }
        }

        #endregion

        #region Conversion

        /// <summary>
        /// Converts an object into its type and value components
        /// </summary>
        /// <param name="obj">The object to convert</param>
        /// <param name="type">The type of the object as a string</param>
        /// <param name="value">The value of the object as a string</param>
        public static void Convert(Object obj, out String type, out String value)
        {
            type = DC.GetType(obj); 
            value = DC.ToString(obj); 
        }

        /// <summary>
        /// Converts a type and value into an object
        /// </summary>
        /// <param name="type">The type of the object</param>
        /// <param name="value">The value of the object</param>
        /// <returns>An object containing the specified type and value</returns>
        public static Object Convert(String type, String value)
        {
            // The argument order is reversed relative to this method's parameters, since
            // DC.FromString takes the value first.
            return DC.FromString(value, type); 
        }

        #endregion

        /// <summary>
        /// Cannot construct this type
        /// </summary>
        private NMAccessLib() 
        {
            // Every member is static; this private constructor also throws, so the class cannot be
            // instantiated even through reflection.
            throw new InvalidOperationException("Cannot instantiate this class");
        }
    }
}

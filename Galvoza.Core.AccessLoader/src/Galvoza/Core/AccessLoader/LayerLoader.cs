using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Galvoza.Core.AccessLoader
{
    public sealed class LayerLoader
    {
        private const string LAYER_SUFFIX = ".dll";
        private const string DLL_LOCK_NAME = @"Global\LayerLoaderLock";

        private static Assembly[] sm_layers;
        private static Assembly sm_asm;
        // Synchronizes the loading of the embedded layers across processes
        private static Mutex sm_lock;

        static LayerLoader()
        {
            sm_asm = Assembly.GetExecutingAssembly();
            
            // Create Security access to the mutex for all Users
            MutexSecurity permission = new MutexSecurity();
            MutexAccessRule rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);            
            permission.AddAccessRule(rule);

            // Create the mutext to synchronize access
            bool createdNew;
            // The Global prefix makes one lock shared by every session, and the rule for all users
            // lets processes under any account open it.
            sm_lock = new Mutex(false, DLL_LOCK_NAME, out createdNew, permission);

            string[] results = sm_asm.GetManifestResourceNames();
            List<Assembly> layers = new List<Assembly>();
            string dir = null;                                            

            // Force synchronization of the start-up code
            try
            {
                // Waits with no timeout, and every layer is loaded while this lock is held.
                sm_lock.WaitOne();
            }
            catch (AbandonedMutexException)
            {
                // Nothing to worry about here... just means that a thread died with the mutex (and we just got it)
            }

            // Variables for threading
            List<LayerLoad> threadList = new List<LayerLoad>();

            foreach (string s in results)
            {
                // Only resource names ending in the suffix after trimming are taken as layers, and
                // the match is case-sensitive.
                if (s.Trim().EndsWith(LAYER_SUFFIX))
                {
                    threadList.Add(new LayerLoad(s, dir));
                }
            }

            // Load the resources in parallel (as it is an I/O bounded operation)
            foreach (LayerLoad asy in threadList)
            {
                // Blocks on each load in list order, so the layers stay in resource order. An
                // exception from any load surfaces here.
                layers.Add(asy.Complete());
            }

            // Release lock
            sm_lock.ReleaseMutex();

            sm_layers = layers.ToArray();
        }

        public static Assembly[] AccessLayers
        {
            // Returns a copy so callers cannot replace entries in the shared array.
            get { return (Assembly[])sm_layers.Clone(); }
        }

        private LayerLoader()
        {
            // Everything here is static, so an instance is never wanted.
            throw new InvalidOperationException();
        }
    }
}

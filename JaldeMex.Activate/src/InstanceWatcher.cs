/*
 * Enforces single-instance product licensing across processes by holding named mutexes for as long
 * as the process runs. ClaimInstance opens a mutex named from the product and a fixed constant.
 * With no license it keeps that mutex in the static table. With a license it uses the mutex only
 * as a short gate: it claims and keeps a second mutex named "product@license", then releases the
 * gate. Entries are never removed, so a claim lasts until the process exits.
 */
using System;
using System.Threading;
using System.Collections;

namespace JaldeMex.Activate
{
	/// <summary>
	/// Summary description for InstanceWatcher.
	/// </summary>
	internal sealed class InstanceWatcher
	{
		private const string MachineMutexPrefix = "5BF7AB968631457f9B65122CE07DDF69";
		/// <summary>
		/// Maps mutex names to the Mutex objects this process owns; keeping the reference is what
		/// keeps the claim.
		/// </summary>
		private static Hashtable sm_instances = new Hashtable();

		private static object SSyncRoot
		{
			get { return sm_instances.SyncRoot; }
		}

		private InstanceWatcher()
		{
			throw new System.InvalidOperationException("Cannot instantiate this class");
		}

		public static bool ClaimInstance(string product)
		{
			return ClaimInstance(product, null);
		}

		public static bool ClaimInstance(string product, 
			string license)
		{
			string pname = product + "@" + MachineMutexPrefix;
			string key = product + "@" + license;

			bool machineLicense = 
				license == null || 
				license == string.Empty;

			Mutex mutex;
			Mutex licenseMutex;

			if (machineLicense)
			{
				LOG.INFO("Attempting to claim machine license for '{0}'", product);
			}
			else
			{
				LOG.INFO("Attempting to claim instance license '{0}' for '{1}'", license, product);
			}

			// Serialises claims from threads in this process; the named mutexes cover other
			// processes.
			lock (SSyncRoot) 
			{
				// do we already have an instance?
				// note that this not check instances
				// by license, only by machine
				if (machineLicense && sm_instances.Contains(pname)) 
				{
					LOG.INFO("Already have instance '{0}'", pname);
					return true;
				}

				mutex = new Mutex(false, pname);
				if (mutex.WaitOne(100, true) == false)
				{
					LOG.INFO("Failed to claim machine instance for '{0}'", product);

					// cleanup
					mutex.Close();
					return false;
				}

				if (machineLicense)
				{
					LOG.INFO("Claimed machine instance for '{0}'", product);
					sm_instances.Add(pname, mutex);
					return true;
				}

				try
				{
					if (sm_instances.Contains(key))
					{
						LOG.INFO("Already have instance '{0}'", key);
						return true;
					}

					licenseMutex = new Mutex(false, key);

					if (licenseMutex.WaitOne(1, true) == false)
					{
						LOG.INFO("Failed to claim license instance for '{0}'", product);

						// cleanup
						licenseMutex.Close();
						return false;
					}

					sm_instances.Add(key, licenseMutex);

					LOG.INFO("Claimed license instance for '{0}'", product);
					return true;
				}
				finally 
				{
					mutex.ReleaseMutex();
					mutex.Close();
				}
			}
		}
	}
}

/*
 * Keeps three name-keyed tables of media sources, media sinks and session controllers for an
 * access layer, and guards every access with the base class's SyncRoot lock and a CheckDisposed
 * call. Adds and lookups for sources and sinks first drop the entry under that name if its stored
 * object has been disposed, so a stale object is neither returned nor blocks re-adding.
 * GetMediaSource, GetMediaSink and GetDeviceControl expose the tables through the base contract,
 * and SendEvent routes events to the overridable OnEvent hook. Disposing hands every stored object
 * to a thread-pool worker for disposal and empties the tables at once.
 */
using System;
using System.Collections;
using System.Threading;

using Galvoza.Core.Media;
using Galvoza.Core.Messaging;
using Galvoza.Core.Logging;

namespace Galvoza.Core.Access
{
	public abstract class AccLayerBase : BasicAccessLayer
	{
		protected AccLayerBase(string name) : base(name)
		{

        }
        /// <summary>
        /// Called with SyncRoot held. A missing entry, or one that is not an IMediaSource, is left
        /// alone; a BaseMedSrc is dropped when it reports disposed or disposing.
        /// </summary>
        private void RemoveDisposedSources(string name)
        {
            IMediaSource src = m_sources[name] as IMediaSource;
            if (src == null)
                return;

            // first try casting to appropriate type
            if (src is BaseMedSrc)
            {
                if ((src as BaseMedSrc).IsDisposed ||
                    (src as BaseMedSrc).IsDisposing)
                {
                    m_sources.Remove(name);
                }
            }
            else
            {
                // Other source types expose no disposed flag, so reading MaxSinks and SinkCount
                // serves as a probe: any exception is taken to mean the source is disposed, and
                // its entry is removed.
                try
                {
                    int m = src.MaxSinks;
                    int s = src.SinkCount;
                }
                catch
                {
                    // if there is a problem retrieving information from
                    // source, then it must have been disposed
                    try
                    {
                        m_sources.Remove(name);
                    }
                    catch (Exception ex)
                    {
                        LOG.ERROR("Failed to remove source from table", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Drops the sink entry under name only when it is a BaseMedSink reporting IsDisposed;
        /// other sink types are never purged here.
        /// </summary>
        private void RemoveDisposedSinks(string name)
        {
            BaseMedSink sink = m_sinks[name] as BaseMedSink;
            if (sink != null)
            {
                if (sink.IsDisposed)
                    m_sinks.Remove(name);
            }
        }

		protected void AddSource(string name, IMediaSource source)
		{
			lock(SyncRoot)
			{
				CheckDisposed();
                RemoveDisposedSources(name);
				// Hashtable.Add throws ArgumentException if name is still present, so adding over
				// a live source fails, while a disposed one has just been purged.
				m_sources.Add(name, source);
			}
		}

		protected void AddSink(string name, IMediaSink sink)
		{
			lock(SyncRoot)
			{
				CheckDisposed();
                RemoveDisposedSinks(name);
				m_sinks.Add(name, sink);
			}
		}

		protected void AddController(string name, ISessionControl ctrl)
		{
			lock(SyncRoot)
			{
				CheckDisposed();
                // Controllers get no disposed check, so any existing entry under name makes Add
                // throw.
                m_controllers.Add(name, ctrl);				
			}			
		}

		protected IMediaSink GetSink(string name)
		{
			IMediaSink sink = null;
            
            lock(SyncRoot)
            {
                CheckDisposed();
                RemoveDisposedSinks(name);
                // The Hashtable indexer yields null for an unknown name, so callers receive null
                // rather than an exception.
                sink = (IMediaSink)m_sinks[name];                
            }
            
			return sink;
        }

        protected bool ContainsSink(string name)
        {
            bool bContains = false;
            
            lock(SyncRoot)
            {
                CheckDisposed();
                RemoveDisposedSinks(name);
                bContains = m_sinks.Contains(name);
            }
            
            return bContains;
        }

        protected bool ContainsSource(string name)
        {
            bool bContains = false;
            
            lock(SyncRoot)
            {
                CheckDisposed();
                RemoveDisposedSources(name);
                bContains = m_sources.Contains(name);
            }
            
            return bContains;
        }

        protected bool ContainsController(string name)
        {
            bool bContains = false;
            
            lock(SyncRoot)
            {
                CheckDisposed();
                bContains = m_controllers.Contains(name);                
            }
            
            return bContains;
        }

		protected ISessionControl GetController(string name)
		{
			ISessionControl ctrl = null;
            
            lock(SyncRoot)
            {
                CheckDisposed();
                ctrl = (ISessionControl)m_controllers[name];                
            }
            
			return ctrl;
		}

		protected IMediaSource GetSource(string name)
		{
			IMediaSource source = null;
            
            lock(SyncRoot)
            {
                CheckDisposed();
                RemoveDisposedSources(name);
                source = (IMediaSource)m_sources[name];                
            }
            
			return source;
		}

		protected void RemoveSink(string name)
		{			
			lock(SyncRoot)
			{
				CheckDisposed();

				if(m_sinks.Contains(name))
					m_sinks.Remove(name);
			}
		}

		protected void RemoveSource(string name)
		{
			lock(SyncRoot)
			{
				CheckDisposed();

				if(m_sources.Contains(name))
					m_sources.Remove(name);
			}
		}

		protected void RemoveController(string name)
		{
			lock(SyncRoot)
			{
				CheckDisposed();
				// ContainsController takes SyncRoot again; the monitor is re-entrant, so this
				// nested lock does not block.
				if(ContainsController(name))
					m_controllers.Remove(name);
			}
		}

        /// <summary>
        /// Returns a snapshot ArrayList built under the lock; an object registered under several
        /// names appears only once, and later table changes do not affect the snapshot.
        /// </summary>
        protected ICollection GetSources()
        {
            ICollection list;
            lock(SyncRoot)
            {
                ArrayList  outList = new ArrayList();
                foreach(object obj in m_sources.Values)
                {
                    if(!outList.Contains(obj))
                        outList.Add(obj);
                }
                list = outList;
            }
            return list;
        }

		/// <summary>
		/// Only a non-empty username string in cmd replaces the outputs, and then the password is
		/// replaced as well, becoming empty if cmd has none. An absent or empty username leaves
		/// both ref values untouched.
		/// </summary>
		protected void GetCredentials(AccCmd cmd, ref string username, ref string password)
		{
			string newName = "";
			string newPass = "";
			if(cmd.HasParam("username", typeof(string)))
			{
				newName = (string)cmd["username"];
			}

			if(cmd.HasParam("password", typeof(string)))
			{
				newPass = (string)cmd["password"];
			}

			if(newName != "")
			{
				username = newName;
				password = newPass;
			}   
		}

        /// <summary>
        /// Accepts either seven colon-separated integers, used in order as year, month, day, hour,
        /// minute, second and millisecond, or a single tick count. Only a wrong part count returns
        /// false: a string with six colons gives seven parts and proceeds, while one with five
        /// returns false. Bad numbers or out-of-range values throw instead.
        /// </summary>
        protected bool GetDateTime(string strTime, out DateTime time)
        {
            time = DateTime.MinValue;
            if (strTime.IndexOf(':') >= 0)
            {
                string[] parts = strTime.Split(':');
                if (parts.Length != 7)
                    return false;
                
                time = new DateTime(Int32.Parse(parts[0]),
                                    Int32.Parse(parts[1]),
                                    Int32.Parse(parts[2]),
                                    Int32.Parse(parts[3]),
                                    Int32.Parse(parts[4]),
                                    Int32.Parse(parts[5]),
                                    Int32.Parse(parts[6]));                    
            }
            else
            {
                long ticks = Int64.Parse(strTime);
                time = new DateTime(ticks);
            }
            return true;
        }

        /// <summary>
        /// Looks the source up, tries to start it and returns it only if Start succeeds; a failed
        /// or throwing start removes the entry keyed by GetLocalName of the source's SourceName and
        /// yields null.
        /// </summary>
        protected virtual BaseMedSrc GetSourceRef(string name)
        {
            BaseMedSrc src = null;

            src = GetSource(name) as BaseMedSrc;
            if (src == null)
                return null;            

            try
            {
                LOG.INFO_SDK("Starting source '{0}'", name);
                if (src.Start())
                    return src;

                RemoveSource(GetLocalName(src.SourceName));
                return null;
            }
            catch
            {
                RemoveSource(GetLocalName(src.SourceName));                
            }
            return null;
        }

		protected virtual void OnEvent(AccEvent evt)
		{}		

		public override IMediaSource GetMediaSource(string target)
		{
			return GetSource(target);
		}

		public override IMediaSink GetMediaSink(string target)
		{
			return GetSink(target);
		}

		public override ISessionControl GetDeviceControl(string target)
		{
			return GetController(target);
		}

		public override void SendEvent(AccEvent evt)
		{
			OnEvent(evt);
		}        

        /// <summary>
        /// Runs on a thread-pool thread and disposes each item on its own, so a failing or
        /// non-disposable item is only logged and the rest are still disposed.
        /// </summary>
        private void AsyncDispose(object obj)
        {

            IList list = obj as IList;
            if (list == null)
            {
                LOG.ERROR("Could not cast object to IList");
                return;
            }

            for (int i = 0; i < list.Count; i++)
            {
                IDisposable disp = list[i] as IDisposable;

                if (disp == null)
                {
                    LOG.WARN_EX("Cannot dispose of non-disposable object");
                    continue;
                }

                try
                {
                    disp.Dispose();
                }
                catch (Exception ex)
                {
                    LOG.ERROR("Caught exception while disposing of disposable object", ex);
                }
            }
        }

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
                // The values are copied into a separate list first, so the tables can be cleared
                // right away while disposal goes on in the background.
                ArrayList list = new ArrayList();
                list.AddRange(m_sinks.Values);
                list.AddRange(m_sources.Values);
                list.AddRange(m_controllers.Values);
                ThreadPool.QueueUserWorkItem(new WaitCallback(AsyncDispose), list);

				m_sinks.Clear();
				m_sources.Clear();
                m_controllers.Clear();
            }
		}

		private Hashtable m_sinks = new Hashtable();
		private Hashtable m_sources = new Hashtable();
        private Hashtable m_controllers = new Hashtable();           
	}
}

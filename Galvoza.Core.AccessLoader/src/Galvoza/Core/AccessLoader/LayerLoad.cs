/*
 * Loads an embedded manifest resource as an assembly on a worker thread. The constructor starts
 * the load through the delegate's BeginInvoke. Complete then blocks for the result through
 * EndInvoke, which rethrows any exception from the load.
 */
using System;
using System.IO;
using System.Reflection;

namespace Galvoza.Core.AccessLoader
{
    internal delegate Assembly ProcessLoadDelegate(string name, string dir);

    internal sealed class LayerLoad
    {
        private ProcessLoadDelegate m_delegate;
        private IAsyncResult m_result;

        internal LayerLoad(string name, string dir)
        {
            m_delegate = new ProcessLoadDelegate(LoadAccessLayer);
            m_result = m_delegate.BeginInvoke(name, dir, null, null);
        }

        internal Assembly Complete()
        {
            return m_delegate.EndInvoke(m_result);
        }

        private Assembly LoadAccessLayer(string name, string dir)
        {
            // The name must match a resource exactly, or RES is null.
            Stream RES = Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
            int bytesRead = 0;

            int bytesToRead = (int)RES.Length;
            byte[] buffer = new byte[bytesToRead];

            // Read may return fewer bytes than requested, so loop until the buffer is full.
            while (bytesRead < bytesToRead)
            {
                bytesRead += RES.Read(buffer, bytesRead, bytesToRead - bytesRead);
            }

            Assembly thisLayer = Assembly.Load(buffer);
            return thisLayer;            
        }        
    }
}

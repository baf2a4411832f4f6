/*
 * Internal, disposable pool that runs queued WaitCallback items with a state object.
 */
using System;
using System.Threading;

namespace Galvoza.Core.Utilities
{
    internal interface IThreadPool : IDisposable {
        void QueueUserWorkItem(WaitCallback work, object obj);
    }
}

/*
 * Connects one media source to access-layer sinks through the AccRouter singleton. A connect sends
 * a start command for the target, gets that target's media sink from the router and attaches it to
 * the source. If the response asks for it, the connect then sends startstream. Disconnecting
 * detaches the sink and sends stop. SetSource must supply the source before any connect, status or
 * disconnect call, and one sender can hold several sinks up to the source's MaxSinks. State is
 * guarded by the SyncRoot passed in, and the router calls in DoConnect run without holding it.
 */
namespace Galvoza.Core.SDK {
   using System;
   using System.Collections;
   using Galvoza.Core.Logging;
   using Galvoza.Core.Access;
   using Galvoza.Core.Media;
   using Galvoza.Core.Data;

	public class InternalSender : InternalControl, IMediaProvider {
      #region internals

      private IMediaSource m_source;

      public InternalSender(object syncRoot) : base(syncRoot) {}

      /// <summary>
      /// Connected means the source has at least one sink; a disposed source reads as not connected
      /// instead of throwing.
      /// </summary>
      protected override bool SubIsConnected {
         get {
            try {
               return m_source != null && m_source.SinkCount > 0;
            }
            catch(ObjectDisposedException) {
               LOG.WARN_SDK("Our source has been disposed");
               return false;
            }
         }
      }

      protected override void CheckCanConnect(string target) {
         base.CheckCanConnect(target);
         // Runs inside BeginConnect's lock or before Connect sets its flag, so this catches only
         // another connect already in progress.
         if (IsConnecting)
            throw new InvalidOperationException("Sender is currently connecting");
         // Example: with MaxSinks 4 and 4 sinks attached, the check fails before any command is
         // sent.
         if (m_source.SinkCount >= m_source.MaxSinks) {
            LOG.ERROR_SDK("Cannot attach any more sinks to our source");
            throw new InvalidOperationException("Cannot attach any more sinks to our source");
         }
      }

      protected override void DoConnect(string target, NamedValue[] options) {
         AccCmd cmd = null;
         // Only building the command is locked. The router calls below run without SyncRoot, so
         // other members can take the lock while the start command is pending.
         lock (SyncRoot) {
            LOG.INFO_SDK("Connecting to {0} with {1} option(s)", target, options==null?0:options.Length);
            cmd = new AccCmd("start", target);
            if (options != null) {
               for (int i = 0; i < options.Length; i++) {
                  // A password option is masked in the log but still added to the command with its
                  // real value.
                  if (options[i].Name == "password")
                     LOG.DEBUG_SDK("option: {0} value: {1}", options[i].Name, "********************");
                  else
                     LOG.DEBUG_SDK("option: {0} value: {1}", options[i].Name, options[i].Value);
                  cmd.AddParam(new AccParam(options[i].Name, options[i].Value));
               }
            }
         }
         LOG.INFO_SDK("Sending start command");
         AccResp rsp = AccRouter.GetInstance().SendCommand(cmd);
         if (!rsp.Success) {
            LOG.ERROR_SDK("Command failed with message: {0}", rsp.Message);
            throw new ApplicationException(rsp.Message);
         }
         LOG.INFO_SDK("Command succeeded");
         // Asks the router for the sink only after start has succeeded; a missing sink throws.
         IMediaSink sink = AccRouter.GetInstance().GetMediaSink(target);
         if (sink == null) {
            LOG.ERROR_SDK("No media sink found");
            throw new ApplicationException("No media sink found");
         }
         LOG.INFO_SDK("Attaching media sink to media source");
         try {
            m_source.AttachMediaSink(sink);
         }
         catch {
            // If attaching fails, stop is sent for the target that start succeeded on, and then
            // the exception is rethrown.
            LOG.INFO_SDK("Failed to attach to media sink");
            LOG.INFO_SDK("Sending stop command");
            AccRouter.GetInstance().SendCommand("stop", target);
            throw;
         }
         if (rsp.StartRequired) {
            cmd = new AccCmd("startstream", target);
            rsp = AccRouter.GetInstance().SendCommand(cmd);
            // A failure reply whose message is exactly "Cannot handle command" is ignored; any
            // other failure throws.
            if (rsp.Message != "Cannot handle command" && !rsp.Success) { // layer does not support StartStream?
               LOG.ERROR_SDK("Command failed with message: {0}", rsp.Message);
               throw new ApplicationException(rsp.Message);
            }
         }
         LOG.INFO_SDK("Finished connecting");
      }

      #endregion
      #region IMediaProvider interface

      /// <summary>
      /// Only one source at a time; a second call throws until UnsetSource is given the same
      /// instance.
      /// </summary>
      public void SetSource(IMediaSource source) {
         if (source == null)
            throw new ArgumentNullException();
         lock (SyncRoot) {
            if (m_source != null)
               throw new InvalidOperationException("Unset current source first");
            m_source = source;
         }
      }

      public void UnsetSource(IMediaSource source) {
         lock (SyncRoot) {
            if (m_source != source)
               throw new ArgumentException("Not the associated source");
            m_source = null;
         }
      }

      #endregion
      #region derived from InternalControl

      public override void Disconnect() {
         lock (SyncRoot) {
            CheckDisposed();
            LOG.INFO_SDK("Disconnecting from all sinks");
            if (!IsConnected) {
               LOG.WARN_SDK("Not connected");
               return;
            }
            ArrayList sinks = new ArrayList();
            // Copies the sinks first because Disconnect(target) detaches them from m_source.Sinks,
            // so the loop does not walk a collection it is changing.
            sinks.AddRange(m_source.Sinks);
            foreach(IMediaSink sink in sinks) {
               try {
                  // Re-enters SyncRoot, which C# lock allows on the same thread. A failure on one
                  // sink is logged and the rest are still tried.
                  Disconnect(sink.SinkName);
               }
               catch (Exception ex) {
                  LOG.WARN_SDK("Exception while disconnecting sink: {0}", ex.ToString());
               }
            }
            LOG.INFO_SDK("Finished disconnecting");
         }
      }

      public override string Target {
         get {
            lock (SyncRoot) {
               CheckDisposed();
               if (!IsConnected) {
                  LOG.WARN("Not connected");
                  // Returns an empty string rather than throwing when no sink is attached.
                  return String.Empty;
               }
               // Returns the first sink name in the source's order; with several sinks, the others
               // are available only through Targets.
               return Targets[0];
            }
         }
      }

      #endregion
      #region public

      public string[] Targets {
         get {
            lock (SyncRoot) {
               CheckDisposed();
               ArrayList targets = new ArrayList();
               foreach(IMediaSink sink in m_source.Sinks)
                  targets.Add(sink.SinkName);
               return (string[])targets.ToArray(typeof(string));
            }
         }
      }

      public void Disconnect(string target) {
         lock(SyncRoot) {
            CheckDisposed();
            LOG.INFO_SDK("Disconnecting from target '{0}'", target);
            IMediaSink sink = null;
            foreach(IMediaSink curr in m_source.Sinks) {
               try {
                  // Also requires the sink to point back to this source, so a name match on a sink
                  // owned by another source is ignored.
                  if (curr.SinkName == target && curr.Source == m_source) {
                     sink = curr;
                     break;
                  }
               }
               catch (Exception ex) {// in case the access layer disposed our sink
                  LOG.INFO_SDK("Failed to get sink name: {0}", ex.Message);
                  continue;
               }
            }
            if (sink == null) {
               LOG.WARN_SDK("Not connected to '{0}'", target);
               return;
            }
            // Detaches before sending stop, and a failed stop is only logged, so the sink ends up
            // detached either way.
            m_source.DetachMediaSink(sink);
            AccResp rsp = AccRouter.GetInstance().SendCommand("stop", sink.SinkName);
            if (!rsp.Success) {
               LOG.WARN_SDK("Failed to stop sink: {0}", rsp.Message);
            }
         }
      }

      /// <summary>
      /// Disconnect runs only for an explicit dispose while the object is not yet disposed; its
      /// errors are logged so disposal completes.
      /// </summary>
      protected override void Dispose(bool disposing) {
         lock (SyncRoot) {
            if (!IsDisposed) {
               if (disposing) {
                  try {
                     Disconnect();
                  }
                  catch(Exception ex) {
                     LOG.WARN_SDK("Failed to disconnect during object disposal: {0}", ex.Message);
                  }
               }
            }
         }
      }

      #endregion
   }
}

/*
 * Drives a camera's PTZ channel over a single RCP+ TCP control connection. PTZ bytes go out as
 * Bicom requests when the protocol is "bicomip" and as transparent-data requests on the serial
 * port otherwise. Enabling builds the message info and the connection. When the link drops, a
 * comms-lost event is sent and a reconnect is scheduled every 2000 ms until one succeeds;
 * disabling or disposing cancels the pending attempt. The lost-link, reconnect, disable and
 * dispose paths all take SyncRoot around the connection, schedule handle and enabled/disposed
 * flags. Incoming timeout warnings trigger a session refresh, and Bicom replies and
 * transparent-data messages are passed on through PtzDataReceived.
 */
using System;
using System.Net;
using System.Collections.Generic;

using Galvoza.Lorvalia;
using Galvoza.Core.Logging;
using Galvoza.Core.Media;
using Galvoza.Core.Messaging;
using Galvoza.Core.Ptz;
using Galvoza.Core.Utilities;
using Galvoza.Core.Access;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Lorvalia
{
    /// <summary>
    /// PTZ extension for surveillance cameras in which PTZ commands are sent either directly or to the transparent data port.
    /// </summary>
    internal class LorvaliaPtzSrcCtrl : BasePtzSrcCtrl, IDisposable, IMessageHandler
    {
        internal SafeLock SyncRoot { get { return m_lock; } }
        private SafeLock m_lock = new SafeLock();
        /// <summary>
        /// Address for comms lost/restored events, ending in the serial port number; for example
        /// SerialPort 2 gives ".../ptz/sink/2".
        /// </summary>
        private string EventTarget { get { return "/lorvalia/" + m_dest + "/ptz/sink/" + Convert.ToString(SerialPort); } }

        /// <summary>The events registered on the control connection</summary>
        protected static readonly RCP_MESS_TAG[] CONTROL_EVENTS = { RCP_MESS_TAG.TIMEOUT_WARNING, RCP_MESS_TAG.BICOM_COMMAND, RCP_MESS_TAG.TRANSDATA };
        /// <summary>
        /// Delay before each reconnect attempt, both after a drop and after a failed retry.
        /// </summary>
        protected static readonly int CONTROL_RECONNECT_TIME_MS = 2000;
        /// <summary>
        /// Created in EnablePtzChannel and passed to every connection, so it must exist before
        /// CreateNewConnection runs.
        /// </summary>
        private LorvaliaMessageInfo m_msgInfo;
        private LorvaliaTcpConnection m_ctrlConn;
        private CSScheduler m_sched;
        private CSScheduleArgs m_schedArgs;
        private NetNode m_dest;
        private bool m_disposed;
        private bool m_enabled;
        private string m_username, m_password;

        internal LorvaliaPtzSrcCtrl(KeyframeRequestHandler handler, CSScheduler sched, NetNode device, string username, string password)
            : base(handler)
        {
            m_dest = device;
            m_username = username; m_password = password;
            m_sched = sched;
            // A device given without a port falls back to the well-known RCP port.
            if (m_dest.Port == 0)
            {
                m_dest.Port = LorvaliaAccess.RCP_WKP;
            }
        }

        /// <summary>
        /// Called from EnablePtzChannel and OnControlReconnect. The finally block clears the old
        /// connection even if its Dispose throws, so a stale connection is never reused. The new
        /// one registers CONTROL_EVENTS and reports drops to OnControlConnectionLost.
        /// </summary>
        private void CreateNewConnection()
        {
            LOG.INFO_SDK("Creating new Lorvalia PTZ connection for {0}", m_dest);
            if (m_ctrlConn != null)
            {
                try
                {
                    m_ctrlConn.Dispose();
                }
                finally { m_ctrlConn = null; }
            }
            m_ctrlConn = new LorvaliaTcpConnection(m_dest, this, m_msgInfo, CONTROL_EVENTS, m_username, m_password);
            m_ctrlConn.ConnectionLost += OnControlConnectionLost;
        }

        private void OnControlConnectionLost(object sender, EventArgs e)
        {
            LOG.INFO_SDK("PTZ connection for {0} has been lost!", m_dest);
            using (SyncRoot.Enter())
            {
                // A reconnect is scheduled only while the channel is enabled and not disposed. The
                // stored handle is what lets disable and dispose cancel it.
                if (!m_disposed && m_enabled)
                {
                    LOG.INFO_SDK("PTZ connection for {0} has been lost! Retry in {1} ms", m_dest, CONTROL_RECONNECT_TIME_MS);
                    try
                    {
                        AccRouter.GetInstance().SendEvent("devcommslost", EventTarget, this);
                    }
                    catch (Exception err) { LOG.ERROR("Unable to send comms lost event", err); }
                    m_schedArgs = m_sched.Schedule(DateTime.UtcNow.AddMilliseconds(CONTROL_RECONNECT_TIME_MS), OnControlReconnect, this);
                }
            }
            LOG.INFO_SDK("OnControlConnectionLost complete for PTZ connection {0}", m_dest);
        }

        /// <summary>
        /// Scheduled reconnect. A failed connect schedules another attempt, and comms restored is
        /// sent only when the connect succeeded.
        /// </summary>
        private void OnControlReconnect(CSScheduleArgs schedArgs)
        {
            // The flags are checked again under the lock because disable or dispose may have run
            // after this attempt was scheduled.
            using (SyncRoot.Enter())
            {
                if (m_disposed || !m_enabled)
                {
                    return;
                }
                try
                {
                    CreateNewConnection();
                    // A successful connect clears the handle, so a later disable has nothing to
                    // cancel.
                    m_schedArgs = null;
                }
                catch
                {
                    // A failed connect schedules the next attempt. No retry is scheduled once
                    // dispose has cleared m_sched.
                    if (m_sched != null)
                    {
                        m_schedArgs = m_sched.Schedule(DateTime.UtcNow.AddMilliseconds(CONTROL_RECONNECT_TIME_MS), OnControlReconnect, this);
                    }
                    return;
                }
                try
                {
                    // Comms restored is reported only after CreateNewConnection has returned
                    // without throwing.
                    AccRouter.GetInstance().SendEvent("devcommsrestored", EventTarget, this);
                }
                catch (Exception err) { LOG.ERROR("Unable to send comms restored event", err); }
            }
        }

        ~LorvaliaPtzSrcCtrl()
        {
            // Finalizer path: connection and schedule are left alone, and only the disposed flag
            // is set.
            InternalDispose(false);
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            InternalDispose(true);
        }

        protected void InternalDispose(bool disposing)
        {
            using (SyncRoot.Enter())
            {
                // The m_disposed check makes repeated calls harmless; only the first call releases
                // anything.
                if (!m_disposed)
                {
                    if (disposing)
                    {
                        if (m_schedArgs != null)
                        {
                            m_sched.Cancel(m_schedArgs);
                            // The scheduler reference is dropped only when an attempt was pending.
                            m_sched = null;
                            m_schedArgs = null;
                        }
                        CloseControlConnection();
                    }
                    m_disposed = true;
                }
            }
        }

        /// <summary>The controller is being enabled</summary>
        protected override bool EnablePtzChannel() 
        {
            try
            {
                // The message info is built first because CreateNewConnection hands it to the
                // connection.
                m_msgInfo = new LorvaliaMessageInfo("Lorvalia PTZ control for " + m_dest);
                // The channel is marked enabled before connecting, so a drop during or right after
                // the connect can already schedule a reconnect.
                m_enabled = true;
                CreateNewConnection();
            }
            catch (Exception err) { throw err; }
            return true;
        }

        /// <summary>The controller is being disabled</summary>
        protected override bool DisablePtzChannel() 
        {
            // The lock is taken and the channel marked disabled, so a lost-link callback cannot
            // schedule a reconnect after the channel is disabled.
            using (SyncRoot.Enter())
            {
                m_enabled = false;
                if (m_schedArgs != null)
                {
                    m_sched.Cancel(m_schedArgs);
                    m_schedArgs = null;
                }
                CloseControlConnection();
            }
            return false;
        }

        /// <summary>Disposes the control connection, if there is one</summary>
        private void CloseControlConnection()
        {
            if (m_ctrlConn != null)
            {
                try
                {
                    LOG.INFO_SDK("Closing control connection to PTZ {0}", m_dest);
                    m_ctrlConn.Dispose();
                }
                finally { m_ctrlConn = null; }
            }
        }

        /// <summary>Callback for transmitting PTZ data</summary>
        protected override void OnSendPtzData(object sender, byte[] buffer)
        {
            // Between a drop and the next reconnect, m_ctrlConn may be gone; the data is then dropped.
            if (m_ctrlConn == null)
            {
                LOG.WARN_SDK("No PTZ connection for {0}, data dropped", m_dest);
                return;
            }
            // "bicomip" goes through Bicom. Every other protocol, including the "direct" added by
            // FilterProtocols, goes through the transparent data port.
            if (Protocol == "bicomip")
            {
                SendPtzData(buffer);
            }
            else
            {
                LorvaliaMessage msg = null;
                LorvaliaMessTransparentDataReq tdreq = new LorvaliaMessTransparentDataReq();
                tdreq.DestinationEndPoint = m_dest;
                // The descriptor is the serial port plus one; for example serial port 0 is sent as
                // descriptor 1.
                tdreq.NumericDescriptor = (ushort)(SerialPort + 1);
                tdreq.Write = true;
                tdreq.Options = 0;
                tdreq.LeaseTime = 0xffff;
                tdreq.Data = buffer;
                msg = tdreq;
                m_ctrlConn.SendMessage(msg, false);
            }
        }

        /// <summary>
        /// Appends "direct" to the base list; for example ["bicomip"] becomes ["bicomip",
        /// "direct"].
        /// </summary>
        protected override string[] FilterProtocols(string[] protocols)
        {
            List<string> protocolsList = new List<string>(protocols);
            protocolsList.Add("direct");
            return protocolsList.ToArray();
        }

        /// <summary>Send the PTZ data via Bicom IP to the controller.</summary>
        private void SendPtzData(byte[] abData)
        {
            LorvaliaMessBicomReq bcreq = new LorvaliaMessBicomReq();
            bcreq.DestinationEndPoint = m_dest;
            // Bicom requests use descriptor 0 instead of a serial-port-based one.
            bcreq.NumericDescriptor = 0;
            bcreq.Action = RCP_ACTION.REQUEST;
            bcreq.DataType = RCP_DATA_TYPE.P_OCTET;
            bcreq.Write = true;
            bcreq.Data = abData;
            // Reached only through OnSendPtzData, after its check that the connection exists.
            m_ctrlConn.SendMessage(bcreq, false);
        }

        #region IMessageHandler Members

        public void OnError(System.Net.IPEndPoint endPoint)
        {
        }

        public void OnMessage(BinaryMessage bin)
        {
            try
            {
                string ip = "0.0.0.0";
                NetNode ret = new NetNode(ip);
                IPEndPoint ep;
                if (bin.MessageEndPoint is IPEndPoint)
                {
                    ep = (IPEndPoint)bin.MessageEndPoint;
                    ret = new NetNode(ep);
                }
                LorvaliaMessage msg = (LorvaliaMessage)bin;
                switch (msg.Tag)
                {
                    case RCP_MESS_TAG.TIMEOUT_WARNING:
                        {
                            LOG.INFO_SDK("BIO received timeout warning - " + ret);
                            // The refresh uses the current connection and scheduler. The finally
                            // block disposes it even if Refresh throws.
                            LorvaliaRefresh r = new LorvaliaRefresh(m_ctrlConn, m_sched, ret);
                            try { r.Refresh(); }
                            finally { r.Dispose(); }
                        }
                        break;
                    case RCP_MESS_TAG.BICOM_COMMAND:
                        {
                            // Errors for this tag are logged with their action and not forwarded;
                            // only a Bicom reply's data reaches PtzDataReceived.
                            if (bin is LorvaliaMessError)
                            {
                                LOG.WARN_SDK("BICOM_COMMAND error message: {0} for device {1}", msg.Action, ret);
                            }
                            else if (bin is LorvaliaMessBicomReply)
                            {
                                var bcreply = (LorvaliaMessBicomReply)bin;
                                PtzDataReceived(this, bcreply.Data);
                            }
                        }
                        break;
                    case RCP_MESS_TAG.TRANSDATA:
                        {
                            LOG.INFO_SDK("Transparent data message: {0} for device {1}", msg.Action, ret);
                            // A reply is cast but its data is not forwarded; only unsolicited
                            // MESSAGE actions pass data on. A cast that fails is caught and logged
                            // by the outer handler.
                            if (msg.Action == RCP_ACTION.REPLY)
                            {
                                var tdreply = (LorvaliaMessTransparentDataReply)bin;
                            }
                            else if (msg.Action == RCP_ACTION.MESSAGE)
                            {
                                var tdmess = (LorvaliaMessTransparentDataMess)bin;
                                PtzDataReceived(this, tdmess.Data);
                            }
                        }
                        break;
                }
            }
            catch (Exception err) { LOG.ERROR("Error parsing message", err); }
        }

        #endregion
    }
}

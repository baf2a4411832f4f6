/*
 * Runs a background thread that reads binary messages from a peekable stream and delivers each one
 * to a message handler. For each message the thread peeks a fixed-size header and asks the
 * IBinaryMessageInfo for the body length and type. It then waits for the body, creates the
 * matching BinaryMessage class, deserialises it from the stream, tags it with the endpoint and
 * calls OnMessage. When a header cannot be decoded or its type is unknown, one byte is consumed,
 * so the next attempt starts one byte later. Dispose stops the thread and closes the stream.
 */
using System;
using System.Threading;
using Galvoza.Core.Logging;
using Galvoza.Core.DataConn;
using Galvoza.Core.Utilities;
using Galvoza.Core;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Messaging
{
    /// <summary>
    /// Class to watch TCP streams for magic headers (e.g. control protocols etc.) and translate into corresponding messages
    /// </summary>
    public class MessageFilter : IDisposable
    {
        private const int MSG_WAIT_TIMEOUT_MS = 5000;
        /// <summary>
        /// Header size given by the message info; every scan peeks exactly this many bytes.
        /// </summary>
        private readonly int m_nFilterHeaderLen;
        private PeekStream m_inputStream;
        private Thread m_filterThread;
        private IMessageHandler m_msgHandler;
        /// <summary>
        /// Serialises disposal between Dispose and the finalizer.
        /// </summary>
        private SafeLock m_lock = new SafeLock();
        /// <summary>
        /// Cleared by CleanUp to end the read loop.
        /// </summary>
        private bool m_fRunning;
        private bool m_fDisposed;
        private IBinaryMessageInfo m_msgInfo;
        private string m_strFilterName;
        private object m_objEndPoint;

        public MessageFilter(PeekStream inputStream, IMessageHandler msgHandler, IBinaryMessageInfo msgInfo, object objEndPoint)
        {
            m_inputStream = inputStream;
            m_msgHandler = msgHandler;
            m_msgInfo = msgInfo;
            m_strFilterName = msgInfo.GetMessagingModuleName();
            m_nFilterHeaderLen = msgInfo.GetDefaultHeaderSize();
            m_objEndPoint = objEndPoint;
            // The read thread starts here, so OnMessage may be called on that thread before the
            // constructor returns.
            m_filterThread = new Thread(new ThreadStart(FilterThread));
            m_filterThread.Name = m_strFilterName;
            m_fRunning = true;
            m_filterThread.Start();
        }

        private void CleanUp()
        {
            LOG.INFO_SDK("Message filter disposal (filter name: {0})", m_strFilterName);
            m_fRunning = false;
            // Aborts the read thread, which may be blocked in Peek, and then closes the stream;
            // m_inputStream is set to null even if closing throws.
            m_filterThread.Abort();
            m_filterThread = null;
            try
            {
                m_inputStream.Close();
            }
            finally
            {
                m_inputStream = null;
            }
        }
        private void FilterThread()
        {
            try
            {
                byte[] hdr = new byte[m_nFilterHeaderLen];
                while(m_fRunning)
                {
                    try
                    {
                        // Wait until the header is available on the stream
						m_inputStream.Peek(hdr, 0, m_nFilterHeaderLen);
						int nMsgLen = 0;
						object objMsgType = null;
			            // Interrogate the header to determine how long the body is
                        if(m_msgInfo.DecodeMessageHeader(hdr, out nMsgLen, out objMsgType))
                        {
                            // wait for the body to be available
                            m_inputStream.Peek(nMsgLen, MSG_WAIT_TIMEOUT_MS);
							// Maps the decoded type to a message class, which is then created
							// through its parameterless constructor.
							Type msgClass = BinaryMessage.GetMessageType(objMsgType);

                            if (msgClass != null)
                            {
                                // construct message and pass it off to the message handler
                                BinaryMessage msg = null;

                                msg = (BinaryMessage)Activator.CreateInstance(msgClass);
                                try
                                {
                                    // Deserialise consumes the message from the stream. Failures
                                    // are logged with the message type and rethrown to the loop's
                                    // handler, which logs them again and moves on to the next
                                    // header.
                                    msg.Deserialise(m_inputStream);
                                }
                                catch (Exception ex)
                                {
                                    LOG.ERROR_SDK("Message filter deserialise exception (filter name: {0}) (message type: {1}) (ex: {2})", m_strFilterName, msgClass, ex);
                                    throw ex;
                                }

                                msg.MessageEndPoint = m_objEndPoint;

                                // Called on the filter thread, once per message, in stream order.
                                m_msgHandler.OnMessage(msg);
                            }
							// we failed to decode - move the stream read pointer on 1 byte in an attempt to resync
							else
							{
								// Skipping one byte realigns the stream gradually: if a valid
								// header begins three bytes further on, three failed passes bring
								// the stream in line with it.
								m_inputStream.ReadByte();
							}
                        }
						else
						{
							m_inputStream.ReadByte();
						}
                    }
                    catch (ThreadAbortException)
                    {
                        // nothing- we're stopping
                        break;
                    }
                    catch (Exception ex)
                    {
                        // Any other error ends only the current pass; the loop keeps reading while
                        // m_fRunning is set.
                        LOG.ERROR_SDK("Failed to parse binary message (filter name: {0}) (ex: {1})", m_strFilterName, ex);
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                LOG.WARN("Exception caught in filter thread", ex);
            }
        }
        /// <summary>
        /// The finalizer only sets the disposed flag; it does not stop the thread or close the
        /// stream.
        /// </summary>
        ~MessageFilter()
        {
            InternalDispose(false);
        }
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            InternalDispose(true);
        }
        #region IDisposable implementation
        protected void InternalDispose(bool disposing)
        {
            using(m_lock.Enter())
            {
                if(!m_fDisposed)
                {
                    // Errors from CleanUp are swallowed, so the flag is still set and a second
                    // Dispose does nothing.
                    if(disposing)
                    {
                        try
                        {
                            CleanUp();
                        }
                        catch
                        {}
                    }
                    m_fDisposed = true;
                }
            }
        }
        #endregion
    }
}

/*
 * Base class for binary messages, written and read by PacketFormatter. A static registry maps a
 * key to a message type, and a type to its BinaryGraph. The key is the first MessageKey attribute
 * on the type, or the type itself. A type must go through RegisterMessage before GetMessageType
 * can find it or GetMessageGraph can return its graph.
 */
using System;
using System.IO;
using Galvoza.Core.Utilities;
using System.Collections;
using System.Net;

namespace Galvoza.Core.Messaging
{
    /// <summary>
    /// Supplies the registry key for a message type in place of the type itself.
    /// </summary>
    public class MessageKey : Attribute
    {
        private object m_key;

        public object Key
        {
            get
            {
                return m_key;
            }
        }

        public MessageKey(object key)
        {
            m_key = key;
        }
    }

    public abstract class BinaryMessage
    {
        [NonSerialized]
        private IPEndPoint m_dest;

        [NonSerialized]
        private object m_objEndPoint = null;

        [NonSerialized]
        private BinaryMessage m_msgRsp = null;

        public abstract int GetMessageID();

        #region Interface Implementation

        public IPEndPoint DestinationEndPoint
        {
            get
            {
                return m_dest;
            }
            set
            {
                m_dest = value;
            }
        }

        public object MessageEndPoint
        {
            get
            {
                return m_objEndPoint;
            }
            set
            {
                m_objEndPoint = value;
            }
        }

        public BinaryMessage MessageResponse
        {
            get
            {
                return m_msgRsp;
            }

            set
            {
                m_msgRsp = value;
            }
        }

        #endregion

        #region BinaryMessage Constructors

        public BinaryMessage()
        {
        }    
        #endregion

        #region BinaryMessage Members

        public virtual void CommitMessage()
        {
        }

        /// <summary>
        /// Formats this instance into a memory stream and returns the bytes.
        /// </summary>
        public byte[] Serialise()
        {
            MemoryStream strm = new MemoryStream();
            PacketFormatter dev = new PacketFormatter(strm);
            dev.Serialise(this);
            return strm.ToArray();
        }

        /// <summary>
        /// Fills this instance's fields from strm through PacketFormatter.
        /// </summary>
        public void Deserialise(Stream strm)
        {
            PacketFormatter dev = new PacketFormatter(strm);
            dev.Deserialise(this);
        }

        #endregion

        #region BinaryMessage Private statics

        /// <summary>
        /// Process-wide and shared by all message types. The synchronized wrappers serialise each
        /// single call.
        /// </summary>
        private static Hashtable sm_messGraphs = Hashtable.Synchronized(new Hashtable());
        private static Hashtable sm_messKeys = Hashtable.Synchronized(new Hashtable());

        #endregion

        #region BinaryMessage Public statics
 

        public static void RegisterMessage(Type type)
        {
            object key = null;
            // Attributes inherited from a base class are ignored, and only the first MessageKey
            // counts.
            object[] objs = type.GetCustomAttributes(typeof(MessageKey), false);
            MessageKey attr;
            if (objs.Length > 0)
            {
                attr = objs[0] as MessageKey;
                key = attr.Key;
            }
            else
            {
                key = type;
            }

            // Create the binary graph for creation and storing information
            // about a message.
            BinaryGraph graph = new BinaryGraph(type);
            // Register the messages
            if (!sm_messGraphs.ContainsKey(type))
            {
                sm_messGraphs.Add(type, graph);
            }

            // The first type registered under a key keeps it. A later type with the same key is
            // ignored without error.
            if (!sm_messKeys.ContainsKey(key))
            {
                sm_messKeys.Add(key, type);
            }
        }

        /// <summary>
        /// A null or unknown key logs an error and returns null, so callers must check the result.
        /// </summary>
        public static Type GetMessageType(object key)
        {
            if (key != null && sm_messKeys.ContainsKey(key))
                return (Type)sm_messKeys[key];

            Core.Logging.LOG.ERROR_SDK("Message Type has not been registered", new object[0]);

            return null;
        }

        /// <summary>
        /// Unlike GetMessageType, an unregistered type throws instead of returning null.
        /// </summary>
        public static BinaryGraph GetMessageGraph(Type key)
        {
            if (sm_messGraphs.ContainsKey(key))
                return (BinaryGraph)sm_messGraphs[key];

            throw new Exception("Message Type has not been registered");
        }
        #endregion
    }
}

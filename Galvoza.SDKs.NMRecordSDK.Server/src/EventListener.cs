/*
 * Exposes event subscription and connection control by forwarding every member to the EventManager
 * obtained when the object is built. Handlers added or removed through these events are registered
 * on that manager's events, so they stay attached to the manager rather than to this wrapper.
 */
using System;

using Galvoza.Shared.Events;
using Galvoza.Core.Data;
using Galvoza.Core.Events;

namespace Galvoza.SDKs.NMRecordSDK
{
    public sealed class EventListener
    {
        /// <summary>
        /// Set once in the constructor; every member uses it without a null check, so all behaviour
        /// depends on what GetInstance returns.
        /// </summary>
        private  EventManager m_eman;

        public event EventListenerDelegate GenericEvent
        {
            add{ m_eman.GenericEvent += value; }
            remove{ m_eman.GenericEvent -= value; }
        }

        public event EventListenerDelegate VideoLossEvent
        {
            add{ m_eman.VideoLossEvent += value; }
            remove{ m_eman.VideoLossEvent -= value; }
        }

        public event EventListenerDelegate VideoMotionEvent
        {
            add{ m_eman.VideoMotionEvent += value; }
            remove{ m_eman.VideoMotionEvent -= value; }
        }

        public event EventListenerDelegate AlarmEvent
        {
            add { m_eman.AlarmEvent += value; }
            remove { m_eman.AlarmEvent -= value; }
        }
        /// <summary>
        /// Internal, so code outside this assembly cannot create a listener directly.
        /// </summary>
        internal EventListener()
        {
            m_eman = EventManager.GetInstance();
        }

        public bool IsConnected
        {
            get{ return m_eman.IsConnected; }
        }

        /// <summary>
        /// Pass the returned result to EndConnect, which hands it back to the same manager to
        /// finish the connection.
        /// </summary>
        public System.IAsyncResult BeginConnect( string target, NamedValue[] options, 
            AsyncCallback callback, object asyncState )
        {
            return m_eman.BeginConnect( target, options, callback, asyncState );
        }
        
        public void Disconnect( string target )
        {
            m_eman.Disconnect( target );
        }
        
        public void Disconnect()
        {
            m_eman.Disconnect();
        }

        public void EndConnect( IAsyncResult result )
        {
            m_eman.EndConnect( result );
        }
        
        public bool IsConnecting
        {
            get{ return m_eman.IsConnecting; }
        }

        /// <summary>
        /// A call with only a target binds to the single-string overload below, not to this one
        /// with an empty array.
        /// </summary>
        public void Connect( string target, params NamedValue[] options )
        {
            m_eman.Connect( target, options );
        }

        public void Connect( string target )
        {
            m_eman.Connect( target );
        }

        public string[] Targets
        {
            get{ return m_eman.Targets; }
        }
    }
}

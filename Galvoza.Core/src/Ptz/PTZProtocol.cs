/*
 * Base for PTZ protocol drivers. At construction it binds each instance method tagged with
 * PtzControlAttribute on the concrete type to a delegate keyed by control name, so Control
 * dispatches by string lookup and throws NotSupportedException for unknown names. Outgoing bytes
 * go through the PtzSendData delegate set by the owner. Incoming bytes arrive at PtzDataReceived
 * and are passed to the subclass's OnDataReceived, and SyncRoot gives subclasses one lock per
 * instance.
 */
using System;
using System.Collections;
using System.Reflection;
using Galvoza.NetMedEx.Utility;
using Galvoza.Shared;

namespace Galvoza.Core.Ptz
{
    /// Summary description for PTZProtocol.
    abstract class PTZProtocol : IPTZControlSource
    {
        private PtzSendDataDelegate m_sendData;

        protected int m_address;
        protected string m_protocol;


        private SafeLock m_lock = new SafeLock();
        protected SafeLock SyncRoot
        {
            get { return m_lock; }
        }

        private Hashtable m_handlers = new Hashtable();

        protected PTZProtocol()
        {
            ScanForHandlers();
        }

        private void ScanForHandlers()
        {
            // DeclaredOnly limits the scan to methods declared on the most-derived type, so tagged
            // methods on an intermediate base class are not registered.
            BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

            foreach ( MethodInfo meth in GetType().GetMethods( flags ) )
            {
                object[] attrs = meth.GetCustomAttributes( typeof( PtzControlAttribute ), false );

                if ( attrs.Length == 0 )
                {
                    continue;
                }

                // Binds by method name to this instance. A tagged method whose signature does not
                // match ControlHandler makes CreateDelegate, and so the constructor, throw.
                ControlHandler del = Delegate.CreateDelegate( typeof( ControlHandler ), this, meth.Name ) as ControlHandler;

                foreach ( PtzControlAttribute attr in attrs )
                {
                    // One method may carry several attributes, and each name becomes its own key
                    // for the same delegate. Hashtable.Add throws on a duplicate name, so two
                    // methods claiming one control name stop construction.
                    m_handlers.Add( attr.ControlName, del );
                }
            }
        }

        public void PtzDataReceived( object sender, byte[] buffer )
        {
            OnDataReceived( sender, buffer );
        }

        protected abstract void OnDataReceived( object sender, byte[] buffer );

        public PtzSendDataDelegate PtzSendData
        {
            set
            {
                m_sendData = value;
            }
        }

        protected void SendData( byte[] buffer )
        {
            // With no delegate set, outgoing data is dropped without any error.
            if ( m_sendData != null )
            {
                m_sendData.Invoke( this, buffer );
            }
        }

        public virtual bool SetProtocol( string type )
        {
            m_protocol = type;
            return true;
        }

        public virtual bool SetAddress( int address )
        {
            m_address = address;
            return true;
        }

        public virtual bool SetSerialPort( int port )
        {
            // not supported by all types of protocols.
            return true;
        }

        public object Control( string control, object args )
        {
            ParamCheck.NotNullOrEmpty( control );

            // The Hashtable indexer returns null for a missing key, which leads to the
            // NotSupportedException below.
            ControlHandler handler = m_handlers[ control ] as ControlHandler;

            if ( handler == null )
            {
                throw new NotSupportedException( "Control '" + control + "' is not supported" );
            }

            return handler.Invoke( control, args );
        }

        public bool AreControlsSupported( params string[] controls )
        {
            if ( controls != null )
            {
                foreach ( string c in controls )
                {
                    // A null or empty array counts as supported, but any null entry fails the
                    // whole check.
                    if ( c == null ||
                        !m_handlers.Contains( c ) )
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public string[] ControlsSupported()
        {
            // Names come back in Hashtable order, not declaration order.
            string[] c = new string[ m_handlers.Keys.Count ];
            m_handlers.Keys.CopyTo( c, 0 );
            return c;
        }

        public abstract bool SetDirection( double pan, double tilt, double zoom );

        /// <summary>
        /// The signature every tagged handler must have for the scan to bind it.
        /// </summary>
        private delegate object ControlHandler( string control, object args );
    }
}

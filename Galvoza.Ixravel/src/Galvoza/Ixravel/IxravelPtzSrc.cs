/*
 * Exposes a PTZ device channel as a data media source whose only working control sends raw bytes
 * through its session. A Control call named ptzRawData hands a byte array to the session and
 * returns the session's result. Apart from the capability queries, ListControls, Running and
 * Control, the control interface members throw NotImplementedException. Disposal removes the
 * source from the session by its PTZ id, then from the source table it was created for, on a pool
 * thread.
 */
using System;
using System.Net.Sockets;
using System.Threading;


using Galvoza.Core.Utilities;
using Galvoza.Core.Media;



namespace Galvoza.Ixravel
{
    internal class IxravelPtzSrc : BaseMedSrc, IMediaSourceControl      
    {
        #region Member Declarations
        IxravelSession m_session;


        string m_ptzID;

        ISourceTable m_srcTable;
        
        #endregion

        public IxravelPtzSrc(string strSourceID, string ptzID, IxravelSession session, ISourceTable srcTable)
            : base(strSourceID, new MediaDescription(MediaMajorType.MMT_DATA, MediaMinorType.MMT_UNKNOWN, 
                MediaFamilyType.MFT_IXRAVEL, ProfileType.PFL_NONE))
        {
            // Both timeouts are set to -1, the same RxTimeout value that IxravelRecSrc uses.
            InitTimeout = -1;
            RxTimeout = -1;

            m_session = session;
            m_ptzID = ptzID;
            m_srcTable = srcTable;
            
            // The source acts as its own control interface, so Control calls made through the base
            // class reach the session below.
            SetControlInterface(this);
        }

        /// <summary>
        /// We only do PTZ, so notihing to see here folks
        /// </summary>
        /// <returns></returns>
        MedSrcCaps IMediaSourceControl.GetCapabilities()
        {
            return MedSrcCaps.CAN_USE_GENERIC_CONTROL;
        }

        bool IMediaSourceControl.IsCapable(MedSrcCaps cap)
        {
            // True when cap shares any bit with CAN_USE_GENERIC_CONTROL, so a combined flag that
            // includes it also returns true.
            return (((long)MedSrcCaps.CAN_USE_GENERIC_CONTROL & (long)cap) != 0) ?  true : false;
        }

        void IMediaSourceControl.Start()
        {
            throw new NotImplementedException();            
        }

        void IMediaSourceControl.Start(double speed)
        {
            throw new NotImplementedException();
        }

        void IMediaSourceControl.Stop()
        {
            throw new NotImplementedException();
        }

        bool IMediaSourceControl.Stopped
        {
            get { throw new NotImplementedException(); }
        }
        bool IMediaSourceControl.Running
        {
            get
            {
                // This is always running - no need to treat control as start/stop
                return true;
            }
        }

        TimeSpan IMediaSourceControl.TotalLength
        {
            get { throw new NotImplementedException(); }
        }

        TimeSpan IMediaSourceControl.AbsPosition
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        TimeSpan IMediaSourceControl.RelPosition
        {
            set { throw new NotImplementedException(); }
        }

        int IMediaSourceControl.IFrameOffset
        {
            set { throw new NotImplementedException(); }
        }

        bool IMediaSourceControl.Paused
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        double IMediaSourceControl.Speed
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        double IMediaSourceControl.MaxSpeed
        {
            get { throw new NotImplementedException(); }
        }

        double IMediaSourceControl.MinSpeed
        {
            get { throw new NotImplementedException(); }
        }

        void IMediaSourceControl.KeyFrame()
        {
            throw new NotImplementedException();
        }

        string[] IMediaSourceControl.ListParameters()
        {
            throw new NotImplementedException();
        }

        string[] IMediaSourceControl.ListControls()
        {
            // The only name that Control acts on.
            return new string[] { "ptzRawData" };            
        }

        object IMediaSourceControl.GetParameter(string name)
        {
            throw new NotImplementedException();
        }

        void IMediaSourceControl.SetParameter(string name, object value)
        {
            throw new NotImplementedException();
        }


        // Our driver is based on a device that uses protocol data over serial
        // So the Packets are sent as raw bytes
        object IMediaSourceControl.Control(string name, object value)
        {
            // Other names, or a missing session, return null. The value must be a byte array, and
            // the whole array is sent from offset zero.
            if (name == "ptzRawData" && m_session != null)
            {
                byte[] data = value as byte[];                
                return m_session.SendRawMessage(data, 0, data.Length);
            }
            return null;
        }

        protected override void Dispose(bool fDisposing)
        {
            lock (SyncRoot)
            {
                try
                {
                    // Runs once. The source is detached from the session and the table only when
                    // disposing explicitly, and base.Dispose always runs through the finally
                    // block.
                    if (!IsDisposed)
                    {
                        if (fDisposing)
                        {
                            m_session.RemoveSource(m_ptzID);                            
                            // Queued to a pool thread, so Dispose does not wait on the source
                            // table's removal while holding SyncRoot.
                            ThreadPool.QueueUserWorkItem(RemoveAccessLayerSrc, this);
                        }
                    }
                }
                finally { base.Dispose(fDisposing); }
            }
        }      

        private void RemoveAccessLayerSrc(object objState)
        {
            // Removes by SourceName through ISourceTable. In IxravelAccess that name is mapped
            // with GetLocalName first.
            m_srcTable.RemoveSource(SourceName);
        }                          
    }
}

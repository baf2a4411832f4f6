/*
 * Lets PTZ control data reach a device in the transport's message format, through a
 * session-registered data source that is its own control interface. The only working generic
 * control, "ptzRawData", hands a byte array to the session's SendRawMessage and returns whether it
 * was sent. Capabilities report generic control only, Running is always true and ListControls
 * names that one control; every other control member throws NotSupportedException. Dispose
 * unregisters the source from the session under its PTZ ID and queues its removal from the source
 * table on the thread pool.
 */
using System;
using System.Threading;
using Galvoza.Core.Media;
using Galvoza.Core.Messaging;
using Galvoza.Core.Utilities;

namespace Galvoza.Rensavan
{
	/// <summary>
	/// Source class used for streaming PTZ control messages to Rensavan systems, used for resync reference type control messages.
	/// Although technically a control source, the Rensavan display requests these via the transport and as such need to be encoded in the transport format rather than sent
	/// as a "raw" PTZ message.
	/// </summary>
	internal class RensavanPtzSrc : BaseMedSrc, IMediaSourceControl
	{
		protected RensavanSession m_session;
		protected string m_ptzID;
		protected ISourceTable m_srcTable;

        public RensavanPtzSrc(string strSourceID, string ptzID, RensavanSession session, ISourceTable srcTable) : 
			base(strSourceID, new MediaDescription(MediaMajorType.MMT_DATA, MediaMinorType.MMT_UNKNOWN, MediaFamilyType.MFT_RENSAVAN_RECORD))
		{
            InitTimeout = Timeout.Infinite;
            RxTimeout = Timeout.Infinite;
			m_session = session;
			m_ptzID = ptzID;
			m_srcTable = srcTable;
            // Registers this object as the control interface, so Control calls made on the source
            // arrive at the explicit IMediaSourceControl members below.
            SetControlInterface(this);
		}
        MedSrcCaps IMediaSourceControl.GetCapabilities()
        {
            return MedSrcCaps.CAN_USE_GENERIC_CONTROL;
        }
        bool IMediaSourceControl.IsCapable(MedSrcCaps cap)
        {
            // True when the requested flags overlap CAN_USE_GENERIC_CONTROL, the only capability
            // this source reports.
            return (((long)MedSrcCaps.CAN_USE_GENERIC_CONTROL & (long)cap) != 0);
        }
        void IMediaSourceControl.Start()
        {
            throw new NotSupportedException();
        }
        void IMediaSourceControl.Start(double speed)
        {
            throw new NotSupportedException();
        }
        void IMediaSourceControl.Stop()
        {
            throw new NotSupportedException();
        }

        bool IMediaSourceControl.Stopped
        {
            get {throw new NotSupportedException();
            }
        }
        bool IMediaSourceControl.Running
        {
            // Reported as always running, because the source has no start or stop state of its
            // own.
            get { return true; }
        }

        TimeSpan IMediaSourceControl.TotalLength
        {
            get {throw new NotSupportedException();
            }
        }

        TimeSpan IMediaSourceControl.AbsPosition
        {
            get {throw new NotSupportedException();
            }
            set {throw new NotSupportedException();
            }
        }

        TimeSpan IMediaSourceControl.RelPosition
        {
            set {throw new NotSupportedException();
            }
        }

        int IMediaSourceControl.IFrameOffset
        {
            set {throw new NotSupportedException();
            }
        }

        bool IMediaSourceControl.Paused
        {
            get {throw new NotSupportedException();
            }
            set {throw new NotSupportedException();
            }
        }

        double IMediaSourceControl.Speed
        {
            get {throw new NotSupportedException();
            }
            set {throw new NotSupportedException();
            }
        }

        double IMediaSourceControl.MaxSpeed
        {
            get {throw new NotSupportedException();
            }
        }

        double IMediaSourceControl.MinSpeed
        {
            get {throw new NotSupportedException();
            }
        }

        void IMediaSourceControl.KeyFrame()
        {
            throw new NotSupportedException();
        }

        string[] IMediaSourceControl.ListParameters()
        {
            throw new NotSupportedException();
        }

        string[] IMediaSourceControl.ListControls()
        {
            // The one control name that Control acts on.
            string[] controls = new string[1];
            controls[0] = "ptzRawData";
            return controls;
        }

        object IMediaSourceControl.GetParameter(string name)
        {
            throw new NotSupportedException();
        }

        void IMediaSourceControl.SetParameter(string name, object value)
        {
            throw new NotSupportedException();
        }

        object IMediaSourceControl.Control(string name, object value)
        {
            bool bSent = false;
            // Any other name, or a null session, returns false without sending anything.
            if (name == "ptzRawData")
            {
                if (m_session != null)
                {
                    // The value must be a byte array; the whole array is sent, starting at offset
                    // zero.
                    byte[] data = value as byte[];
                    bSent = m_session.SendRawMessage(data, 0, data.Length);
                }
            }
            return bSent;
        }
		protected override void Dispose(bool disposing)
		{
			lock (SyncRoot)
			{
				try
				{
					if (!IsDisposed)
					{
						if (disposing)
						{
							//unload from session
                            m_session.RemoveSource(m_ptzID);
                            /* remove source from access layer */
                            ThreadPool.QueueUserWorkItem(new WaitCallback(RemoveAccessLayerSrc), this);
						}
					}
				}
				catch (Exception)
				{
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}

		/// <summary>
		/// Removes the source from the access layer after its entire content has been played
		/// </summary>
		/// <param name="objState"></param>
		private void RemoveAccessLayerSrc(object objState)
		{
			m_srcTable.RemoveSource(base.SourceName);
		}
	}
}

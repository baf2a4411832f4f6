/*
 * Implements IMediaSourceControl for a live stream that can be paused, resumed and asked for a key
 * frame, but not started, stopped, repositioned or sped up. Capability flags in m_caps record
 * which operations work. The constructor sets the pause flags, and SetKeyFrameRequestHandler adds
 * CAN_REQUEST_KEYFRAME when given a handler. Unpausing and KeyFrame both call that handler.
 * Subclasses can list control names in m_controls and answer Control calls by overriding
 * InternalControl.
 */
using System;

namespace Galvoza.Core.Media
{
    public class BaseLiveSrcCtrl : IMediaSourceControl
    {
        KeyframeRequestHandler m_handler;
        bool m_fPaused;
        /// <summary>
        /// Starts at zero. This class only ever adds bits and never clears them.
        /// </summary>
        protected MedSrcCaps m_caps;
        protected string[] m_controls;


        public BaseLiveSrcCtrl(KeyframeRequestHandler handler)
        {
            SetKeyFrameRequestHandler(handler);
            // The key-frame flag may already have been set by the call above, and |= keeps it.
            m_caps |= MedSrcCaps.CAN_PAUSE | MedSrcCaps.CAN_UNPAUSE | MedSrcCaps.CAN_GET_CURRENT_STATE;
            m_controls = new string[0];
        }

        /// <summary>
        /// Backs IMediaSourceControl.Control. Without an override, every control name throws
        /// NotSupportedException.
        /// </summary>
        protected virtual object InternalControl(string name, object args)
        {
            throw new NotSupportedException();
        }

        protected void SetKeyFrameRequestHandler(KeyframeRequestHandler handler)
        {
            m_handler = handler;
            // A later call with null leaves the flag set, so Paused and KeyFrame test m_handler
            // themselves before calling it.
            if ( m_handler != null ) m_caps |= MedSrcCaps.CAN_REQUEST_KEYFRAME;
        }

        MedSrcCaps IMediaSourceControl.GetCapabilities()
        {
            return m_caps;
        }

        bool IMediaSourceControl.IsCapable(MedSrcCaps cap)
        {
            // Every requested bit must be present. With no handler, IsCapable(CAN_PAUSE |
            // CAN_REQUEST_KEYFRAME) is false, though CAN_PAUSE alone is true.
            return (m_caps & cap) == cap;
        }

        void IMediaSourceControl.Start()
        {
            throw new NotSupportedException("Cannot start or stop live stream");
        }

        void IMediaSourceControl.Start(double speed)
        {
            throw new NotSupportedException("Cannot start or stop live stream");
        }

        void IMediaSourceControl.Stop()
        {
            throw new NotSupportedException("Cannot start or stop live stream");
        }

        /// <summary>
        /// Fixed value: the source reports itself never stopped and always running, whatever Paused
        /// holds.
        /// </summary>
        bool IMediaSourceControl.Stopped
        {
            get { return false; }
        }

        bool IMediaSourceControl.Running
        {
            get { return true; }
        }

        TimeSpan IMediaSourceControl.TotalLength
        {
            get { throw new NotSupportedException("Cannot get length of live stream"); }
        }

        TimeSpan IMediaSourceControl.AbsPosition
        {
            get { throw new NotSupportedException("Cannot get position of live stream"); }
            set { throw new NotSupportedException("Cannot set position of live stream"); }
        }

        TimeSpan IMediaSourceControl.RelPosition
        {
            set { throw new NotSupportedException("Cannot set position of live stream"); }
        }

        int IMediaSourceControl.IFrameOffset
        {
            set { throw new NotSupportedException("Cannot set position of live stream"); }
        }

        bool IMediaSourceControl.Paused
        {
            get { 
                return m_fPaused;
            }

            set
            {
                // Setting false calls the handler every time, even if the source was not paused.
                // Setting true only stores the flag.
                m_fPaused = value;

                // Request a key frame
                if ( !m_fPaused && ((IMediaSourceControl)this).IsCapable(MedSrcCaps.CAN_REQUEST_KEYFRAME) && m_handler != null)
                    m_handler();
            }
        }

        /// <summary>
        /// Speed, MinSpeed and MaxSpeed are all fixed at 1.0, and only this setter throws.
        /// </summary>
        double IMediaSourceControl.Speed
        {
            get { return 1.0; }
            set { throw new NotSupportedException("Cannot set speed of live stream"); }
        }

        double IMediaSourceControl.MaxSpeed
        {
            get { return 1.0; }
        }

        double IMediaSourceControl.MinSpeed
        {
            get { return 1.0; }
        }

        void IMediaSourceControl.KeyFrame()
        {
            // Unlike the Paused setter, this throws when there is no handler instead of doing
            // nothing.
            if ( m_handler != null )
                m_handler();
            else
                throw new NotSupportedException("Key frame request not supported on this stream");
        }

        string[] IMediaSourceControl.ListParameters()
        {
            throw new NotSupportedException();
        }

        string[] IMediaSourceControl.ListControls()
        {
            return m_controls;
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
            return InternalControl(name, value);
        }
    }
}

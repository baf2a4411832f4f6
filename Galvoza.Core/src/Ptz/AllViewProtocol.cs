/*
 * Translates generic PTZ control names and direction calls into AllView packets addressed to a
 * virtual PTZ node, and sends them through the base class's send delegate. The base constructor
 * finds the attribute-tagged private methods, and Control reaches them by name. Each handler
 * builds a packet and calls SendPacket, except position reads, which go through RequestPacket.
 * RequestPacket and OnDataReceived share m_messQueue: every incoming buffer is deserialised (or
 * replaced by an AllViewError when that fails) and queued. A request then empties the queue,
 * sends, and waits for one queued packet, all while holding SyncRoot.
 */
using System;
using System.Collections;
using Galvoza.NetMedEx.Utility;
using Galvoza.Core.Utilities;

using Galvoza.Shared;

namespace Galvoza.Core.Ptz
{
    /// Summary description for AllViewProtocol.
    class AllViewProtocol : PTZProtocol
    {
        //The following are minimum offsets and are conservative. It could actually be higher for a
        //wider field of view (or in a virtual PTZ view).
        private const double MenuDirectionOffset = 5.0;

        #region 'Constants'
        /// <summary>
        /// DataMinus is DataPlus with the high bit set; unchecked is required because 0xC0 lies
        /// outside sbyte's range. SetDirection uses the same 0x40 and 0xC0 byte values for zoom.
        /// </summary>
        private const sbyte DataZero   = 0x00;
        private const sbyte DataPlus   = 0x40;
        private const sbyte DataMinus  = (unchecked((sbyte)(0x40 | 0x80)));
        #endregion

        private ushort m_destAddr = 1;
        /// <summary>
        /// Source node address put on position requests; PrivGetPosition accepts a reply only if
        /// the reply's destination address equals this value.
        /// </summary>
        private ushort m_srcAddr = 0x555;

        private Hashtable m_messTypes = new Hashtable();
        /// <summary>
        /// Filled by OnDataReceived on the transport's thread and drained by RequestPacket.
        /// </summary>
        private BlockingQueue m_messQueue = new BlockingQueue();

        internal AllViewProtocol()
        {
        }

        public override bool SetAddress( int address )
        {
            // Only m_destAddr is set here, not the base class m_address. The cast keeps the low 16
            // bits, so 65537 becomes 1.
            m_destAddr = (ushort)address;
            return true;
        }

        public override bool SetDirection( double pan, double tilt, double zoom )
        {
            // Pan and tilt become speed bytes through DegreesToAllView, for example 5 degrees
            // gives 30. Zoom carries only a direction: any negative value gives 0xC0, any positive
            // value 0x40, and zero stops.
            byte panValue = DegreesToAllView( pan );
            byte tiltValue = DegreesToAllView( tilt );
            byte zoomValue = 0x00;
            if (zoom < 0)
                zoomValue = 0xC0;
            else if (zoom > 0)
                zoomValue = 0x40;

            AllViewMotionControl panTilt = new AllViewMotionControl();
            panTilt.AddressMode16Bit = true;
            panTilt.DestNodeType = AllViewNodeType.VIRTUAL_PTZ;
            panTilt.DestNodeAddress = m_destAddr;
            panTilt.ContentType = false;
            panTilt.PanValue = panValue;
            panTilt.TiltValue = tiltValue;
            panTilt.ZoomValue = zoomValue;

            // Returns true even when no send delegate is set and the packet is dropped.
            SendPacket( panTilt );

            return true;
        }



        [PtzControl("PTZ_AbsoluteGetPosition")]
        private object GetPosition( string control, object args )
        {
            double x, y, z;
            // Yields { 0, 0, 0 } when no matching reply arrives, so a zero position cannot be told
            // apart from a failed read.
            PrivGetPosition( out x, out y, out z );
            return new double[] { x, y, z };
        }

        [PtzControl("PTZ_AbsoluteSeekPosition")]
        private object SeekPosition( string control, object args )
        {
            double[] vals = args as double[];
            // Needs a double[] of at least three values (pan, tilt, zoom); extra elements are
            // ignored, and anything else returns a boxed false.
            if ( vals == null || vals.Length < 3 )
            {
                return false;
            }

            double x = vals[0];
            double y = vals[1];
            double z = vals[2];

            return PrivSeekPosition( x, y, z );
        }

        [PtzControl("PTZ_PresetGetCount")]
        private object GetPresetCount( string control, object args )
        {
            // A fixed count that matches the 1 to 360 range SeekPreset accepts.
            return 360;
        }

        [PtzControl("PTZ_PresetSeekPreset")]
        private object SeekPreset( string control, object args )
        {
            // Callers number presets from 0, and the increment makes them 1-based. Accepted args
            // are 0 to 359, so 359 goes out as preset 360 and 360 is rejected. A null args
            // converts to 0, which selects preset 1.
            int preset = Convert.ToInt32(args);

            preset++;

            if ( preset < 1 || preset > 360 )
            {
                return false;
            }

            PrivSeekPreset( preset );

            return true;
        }

        [PtzControl("PTZ_MenuSelectItem")]
        private object MenuSelectItem( string command, object args )
        {
            // Menu commands reuse GOTO_PRESET with fixed preset numbers and skip SeekPreset's
            // increment, so 1 here is sent as 1 and 95 as 95.
            PrivSeekPreset(1);
            return null;
        }

        [PtzControl("PTZ_MenuDisplayMenu")]
        private object MenuDisplayMenu( string command, object args )
        {
            PrivSeekPreset(95);
            return null;
        }

        [PtzControl("PTZ_MenuMoveDown")]
        [PtzControl( "PTZ_MenuMoveLeft" )]
        [PtzControl("PTZ_MenuMoveRight")]
        [PtzControl( "PTZ_MenuMoveUp" )]
        private object MenuMoveDirection( string command, object args )
        {
            // Moves one axis by MenuDirectionOffset, which DegreesToAllView turns into 30, and
            // then sends a stop straight away. The step lasts only as long as the gap between the
            // two packets.
            double pan = 0;
            double tilt = 0;
            double zoom  = 0;

            // get pan / tilt
            switch ( command )
            {
                case "PTZ_MenuMoveUp":
                    {
                        tilt += MenuDirectionOffset;
                        break;
                    }
                case "PTZ_MenuMoveDown":
                    {
                        tilt -= MenuDirectionOffset;
                        break;
                    }
                case "PTZ_MenuMoveLeft":
                    {
                        pan -= MenuDirectionOffset;
                        break;
                    }
                case "PTZ_MenuMoveRight":
                    {
                        pan += MenuDirectionOffset;
                        break;
                    }
                default:
                    {
                        // Reached only if a name outside the four attributes is passed in; it
                        // returns without sending anything.
                        return null;
                    }
            }

            SetDirection( pan, tilt, zoom );
            SetDirection( 0, 0, 0 );

            return null;
        }

        [PtzControl("PTZ_FocusFar")]
        private object FocusFar( string command, object args )
        {
            // Far sends DataMinus, Near sends DataPlus, and Stop sends DataZero; the iris handlers
            // below map Close, Open and Stop the same way.
            SetFocus(DataMinus);
            return null;
        }

        [PtzControl("PTZ_FocusNear")]
        private object FocusNear( string command, object args )
        {
            SetFocus(DataPlus);
            return null;
        }

        [PtzControl("PTZ_FocusStop")]
        private object FocusStop( string command, object args )
        {
            SetFocus(DataZero);
            return null;
        }

        [PtzControl( "PTZ_IrisClose" )]
        private object IrisClose( string command, object args )
        {
            SetIris(DataMinus);
            return null;
        }

        [PtzControl("PTZ_IrisOpen")]
        private object IrisOpen( string command, object args )
        {
            SetIris(DataPlus);
            return null;
        }

        [PtzControl( "PTZ_IrisStop" )]
        private object IrisStop( string command, object args )
        {
            SetIris( DataZero );
            return null;
        }


        private void PrivSeekPreset( int preset )
        {
            AllViewPresetControl gotoPreset = new AllViewPresetControl();
            gotoPreset.AddressMode16Bit = true;
            gotoPreset.DestNodeType = AllViewNodeType.VIRTUAL_PTZ;
            gotoPreset.DestNodeAddress = m_destAddr;
            gotoPreset.ContentType = false;
            gotoPreset.PresetCommand = AllViewPresetOperation.GOTO_PRESET;
            // The preset number is not checked here. Callers keep it within 1 to 360 before the
            // ushort cast.
            gotoPreset.PresetData = (ushort)preset;

            SendPacket( gotoPreset );

        }

        private void PrivGetPosition( out double pan, out double tilt, out double zoom )
        {
            pan = 0;
            tilt = 0;
            zoom = 0;

            AllViewPositionRequest posReq = new AllViewPositionRequest();
            // Unlike every other packet built here, this request uses 8-bit addressing and names a
            // source node, which the reply is matched against.
            posReq.AddressMode16Bit = false;
            posReq.DestNodeType = AllViewNodeType.VIRTUAL_PTZ;
            posReq.DestNodeAddress = m_destAddr;

            posReq.SourceNodeType = AllViewNodeType.SOFTWARE_DEVICE;
            posReq.SourceNodeAddress = m_srcAddr;

            posReq.ContentType = false;

            // The as-cast gives null for a timeout, an AllViewError, or any other packet type, and
            // the zero outputs are kept in each of those cases.
            AllViewPositionRequest posChange = RequestPacket( posReq ) as AllViewPositionRequest;

            if ( posChange != null &&
                posChange.DestNodeAddress == posReq.SourceNodeAddress )
            {
                // Device units are hundredths of a degree for pan and tilt, and zoom is stored as
                // 1000 plus 240 per unit. For example, pan 4500 gives 45.0 and zoom 1240 gives
                // 1.0. PrivSeekPosition applies the inverse.
                pan = posChange.PanPosition/100.0;
                tilt = posChange.TiltPostion/100.0;
                zoom = (posChange.ZoomPosition-1000)/240.0;
            }
        }

        private bool PrivSeekPosition( double pan, double tilt, double zoom )
        {
            AllViewPositionSeek posSeek = new AllViewPositionSeek();
            posSeek.AddressMode16Bit = true;
            posSeek.DestNodeType = AllViewNodeType.VIRTUAL_PTZ;
            posSeek.DestNodeAddress =m_destAddr;
            posSeek.ContentType = false;

            // Scales before rounding, so pan 45.5 gives 4550 and zoom 0.5 gives 1000 + 120 = 1120.
            posSeek.PanPosition = (ushort)Math.Round( pan * 100, 0 );
            posSeek.TiltPostion = (ushort)Math.Round( tilt * 100, 0 );
            posSeek.ZoomPosition = (ushort)Math.Round( 1000 + zoom * 240, 0 );

            SendPacket( posSeek );

            return true;
        }

        private void SetFocus(sbyte focus)
        {
            // Each lens packet carries both a focus and an iris field, and the field not being
            // changed is sent with data 0.
            AllViewLensControl lensControl = new AllViewLensControl();
            lensControl.AddressMode16Bit = true;
            lensControl.DestNodeType = AllViewNodeType.VIRTUAL_PTZ;
            lensControl.DestNodeAddress = m_destAddr;
            lensControl.ContentType = false;
            lensControl.FocusCommand = AllViewLensFocusIris.FOCUS_CONTROL;
            lensControl.FocusData = (byte)focus;
            lensControl.IrisCommand = AllViewLensFocusIris.FOCUS_CONTROL;
            lensControl.IrisData = 0;
            SendPacket( lensControl );
        }

        private void SetFocus(bool auto)
        {
            AllViewLensControl lensControl = new AllViewLensControl();
            lensControl.AddressMode16Bit = true;
            lensControl.DestNodeType = AllViewNodeType.VIRTUAL_PTZ;
            lensControl.DestNodeAddress = m_destAddr;
            lensControl.ContentType = false;
            // Switches focus between auto and manual mode, sending zero data in both fields.
            lensControl.FocusCommand = (auto ? AllViewLensFocusIris.FOCUS_AUTO : AllViewLensFocusIris.FOCUS_MANUAL);
            lensControl.FocusData = 0;
            lensControl.IrisCommand = AllViewLensFocusIris.FOCUS_CONTROL;
            lensControl.IrisData = 0;
            SendPacket( lensControl );
        }

        private void SetIris(sbyte iris)
        {
            AllViewLensControl lensControl = new AllViewLensControl();
            lensControl.AddressMode16Bit = true;
            lensControl.DestNodeType = AllViewNodeType.VIRTUAL_PTZ;
            lensControl.DestNodeAddress = m_destAddr;
            lensControl.ContentType = false;
            lensControl.FocusCommand = AllViewLensFocusIris.FOCUS_CONTROL;
            lensControl.FocusData = 0;
            lensControl.IrisCommand = AllViewLensFocusIris.FOCUS_CONTROL;
            lensControl.IrisData = (byte)iris;
            SendPacket( lensControl );
        }

        private void SetIris(bool auto)
        {
            AllViewLensControl lensControl = new AllViewLensControl();
            lensControl.AddressMode16Bit = true;
            lensControl.DestNodeType = AllViewNodeType.VIRTUAL_PTZ;
            lensControl.DestNodeAddress = m_destAddr;
            lensControl.ContentType = false;
            lensControl.FocusCommand = AllViewLensFocusIris.FOCUS_CONTROL;
            lensControl.FocusData = 0;
            // Switches iris between auto and manual mode, leaving focus data at zero.
            lensControl.IrisCommand = (auto ? AllViewLensFocusIris.IRIS_AUTO : AllViewLensFocusIris.IRIS_MANUAL);
            lensControl.IrisData = 0;
            SendPacket( lensControl );
        }

        private void SendPacket( AllViewPacket pkt )
        {
            byte[] stream;
            // Holding SyncRoot keeps a plain send from going out between a RequestPacket's send
            // and its wait for the reply.
            using ( SyncRoot.Enter() )
            {
                stream = pkt.Serialise();

                SendData( stream );
            }
        }

        private AllViewPacket RequestPacket( AllViewPacket pkt )
        {
            byte[] stream;
            AllViewPacket response;

            using ( SyncRoot.Enter() )
            {
                // Drop late replies and unsolicited packets left over from earlier traffic.
                while ( m_messQueue.Dequeue( 0 ) != null )
                {
                }

                stream = pkt.Serialise();

                SendData( stream );

                // The first packet queued after the send is taken as the reply, whatever its type;
                // PrivGetPosition checks the type and address afterwards. The drain loop above
                // relies on Dequeue returning null when nothing arrives in time, so response is
                // null on timeout.
                object queueObj = m_messQueue.Dequeue( 1000 );
                response = (AllViewPacket)queueObj;
            }

            return response;
        }

        protected override void OnDataReceived( object sender, byte[] buffer )
        {
            // Every buffer is queued, including unsolicited ones. An unparseable buffer becomes an
            // AllViewError, so a waiting request wakes early instead of running to its timeout.
            AllViewPacket pkg = AllViewPacket.Deserialise( buffer );

            if ( pkg == null )
            {
                pkg = new AllViewError();
            }

            m_messQueue.Enqueue( pkg );
        }

        private byte DegreesToAllView( double deg )
        {
            // Piecewise linear mapping applied to the magnitude, with the sign put back before the
            // byte cast, and fractions truncated by the cast. Examples: 0.5 gives 5, 5 gives 30,
            // 10 gives 55, 50 gives 85.8 and then 85, and 100 gives 124.149 and then 124. A
            // magnitude of 104 or more matches no branch and gives 0, meaning no movement.
            int sign = Math.Sign(deg);
            double allView = 0;
            deg = Math.Abs( deg );

            if ( deg < 1 )
            {
                allView = deg * 10;
            }
            else if ( deg < 10 )
            {
                allView = ( ( deg - 1 ) * 5 ) + 10;
            }
            else if ( deg < 79 )
            {
                allView = ( ( deg - 10 ) * 0.77 ) + 55;
            }
            else if ( deg < 104 )
            {
                allView = ( ( deg - 79 ) * 0.769 ) + 108;
            }

            allView = allView * sign;

            return (byte)allView;
        }

    }
}

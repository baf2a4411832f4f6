/*
 * Turns generic PTZ requests into LGR command packets for one camera channel. The constructor
 * reads that channel from the sink path, and every command then goes through SendPacket, which
 * serialises an LGRPTZMessage and writes it to the data provider while holding SyncRoot.
 * SetDirection reduces continuous pan, tilt and zoom values to one discrete move, sending a speed
 * packet before pan and tilt moves. The PtzControl-tagged methods cover iris, focus, presets,
 * patterns, menu navigation and auto modes. Preset and pattern indices arrive zero-based and go
 * out one-based.
 */
using System;

using Galvoza.Core.Data;
using Galvoza.Core.Utilities;
using Galvoza.NetMedEx.Utility ;
using Galvoza.Shared;

namespace Galvoza.SDKs.NMClientSDK
{
	class LGRPTZProtocol : PTZProtocol
	{
		/// <summary>
		/// Valid preset indices are 0 to 31 and are sent as 1 to 32.
		/// </summary>
		const int PresetCount = 32;
		const int MimicCount = 4;
		const int FOCUS_TIME = 250;
		/// <summary>
		/// This channel is stamped on every outgoing packet.
		/// </summary>
		int m_nCameraNumber;

		internal LGRPTZProtocol( IDataProvider dataout, string strSinkTarget, NamedValue[] options )
			: base( dataout, null, options )
		{
			if ( strSinkTarget == null )
				throw new ArgumentException( "No sink target provided" );

			ResPath pathSink = new ResPath(strSinkTarget);
			// The last hop of the sink path is converted to an integer and used as the channel
			// number.
			m_nCameraNumber = Convert.ToInt32( pathSink[pathSink.HopCount-1] );
		}

		public override bool SetDirection( double pan, double tilt, double zoom )
		{
			// Each call sends at most one movement. Zoom outranks pan and tilt, so zoom=1 with
			// pan=10 sends only ZOOM_IN.
			if ( pan == 0 && tilt == 0 && zoom == 0 )
				SendPacket( LGRPTZCommand.PTZ_STOP, 0 );
			else if ( zoom > 0 )
				SendPacket( LGRPTZCommand.PTZ_ZOOM_IN, 0 );
			else if ( zoom < 0 )
				SendPacket( LGRPTZCommand.PTZ_ZOOM_OUT, 0 );
			else if ( Math.Abs(pan) >= Math.Abs(tilt) )
			{
				if ( pan != 0 )
				{
					int nSpeed = DegreesToSpeed( pan );
					if ( nSpeed > 0 )
					{
						// The speed packet must go before the direction packet so that the move
						// runs at that speed.
						SendPacket( LGRPTZCommand.PTZ_STATUS_SPEED, (uint) nSpeed );
						SendPacket( LGRPTZCommand.PTZ_RIGHT, 0 );
					}
					else
					{
						// A negative speed picks the left direction, and its magnitude is sent as
						// the speed.
						SendPacket( LGRPTZCommand.PTZ_STATUS_SPEED, (uint) (Math.Abs(nSpeed)) );
						SendPacket( LGRPTZCommand.PTZ_LEFT, 0 );
					}
				}
			}
			else
			{
				if( tilt != 0 )
				{
					int nSpeed = DegreesToSpeed( tilt );
					if ( nSpeed > 0 )
					{
						SendPacket( LGRPTZCommand.PTZ_STATUS_SPEED, (uint) nSpeed );
						SendPacket( LGRPTZCommand.PTZ_UP, 0 );
					}
					else
					{
						SendPacket( LGRPTZCommand.PTZ_STATUS_SPEED, (uint) (Math.Abs(nSpeed)) );
						SendPacket( LGRPTZCommand.PTZ_DOWN, 0 );
					}					
				}
			}

			return true;
		}


		[PtzControl("PTZ_IrisOpen")]
		object IrisOpen( string control, object args )
		{
			// The iris is switched to manual before the open command is sent.
			SendPacket( LGRPTZCommand.PTZ_IRIS_MANUAL, 0 );
			SendPacket( LGRPTZCommand.PTZ_IRIS_OPEN, 0 );
			return null;
		}

		[PtzControl("PTZ_IrisClose")]
		object IrisClose( string control, object args )
		{
			SendPacket( LGRPTZCommand.PTZ_IRIS_MANUAL, 0 );
			SendPacket( LGRPTZCommand.PTZ_IRIS_CLOSE, 0 );
			return null;
		}

		[PtzControl("PTZ_IrisStop")]
		object IrisStop( string control, object args )
		{
			// There is no iris-specific stop, so the general stop command ends any movement.
			SendPacket( LGRPTZCommand.PTZ_STOP, 0 );
			return null;
		}

		[PtzControl("PTZ_FocusNear")]
		object FocusNear( string control, object args )
		{
			SendPacket( LGRPTZCommand.PTZ_FOCUS_MANUAL, 0 );
			SendPacket( LGRPTZCommand.PTZ_FOCUS_IN, 0 );			
			return null;
		}

		[PtzControl("PTZ_FocusFar")]
		object FocusFar( string control, object args )
		{
			SendPacket( LGRPTZCommand.PTZ_FOCUS_MANUAL, 0 );
			SendPacket( LGRPTZCommand.PTZ_FOCUS_OUT, 0 );			
			return null;
		}

		[PtzControl("PTZ_FocusStop")]
		object FocusStop( string control, object args )
		{
			SendPacket( LGRPTZCommand.PTZ_STOP, 0 );
			return null;
		}

		[PtzControl( "PTZ_PresetGetCount" )]
		object GetPresetCount( string control, object args )
		{
			return LGRPTZProtocol.PresetCount;
		}

		[PtzControl( "PTZ_PresetDefinePreset" )]
		object DefinePreset( string control, object args )
		{
			int nPreset = Convert.ToInt32( args );
			// An index out of range returns false and sends nothing.
			if ( nPreset < 0 || nPreset >= LGRPTZProtocol.PresetCount )
				return false ;

			// Zero-based index 0 is sent as preset 1.
			SendPacket( LGRPTZCommand.PTZ_SET, (uint) (nPreset+1) );
			return true ;
		}
		
		[PtzControl( "PTZ_PresetSeekPreset" )]
		object SeekPreset( string control, object args )
		{
			int nPreset = Convert.ToInt32( args );
			if ( nPreset < 0 || nPreset >= LGRPTZProtocol.PresetCount )
				return false ;

			SendPacket( LGRPTZCommand.PTZ_PRESET, (uint) (nPreset+1) );
			return true ;
		}
		
		[PtzControl( "PTZ_MimicGetCount" )]
		object MimicGetCount( string control, object args )
		{
			return LGRPTZProtocol.MimicCount;
		}

		[PtzControl( "PTZ_MimicStartRecording" )]
		object MimicDefineStart( string control, object args )
		{
			int nPattern = Convert.ToInt32( args );
			ParamCheck.WithinRange( 0, nPattern, LGRPTZProtocol.MimicCount );

			// Pattern 3 is sent as argument 4.
			SendPacket( LGRPTZCommand.PTZ_PATTERN_START, (uint) (nPattern+1) );
			return null;
		}

		[PtzControl( "PTZ_MimicStopRecording" )]
		object MimicDefineStop( string control, object args )
		{
			int nPattern = Convert.ToInt32( args );
			ParamCheck.WithinRange( 0, nPattern, LGRPTZProtocol.MimicCount );

			SendPacket( LGRPTZCommand.PTZ_PATTERN_STOP, (uint) (nPattern+1) );
			return null;
		}

		[PtzControl( "PTZ_MimicStartPlayback" )]
		object MimicPlaybackStart( string control, object args )
		{
			int nPattern = Convert.ToInt32( args );
			ParamCheck.WithinRange( 0, nPattern, LGRPTZProtocol.MimicCount );

			SendPacket( LGRPTZCommand.PTZ_PATTERN_RUN, (uint) (nPattern+1) );
			return null;
		}

		[PtzControl( "PTZ_MimicStopPlayback" )]
		object MimicPlaybackStop( string control, object args )
		{
			// Playback is ended with the general stop, so args is ignored.
			SendPacket( LGRPTZCommand.PTZ_STOP, 0 );
			return null;
		}

		[PtzControl( "PTZ_MenuSelectItem" )]
		object MenuSelectItem( string command, object args )
		{
			// Any ongoing movement is stopped before the menu item is entered.
			SendPacket( LGRPTZCommand.PTZ_STOP, 0 );
			SendPacket( LGRPTZCommand.PTZ_CAMERA_ENTER, 0 );
			return null;
		}

		[PtzControl( "PTZ_MenuDisplayMenu" )]
		object MenuDisplayMenu( string command, object args )
		{
			// SendPacket takes the same lock again, which C# monitors allow. Holding it here keeps
			// STOP and MENU together, so no packet from another thread can land between them.
			lock( SyncRoot )
			{
				SendPacket( LGRPTZCommand.PTZ_STOP, 0 );
				SendPacket( LGRPTZCommand.PTZ_CAMERA_MENU, 0 );
			}

			return null;
		}

		[PtzControl( "PTZ_MenuMoveUp" )]
		[PtzControl( "PTZ_MenuMoveRight" )]
		[PtzControl( "PTZ_MenuMoveDown" )]
		[PtzControl( "PTZ_MenuMoveLeft" )]
		object MenuMoveDirection( string command, object args )
		{
			// An unrecognised command sends only this stop.
			SendPacket( LGRPTZCommand.PTZ_STOP, 0 );

			switch ( command )
			{
				case "PTZ_MenuMoveUp":
					SendPacket( LGRPTZCommand.PTZ_UP, 0 );
					break ;
				case "PTZ_MenuMoveDown":
					SendPacket( LGRPTZCommand.PTZ_DOWN, 0 );
					break ;
				case "PTZ_MenuMoveLeft":
					SendPacket( LGRPTZCommand.PTZ_LEFT, 0 );
					break ;
				case "PTZ_MenuMoveRight":
					SendPacket( LGRPTZCommand.PTZ_RIGHT, 0 );
					break ;
			}

			return null;
		}

		[PtzControl( "PTZ_AutoIrisOn" )]
		object AutoIrisOn( string command, object args )
		{
			SendPacket( LGRPTZCommand.PTZ_IRIS_AUTO, 0 );
			return null;
		}
		
		[PtzControl( "PTZ_AutoIrisOff" )]
		object AutoIrisOff( string command, object args )
		{
			SendPacket( LGRPTZCommand.PTZ_IRIS_MANUAL, 0 );
			return null;
		}
		
		[PtzControl( "PTZ_AutoPanOn" )]
		object AutoPanOn( string command, object args )
		{
			SendPacket( LGRPTZCommand.PTZ_AUTOPAN, 0 );
			return null;
		}
		
		[PtzControl( "PTZ_AutoPanOff" )]
		object AutoPanOff( string command, object args )
		{
			SendPacket( LGRPTZCommand.PTZ_AUTOPAN_STOP, 0 );
			return null;
		}
	


		void SendPacket( LGRPTZCommand ptzCommand, uint nArg )
		{
			// The lock keeps each message whole, so concurrent callers cannot interleave their
			// writes.
			lock( SyncRoot )
			{
				LGRPTZMessage ptzm = new LGRPTZMessage();
				ptzm.ChannelNumber = (uint) m_nCameraNumber ;
				ptzm.CommandType = (uint) ptzCommand ;
				ptzm.CommandArg = nArg ;
				// The serialised buffer is sent in full, from offset 0 to its length.
				byte[] abPacket = ptzm.Serialise();
				m_dataout.SendData( abPacket, 0, abPacket.Length );
			}
		}

		private int DegreesToSpeed( double nDeg )
		{
			// The sign is set aside so that clamping and rounding work on the magnitude and the
			// direction is restored afterwards.
			int nSign = Math.Sign(nDeg) ;
			nDeg = Math.Abs(nDeg) ;
			if ( nDeg > 120 ) nDeg = 120 ;
			
			// Magnitudes up to 120 map to 1 to 16, rounding up. For example, 10 gives
			// ceil(1.33)=2, 120 gives 16, and -30 gives -4.
			double nSpeed = Math.Ceiling(nDeg / 7.5) ;
			nSpeed *= nSign ;

			return (int) nSpeed ;
		}
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using Galvoza.Core.Access;
using Galvoza.Core.Utilities;
using Galvoza.Core.Media;
using Galvoza.Evroza.Sources;


namespace Galvoza.Evroza
{
	/// <summary>
	/// Access layer for the Evroza recorders, rooted at "/evroza"; also serves its sources
	/// through ISourceTable so lookups by full name resolve to local names.
	/// </summary>
	public sealed class HHAccess : AccLayerBase, ISourceTable
	{
		public const string EVROZA_RESOLUTION = "evroza_resolution";

		public HHAccess()
			: base( "/evroza" )
		{
		}

		#region Start live mjpg stream

		[ AccHandler( "start", "/*/video/source/mjpeg/*" ) ]
		[ AccHandler( "stop", "/*/video/source/mjpeg/*" ) ]
		private AccResp HandleLiveMJPEGStream( AccCmd cmd )
		{
			// Stop is acknowledged without touching the source table, so a started source stays
			// registered after stop.
			if ( cmd.Name == "stop" )
			{
				return new AccResp( cmd );
			}

			LiveSource source = null;

			lock ( SyncRoot )
			{
				//if name already in use
				if ( GetSourceRef( cmd.AccessTarget ) != null )
				{
					// A duplicate start on a target that already has a source returns success
					// without creating a second one.
					return new AccResp( cmd );
				}

				//is there a framerate param?
				double frameRate = -1;
				if ( cmd.HasParam( "framerate", typeof( Double ) ) )
				{
					frameRate = ( double )cmd[ "framerate" ];
				}

				// Do we have a resolution?
				string resolution = "high";
				if ( cmd.HasParam( EVROZA_RESOLUTION ) )
				{
					resolution = (string)cmd[ EVROZA_RESOLUTION ];
				}

				//is there a username/password?
				string username = null;
				string password = null;
				if ( cmd.HasParam( "username", typeof( string ) ) )
				{
					username = ( string )cmd[ "username" ];
				}
				if ( cmd.HasParam( "password", typeof( string ) ) )
				{
					password = ( string )cmd[ "password" ];
				}

				// Empty username and password together count as no credentials; one empty value
				// alone is passed on as is.
				if ( username == String.Empty && password == String.Empty )
				{
					username = null;
					password = null;
				}
				
				//create the source
				ResPath path = new ResPath( cmd.AccessTarget );
				// Segment 0 of the target path is the device node and segment 4 the camera index;
				// a non-numeric index makes int.Parse throw.
				NetNode node = new NetNode( path[ 0 ] );
				int camIndex = int.Parse( path[ 4 ] );
				source = new LiveSource( cmd.CommandTarget, node, camIndex, frameRate, resolution, username, password );

				// The source is registered inside the lock so a concurrent start on the same
				// target sees it and returns early.
				AddSource( cmd.AccessTarget, source );
			}

			//--------------------------------------------
			//start the source
			if ( !source.Start() )
			{
				// Start runs outside the lock, so a slow device connect does not block other
				// commands.
				try
				{
					//return false
					return new AccResp( cmd, false, "Failed to start source" );
				}
				finally
				{
					// Dispose errors are swallowed so the failure response is still returned; the
					// source stays in the table.
					try
					{
						source.Dispose();
					}
					catch
					{
					}
				}
			}
			else
			{
				//return ok
				return new AccResp( cmd );
			}
		}

		#endregion //start mjpg stream

		#region start playback stream

		/// <summary>
		/// Seven segments give a start time only; eight give both start and stop times.
		/// </summary>
		[ AccHandler( "stop", "/*/video/source/mjpeg/*/*/*" ) ]
		[ AccHandler( "start", "/*/video/source/mjpeg/*/*/*" ) ]
		[ AccHandler( "stop", "/*/video/source/mjpeg/*/*/*/*" ) ]
		[ AccHandler( "start", "/*/video/source/mjpeg/*/*/*/*" ) ]
		private AccResp HandlePlaybackMJPEGStream( AccCmd cmd )
		{
			if ( cmd.Name == "stop" )
			{
				return new AccResp( cmd );
			}

			RecordSource source = null;
			lock ( SyncRoot )
			{
				//if name already in use
				if ( GetSourceRef( cmd.AccessTarget ) != null )
				{
					return new AccResp( cmd );
				}

				ResPath path = new ResPath( cmd.AccessTarget );
				NetNode node = new NetNode( path[ 0 ] );
				int camIndex = int.Parse( path[ 4 ]);

				string startDate = path[5] ;
				// Stop time defaults to open-ended when no stop segment is present.
				DateTime startTime = DateTime.MinValue;
				DateTime stopTime = DateTime.MaxValue;
				// The start time comes from segment 5 through GetDateTime.
				GetDateTime( startDate, out startTime );

				//is there a resolution param?
				string resolution = "high";
				if ( cmd.HasParam( EVROZA_RESOLUTION ) )
				{
					resolution = ( string )cmd[ EVROZA_RESOLUTION ];
				}

				//is there a username/password?
				string username = null;
				string password = null;
				if ( cmd.HasParam( "username", typeof( string ) ) )
				{
					username = ( string )cmd[ "username" ];
				}
				if ( cmd.HasParam( "password", typeof( string ) ) )
				{
					password = ( string )cmd[ "password" ];
				}

				if ( username == String.Empty && password == String.Empty )
				{
					username = null;
					password = null;
				}
				
				// HopCount above 7 means the eight-segment form, so segment 6 is read as the stop
				// time.
				if( path.HopCount > 7 )
				{
					string stopDate = path[ 6 ];
					GetDateTime(  stopDate, out stopTime );
				}

                source = new RecordSource(cmd.CommandTarget, node,
                                           camIndex, startTime,
                                           stopTime, resolution, username, password, this);

				AddSource( cmd.AccessTarget, source );
			}
			//--------------------------------------------
			//start the source
			if ( !source.Start() )
			{
				try
				{
					//return false
					return new AccResp( cmd, false, "Failed to start source" );
				}
				finally
				{
					try
					{
						source.Dispose();
					}
					catch
					{
					}
				}
			}
			else
			{
				//return ok
				return new AccResp( cmd );
			}
		}


		#region Evroza PTZ Control Command Handler.

		/// <summary>
		/// Handles the message sent by the access layer that is to
		/// start the PTZ Stream.
		/// </summary>
		/// <param name="cmd">The literal command line received from the
		/// access layer.</param>
		/// <returns>true if the stream is intialized and started</returns>
		[AccHandler( "start", "/*/ptz/sink/*" ) ]
		private AccResp OnStartPtz( AccCmd cmd )
		{
			// Parse the GPS target to see what device is being commanded 
			ResPath accessTarget = new ResPath( cmd.AccessTarget );
			// PTZ control always uses port 1025 on the device node from segment 0.
			NetNode controlNode = new NetNode( accessTarget[ 0 ], 1025 );
			
			lock ( SyncRoot )
			{
				//if name already in use
				if ( this.ContainsSink(cmd.AccessTarget) )
				{
					// A repeated start for an existing sink is reported as success without
					// replacing it.
					return new AccResp( cmd );
				}
                                
				HHPtzSink sink = new HHPtzSink( cmd.CommandTarget, 
													controlNode );
                               
				this.AddSink( cmd.AccessTarget, sink );
			}
                        
			return new AccResp( cmd, true, "Start command sucessful.");
		}

		/// <summary>
		/// Handles the message sent by the access layer that is to
		/// stop the PTZ Stream.
		/// </summary>
		/// <param name="cmd">The literal command line received from the
		/// access layer.</param>
		/// <returns>true if the stop succeeds</returns>
		[AccHandler( "stop", "/*/ptz/sink/*" ) ]
		private AccResp OnStopPtz( AccCmd cmd )
		{
			// Parse the GPS target to see what device is being commanded 
			ResPath accessTarget = new ResPath( cmd.AccessTarget );
			NetNode controlNode = new NetNode( accessTarget[ 0 ], 1025 );
			
			lock ( SyncRoot )
			{
				HHPtzSink sink = null;
				if ( this.ContainsSink(cmd.AccessTarget) )
				{
					// The sink is disposed before removal, both under the lock, so no other
					// command can fetch a disposed sink.
					sink = ( HHPtzSink )this.GetSink(cmd.AccessTarget);
					sink.Dispose();
                                        
					this.RemoveSink( cmd.AccessTarget );
				}
                                else
				    return new AccResp( cmd, false, "Stop command failed.");
			}
                        
			return new AccResp( cmd, true, "Stop command sucessful.");
		}

		#endregion //PTZ control


		#endregion //Playback Start/Stop



        #region ISourceTable Members

        IMediaSource ISourceTable.GetSource(string name)
        {
        	// Incoming names are converted to local names before reaching the base table.
        	return base.GetSource(base.GetLocalName(name));
        }

        ICollection ISourceTable.GetSources()
        {
            // Returned as is, without name conversion.
            return base.GetSources();
        }

        void ISourceTable.AddSource(string name, IMediaSource source)
        {
        	base.AddSource(base.GetLocalName(name), source);
        }

        void ISourceTable.RemoveSource(string name)
        {
        	base.RemoveSource(base.GetLocalName(name));
        }

        #endregion
    }
}

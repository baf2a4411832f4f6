/*
 * Registers an access layer under the /fenbedex root. Start commands for jpeg or mjpeg source
 * paths take a device address, a camera number and optional credentials from the command. Under a
 * lock, each handler registers one HTTP pull source per target, then starts that source. Once
 * streaming, the source first asks the device for a CGI session cookie, then requests live images.
 * Each response that is a JPEG becomes a single media packet for its sinks.
 */
using System;

using Galvoza.Core.Logging;
using Galvoza.Core.Access;
using Galvoza.Core.Utilities;
using Galvoza.Core.Messaging;
using Galvoza.Core.Media;
using Galvoza.Core.Media.Http;

namespace Galvoza.Fenbedex
{
    //============================================================================================================================
    /// <summary>
    /// The FenbedexSrc is a derivation of the base HTTP source.  It pulls live JPEG images from the device and
    /// passes them on to its sinks.
    /// </summary>
    internal sealed class FenbedexSrc : HttpClientLiveMediaSource
    {
        /// <summary>
        /// Compared against the lower-cased Content-Type header, so case is ignored, but a header
        /// with parameters appended does not match.
        /// </summary>
        private const string JPEG_CONTENT = "image/jpeg";

        //========================================================================================================================
        private DateTime m_startTime;
        /// <summary>
        /// Camera number parsed from the access path by the handlers below.
        /// </summary>
        private int m_camNum;

        //========================================================================================================================
        internal FenbedexSrc(
            string strName,
            HTTP_TRANSFER_MODE nSourceType,
            bool fChannelReuse,
            NetNode remAddr,
            double nFPS,
            string strUserName,
            string strPassword,
            int camNum
            ):
            base(strName, new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_JPEG, MediaFamilyType.MFT_FENBEDEX, ProfileType.PFL_NONE), nSourceType, fChannelReuse, remAddr, 0, nFPS, strUserName, strPassword)
        {
            m_camNum = camNum;
        }

        //========================================================================================================================
        protected override void StartStreaming()
        { 
			// A failure to get the cookie is only logged; streaming still starts without it.
			try
			{
                // get cgi cookie
				GetURIResponse( "/cgi-bin/lang.cgi" );
			}
			catch ( Exception e )
			{
				LOG.ERROR_SDK( "Problem getting session cookie : {0}", e.ToString() );
			}

            // The finally makes base.StartStreaming run in every case, and m_startTime is set
            // before it, so elapsed time counts from the start of streaming.
            try {
                m_startTime = DateTime.UtcNow;
            } finally { base.StartStreaming(); }
        }

        //========================================================================================================================
        protected override void RequestImage()
        {
            SendURIRequest( "/liveimg.cgi?9345983475" );
        }

		//========================================================================================================================
		protected override void ProcessImageData( MessageTransport msgTrans, TransportEvent transEv, WebMessage httpMsg )
		{
			// Responses with no Content-Type, or with any type other than image/jpeg, are dropped
			// without logging, so an HTML error page from the device never reaches the sinks.
			if ( ( httpMsg.ContentType == null ) || ( ! httpMsg.ContentType.ToLower().Equals( JPEG_CONTENT ) ) )
			{
				return;
			}

			// The content can sit at an offset inside a larger buffer, so the marker check and the
			// packet both use ContentOffset rather than index 0.
			int nOffset = msgTrans.ContentOffset;
			byte[] pData = httpMsg.Content.GetBuffer();

			// Only data starting with the JPEG start-of-image marker (0xFF 0xD8) is accepted;
			// anything else is discarded silently.
			if ( pData[ nOffset ] != 0xff || pData[ nOffset + 1 ] != 0xd8 )
			{
				return;
			}

			UInt64 n90KHzTimestamp = Get90KHzTimestamp();
			// Each packet carries this source's media description and a timestamp taken when the
			// response is processed.
			SrcProfInfo srcProf = new SrcProfInfo( Description, n90KHzTimestamp, 0 );

			// The packet covers pData from ContentOffset for ContentSize bytes; for example,
			// offset 200 and size 15000 cover bytes 200 through 15199.
			MediaPacket frame = new MediaPacket(
				srcProf,
				pData,
				(uint) msgTrans.ContentOffset,
				(uint) msgTrans.ContentSize,
				null );

			// Every frame is a whole key frame.
			frame.Type = PacketType.PKT_STARTOFFRAME | PacketType.PKT_ENDOFFRAME | PacketType.PKT_WHOLEFRAME | PacketType.PKT_KEYFRAME;
			
			SendMediaToSinks( frame );
		}

        //========================================================================================================================
        private int GetElapsedMS()
        {
            // Gives milliseconds since StartStreaming set m_startTime. Convert.ToInt32 rounds the
            // double to the nearest integer and throws OverflowException once the span passes
            // Int32.MaxValue ms, about 24.8 days.
            TimeSpan elapsed = DateTime.UtcNow.Subtract( m_startTime );

            return Convert.ToInt32( elapsed.TotalMilliseconds );
        }
    }


    /// <summary>
    /// Answers start and stop commands for the jpeg and mjpeg source paths under the /fenbedex
    /// root.
    /// </summary>
    public class FenbedexAccess : AccLayerBase
    {
        //============================================================================================================================
        public FenbedexAccess()
            : base("/fenbedex")
        {
        }

        //============================================================================================================================
        #region mjpeg Access Roots

        [AccHandler("stop", "/*/video/source/jpeg/*")]
        [AccHandler("start", "/*/video/source/jpeg/*")]
        private AccResp HandlePullJPEGStream( AccCmd cmd )
        {
            // A stop command gets a plain success response.
            if ( cmd.Name == "stop" )
            {
                return new AccResp( cmd );
            }

            BaseMedSrc newDevSrc = null;

            // The existence check and AddSource share one lock, so two concurrent start commands
            // for the same target cannot both create a source; a repeated start just gets success.
            lock ( SyncRoot )
            {
                if ( GetSourceRef( cmd.AccessTarget ) != null )
                {
                    return new AccResp( cmd );
                }

                ResPath devPath = new ResPath( cmd.AccessTarget );
                NetNode devAddr = new NetNode( devPath[ 0 ] );

                // Index 0 of the path is used as the device address, and index 4 must parse as an
                // integer camera number; a non-numeric segment makes Int32.Parse throw out of the
                // handler.
                int camNum = System.Int32.Parse( devPath[ 4 ] );

                string username = null;
                string password = null;
                if ( cmd.HasParam( "username", typeof( string ) ) )
                {
                    username = (string) cmd[ "username" ];
                }

                if ( cmd.HasParam( "password", typeof( string ) ) )
                {
                    password = (string) cmd[ "password" ];
                }

                // Credentials are cleared only when both were supplied as empty strings. For
                // example, username "admin" with an empty password keeps both as given, and a
                // parameter that is missing stays null.
                if ( username == string.Empty && password == string.Empty )
                {
                    username = null;
                    password = null;
                }
                
                // Pull from the device
		        newDevSrc = new FenbedexSrc(
                    cmd.CommandTarget, 
                    HTTP_TRANSFER_MODE.CLIENT_PULL_THROTTLED, 
                    false, 
                    devAddr,                     
                    -1.0,
                    username,
                    password,
                    camNum );

                // Registration happens inside the lock and before Start, so other commands already
                // see the target as present while it is starting.
                AddSource( cmd.AccessTarget, newDevSrc );
            }
        
			// Start runs outside the lock, so a slow device connection does not hold up other
			// commands on this layer.
			if ( ! newDevSrc.Start() )
			{
                try
                {
				    // The failure response is built first, and then the finally disposes the
				    // source. Any exception from Dispose is swallowed, so the caller still
				    // receives the failure reply.
				    return new AccResp( cmd, false, "Failed to start source" );

                }
                finally
                {
                    try
                    {
                        newDevSrc.Dispose();
                    }
                    catch
                    {
                        // Bury
                    }
                }
			}


            return new AccResp( cmd );
        }


        /// <summary>
        /// The mjpeg path runs the same steps as HandlePullJPEGStream. It too creates a FenbedexSrc
        /// in throttled client-pull mode that fetches single JPEG images.
        /// </summary>
        [AccHandler( "start", "/*/video/source/mjpeg/*" )]
        [AccHandler( "stop", "/*/video/source/mjpeg/*" )]
        private AccResp HandleLiveMJPEGStream( AccCmd cmd )
        {
            // A stop command gets a plain success response, as on the jpeg path.
            if ( cmd.Name == "stop" )
            {
                return new AccResp( cmd );
            }

            BaseMedSrc devSrc = null;

            lock ( SyncRoot )
            {
                if ( GetSourceRef( cmd.AccessTarget ) != null )
                {
                    return new AccResp( cmd );
                }

                ResPath devPath = new ResPath( cmd.AccessTarget );
                NetNode devAddr = new NetNode( devPath[ 0 ] );

                int camNum = System.Int32.Parse( devPath[ 4 ] );

                string username = null;
                string password = null;
                if ( cmd.HasParam( "username", typeof( string ) ) )
                {
                    username = (string) cmd[ "username" ];
                }

                if ( cmd.HasParam( "password", typeof( string ) ) )
                {
                    password = (string) cmd[ "password" ];
                }

                if ( username == string.Empty && password == string.Empty )
                {
                    username = null;
                    password = null;
                }
                
                // Pull from the device
		        devSrc = new FenbedexSrc(
                    cmd.CommandTarget, 
                    HTTP_TRANSFER_MODE.CLIENT_PULL_THROTTLED, 
                    false, 
                    devAddr,                     
                    -1.0,
                    username,
                    password,
                    camNum );

                AddSource( cmd.AccessTarget, devSrc );
            }
        
			// As on the jpeg path, a failed start answers with a failure response and disposes the
			// new source, ignoring disposal errors.
			if ( ! devSrc.Start() )
			{
                try
                {
				    return new AccResp( cmd, false, "Failed to start source" );

                }
                finally
                {
                    try
                    {
                        devSrc.Dispose();
                    }
                    catch
                    {
                        // Bury
                    }
                }
			}


            return new AccResp( cmd );

        }
        #endregion mjpeg Access Roots

    }
}

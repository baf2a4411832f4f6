/*
 * Provides the shared base for one camera's media source on a Velmevex session: it describes
 * itself as a live video source, counts sink references, and forwards the media packets the
 * session hands it to its attached sinks. Each sink attach adds a reference and each detach
 * releases one, and once the count drops to zero or below the source disposes itself. Disposal
 * queues its removal from the source table and removes it from the owning session. Subclasses can
 * override OnMedia, OpenVideoStream and StartStream, whose base versions only forward packets or
 * return true.
 */
using System;
using System.Threading;
using Galvoza.Core.Logging;
using Galvoza.Core.Media;
using Galvoza.Core.Utilities;
using Galvoza.Core.DataConn;


namespace Galvoza.Velmevex
{
   public abstract class VelmevexBaseSource : BaseMedSrc, IRefCounter
   {
      
      /// <summary>
      /// The camera number is stored one higher than given, so camera 0 is kept as 1; Dispose
      /// subtracts the one again, so the session is asked to remove the same key it created the
      /// source under.
      /// </summary>
      public VelmevexBaseSource(string strSourceID, int nCameraNumber, NetNode remoteControlAddress, ISourceTable SrcTable, VelmevexSession session, string strUserName, string strPassword)
         :base(strSourceID, new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_DIGIMASTER, MediaFamilyType.MFT_VELMEVEX, ProfileType.PFL_NONE))
      {
         InitTimeout                      = Timeout.Infinite;
         CleanUp                          = false;
         // Conn Params
         m_remoteControlEndPoint = remoteControlAddress;
         // Target parameters
         m_nCameraNumber          = (byte)(nCameraNumber+1);
         // Owner
         m_srcTable                       = SrcTable;

         m_session = session;
         m_strUserName = strUserName;
         m_strPassword = strPassword;
         
         // Description
         Description.AddFormatParameter("CreateOnMedia", true);
      }
      protected virtual bool OpenVideoStream()
      {
         return true;
      }
      protected virtual bool StartStream()
      {
         return true;
      }
      //---------------------------------------------------------------------
      // Protected Implementation
      //---------------------------------------------------------------------  
      protected override bool LiveSource
      {
         get{ return true;}
      } 
      protected override void Dispose(bool fDisposing)
      {
         lock(SyncRoot)
         {
            try
            {
               if(!IsDisposed)
               {
                  if (fDisposing) 
                  {
                     // The source-table removal runs on the thread pool, outside this lock, while
                     // the session removal runs inline; when this was the session's last source,
                     // RemoveSource also stops the stream and disposes the session.
                     ThreadPool.QueueUserWorkItem(new WaitCallback(RemoveAccessLayerSrc), this);
                     m_session.RemoveSource(m_nCameraNumber-1);
                  }
               }
            }
            finally
            {
               // Runs in finally so the base is disposed even if removing the source from the
               // session throws.
               base.Dispose(fDisposing);
            }        
         }

      }
      private void RemoveAccessLayerSrc(object objState)
      {
         m_srcTable.RemoveSource(base.SourceName);
      }
      //---------------------------------------------------------------------
      //  IRefCounter Report Implementation
      //---------------------------------------------------------------------
      public void Addref()
      {
         Interlocked.Increment(ref m_refCount);
      }
      public void Release()
      {
         // The count starts at zero, so with one sink attached a single detach brings it back to
         // zero and disposes the source; a Release with no matching Addref also disposes, at minus
         // one.
         if (Interlocked.Decrement(ref m_refCount) <= 0)
            Dispose();
      }
      //---------------------------------------------------------------------
      // sink notifications (BaseMedSrc)
      //---------------------------------------------------------------------
      protected override void OnSinkAttach()
      {
         Addref();
         base.OnSinkAttach();
      }
      protected override void OnSinkDetach()
      {
         Release();
         base.OnSinkDetach();
      }

      //---------------------------------------------------------------------
      // data message handlers
      //---------------------------------------------------------------------    
      protected virtual void OnMedia(MediaPacket mPacket)
      {
         SendMediaToSinks(mPacket);
      }
      public virtual void SendMediaPacket(MediaPacket mPacket, DateTime streamTime)
      {
         // For playback the session has already converted this time from recorder time to PC time,
         // so sinks read the packet's absolute time from this parameter.
         mPacket.MediaParameters["absDateTime"] = streamTime;
         OnMedia(mPacket);
      }
      //---------------------------------------------------------------------
      // dynamic fields
      //---------------------------------------------------------------------
      private int                         m_refCount;
      static protected readonly int       DEF_COM_PORT = 6100;
      static protected readonly int       DEF_MEDTCP_PORT = 6100;
      // gsconn data
      protected NetNode                   m_remoteControlEndPoint;
      protected NetNode                   m_localMediaEndPoint;
      protected ConnectionProtocol        m_mediaProtocol;
     // sessions
      protected VelmevexSessionState      m_sessionState;
      // Target parameters
      protected byte                       m_nCameraNumber;
      protected string                    m_strUserName;
      protected string                    m_strPassword;
      // Flow control
      protected uint                       m_nControlKey;
      protected ushort                      m_nStreamID;
      
      // Owner
      protected ISourceTable              m_srcTable;
      protected VelmevexSession           m_session;
   }
}

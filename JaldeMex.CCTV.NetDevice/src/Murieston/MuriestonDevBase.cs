using System;

using JaldeMex.CCTV;

namespace JaldeMex.CCTV.NetDevice.Murieston {
   /// <summary>
   /// Base for Murieston encoders: live video over RTSP and the Connected/Running states.
   /// </summary>
   internal abstract class MuriestonDevBase : RCNetDeviceBase {
      private MuriestonLiveService m_liveSvc;
      private MuriestonStateService m_stateSvc;

      protected MuriestonDevBase(RCDevice device, int videoInputs, int encodersPerInput)
         : base(device) {
         m_liveSvc = new MuriestonLiveService(videoInputs, encodersPerInput);
         m_stateSvc = new MuriestonStateService();

         RegisterService(m_liveSvc);
         RegisterService(m_stateSvc);
      }
   }
}

/*
 * Exposes a device's live video as a fixed set of channels sized at construction, where every
 * index maps to the same RTSP over UDP MPEG-4 stream on port 554 of the device address and raises
 * no events.
 */
using System;


using JaldeMex.CCTV;

namespace JaldeMex.CCTV.NetDevice.Murieston {
   /// <summary>
   /// Allows live video to be extracted from the device
   /// </summary>
   internal sealed class MuriestonLiveService : RCLiveServiceBase {
      int m_inputs;
      int m_encsPerInput;

      public MuriestonLiveService(int inputs, int encodersPerInput) {
         m_inputs = inputs;
         m_encsPerInput = encodersPerInput;
      }

      MuriestonDevBase Device {
         get {
            return base.Device as MuriestonDevBase;
         }
      }

      protected override string GetDeviceTarget(int index) {
         return String.Format("/mediastream/RTSP/UDP/{0}:554/video/source/mpeg4", this.NetworkAddress);
      }

      #region IRCLiveProvider Members

      public override string[] GetRaisableEvents(int index) {
         return new string[] { };
      }

      public override int Count {
         get {
            // For example, 2 inputs with 4 encoders each gives 8 channels.
            return m_inputs * m_encsPerInput;
         }
      }

      public string MotionTarget(int index) {
         return null;
      }

      #endregion
   }
}

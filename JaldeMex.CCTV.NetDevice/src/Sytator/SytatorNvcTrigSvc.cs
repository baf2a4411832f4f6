using System;
using JaldeMex.CCTV;
using JaldeMex.CCTV.NetDevice;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.NetDevice.Sytator
{
    internal sealed class SytatorNvcTrigSvc : RCTriggerServiceBase
    {
        #region Private Methods

        /// <summary>
        /// Return the device object we hosting this services objects.
        /// </summary>
        private new SytatorNvcDevBase Device
        {
            // The as-cast gives null if the host is another device type, so Count and other
            // members would then fail.
            get { return base.Device as SytatorNvcDevBase; }
        }

        /// <summary>
        /// Overridden to provide the trigger device target.
        /// </summary>
        protected override string GetDeviceTarget(int index)
        {
            // The target uses the zero-based index, unpadded, unlike the one-based index in names.
            return string.Format("/sytator/NVC/{0}/bio/source/{1}",
                this.NetworkAddress, index);
        }

        #endregion // Private Methods

        #region IDFCollectionService Members

        /// <summary>
        /// Gets the count of trigger sources from our device.
        /// </summary>
        public override Int32 Count
        {
            // The number of trigger inputs comes from the host device, not from this service.
            get { return this.Device.TriggerCount; }
        }

        #endregion
    }
}

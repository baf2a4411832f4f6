/*
 * Single-input Lanririx camera. The attributes bind the type ID and the configuration fields, and
 * the overrides supply the live stream path, endpoint name and description for each input.
 */
using System;

using Galvoza.Shared;
using Galvoza.Core.Events;
using Galvoza.Core.Data;

using JaldeMex.CCTV.NetDevice;

namespace JaldeMex.CCTV.NetDevice.Lanririx
{
    [RCNetDeviceAttribute(LanririxDevice.DevTypeID,
    "PelviVel.Devices.SubType.Camera")]
    [RCDevConfigNetworkAddress(2)]
    [RCDevConfigUsername(0, false)]
    [RCDevConfigPassword(1, false)]
    [RCDevConfigCodec(3, new string[] { "MPEG4", "MJPEG" })]
    internal sealed class LanririxDevice : LanririxDevBase
    {
        public const string DevTypeID = "795A6F061FEE4b8bA188BAED6EB3679C";

        public const int VideoInputs = 1;

        public LanririxDevice(RCDevice device)
            : base(device, VideoInputs)
        {
        }

        internal override string GetLiveTarget(int index)
        {
            // The codec name is lower-cased, so MPEG4 with index 0 gives
            // "/Lanririx/<addr>/video/source/mpeg4/0".
            return string.Format("/Lanririx/{0}/video/source/{1}/{2}", FullNetworkAddress, CodecType.ToString().ToLower(),  index);
        }

        internal override string GetDeviceName(int index)
        {
            // Input numbers are one-based and padded to two digits, so index 0 ends in "01".
            return string.Format("{0}/{1}/{2} {3:00}",
                 FullName, RCConstLookup.GetLocalizedPlural(RCConstLookup.DeviceTypeNames.Camera),
                 RCConstLookup.GetLocalized(RCConstLookup.Descriptions.Input),
                 index + 1);
        }

        internal override string GetDeviceDesc(int index)
        {
            // Also one-based: index 0 gives "<name> - <camera type> - 1".
            return string.Format("{0} - {1} - {2}",
                RCDevice.GetName(FullName), DeviceTypeName, index + 1);
        }

        private string DeviceTypeName
        {
            get
            {
                return RCConstLookup.GetLocalized(RCConstLookup.DeviceTypeNames.Camera);
            }
        }
    }
}

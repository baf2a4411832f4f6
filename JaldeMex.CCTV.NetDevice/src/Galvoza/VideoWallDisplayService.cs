/*
 * Adapts a video wall's remote display server to the generic display service. Each synchronous
 * operation reaches the wall's MPD server through the Device and DisplayServer properties,
 * converts its arguments and results between the local RC types and the server's MPD types, and
 * makes one remote call. Layouts cross the boundary as a serialised string plus display name.
 * Devices go out as ID, name, target and a flattened parameter list, and come back as a lookup by
 * device ID. SOAP faults are rethrown as NetworkException and every other failure as
 * ServiceException; the base class's Begin and End methods dispatch to these Sync overrides.
 */
using System;
using System.Web.Services;

using JaldeMex.CCTV;
using JaldeMex.CCTV.Layout;

using JaldeMex.CCTV.NetDevice.MPDServer;

namespace JaldeMex.CCTV.NetDevice.Galvoza
{
    /// <summary>
    /// Presents a single display (Count is 1) whose layout can be changed; the index given to the
    /// panel methods is passed to the server unchanged.
    /// </summary>
    sealed class VideoWallDisplayService : RCDisplayServiceBase
    {

        /// <summary>
        /// Returns null for a null layout; otherwise the server receives the layout's own
        /// serialised form and its display name, with KeepAspect always false.
        /// </summary>
        private MPDLayout ConvertLayout(RCLayout rcLayout)
        {
            MPDLayout mpdLayout = null;

            if (rcLayout != null)
            {
                mpdLayout = new MPDLayout();
                mpdLayout.SerialisedLayout = rcLayout.Serialise();
                mpdLayout.Name = rcLayout.DisplayName;
                mpdLayout.KeepAspect = Boolean.Parse("false");     // KeepAspect ignored for now, but wall code takes a view on this later on
            }

            return mpdLayout;
        }

        /// <summary>
        /// Inverse of the conversion above: null stays null, and a non-null server layout is
        /// rebuilt solely by parsing its serialised string with RCLayout.FromString.
        /// </summary>
        private RCLayout ConvertLayout(MPDLayout mpdLayout)
        {
            RCLayout rcLayout = null;

            if (mpdLayout != null)
            {
                rcLayout = RCLayout.FromString(mpdLayout.Serialised);
            }

            return rcLayout;
        }

        /// <summary>
        /// A null array gives null; otherwise the result keeps the same length and order and null
        /// entries stay null, e.g. three server layouts with the middle one null give three RC
        /// layouts with null in slot 1.
        /// </summary>
        private RCLayout[] ConvertLayoutArray(MPDLayout[] mpdArray)
        {
            RCLayout[] rcArray = null;

            if (mpdArray != null)
            {
                rcArray = new RCLayout[mpdArray.Length];
                for (int i = 0; i < mpdArray.Length; i++)
                {
                    rcArray[i] = ConvertLayout(mpdArray[i]);
                }
            }

            return rcArray;
        }

        /// <summary>
        /// Outgoing mirror of the array conversion above, with the same null, length and order
        /// rules.
        /// </summary>
        private MPDLayout[] ConvertLayoutArray(RCLayout[] rcArray)
        {
            MPDLayout[] mpdArray = null;

            if (rcArray != null)
            {
                mpdArray = new MPDLayout[rcArray.Length];
                for (int i = 0; i < rcArray.Length; i++)
                {
                    mpdArray[i] = ConvertLayout(rcArray[i]);
                }
            }

            return mpdArray;
        }

        /// <summary>
        /// Re-read on every access; the 'as' cast yields null when the base device is not a
        /// VideoWall.
        /// </summary>
        private VideoWall Device
        {
            get { return base.Device as VideoWall; }
        }

        /// <summary>
        /// Used only inside the try blocks of the Sync methods, so a failure while resolving the
        /// server is reported as ServiceException like any other error.
        /// </summary>
        private MPD DisplayServer
        {
            get { return Device.DisplayServer; }
        }


        /// <summary>
        /// Copies the parameter's type, its friendly name (sent as Name) and its value serialised
        /// to a string, so only these three strings reach the server.
        /// </summary>
        private MPDParam ConvertParamRCToMPD( RCParam rcParam )
        {
            MPDParam mpdParam = new MPDParam();

            // MPDParam.Type differs from the exact type definition, using lower case for the attribute.
            // It gets around a braindead XMLSerializer limitation.
            // But is has to work automatically, so this ToLower() will save having to redploy everythign
            mpdParam.Type = rcParam.Type.ToLower();
            mpdParam.Name = rcParam.FriendlyName;
            mpdParam.Value = rcParam.SerializeValue();

            return mpdParam;
        }

        /// <summary>
        /// Builds the wire form of a device: ID, name and target are copied, and the parameter
        /// array is sized to the device's Count and filled by index, so a device with no parameters
        /// sends an empty array rather than null.
        /// </summary>
        private MPDDevice GetMPDDevice(RCDevice srcDev)
        {
            MPDDevice dst = new MPDDevice();

            dst.DeviceID = srcDev.DeviceID;
            dst.Name = srcDev.Name;
            dst.Target = srcDev.Target;

            dst.Params = new MPDParam[srcDev.Count];
            for (int i = 0; i < srcDev.Count; i++)
            {
                dst.Params[i] = ConvertParamRCToMPD(srcDev[i]);
            }

            return dst;
        }


        /// <summary>
        /// Returns null unless the server device, its DeviceID and its Name are all non-null; only
        /// DeviceID is used for the lookup, and Name is merely checked.
        /// </summary>
        private RCDevice GetRCDevice(MPDDevice srcDev)
        {
            RCDevice dst = null;
            if ((srcDev != null) &&
                (srcDev.DeviceID != null) &&
                (srcDev.Name != null))
            {
                dst = RCNetServiceBase.GetRCDevice(srcDev.DeviceID);
            }
            return dst;
        }

        /// <summary>
        /// Count is 1 here, so the numbering suffix is always empty; with a larger Count, index 4
        /// would add " 05" (one-based, two digits) after Device.FullName and DeviceTypeName.
        /// </summary>
        protected override string GetDeviceName(int index)
        {
            return string.Format("{0}/{1}{2}", Device.FullName, DeviceTypeName, (Count > 1) ? string.Format(" {0:00}", index + 1) : "");
        }
        protected override string GetDeviceDesc(int index)
        {
            // Same scheme as the name, but the wall name is shortened by RCDevice.GetName, and a
            // multi-display suffix for index 4 would be " - 5" without zero padding.
            return string.Format("{0} - {1}{2}", RCDevice.GetName(Device.FullName), DeviceTypeName, (Count > 1) ? string.Format(" - {0}", index + 1) : "");
        }
        protected override string GetDeviceTarget(int index)
        {
            return null;
        }
        /// <summary>
        /// Only devices with a non-empty Target are accepted; the base class calls this only after
        /// it has limited devices to the camera type.
        /// </summary>
        protected override bool CanDisplayDevice(RCDevice device)
        {
            return !string.IsNullOrEmpty(device.Target);
        }

        #region Synchronous Methods
        
        public override int Count { get { return 1; } }

        public override bool CanChangeLayout { get { return true; } }
        
        public override bool isLayoutSame( RCLayout layout1, RCLayout layout2 )
        {
            return RCLayout.AreSame(layout1, layout2);
        }

        /////////////
        // Layouts
        public override void SyncSetLayout(RCLayout layout)
        {
            // The catch order matters: SOAP faults from the remote call become NetworkException,
            // and anything else, including a failure while converting the layout, becomes
            // ServiceException.
            try
            {
                MPDLayout mpdLayout = ConvertLayout(layout);
                DisplayServer.SetLayoutExplicit(mpdLayout);
            }
            catch (System.Web.Services.Protocols.SoapException e)
            {
                throw new NetworkException("Remoting error while setting Layout", e);
            }
            catch (Exception e)
            {
                throw new ServiceException("Error while setting Layout", e);
            }
        }

        public override RCLayout[] SyncGetLayouts()
        {
            RCLayout[] rcResult = null;

            MPDLayout[] mpdResult = null;
            try
            {
                mpdResult = DisplayServer.GetLayouts();
                // A null array from the server passes through as null, not as an empty array.
                rcResult = ConvertLayoutArray(mpdResult);
            }
            catch (System.Web.Services.Protocols.SoapException e)
            {
                throw new NetworkException("Remoting error while getting set of Layouts.", e);
            }
            catch (Exception e)
            {
                throw new ServiceException("Error while getting set of Layouts.", e);
            }

            return rcResult;
        }

        public override RCLayout SyncGetCurrentLayout()
        {
            RCLayout rcResult = null;

            try
            {
                MPDLayout mpdResult = DisplayServer.GetLayout();
                // A null layout from the server yields null.
                rcResult = ConvertLayout(mpdResult);
            }
            catch (System.Web.Services.Protocols.SoapException e)
            {
                throw new NetworkException("Remoting error while getting Layout.", e);
            }
            catch (Exception e)
            {
                throw new ServiceException("Error while getting Layout.", e);
            }


            return rcResult;
        }

        /////////////
        // Devices
        public override RCDevice SyncGetCurrentDevice(int index)
        {
            RCDevice rcResult = null;

            MPDDevice mpdResult = null;
            // Kept separate from the conversion block below so that a server failure and a failure
            // to resolve the returned device produce different messages.
            try
            {
                mpdResult = DisplayServer.GetCurrentDevice(index);
            }
            catch (System.Web.Services.Protocols.SoapException e)
            {
                throw new NetworkException(string.Format("Remoting error while getting Device for panel: {0}", index), e);
            }
            catch (Exception e)
            {
                throw new ServiceException(string.Format("Error while getting Device for panel: {0}", index), e);
            }


            // Convert MPDDevice into a RCDevice
            try
            {
                // Yields null when the server returns no device or one that lacks an ID or a name.
                rcResult = GetRCDevice(mpdResult);
            }
            catch (Exception e)
            {
                throw new ServiceException(string.Format("Error while deriving RCDevice for panel: {0}", index), e);
            }

            return rcResult;
        }


        public override byte[] SyncGetSnapshot(int index)
        {
            byte[] rcResult = null;

            try
            {
                // The snapshot bytes are returned exactly as the server sent them; no format is
                // checked here.
                rcResult = DisplayServer.GetSnapshot(index);
            }
            catch (System.Web.Services.Protocols.SoapException e)
            {
                throw new NetworkException(string.Format("Remoting error while getting Snapshot for panel: {0}", index), e);
            }
            catch (Exception e)
            {
                throw new ServiceException(string.Format("Error while getting Snapshot for panel: {0}", index), e);
            }

            return rcResult;
        }


        public override void SyncConnect(int index, RCDevice mediaSource)
        {
            // Passed as the third Connect argument on every connection; callers have no way to
            // choose another value.
            Boolean noStretch = true;

            try
            {
                // GetMPDDevice runs inside the try, so a failure while converting the source is
                // also reported as ServiceException; these messages name the source rather than
                // the panel index.
                DisplayServer.Connect(index, GetMPDDevice(mediaSource), noStretch);
            }
            catch (System.Web.Services.Protocols.SoapException e)
            {
                throw new NetworkException(string.Format("Remoting error while Connecting: {0}", mediaSource.Name), e);
            }
            catch (Exception e)
            {
                throw new ServiceException(string.Format("Error while connecting: {0}", mediaSource.Name), e);
            }
        }

        public override void SyncDisconnect(int index)
        {
            try
            {
                DisplayServer.Disconnect(index);
            }
            catch (System.Web.Services.Protocols.SoapException e)
            {
                throw new NetworkException(string.Format("Remoting error while Disconnecting panel: {0}", index), e);
            }
            catch (Exception e)
            {
                throw new ServiceException(string.Format("Error while disconnecting panel: {0}", index), e);
            }
        }
        #endregion
    }
}

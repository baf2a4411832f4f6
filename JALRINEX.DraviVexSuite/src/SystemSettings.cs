/*
 * Seeds a server device with default setting values and reads one setting back for the local
 * machine. SetSystemSettings builds a tag-to-default table, then either wipes the device's
 * parameters and writes every default, or fills in only tags whose current value is null.
 * GetSystemSetting prefers a client device whose network address equals one of this machine's
 * addresses and falls back to the first server device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using JaldeMex.CCTV;
using JaldeMex.CCTV.Client;

namespace JALRINEX.DraviVexSuite
{
    public static class SystemSettings
    {
        public static RCDevice SetSystemSettings(RCDevice servDevice, bool reset)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();

            dict[Const.Params.InactivityTimeout] = 600;
            dict[Const.Params.KeepAspectRatio] = true;
            dict[Const.Params.PasswordExpiry] = 30;
            dict[Const.Params.PasswordHistoryCount] = 6;
            dict[Const.Params.PasswordReminder] = 5;
            dict[Const.Params.PTZTimeout] = 10;
            dict[Const.Params.SnapshotLocation] = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PRIVAZA");
            dict[Const.Params.MaxCPUUsage] = 80;
            dict[Const.Params.PlaybackOffsetTime] = 120;
            dict[Const.Params.ShowWatermark] = true;
            dict[Const.Params.LoadPersistedLayout] = true;
            dict[Const.Params.ShowCameraTitle] = true;

            // Clearing first means the loop writes every default, and any parameter not in the
            // table is gone after a reset.
            if (reset)
                servDevice.ClearParams();

            foreach (string key in dict.Keys)
            {
                // Without reset, existing values win: a device with InactivityTimeout already 300
                // keeps it, while a missing KeepAspectRatio gets true.
                if (reset || servDevice[key] == null)
                    servDevice.SetParam(key, dict[key]);
            }

            // Returns the same instance it was given, now changed.
            return servDevice;
        }

        public static RCParam GetSystemSetting(RCDeviceClient DeviceClient, string paramName)
        {
            RCDeviceQuery deviceQuery = new RCDeviceQuery();
            RCParam setting = null;

            deviceQuery.DeviceTypes = new string[] { "PelviVel.Devices.Type.Client" };
            RCDevice[] clientTypes = DeviceClient.QueryDevices(deviceQuery);
            foreach(RCDevice client in clientTypes)
            {
                // The empty host name resolves the local machine's addresses. The break only
                // leaves the inner loop, so a later matching client overwrites an earlier result,
                // including with null. A client without an address matches none.
                foreach(IPAddress ip in Dns.GetHostAddresses(""))
                    if(client["PelviVel.Devices.Param.NetworkAddress.String"] != null && client["PelviVel.Devices.Param.NetworkAddress.String"].AsString == ip.ToString())
                    {
                        setting = client[paramName];
                        break;
                    }
            }

            // Also taken when a matching client exists but lacks the parameter.
            if (setting == null)
            {
                deviceQuery.DeviceTypes = new string[] { "PelviVel.Devices.Type.Server" };
                RCDevice[] serverTypes = DeviceClient.QueryDevices(deviceQuery);
                if (serverTypes.Length > 0)
                {
                    // Uses whichever server the query returns first; with none, the result stays
                    // null.
                    RCDevice serverDevice = serverTypes[0];
                    setting = serverDevice[paramName];
                }
            }

            return setting;
        }
    }
}

/*
 * Base class for keyboard implementations. It keeps the keyboard's own device, a copy of the PTZ
 * devices it may steer, and a PTZ controller bound to the given server client, and hands them to
 * subclasses through protected members. A static helper checks whether a resource path names a
 * keyboard on this machine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galvoza.Core.Utilities;
using Galvoza.NetMedEx.Utility;
using JaldeMex.CCTV.Client;

namespace JaldeMex.CCTV.Keyboard
{
    /// <summary>
    /// 
    /// 各厂家键盘的实现需要从此类继承
    /// 
    /// </summary>
    public class RCKeyboard : BaseDisposable
    {
        RCDevice m_device = null;
        List<RCDevice> m_ptzDevices = null;
        RCPtzController m_ptzControl = null;
        public RCKeyboard(RCServerClient client, RCDevice device, RCDevice[] ptzDevices)
        {
            m_device = device;
            // The list constructor copies the array, so later changes to the caller's array do not
            // reach this list; a null array throws here.
            m_ptzDevices = new List<RCDevice>(ptzDevices);
            m_ptzControl = new RCPtzController();
            m_ptzControl.SetClient(client);
        }

        public static bool IsLocalKeyboard(string target, out string type, out int address)
        {
            System.Net.IPAddress local = NetNode.LocalAddress;
            ResPath path = new ResPath(target);
            // Needs at least five segments, with the local address second and "keyboard" third;
            // for example, segments [t, localIP, keyboard, x, 3] give type t and address 3, and
            // int.Parse throws if the fifth segment is not an integer.
            if (path.HopCount >=5 && path[1] == local.ToString() &&
                path[2] == "keyboard")
            {
                type = path[0];
                address = int.Parse(path[4]);
                return true;
            }

            type = string.Empty;
            address = -1;
            return false;
        }

        #region 提供下面保护方法，让继承使用

        protected RCPtzController PtzControl
        {
            get { return m_ptzControl; }
        }

        protected RCDevice[] GetPTZDevices()
        {
            // Returns null rather than an empty array when there are no PTZ devices, so callers
            // must check for null.
            if (m_ptzDevices.Count>0)
            {
                return m_ptzDevices.ToArray();
            }

            return null;
        }

        protected string GetStringParam(string name)
        {
            return m_device.GetStringValue(name, null);
        }

        protected void SetParam(RCParam param)
        {
            m_device[param.FullName] = param;
        }

        protected RCParam GetParam(string name)
        {
            return m_device[name];
        }

        protected string Username
        {
            get { return GetStringParam("PelviVel.Devices.Param.Username.String"); }
        }

        protected string Password
        {
            get { return GetStringParam("PelviVel.Devices.Param.Password.String"); }
        }

        #endregion
    }
}

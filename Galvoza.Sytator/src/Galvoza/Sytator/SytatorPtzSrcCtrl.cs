using System;
using System.Text;
using System.Collections.Generic;
using Galvoza.Shared;
using Galvoza.Core.Ptz;
using Galvoza.Core.Messaging;
using Galvoza.Core.Media;
using Galvoza.Core.Utilities;

namespace Galvoza.Sytator
{    
    public class SytatorPtzSrcCtrl : BaseHttpPtzSrcCtrl
    {
        /// <summary>
        /// Passes null and the "sytator" string to the base constructor, then registers
        /// OnKeyframeRequest and keeps the address, credentials, camera string and protocol for
        /// building requests.
        /// </summary>
        public SytatorPtzSrcCtrl(NetNode devAddr, string strUsername, string strPassword, string strCamera, WBProtocol protocol) :
			base(null, devAddr, strUsername, strPassword, "sytator")
		{
			SetKeyFrameRequestHandler(this.OnKeyframeRequest);
            m_devAddr = devAddr;
            m_strUserName = strUsername;
            m_strPassword = strPassword;
            m_nCamera = strCamera;
            m_nProto = protocol;
		}

        private void OnKeyframeRequest()
        {

        }

        /// <summary>
        /// Asks the device to list the "Version.firmware" parameter group and keeps the last
        /// dot-separated number of the value. For an answer of "Version.firmware=2.1.7", splitting
        /// at '=' gives "2.1.7", and splitting that at '.' gives "7", so m_nFirmwareVer becomes 7.
        /// A null or empty answer, or one without '=', leaves the field unchanged. A last segment
        /// that is not an integer makes int.Parse throw FormatException.
        /// </summary>
        private void CacheFirewareVersion()
        {
            string strKey = "Version.firmware";
            string strAnswer = GetFirewareVersion(
                string.Format(m_nProto == WBProtocol.NVC ? "/nvc-cgi/admin/param.cgi?action=list&group={0}" : 
                "/enc-cgi/admin/param.cgi?action=list&group={0}", strKey));
            if (!string.IsNullOrEmpty(strAnswer))
            {
                string[] vers = strAnswer.Split(new char[] { '=' });

                if (vers.Length >= 2)
                {
                    string[] valueArr = vers[1].Split(new char[] { '.' });
                    m_nFirmwareVer = int.Parse(valueArr[valueArr.Length - 1]);
                }
            }
        }

        /// <summary>
        /// Returns the body as ASCII text only when a response exists, its content type equals
        /// "text/plain" exactly, its status is 200 and its content is non-empty; in every other
        /// case it returns null. The using block disposes the response on both paths.
        /// </summary>
        private string GetFirewareVersion(string strUri)
        {
            using (WebMsgResponse http = GetResponse(strUri))
			{
                if (http != null && http.WebResponse.ContentType == "text/plain" && http.WebResponse.StatusCode == 200)
                {
                    if (http.WebResponse.Content != null && http.WebResponse.Content.Length > 0)
                    {
                        return Encoding.ASCII.GetString(http.WebResponse.Content.ToArray());
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Raw bytes produced by the selected PTZ protocol are not interpreted here; SetSerial
        /// sends them hex-encoded to the device's serial port.
        /// </summary>
        protected override void OnSendPtzData(object sender, byte[] buffer)
        {
            SetSerial(buffer);
        }

        /// <summary>
        /// Sends nothing to the device; it only requires a selected Protocol, throws
        /// ArgumentException without one, and reports success.
        /// </summary>
        protected override bool EnablePtzChannel()
        {
            if (Protocol == null)
                throw new ArgumentException("Protocol can not be null!");

            return true;
        }

        /// <summary>
        /// Performs the same Protocol check as EnablePtzChannel but reports false, and sends no
        /// request.
        /// </summary>
        protected override bool DisablePtzChannel()
        {
            if (Protocol == null)
                throw new ArgumentException("Protocol can not be null!");

            return false;
        }

        /// <summary>
        /// Returns a new array with "direct" appended to the caller's list, so the input array is
        /// left unchanged.
        /// </summary>
        protected override string[] FilterProtocols(string[] protocols)
        {
            List<string> protos = new List<string>(protocols);
            protos.Add("direct");
            return protos.ToArray();
        }

        protected override void InternalDispose(bool disposing)
        {
            base.InternalDispose(disposing);
        }

        /// <summary>
        /// Expects a double[] of at least three values: pan, tilt and zoom. It returns false when
        /// the control name differs or the value is not a double[], and a shorter array throws
        /// IndexOutOfRangeException. Each axis is clamped to [-100, 100] and then truncated toward
        /// zero. For example, {150.7, -3.9, 0} becomes "cpantiltzoommove=100,-3,0". Unlike SetPtz,
        /// this path carries no ptzid parameter.
        /// </summary>
        [PtzControl("PTZ_SetDirection")]
        private object SetDirection(string control, Object value)
        {
            double[] argvs = value as double[];
            if (control != "PTZ_SetDirection" || argvs == null)
                return false;

            StringBuilder url = new StringBuilder();
            if (m_nProto == WBProtocol.NVC)
                url.Append("/nvc-cgi/ptz/ptz2.fcgi?");
            else
                url.Append("/enc-cgi/ptz/ptz2.cgi?");
            double pan = argvs[0], tilt = argvs[1], zoom = argvs[2];
            if (pan < -100)
                pan = -100;
            else if (pan > 100)
                pan = 100;

            if (tilt < -100)
                tilt = -100;
            else if (tilt > 100)
                tilt = 100;

            if (zoom < -100)
                zoom = -100;
            else if (zoom > 100)
                zoom = 100;

            url.Append(string.Format("cpantiltzoommove={0},{1},{2}", (int)pan, (int)tilt, (int)zoom));
            SendRequest(url.ToString());

            return true;
        }

        /// <summary>
        /// This handler and the five menu handlers below ignore both arguments, send
        /// menu=&lt;action&gt; through SetPtz and return true.
        /// </summary>
        [PtzControl("PTZ_MenuDisplayMenu")]
        private object MenuDisplay(string control, Object value)
        {
            SetPtz("menu", "open");
            return true;
        }

        [PtzControl("PTZ_MenuSelectItem")]
        private object MenuSelect(string control, Object value)
        {
            SetPtz("menu", "enter");
            return true;
        }

        [PtzControl("PTZ_MenuMoveUp")]
        private object MenuUp(string control, Object value)
        {
            SetPtz("menu", "up");
            return true;
        }

        [PtzControl("PTZ_MenuMoveDown")]
        private object MenuDown(string control, Object value)
        {
            SetPtz("menu", "down");
            return true;
        }

        [PtzControl("PTZ_MenuMoveLeft")]
        private object MenuLeft(string control, Object value)
        {
            SetPtz("menu", "left");
            return true;
        }

        [PtzControl("PTZ_MenuMoveRight")]
        private object MenuRight(string control, Object value)
        {
            SetPtz("menu", "right");
            return true;
        }

        /// <summary>
        /// Reports a fixed count of 10 presets, or 0 when called with another control name.
        /// </summary>
        [PtzControl("PTZ_PresetGetCount")]
        private object PresetGetCount(string control, Object value)
        {
            if (control != "PTZ_PresetGetCount")
                return 0;

            return 10;
        }

        /// <summary>
        /// Unboxes value straight to int, so a null or a boxed value of another type (for example
        /// long) throws. Preset 3 sends "...ptzid=1&amp;gotodevicepreset=3".
        /// </summary>
        [PtzControl("PTZ_PresetSeekPreset")]
        private object PresetSeekPreset(string control, Object value)
        {
			if (control != "PTZ_PresetSeekPreset")
				return false;

            int presetNum = (int)value;

            SetPtz("gotodevicepreset", string.Format("{0}", presetNum));

            return true;
        }

        /// <summary>
        /// Sends storedevicepreset with the number, which must be a boxed int as in
        /// PresetSeekPreset.
        /// </summary>
        [PtzControl("PTZ_PresetDefinePreset")]
        private object PresetDefinePreset(string control, Object value)
        {
			if (control != "PTZ_PresetDefinePreset")
				return false;

            int presetNum = (int)value;

            SetPtz("storedevicepreset", string.Format("{0}", presetNum));

            return true;
        }

        /// <summary>
        /// Focus uses continuous moves: +100 for near, -100 for far, and 0 in FocusStop. The
        /// handler returns SetPtz's result.
        /// </summary>
        [PtzControl("PTZ_FocusNear")]
        private object FocusNear(string control, Object value)
        {
			if (control != "PTZ_FocusNear")
				return false;

            return SetPtz("cfocusmove", "100");
        }
        
        [PtzControl("PTZ_FocusFar")]
        private object FocusFar(string control, Object value)
        {
			if (control != "PTZ_FocusFar")
				return false;

            return SetPtz("cfocusmove", "-100");
        }

        /// <summary>
        /// Unlike the near and far handlers, this one does not check the control name.
        /// </summary>
        [PtzControl("PTZ_FocusStop")]
        private object FocusStop(string control, Object args)
        {
            return SetPtz("cfocusmove", "0");
        }

        [PtzControl("PTZ_AutoFocusOff")]
        private object AutoFocusOff(string control, Object value)
        {
			if (control != "PTZ_AutoFocusOff")
				return false;

            return SetPtz("autofocus", "0");
        }

        [PtzControl("PTZ_AutoFocusOn")]
        private object AutoFocusOn(string control, Object value)
        {
			if (control != "PTZ_AutoFocusOn")
				return false;

            return SetPtz("autofocus", "1");
        }

        /// <summary>
        /// Passes an already formed "stepmove=irisclose" pair to the one-argument SetPtz overload.
        /// </summary>
        [PtzControl("PTZ_IrisClose")]
        private object IrisClose(string control, Object value)
        {
			if (control != "PTZ_IrisClose")
				return false;

            return SetPtz("stepmove=irisclose");
        }

        [PtzControl("PTZ_IrisOpen")]
        private object IrisOpen(string control, Object value)
        {
			if (control != "PTZ_IrisOpen")
				return false;

            return SetPtz("stepmove=irisopen");
        }

        [PtzControl("PTZ_IrisStop")]
        private object IrisStop(string control, Object args)
        {
            return SetPtz("cpantiltmovemove", "0");
        }

        /// <summary>
        /// autoiris=0 turns it off and autoiris=1 turns it on; AutoIrisOn below sends the latter.
        /// </summary>
        [PtzControl("PTZ_AutoIrisOff")]
        private object AutoIrisOff(string control, Object value)
        {
			if (control != "PTZ_AutoIrisOff")
				return false;

            return SetPtz("autoiris", "0");
        }

        [PtzControl("PTZ_AutoIrisOn")]
        private object AutoIrisOn(string control, Object value)
        {
			if (control != "PTZ_AutoIrisOn")
				return false;

            return SetPtz("autoiris", "1");
        }

        /// <summary>
        /// Sends zero speeds on all three axes, which is the same request as a centred
        /// SetDirection.
        /// </summary>
        [PtzControl("PTZ_AutoPanOff")]
        private object AutoPanOff(string control, Object value)
        {
			if (control != "PTZ_AutoPanOff")
				return false;

            return SetPtz("cpantiltzoommove", "0,0,0");
        }

        /// <summary>
        /// Starts a continuous pan at speed 10 with no tilt or zoom.
        /// </summary>
        [PtzControl("PTZ_AutoPanOn")]
        private object AutoPanOn(string control, Object value)
        {
			if (control != "PTZ_AutoPanOn")
				return false;

			return SetPtz("cpantiltzoommove", "10,0,0");
		}

        /// <summary>
        /// Appends the HexEncoding form of the bytes as the write parameter. It returns true
        /// whatever SendRequest does.
        /// </summary>
        private object SetSerial(byte[] abSerialData)
        {
            StringBuilder url = new StringBuilder();
            if (m_nProto == WBProtocol.NVC)
                url.Append("nvc-cgi/ptz/serial2.fcgi?write=");
            else
                url.Append("enc-cgi/ptz/serial2.cgi?write=");
            string strSerial = HexEncoding.ToString(abSerialData);
            url.Append(strSerial);
            SendRequest(url.ToString());

            return true;
        }

        /// <summary>
        /// Appends a caller-built "name=value" pair after "ptzid=1&amp;". It returns false only for
        /// a null or empty command and otherwise true, without checking what the request produced.
        /// </summary>
        private object SetPtz(string strPtzCmd)
        {
            if (string.IsNullOrEmpty(strPtzCmd))
                return false;
            StringBuilder url = new StringBuilder();
            if (m_nProto == WBProtocol.NVC)
                url.Append("/nvc-cgi/ptz/ptz2.fcgi?ptzid=1&");
            else
                url.Append("/enc-cgi/ptz/ptz2.cgi?ptzid=1&");
            url.Append(strPtzCmd);
            SendRequest(url.ToString());
          
            return true;
        }

        /// <summary>
        /// Only value is checked for empty, and neither part is URL-encoded. For example,
        /// ("autofocus", "1") with NVC builds "/nvc-cgi/ptz/ptz2.fcgi?ptzid=1&amp;autofocus=1".
        /// </summary>
        private object SetPtz(string param, string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            StringBuilder url = new StringBuilder();
            if (m_nProto == WBProtocol.NVC)
                url.Append("/nvc-cgi/ptz/ptz2.fcgi?ptzid=1&");
            else
                url.Append("/enc-cgi/ptz/ptz2.cgi?ptzid=1&");
            url.Append(param);
            url.Append("=");
            url.Append(value);
            SendRequest(url.ToString());

            return true;
        }

        /// <summary>
        /// These fields are set once in the constructor. m_nProto is read by every request builder
        /// to choose the path family.
        /// </summary>
        Galvoza.Core.Utilities.NetNode m_devAddr;
        string m_strUserName;
        string m_strPassword;
        string m_nCamera;
        WBProtocol m_nProto;

        const int REQUIRED_MIN_FIRWARE_VER = 641;
        /// <summary>
        /// Written only by CacheFirewareVersion and stays 0 until that method parses a number.
        /// </summary>
        int m_nFirmwareVer;
    }
}

/*
 * Sends pan-tilt-zoom commands to the camera by forwarding each serial buffer from the base class
 * as a hex string in an HTTP request for the RS-485 output. Protocol lists pass through
 * unfiltered.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

using Galvoza.Core;
using Galvoza.Core.Ptz;
using Galvoza.Core.Utilities;
using Galvoza.Core.Media;

namespace Galvoza.Lanririx
{
    class LanririxPtzSrcCtrl
        : BaseHttpPtzSrcCtrl
    {
        public LanririxPtzSrcCtrl(NetNode devAddr, string strUsername, string strPassword,
            string strCamera)
            : base(null, devAddr, strUsername, strPassword, "Lanririx")
        {
        }

        private object SetSerial(byte[] abSerialData)
        {
            StringBuilder strRequest = new StringBuilder();

            strRequest.Append("/vb.htm?language=ie&rs485output=");

            // The bytes are hex-encoded into the query string. The method returns true without
            // checking the request's outcome.
            string strData = HexEncoding.ToString(abSerialData);
            strRequest.Append(strData);

            SendRequest(strRequest.ToString());
            return true;
        }
    
        protected override void OnSendPtzData(Object sender, byte[] buffer)
        {
            SetSerial(buffer);
        }

        protected override string[] FilterProtocols(string[] protocols)
        {
            return protocols;
        }
    }
}

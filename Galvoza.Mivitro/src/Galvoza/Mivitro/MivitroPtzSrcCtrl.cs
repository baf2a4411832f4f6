/*
 * Turns pan, tilt and zoom direction vectors into HTTP requests for the camera's PTZ CGI.
 * SetDirection checks the control name and the value type, then SendPtzVectors builds the query
 * under a lock and passes it to the base class's SendRequest.
 */
using System;
using System.Globalization;
using System.Net;
using System.Linq;
using System.Text;

using Galvoza.Shared;
using Galvoza.Core.Utilities;
using Galvoza.Core.Ptz;
using Galvoza.Core.Media;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Mivitro
{
    internal class MivitroPtzSrcCtrl : BaseHttpPtzSrcCtrl
    {
        #region Private Members

        private NetNode m_dest;
        private string m_username;
        private string m_password;
        private string m_camera;

        private SafeLock m_lock = new SafeLock();

        #endregion Private Members

        internal MivitroPtzSrcCtrl(KeyframeRequestHandler handler,
                                      NetNode device,
                                      string username, string password,
                                      string camera)
            : base(handler, device, username, password, "mivitro")
        {
            m_dest = device;
            m_username = username;
            m_password = password;
            m_camera = camera;

            // A port of 0 is treated as unset and replaced with the HTTP default, 80.
            if (m_dest.Port == 0)
                m_dest.Port = 80;
        }

        #region Private Methods

        private void SendPtzVectors(double[] vects)
        {
            // Building the URL and sending it happen inside the lock, so concurrent direction
            // changes go out one request at a time.
            using (IDisposable se = m_lock.Enter())
            {
                System.Text.StringBuilder buf =
                    new System.Text.StringBuilder();

                // Build URL:
                buf.Append("/com/ptz.cgi?camera=");
                buf.Append(m_camera);

                // The array must hold at least three values in pan, tilt, zoom order; a shorter
                // array throws IndexOutOfRangeException here.
                double pan = vects[0];
                double tilt = vects[1];
                // Only the sign of zoom matters below: any positive value sends rzoom=-5000.0, any
                // negative value sends 5000.0, and zero sends 0.0.
                double zoom = vects[2];

                // add type
                buf.Append("&type=persec");
                // add movemode
                buf.Append("&movemode=pzoom");
                
                // Append pan
                // Note that Mivitro's pan left is a positive number.
                // OpenEyes thinks panning left is a negative number
                // so hence the reason for multiplying by -1
                pan = Math.Round(pan * -1, 2);
                // For example, a pan of 0.456 becomes -0.46 after negation and rounding. The
                // invariant culture writes it with a dot even where the local decimal separator is
                // a comma.
                buf.AppendFormat(CultureInfo.InvariantCulture, "&rpan={0}", pan);

                // Append tilt
                tilt = Math.Round(tilt, 2);
                buf.AppendFormat(CultureInfo.InvariantCulture, "&rtilt={0}", tilt);

                // Append zoom
                if (zoom > 0)
                    buf.Append("&rzoom=-5000.0");
                else if (zoom < 0)
                    buf.Append("&rzoom=5000.0");
                else
                    buf.Append("&rzoom=0.0");

                // Send request
                SendRequest(buf.ToString());
            }
        }

        #endregion Private Methods

        #region Controls

        [PtzControlAttribute("PTZ_SetDirection")]
        private object SetDirection(string control, object value)
        {
            // The value arrives as an object. The as-cast gives null for anything but a double[],
            // so bad input returns false instead of throwing.
            double[] vectors = value as double[];
            if (control != "PTZ_SetDirection" ||
                  (vectors == null))
            {
                return false;
            }

            SendPtzVectors(vectors);
            return true;
        }

        #endregion Controls
    }
}

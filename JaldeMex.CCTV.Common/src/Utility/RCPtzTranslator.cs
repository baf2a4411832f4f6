/*
 * Adapts an IPTZControl to IRCPtzProvider. Most members forward directly, while connecting and
 * disconnecting become "PTZ_EnablePTZ" control calls with true or false. All members are explicit
 * interface implementations, so they are reachable only through an IRCPtzProvider reference.
 */
using System;
using Galvoza.Core.Ptz;
using Galvoza.Core.Data;

namespace JaldeMex.CCTV.Utility {
    public class RCPtzTranslator : IRCPtzProvider {

        private IPTZControl m_ptz;

        public RCPtzTranslator(IPTZControl ptz) {
            // A null control is rejected with ArgumentException rather than ArgumentNullException.
            if (ptz == null) throw new ArgumentException("IPTZControl not supplied");
            m_ptz = ptz;
        }

        bool IRCPtzProvider.IsConnected {
            get {
                // Short-circuiting means the state control is not queried when the device is not
                // capable; a non-boolean result would throw InvalidCastException.
                return (m_ptz.IsCapable && (Boolean)m_ptz.Control("PTZ_GetPTZState", null));
            }
        }

        bool IRCPtzProvider.IsConnecting {
            get { return false; }
        }
        
        string IRCPtzProvider.Target {
            get { return ""; }
        }

        bool IRCPtzProvider.AreControlsSupported(params string[] controls) {
            return m_ptz.AreControlsSupported(controls);
        }

        void IRCPtzProvider.Connect(string target) {
    
            // The target is ignored. A null or false result throws, and a non-boolean result fails
            // the cast.
            Object retVal = m_ptz.Control("PTZ_EnablePTZ", true);
            if (retVal == null || !(Boolean)retVal)
                throw new Exception("Unable to Enable PTZ");

        }

        /// <summary>
        /// The options are ignored. The cast is needed because an explicit implementation cannot be
        /// called on this directly.
        /// </summary>
        void IRCPtzProvider.Connect(string target, params NamedValue[] options) {
            ((IRCPtzProvider)this).Connect(target);
        }

        object IRCPtzProvider.Control(string control, object args) {
            return m_ptz.Control(control, args);
        }

        void IRCPtzProvider.Disconnect() {

            Object retVal = m_ptz.Control("PTZ_EnablePTZ", false);
            if (retVal == null || !(Boolean)retVal)
                throw new Exception("Unable to Disable PTZ");

        }

        bool IRCPtzProvider.SetAddress(int address) {
            return m_ptz.SetAddress(address);
        }

        bool IRCPtzProvider.SetDirection(double pan, double tilt, double zoom) {
            return m_ptz.SetDirection(pan, tilt, zoom);
        }

        bool IRCPtzProvider.SetProtocol(string type) {
            return m_ptz.SetProtocol(type);
        }
    }
}

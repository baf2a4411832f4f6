/*
 * Configuration service for a recognition device. GetParams builds a new parameter group from the
 * name "recog" on every call, and SetParams accepts a group without acting on it.
 */
using JaldeMex.CCTV;
using JaldeMex.CCTV.NetDevice.RapidRecog;

namespace JaldeMex.CCTV.NetDevice.Galvoza
{
    internal class RapidRecogConfigSvc : RCNetServiceBase, IRCConfigService, IRCNetDevService
    {        
        #region IRCConfigService Members

        public JaldeMex.CCTV.RCParamGroup GetParams()
        {
            return new RCParamGroup("recog", "recog");
        }

        public void SetParams(JaldeMex.CCTV.RCParamGroup paramgroup)
        {
            
        }

        #endregion

        private RapidRecogServer m_recogServer;
        private RapidRecogDevice m_recogDev;

        public RapidRecogConfigSvc(RapidRecogDevice dev, RapidRecogServer server)
            : base(typeof(IRCConfigService))
        {
            m_recogServer = server;
            m_recogDev = dev;

        }
    }
}

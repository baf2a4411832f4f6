/*
 * A recorded-stream source that reports itself as not live and uses the session as its control
 * interface. It hands sink control and media packets to the base behaviour unchanged.
 */
using System;
using System.Net.Sockets;


using Galvoza.Core.Utilities;
using Galvoza.Core.Media;



namespace Galvoza.Ixravel
{
    internal class IxravelRecSrc : IxravelBaseSrc
    {
        public IxravelRecSrc(MediaDescription medDesc, string strSourceID, string strCameraID, IxravelSession session, ISourceTable srcTable) :
            base(medDesc, strSourceID, strCameraID, session, srcTable)
        {
            RxTimeout = -1;

            SetControlInterface(session);
        }

        protected override bool LiveSource
        {
            get
            {
                return false;
            }
        }

        internal override void SendSnkCtrl(MediaSnkCtrl snkctrl, object objState)
        {
            // Passes the control straight to every attached sink through ControlSinks.
            ControlSinks(snkctrl, objState);
        }

        public override void SendMediaPacket(MediaPacket mPacket, DateTime rcvTime)
        {
            base.SendMediaPacket(mPacket, rcvTime);
        }                
    }
}

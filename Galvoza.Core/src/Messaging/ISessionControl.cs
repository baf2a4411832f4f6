using System;

namespace Galvoza.Core.Messaging {
    /// <remarks>Session control doesn't have to be messaging.</remarks>
    public interface ISessionControl : IDisposable {
        string ControlName { get; }
        /// <summary>
        /// nMsgID is supplied by the caller, so it can be used to match a reply to its request.
        /// </summary>
        bool SendControlMessage(IMessage ctrlMsg, MsgRspHandler rspHandler, int nMsgID);
        event OnMessage OnMessageHandler;
    }
}

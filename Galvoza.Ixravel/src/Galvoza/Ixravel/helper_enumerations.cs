/*
 * Session kinds used when opening device connections, plus session lifecycle states.
 */
namespace Galvoza.Ixravel
{
    enum IxravelSessionType
    {
        LIVE = 0,
        CONTROL = 1
    }

    internal enum IxravelSessionState
    {
        IDLE,
        CONNECTED,
        STREAMING,
        PAUSED,            
    }
}

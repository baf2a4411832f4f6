/*
 * Byte outcome of a connection attempt; a bad password has its own code, 2, apart from a plain
 * rejection.
 */
namespace Galvoza.Core.Messaging
{
    public enum KTConnectionResult : byte
    {
        REJECTED = 0,
        ACCEPTED = 1,
        INVALID_PASSWORD = 2,
    }
}

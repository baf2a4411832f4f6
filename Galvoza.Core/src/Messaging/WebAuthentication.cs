/*
 * Ushort codes zero to two for the HTTP authentication schemes none, Basic and Digest.
 */
namespace Galvoza.Core.Messaging
{
    public enum WebAuthentication : ushort
    {
        AUTH_NONE = 0,
        AUTH_BASIC = 1,
        AUTH_DIGEST = 2
    }
}

/*
 * Byte order choice; values start at one, so zero names neither order.
 */
namespace Galvoza.Core.Messaging
{
    public enum LayoutOrder
    {
        BIG_ENDIAN = 1, 
        LITTLE_ENDIAN = 2
    }
}

/*
 * Byte image size codes, from LARGE at zero to TINY at four.
 */
namespace Galvoza.Core.Messaging {
    public enum ImageSize : byte {
        LARGE = 0,
        COMPACT = 1,
        MEDIUM = 2,
        SMALL = 3,
        TINY = 4
    }
}

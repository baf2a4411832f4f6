/*
 * Suffix kinds, numbered zero to three: none, space, newline or field name.
 */
namespace Galvoza.Core.Messaging {
    public enum MsgSuffix : uint {
        MS_NONE = 0,
        MS_SPACE = 1,
        MS_NEWLINE = 2,
        MS_FIELDNAME = 3
    }
}

/*
 * Line ending choice, numbered zero to two: none, LF or CRLF.
 */
namespace Galvoza.Core.Utilities
{
    public enum TMBEOL : int {
        NONE = 0,
        LF = 1,
        CRLF = 2
    }
}

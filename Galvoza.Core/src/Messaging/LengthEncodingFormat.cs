/*
 * How a length prefix is written: not at all, in one, two or four fixed bytes, or in a variable
 * number.
 */
namespace Galvoza.Core.Messaging
{
    public enum LengthEncodingFormat
    {
        NoEncoding,
        OneByteEncoded,
        TwoByteEncoded,
        FourByteEncoded,
        VariableByteEncoded
    }
}

/*
 * Each value is the standard code page number of the named text encoding.
 */
namespace Galvoza.Core.Messaging
{
    public enum StringEncoding : int
    {
        ASCII = 20127, 
        UNICODE = 1200,
        UTF7 = 65000,
        UTF8 = 65001,
    }
}

/*
 * Empty sealed placeholder type with only a parameterless constructor.
 */
namespace Galvoza.Core.Media.Mpeg2TS
{
    public sealed class Mapping
    {
        public Mapping()
        { }
    }
}

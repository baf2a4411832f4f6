/*
 * Defines the tkhd atom, with version and flags, a 32-bit TrackID and a 64-bit Duration.
 */
namespace Galvoza.Core.Media.Recording
{
    class TkhdAtom : MediaAtom
    {
        public TkhdAtom()
            : base("tkhd")
        {
            AddVersionAndFlags();

            AddProperty(new MediaIntegerU32Property("TrackID", this));
            AddProperty(new MediaIntegerU64Property("Duration", this));
        }
    }
}

/*
 * Builds an "mvhd" atom: version and flags, then a 32-bit time scale and a 64-bit duration.
 */
namespace Galvoza.Core.Media.Recording
{
	/// <summary>
	/// Summary description for MvhdAtom.
	/// </summary>
	class MvhdAtom : MediaAtom
	{
		public MvhdAtom() : base("mvhd")
		{
			AddVersionAndFlags() ;
			AddProperty(new MediaIntegerU32Property("TimeScale",this)) ;
			AddProperty(new MediaIntegerU64Property("Duration",this)) ;
		}
	}
}

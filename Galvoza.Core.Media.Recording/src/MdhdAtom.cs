/*
 * Builds an "mdhd" atom: version and flags, then a 32-bit time scale and a 64-bit duration.
 */
namespace Galvoza.Core.Media.Recording
{
	/// <summary>
	/// Summary description for MdhdAtom.
	/// </summary>
	class MdhdAtom : MediaAtom
	{
		public MdhdAtom() : base("mdhd")
		{
			AddVersionAndFlags() ;
			AddProperty(new MediaIntegerU32Property("TimeScale",this)) ;
			AddProperty(new MediaIntegerU64Property("Duration",this)) ;
		}
	}
}

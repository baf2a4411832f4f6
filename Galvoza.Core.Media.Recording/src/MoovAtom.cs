namespace Galvoza.Core.Media.Recording
{
	/// <summary>
	/// Movie atom of a meta chunk: the movie header and one trak per track.
	/// </summary>
	class MoovAtom : MediaAtomContainer
	{
		public MoovAtom() : base("moov")
		{
			ExpectChildAtom("mvhd",true,false) ;
			ExpectChildAtom("trak",false,true) ;
		}
	}
}

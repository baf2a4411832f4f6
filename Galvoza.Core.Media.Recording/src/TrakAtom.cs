namespace Galvoza.Core.Media.Recording
{
	/// <summary>
	/// Track atom: the track header and the media atom.
	/// </summary>
	class TrakAtom : MediaAtomContainer
	{
		public TrakAtom() : base("trak")
		{
			ExpectChildAtom("tkhd",true,false) ;
			ExpectChildAtom("mdia",true,false) ;
		}
	}
}

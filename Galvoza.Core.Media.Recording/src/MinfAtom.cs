namespace Galvoza.Core.Media.Recording
{
	/// <summary>
	/// Summary description for MinfAtom.
	/// </summary>
	class MinfAtom : MediaAtomContainer
	{
		public MinfAtom() : base("minf")
		{
			ExpectChildAtom("dinf",true,false) ;
			ExpectChildAtom("stbl",true,false) ;
		}
	}
}

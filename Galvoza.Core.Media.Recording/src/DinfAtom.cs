namespace Galvoza.Core.Media.Recording
{
	/// <summary>
	/// Data information atom: holds the data reference atom.
	/// </summary>
	class DinfAtom : MediaAtomContainer
	{
		public DinfAtom() : base("dinf")
		{
			ExpectChildAtom("dref",true,false) ;
		}
	}
}

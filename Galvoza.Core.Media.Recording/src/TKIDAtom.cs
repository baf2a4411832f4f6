/*
 * Builds a "tkid" atom with no version and flags: an entry count, followed by that many rows of
 * track id, start sample id and 64-bit duration.
 */
namespace Galvoza.Core.Media.Recording
{
	/// <summary>
	/// Summary description for TKIDAtom.
	/// </summary>
	class TkidAtom : MediaAtom
	{
		public TkidAtom() : base ("tkid")
		{
			MediaIntegerU32Property		pCount = new MediaIntegerU32Property("EntryCount",this) ;
			AddProperty(pCount);

			MediaTableProperty		pTable = new MediaTableProperty("Entries",this,pCount) ;
			AddProperty(pTable) ;

			pTable.AddValue(new MediaIntegerU32Property("TrackID",this)) ;
			pTable.AddValue(new MediaIntegerU32Property("StartSampleID",this)) ;
			pTable.AddValue(new MediaIntegerU64Property("Duration",this)) ;
		}
	}
}

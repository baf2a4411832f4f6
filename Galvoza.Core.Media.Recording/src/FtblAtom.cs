/*
 * Declares an "ftbl" container atom whose properties are laid out in the order they are added:
 * version and flags, creation time, time scale, track count and duration, then an entry count
 * followed by a table of file-offset and dref-index rows sized by that count.
 */
namespace Galvoza.Core.Media.Recording
{
	/// <summary>
	/// Summary description for FtblAtom.
	/// </summary>
	class FtblAtom : MediaAtomContainer
	{
		public FtblAtom() : base("ftbl")
		{
			AddVersionAndFlags() ;
			AddProperty(new MediaIntegerU64Property("CreationTime",this)) ;
			AddProperty(new MediaIntegerU32Property("TimeScale",this)) ;
			AddProperty(new MediaIntegerU16Property("TrackCount",this)) ;
			AddProperty(new MediaIntegerU64Property("MovieDuration",this)) ;

			MediaIntegerU32Property		pCount = new MediaIntegerU32Property("EntryCount",this) ;
			AddProperty(pCount);

			MediaTableProperty		pTable = new MediaTableProperty("Entries",this,pCount) ;
			AddProperty(pTable) ;
			pTable.AddValue(new MediaIntegerU64Property("FileOffset",this)) ;
			pTable.AddValue(new MediaIntegerU32Property("DrefIndex",this)) ;

			// Children
			ExpectChildAtom("tinf",true,false) ;
			ExpectChildAtom("tkid",false,true) ;
		}
		public override void Generate()
		{
			lock (SyncRoot)
			{
				// base.Generate runs first, so the fresh timestamp written afterwards replaces
				// whatever CreationTime held.
				base.Generate();
				// Update creation time
				ulong	nCreateTime = MediaTime.GetAbsTimestamp();
				((MediaIntegerU64Property)m_PropertyTable["CreationTime"]).SetValue(nCreateTime);
			}
		}

	}
}

namespace Galvoza.Core.Media.Recording
{
	/// <summary>
	/// Sample size atom: a size shared by all samples, or 0 and one SampleSize row per sample,
	/// with the row count in SampleCount.
	/// </summary>
	class StszAtom : MediaAtom
	{
		public StszAtom() : base("stsz")
		{
			AddVersionAndFlags() ;
			AddProperty(new MediaIntegerU32Property("FixedSampleSize",this)) ;

			MediaIntegerU32Property		pCount = new MediaIntegerU32Property("SampleCount",this) ;
			AddProperty(pCount);

			MediaTableProperty		pTable = new MediaTableProperty("Entries",this,pCount) ;
			AddProperty(pTable) ;
			pTable.AddValue(new MediaIntegerU32Property("SampleSize",this)) ;
		}
	}
}

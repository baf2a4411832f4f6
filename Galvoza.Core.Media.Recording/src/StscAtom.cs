/*
 * Defines an "stsc" atom whose table maps runs of chunks to a samples-per-chunk count and a
 * description index. It also has an implicit FirstSample column that ReadAtom fills by
 * computation. ReadAtom derives each row's first sample id from StartId and the chunk runs.
 * WriteAtom stores the first row's FirstSample value back into StartId before writing.
 */
using System;

namespace Galvoza.Core.Media.Recording
{
	/// <summary>
	/// Summary description for StscAtom.
	/// </summary>
	class StscAtom : MediaAtom
	{
		public StscAtom() : base ("stsc")
		{
			AddVersionAndFlags() ;
			AddProperty(new MediaIntegerU32Property("StartId",this)) ;

			MediaIntegerU32Property		pCount = new MediaIntegerU32Property("EntryCount",this) ;
			AddProperty(pCount);

			MediaTableProperty		pTable = new MediaTableProperty("Entries",this,pCount) ;
			AddProperty(pTable) ;

			pTable.AddValue(new MediaIntegerU32Property("FirstChunk",this)) ;
			pTable.AddValue(new MediaIntegerU32Property("SamplesPerChunk",this)) ;
			pTable.AddValue(new MediaIntegerU32Property("SampleDescriptionIndex",this)) ;

			MediaIntegerU32Property	firstSample = new MediaIntegerU32Property("FirstSample",this) ;
			firstSample.IsImplicit = true ;
			pTable.AddValue(firstSample) ;
		}

		// Overrides for this load/save process

		public override void WriteAtom()
		{
			lock(SyncRoot)
			{
				// Write Start Index
				MediaTableProperty		samplePerChunk = (MediaTableProperty)m_PropertyTable["Entries"] ;
				// Index 3 is FirstSample, the fourth column added in the constructor; with no
				// rows, StartId falls back to 1.
				MediaIntegerU32Property	firstSample = (MediaIntegerU32Property)samplePerChunk[3];
				MediaIntegerU32Property pStartId = (MediaIntegerU32Property)m_PropertyTable["StartId"];
				pStartId.SetValue(firstSample.Count > 0 ? firstSample.GetValue() : 1);

				// Dump the Atom
				base.WriteAtom();
			}
		}


		public override void ReadAtom()
		{
			lock(SyncRoot)
			{
				// Read Atom into memory
				base.ReadAtom();

				uint nTotalCount = 0 ;

				MediaIntegerU32Property		pCount = (MediaIntegerU32Property)m_PropertyTable["EntryCount"];
				MediaIntegerU32Property		pStartId = (MediaIntegerU32Property)m_PropertyTable["StartId"];
			
				nTotalCount = pCount.GetValue();
	
				MediaTableProperty			pTable = (MediaTableProperty)m_PropertyTable["Entries"];
			
				MediaIntegerU32Property		pFirstChunk = (MediaIntegerU32Property)pTable[0];
				MediaIntegerU32Property		pSamples = (MediaIntegerU32Property)pTable[1];
				MediaIntegerU32Property		pSampleIndex =(MediaIntegerU32Property)pTable[3];
				
				uint nSampleId ;
			
				nSampleId = pStartId.GetValue() ;

				// Each row's first sample id is the previous one plus the previous row's chunk
				// span times its samples per chunk; StartId 1, FirstChunk 1,3,6 and
				// SamplesPerChunk 4,2,5 give 1, 9, 15. The i < nTotalCount-1 check sits inside the
				// loop, so with zero rows that subtraction never runs.
				for (uint i = 0 ;  i < nTotalCount ; i++)
				{
					pSampleIndex.AddValue(nSampleId) ;

					// Change Start Index
					if (i < nTotalCount-1)	
						nSampleId+=(pFirstChunk.GetValue(i+1) - pFirstChunk.GetValue(i)) * pSamples.GetValue(i);
				}
				
				// Offsets are set only when a first row exists to read them from; for example,
				// FirstChunk 1 gives Offset 0.
				if (nTotalCount > 0)
				{
					pFirstChunk.Offset = pFirstChunk.GetValue() - 1 ; // We use a base 0 index internally
					pSampleIndex.Offset = pSampleIndex.GetValue() - 1 ; // We use a base 0 index internally
				}
			}
		}
	}
}

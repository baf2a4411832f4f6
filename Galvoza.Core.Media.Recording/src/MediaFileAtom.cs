/*
 * Declares the box layouts for recorded media files. Each constructor names a four-character atom
 * type and adds its properties in stored order: scalar fields, or a table whose row count comes
 * from a count property added just before it. Container atoms declare the child atoms they expect
 * instead.
 */
using Galvoza.Core.Logging;

namespace Galvoza.Core.Media.Recording {
	internal class StssAtom : MediaAtom {
		
		public StssAtom() 
			: base( "stss") {
			
			// Version and flags come first, so the entry count and the table are stored after
			// them.
			AddVersionAndFlags();

			MediaIntegerU32Property entryCount = 
				new MediaIntegerU32Property( "EntryCount", this );
			AddProperty( entryCount );

			// The table is built with the EntryCount property added just above, which links its
			// row count to that field; each entry holds one SampleNumber.
			MediaTableProperty trackEntryTable = 
				new MediaTableProperty( "Entries", this, entryCount );
			AddProperty( trackEntryTable );
			trackEntryTable.AddValue( new MediaIntegerU32Property( "SampleNumber", this ) );
		}
	}

	internal class Stts : MediaAtom {
		
		public Stts() 
			: base( "stts") {
			
			AddVersionAndFlags();

			MediaIntegerU32Property entryCount = 
				new MediaIntegerU32Property( "EntryCount", this );
			AddProperty( entryCount );

			MediaTableProperty trackEntryTable = 
				new MediaTableProperty( "Entries", this, entryCount );
			AddProperty( trackEntryTable );
			// Each entry pairs a sample count with a per-sample delta, in that order.
			trackEntryTable.AddValue( new MediaIntegerU32Property( "SampleCount", this ) );
			trackEntryTable.AddValue( new MediaIntegerU32Property( "SampleDelta", this ) );
		}
	}

	internal class HdlrAtom : MediaAtom {
		
		public HdlrAtom() 
			: base( "hdlr") {
			
			AddVersionAndFlags();

			AddProperty( new MediaIntegerU32Property( "HandlerType", this ) );
		}
	}

	internal class TinfAtom : MediaAtomContainer {
		
		public TinfAtom() 
			: base( "tinf") {

			// Unlike the other atoms here, no version and flags are added, so the count is the
			// first property.
			MediaIntegerU32Property entryCount = 
				new MediaIntegerU32Property( "EntryCount", this );
			AddProperty( entryCount );

			MediaTableProperty trackEntryTable = 
				new MediaTableProperty( "Entries", this, entryCount );
			AddProperty( trackEntryTable );
			trackEntryTable.AddValue( new MediaIntegerU32Property( "TrackID", this ) );
			trackEntryTable.AddValue( new MediaIntegerU32Property( "TotalNumberOfSamples", this ) );
			// TotalDuration is the only 64-bit column; the other five are 32-bit.
			trackEntryTable.AddValue( new MediaIntegerU64Property( "TotalDuration", this ) );
			trackEntryTable.AddValue( new MediaIntegerU32Property( "TrackType", this ) );
			trackEntryTable.AddValue( new MediaIntegerU32Property( "CompressionID", this ) );
			trackEntryTable.AddValue( new MediaIntegerU32Property( "TimeScale", this ) );

			ExpectChildAtom( "sdp ", false, true);
		}
	}

	internal class MdiaAtom : MediaAtomContainer {
		
		public MdiaAtom() 
			: base( "mdia") {

			ExpectChildAtom( "mdhd", true, false);
			ExpectChildAtom( "hdlr", true, false);
			ExpectChildAtom( "minf", true, false);
		}
	}
}//namespace Galvoza.Core.Media.Recording

/*
 * Builds a "co64" atom: version and flags, an EntryCount, and an Entries table whose row count
 * follows EntryCount, with each row holding one 64-bit ChunkOffset.
 */
using Galvoza.Core.Media;
using Galvoza.Core.Media.Recording;

namespace Galvoza.Core.Media.Recording
{
	/// <summary>
	/// Summary description for StcoAtom.
	/// </summary>
	internal class StcoAtom : MediaAtom
	{
		public StcoAtom() : base("co64")
		{
			AddVersionAndFlags();

			MediaIntegerU32Property pEntryCount = new MediaIntegerU32Property("EntryCount", this);
			AddProperty(pEntryCount);

			MediaTableProperty tableEntries = new MediaTableProperty("Entries", this, pEntryCount);
			AddProperty(tableEntries);

			tableEntries.AddValue(new MediaIntegerU64Property("ChunkOffset", this));
		}
	}
}

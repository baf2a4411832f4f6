/*
 * Models the "dref" container, which holds version and flags, an EntryCount, and any number of
 * optional, repeatable "url " children.
 */
using Galvoza.Core.Media;
using Galvoza.Core.Media.Recording;

namespace Galvoza.Core.Media.Recording
{
	internal class DrefAtom : MediaAtomContainer
	{
		public DrefAtom() : base("dref")
		{
			AddVersionAndFlags();

			MediaIntegerU32Property pEntryCount = new MediaIntegerU32Property("EntryCount", this);
			AddProperty(pEntryCount);

			ExpectChildAtom("url ", false, true);
		}

		public override void ReadAtom()
		{
			lock(SyncRoot)
			{
				base.ReadAtom ();

				// Update 'EntryCount'
				MediaIntegerU32Property pEntryCount = (MediaIntegerU32Property)(m_PropertyTable["EntryCount"]);
				// After a read, EntryCount is forced to match the number of children actually
				// parsed, and its read-only flag is lifted only for this one write.
				if(ChildCount != pEntryCount.GetValue())
				{
					pEntryCount.IsReadOnly = false;
					pEntryCount.SetValue(ChildCount);
					pEntryCount.IsReadOnly = true;
				}
			}
		}
	}
}

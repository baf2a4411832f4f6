/*
 * Container "Frot" that expects one mandatory ftbl and one mandatory dref, plus optional repeated
 * free, skip and udta children. It writes no header or body of its own, only its children in
 * order.
 */
using Galvoza.Core.Media;
using Galvoza.Core.Media.Recording;

namespace Galvoza.Core.Media.Recording
{
	/// <summary>
	/// Summary description for FrotAtom.
	/// </summary>
	internal class FrotAtom : MediaAtomContainer
	{
		public FrotAtom() : base("Frot")
		{
			ExpectChildAtom("ftbl", true, false);
			ExpectChildAtom("dref", true, false);
			ExpectChildAtom("free", false, true);
			ExpectChildAtom("skip", false, true);
			ExpectChildAtom("udta", false, true);
		}

		public override void WriteAtom()
		{
		}

		public override void WriteAtomHeader(bool use64)
		{
		}

		public override void CompleteWrite(bool use64)
		{
			lock(SyncRoot)
			{
				for(int i=0; i<m_Children.Count; i++)
				{
					((MediaAtom)m_Children[i]).WriteAtom();
				}
			}
		}
	}
}

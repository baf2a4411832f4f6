/*
 * Top-level container with no name of its own, expecting moov and the other top-level atoms as
 * children. Its own WriteAtom writes nothing, and CompleteWrite writes each child in the order
 * held.
 */
namespace Galvoza.Core.Media.Recording
{
	/// <summary>
	/// Summary description for RootAtom.
	/// </summary>
	class RootAtom : MediaAtomContainer
	{
		public RootAtom() : base(null)
		{
			ExpectChildAtom("moov",true,false) ;
			ExpectChildAtom("mdat",false,true) ;
			ExpectChildAtom("free",false,true) ;
			ExpectChildAtom("skip",false,true) ;
			ExpectChildAtom("udta",false,true) ;
		}

		public override void WriteAtom()
		{
			// Nothing more to write ..
		}

		public override void CompleteWrite(bool use64)
		{
			lock(SyncRoot)
			{
				for (int i = 0 ; i < m_Children.Count ; i++)
				{
					((MediaAtom)m_Children[i]).WriteAtom();
				}
			}
		}

		
	}
}

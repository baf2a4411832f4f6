using System;
using System.Collections;
using System.Text;
using Galvoza.Core.Logging;

namespace Galvoza.Core.Media.Recording
{
	/// <summary>
	/// An atom that holds child atoms. Each subclass names the children it expects; reading
	/// checks them, and generating creates the mandatory ones.
	/// </summary>
	public abstract class MediaAtomContainer : MediaAtom
	{
		protected ArrayList m_ChildAtomInfos;

		public MediaAtomContainer(string strType) : base(strType)
		{
			m_ChildAtomInfos = new ArrayList();
		}

		/// <summary>
		/// Declares a child type: fMandatory when the atom must hold one, fMultiple when it may
		/// hold more than one.
		/// </summary>
		protected void ExpectChildAtom(string strType, bool fMandatory, bool fMultiple)
		{
			m_ChildAtomInfos.Add(new ChildAtomInfo(strType, fMandatory, fMultiple));
		}

		protected ChildAtomInfo FindChildAtomInfo(string strType)
		{
			for(int i = 0; i < m_ChildAtomInfos.Count; i++)
			{
				ChildAtomInfo info = (ChildAtomInfo)m_ChildAtomInfos[i];
				if(info.AtomName == strType)
					return info;
			}

			return null;
		}

		/// <summary>
		/// Creates and generates the mandatory children, in the order they were declared.
		/// </summary>
		public override void Generate()
		{
			lock(SyncRoot)
			{
				for(int i = 0; i < m_ChildAtomInfos.Count; i++)
				{
					ChildAtomInfo info = (ChildAtomInfo)m_ChildAtomInfos[i];
					if(info.Mandatory)
					{
						MediaAtom atom = MediaAtom.CreateAtom(info.AtomName);
						AddChildAtom(atom);
						atom.Generate();
					}
				}
			}
		}

		public override void ReadAtom()
		{
			lock(SyncRoot)
			{
				ReadAtomProperties(0, uint.MaxValue);
				ReadChildAtoms();
				Skip();
			}
		}

		/// <summary>
		/// Reads child atoms by their headers up to the end of this atom.
		/// </summary>
		/// <exception cref="MediaFileException">A child does not fit in this atom, or a mandatory
		/// child is missing.</exception>
		protected void ReadChildAtoms()
		{
			for(int i = 0; i < m_ChildAtomInfos.Count; i++)
			{
				((ChildAtomInfo)m_ChildAtomInfos[i]).Count = 0;
			}

			while((ulong)m_MediaFile.Position + 8 <= m_EndPosition)
			{
				ulong nStart = (ulong)m_MediaFile.Position;
				ulong nSize = m_MediaFile.ReadU32(null);
				byte[] abType = new byte[4];
				m_MediaFile.ReadBytes(abType, 0, 4, null);
				string strType = Encoding.ASCII.GetString(abType);

				ulong nHeaderSize = 8;
				if(1 == nSize)
				{
					nSize = m_MediaFile.ReadU64(null);
					nHeaderSize = 16;
				}
				else if(0 == nSize)
				{
					// Extends to the end of its parent
					nSize = m_EndPosition - nStart;
				}

				if((nSize < nHeaderSize) || (nStart + nSize > m_EndPosition))
				{
					throw new MediaFileException(string.Format("Atom '{0}' at {1} has invalid size {2}", strType, nStart, nSize), "ReadAtom");
				}

				MediaAtom childAtom = MediaAtom.CreateAtom(strType);
				childAtom.StartPosition = nStart;
				childAtom.AtomSize = nSize;
				childAtom.EndPosition = nStart + nSize;
				AddChildAtom(childAtom);

				ChildAtomInfo info = FindChildAtomInfo(strType);
				if(null != info)
				{
					info.Count++;
				}
				else
				{
					LOG.WARN(string.Format("MediaAtomContainer::ReadChildAtoms - unexpected atom '{0}' in '{1}'", strType, m_AtomType));
				}

				childAtom.ReadAtom();
			}

			for(int i = 0; i < m_ChildAtomInfos.Count; i++)
			{
				ChildAtomInfo info = (ChildAtomInfo)m_ChildAtomInfos[i];
				if(info.Mandatory && (0 == info.Count))
				{
					throw new MediaFileException(string.Format("Mandatory atom '{0}' is missing in '{1}'", info.AtomName, m_AtomType), "ReadAtom");
				}

				if(!info.Multiple && (info.Count > 1))
				{
					LOG.WARN(string.Format("MediaAtomContainer::ReadChildAtoms - atom '{0}' appears {1} times in '{2}'", info.AtomName, info.Count, m_AtomType));
				}
			}
		}
	}
}

using System;
using System.Collections;
using System.Text;
using Galvoza.Core.Utilities;

namespace Galvoza.Core.Media.Recording
{
	/// <summary>
	/// One atom of the container: a four character type, its properties in file order and its
	/// child atoms. On disk an atom is a 32-bit size, the type, the properties and then the
	/// children; the size counts the whole atom, header included. A size of 1 means a 64-bit
	/// size follows the type. All numbers go through the MediaFile readers and writers.
	/// </summary>
	public class MediaAtom
	{
		protected string		m_AtomType;
		protected ulong			m_AtomSize;
		protected ulong			m_StartPosition;
		protected ulong			m_EndPosition;
		protected MediaFile		m_MediaFile;
		protected MediaAtom		m_ParentAtom;

		/// <summary>
		/// Property name to property, kept in the order the properties are read and written.
		/// </summary>
		protected Hashlist		m_PropertyTable;
		protected ArrayList		m_Children;

		public MediaAtom() : this(null)
		{
		}

		/// <summary>
		/// A null type makes a root atom, which has no header of its own.
		/// </summary>
		public MediaAtom(string strType)
		{
			m_AtomType = strType;
			m_PropertyTable = new Hashlist();
			m_Children = new ArrayList();
		}

		#region Properties

		public object SyncRoot
		{
			get
			{
				return this;
			}
		}

		public string AtomType
		{
			get{return m_AtomType;}
		}

		public ulong AtomSize
		{
			get{return m_AtomSize;}
			set{m_AtomSize = value;}
		}

		public ulong StartPosition
		{
			get{return m_StartPosition;}
			set{m_StartPosition = value;}
		}

		public ulong EndPosition
		{
			get{return m_EndPosition;}
			set{m_EndPosition = value;}
		}

		public MediaFile CurrentMediaFile
		{
			get{return m_MediaFile;}
			set{m_MediaFile = value;}
		}

		public uint ChildCount
		{
			get
			{
				lock(SyncRoot)
				{
					return (uint)m_Children.Count;
				}
			}
		}

		/// <summary>
		/// The 24 flag bits that follow the version byte (see AddVersionAndFlags); 0 for an atom
		/// without them.
		/// </summary>
		public uint AtomFlags
		{
			get
			{
				MediaBytesProperty pFlags = (MediaBytesProperty)m_PropertyTable["Flags"];
				if(null == pFlags)
					return 0;

				byte[] abFlags = pFlags.GetValue().Bytes;
				return (uint)((abFlags[0] << 16) | (abFlags[1] << 8) | abFlags[2]);
			}
			set
			{
				MediaBytesProperty pFlags = (MediaBytesProperty)m_PropertyTable["Flags"];
				if(null == pFlags)
					throw new InvalidOperationException("Atom '" + m_AtomType + "' has no flags");

				pFlags.SetValue(new MediaByteInfo(new byte[3]{(byte)(value >> 16), (byte)(value >> 8), (byte)value}));
			}
		}

		/// <summary>
		/// Property of this atom by name, or null.
		/// </summary>
		public MediaAtomProperty this[string strPropertyName]
		{
			get
			{
				return (MediaAtomProperty)m_PropertyTable[strPropertyName];
			}
		}

		/// <summary>
		/// Child atom by position.
		/// </summary>
		public MediaAtom this[uint nIndex]
		{
			get
			{
				lock(SyncRoot)
				{
					return (MediaAtom)m_Children[(int)nIndex];
				}
			}
		}

		/// <summary>
		/// An atom without a parent heads the tree: its own name is not part of the paths it is
		/// asked for.
		/// </summary>
		protected bool IsRootAtom
		{
			get{return null == m_ParentAtom;}
		}

		#endregion

		#region Factory

		public static MediaAtom CreateAtom(string strAtomType)
		{
			return MediaAtomFactory.CreateMediaAtomFactory().CreateAtom(strAtomType);
		}

		#endregion

		#region Properties and children

		public void AddProperty(MediaAtomProperty property)
		{
			lock(SyncRoot)
			{
				m_PropertyTable.Add(property.PropertyName, property);
			}
		}

		/// <summary>
		/// Adds the u8 version and the u24 flags that lead most atoms.
		/// </summary>
		public void AddVersionAndFlags()
		{
			AddProperty(new MediaBytesProperty("Version", this, 1));
			AddProperty(new MediaBytesProperty("Flags", this, 3));
		}

		public void AddChildAtom(MediaAtom childAtom)
		{
			lock(SyncRoot)
			{
				InsertChildAtom(childAtom, m_Children.Count);
			}
		}

		/// <summary>
		/// The child joins this atom's file, so it must be inserted before it is generated.
		/// </summary>
		public void InsertChildAtom(MediaAtom childAtom, int nIndex)
		{
			lock(SyncRoot)
			{
				childAtom.m_ParentAtom = this;
				childAtom.m_MediaFile = m_MediaFile;
				m_Children.Insert(nIndex, childAtom);
			}
		}

		/// <summary>
		/// Removes nCount children, starting with the one strName names (for example "tkid[2]").
		/// </summary>
		public void DeleteChildRange(string strName, int nCount)
		{
			lock(SyncRoot)
			{
				MediaAtom firstAtom = FindChildAtom(strName);
				if(null == firstAtom)
					return;

				m_Children.RemoveRange(m_Children.IndexOf(firstAtom), nCount);
			}
		}

		#endregion

		#region Search

		protected bool IsMe(string strName)
		{
			if((null == strName) || (string.Empty == strName))
				return false;

			if(IsRootAtom)
				return true;

			return MediaAtomName.NameFirstMatches(m_AtomType, strName);
		}

		/// <summary>
		/// Finds an atom by a dotted path that starts with this atom's type (a root atom starts
		/// with its children), for example "trak.mdia.minf.dinf.dref". A segment may carry an
		/// index, "tkid[2]" being the third tkid child.
		/// </summary>
		public MediaAtom FindAtom(string strName)
		{
			lock(SyncRoot)
			{
				if(!IsMe(strName))
					return null;

				if(!IsRootAtom)
				{
					strName = MediaAtomName.NameAfterFirst(strName);
					if(null == strName)
						return this;
				}

				return FindChildAtom(strName);
			}
		}

		/// <summary>
		/// Finds the child the first segment of strName names, and the rest of the path below it.
		/// </summary>
		public MediaAtom FindChildAtom(string strName)
		{
			uint nIndex = 0;
			// Sets nIndex only when the first segment carries [n]
			MediaAtomName.NameFirstIndex(strName, ref nIndex);

			lock(SyncRoot)
			{
				for(int i = 0; i < m_Children.Count; i++)
				{
					MediaAtom childAtom = (MediaAtom)m_Children[i];
					if(MediaAtomName.NameFirstMatches(childAtom.AtomType, strName))
					{
						if(0 == nIndex)
							return childAtom.FindAtom(strName);

						nIndex--;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Finds a property by a dotted path through the atoms and tables, for example
		/// "trak.mdia.minf.stbl.stsz.Entries.SampleSize".
		/// </summary>
		public MediaAtomProperty FindProperty(string strName, ref uint nIndex)
		{
			lock(SyncRoot)
			{
				if(!IsMe(strName))
					return null;

				if(!IsRootAtom)
				{
					strName = MediaAtomName.NameAfterFirst(strName);
					if(null == strName)
						return null;
				}

				// Our own properties first, then those of the children
				for(int i = 0; i < m_PropertyTable.Count; i++)
				{
					MediaAtomProperty property = ((MediaAtomProperty)m_PropertyTable[i]).FindProperty(strName, ref nIndex);
					if(null != property)
						return property;
				}

				for(int i = 0; i < m_Children.Count; i++)
				{
					MediaAtomProperty property = ((MediaAtom)m_Children[i]).FindProperty(strName, ref nIndex);
					if(null != property)
						return property;
				}
			}

			return null;
		}

		#endregion

		#region Generate, read and write

		/// <summary>
		/// Builds what a new atom needs beyond its properties; a plain atom needs nothing.
		/// </summary>
		public virtual void Generate()
		{
		}

		/// <summary>
		/// Reads the body of the atom; the parent has read the header and set the start, size and
		/// end.
		/// </summary>
		public virtual void ReadAtom()
		{
			lock(SyncRoot)
			{
				ReadAtomProperties(0, uint.MaxValue);
				Skip();
			}
		}

		/// <summary>
		/// Reads nCount properties starting at nStart, stopping at the end of the atom.
		/// </summary>
		protected void ReadAtomProperties(uint nStart, uint nCount)
		{
			uint nEnd = (uint)m_PropertyTable.Count;
			if(nCount < nEnd - nStart)
				nEnd = nStart + nCount;

			for(uint i = nStart; i < nEnd; i++)
			{
				if((ulong)m_MediaFile.Position >= m_EndPosition)
					break;

				((MediaAtomProperty)m_PropertyTable[(int)i]).Read(m_MediaFile);
			}
		}

		/// <summary>
		/// Moves past whatever of the atom is left unread.
		/// </summary>
		protected void Skip()
		{
			m_MediaFile.Position = (long)m_EndPosition;
		}

		/// <summary>
		/// Writes the whole atom at the current position: header, properties, children.
		/// </summary>
		public virtual void WriteAtom()
		{
			lock(SyncRoot)
			{
				WriteAtomHeader(false);

				for(int i = 0; i < m_PropertyTable.Count; i++)
				{
					((MediaAtomProperty)m_PropertyTable[i]).Write(m_MediaFile);
				}

				CompleteWrite(false);
			}
		}

		public void WriteAtomHeader()
		{
			WriteAtomHeader(false);
		}

		/// <summary>
		/// Writes the size (left 0 until CompleteWrite) and the type.
		/// </summary>
		public virtual void WriteAtomHeader(bool use64)
		{
			m_StartPosition = (ulong)m_MediaFile.Position;

			m_MediaFile.WriteU32(use64 ? 1U : 0U, null);
			m_MediaFile.WriteBytes(Encoding.ASCII.GetBytes(m_AtomType), 0, 4, null);
			if(use64)
				m_MediaFile.WriteU64(0, null);
		}

		public void CompleteWrite()
		{
			CompleteWrite(false);
		}

		/// <summary>
		/// Writes the children, then goes back to put the size in the header.
		/// </summary>
		public virtual void CompleteWrite(bool use64)
		{
			lock(SyncRoot)
			{
				for(int i = 0; i < m_Children.Count; i++)
				{
					((MediaAtom)m_Children[i]).WriteAtom();
				}

				m_EndPosition = (ulong)m_MediaFile.Position;
				m_AtomSize = m_EndPosition - m_StartPosition;

				if(use64)
				{
					m_MediaFile.Position = (long)m_StartPosition + 8;
					m_MediaFile.WriteU64(m_AtomSize, null);
				}
				else
				{
					m_MediaFile.Position = (long)m_StartPosition;
					m_MediaFile.WriteU32((uint)m_AtomSize, null);
				}

				m_MediaFile.Position = (long)m_EndPosition;
			}
		}

		#endregion
	}
}

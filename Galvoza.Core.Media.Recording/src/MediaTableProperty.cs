/*
 * Stores a table as a set of column properties, each holding one value per row. The row count
 * lives in a separate integer property, such as an atom's EntryCount, which the owner also adds to
 * the atom. Reading and writing go row by row: for each row index, every column reads or writes
 * its value at that index in the order the columns were added, so column order is the field order
 * within a row. Name lookups pass from the table down into its columns.
 */
using System;
using Galvoza.Core.Utilities;
using Galvoza.Core.Logging;

namespace Galvoza.Core.Media.Recording
{
	/// <summary>
	/// Summary description for TableProperty.
	/// </summary>
	public class MediaTableProperty : MediaAtomProperty
	{

		private Hashlist		m_PropertyValues;
		
		/// <summary>
		/// Shared with the owning atom; Count reads and writes this property directly, so the
		/// table's row count and EntryCount are one value.
		/// </summary>
		private MediaIntegerU32Property m_CountProperty;

		public MediaTableProperty(string Name,MediaAtom Container,MediaIntegerU32Property PropCount) : base(Name,Container)
		{
			m_PropertyValues = new Hashlist() ;
			m_CountProperty = PropCount ;
		}


		public override MediaAtom ContainerAtom
		{
			get
			{
				lock(SyncRoot)
				{
					return m_ContainerAtom;
				}
			}
			// Setting the container also moves every column to the same atom.
			set
			{
				lock(SyncRoot)
				{
					m_ContainerAtom = value;
					for (int i = 0; i < m_PropertyValues.Count ; i++)
						((MediaAtomProperty)m_PropertyValues[i]).ContainerAtom = value ;
				}
			}
		}

		public override uint Count 
		{
			get 
			{
				return m_CountProperty.GetValue() ;
			}
			set 
			{
				m_CountProperty.SetValue(value);
			}
		}

		/// <summary>
		/// Columns are keyed by PropertyName in the Hashlist, and each new column takes the table's
		/// current container and starts with Count 0.
		/// </summary>
		public void AddValue(MediaAtomProperty atomProp) 
		{
			lock(SyncRoot)
			{
				m_PropertyValues.Add(atomProp.PropertyName, atomProp) ;
				atomProp.ContainerAtom = ContainerAtom ;

				atomProp.Count = 0 ;
			}
		}

		public override void Erase(uint nIndex,uint nCount)
		{
			lock(SyncRoot)
			{
				// Remove unused elements
				for (int i = 0 ; i < m_PropertyValues.Count ; i++)
					((MediaAtomProperty)m_PropertyValues[i]).Erase(nIndex,nCount) ;
				// The row count shrinks by nCount only after each column has dropped those rows.
				this.Count = this.Count - nCount ;
			}
		}

		public MediaAtomProperty this[int nIndex]
		{
			get
			{
				return (MediaAtomProperty)m_PropertyValues[nIndex];
			}
		}

		public MediaAtomProperty this[string strTablePropName]
		{
			get
			{
				return (MediaAtomProperty)m_PropertyValues[strTablePropName];
			}
		}


		public MediaAtomProperty GetValue()
		{
			return GetValue(0) ;
		}

		/// <summary>
		/// Returns a column by position, not a row value.
		/// </summary>
		public MediaAtomProperty GetValue(uint nIndex)
		{
			MediaAtomProperty retVal ;
			lock(SyncRoot)
			{
				retVal = (MediaAtomProperty)m_PropertyValues[(int)nIndex] ;
			}

			return retVal ;
		}

		public void SetValue(MediaAtomProperty nVal)
		{
			SetValue(nVal,0) ;
		}

		public void SetValue(MediaAtomProperty nVal,int nIndex)
		{
			lock(SyncRoot)
			{
				// Replaces the whole column at nIndex; a read-only table throws instead.
				if (!this.IsReadOnly)
					m_PropertyValues[nIndex] = nVal ;
				else
					throw new InvalidOperationException("Property Value is readonly and cannot be set") ;
			}
		}
		
		/// <summary>
		/// The first name component must match this table's name, and any index in it must be below
		/// Count; that index is passed out through nIndexOut. With nothing after the first
		/// component, only an unindexed name returns the table itself; otherwise the rest of the
		/// name is looked up among the columns.
		/// </summary>
		public override MediaAtomProperty FindProperty(string strName, ref uint nIndexOut)
		{
			MediaAtomProperty			retVal ;

			lock(SyncRoot)
			{
				// empty names disallowed
				if (strName == null || strName == String.Empty)
				{
					return null ;
				}
			
				// We must match the name at least
				if (!MediaAtomName.NameFirstMatches(m_PropertyName,strName))
				{
					return null ;
				}

				// Get index
				uint		atomIndex ;
				bool		hasIndex ;

				atomIndex = 0 ;
				hasIndex = MediaAtomName.NameFirstIndex(strName, ref atomIndex) ;

				if (hasIndex)
				{
					if (atomIndex >= this.Count)
						return null ;

					nIndexOut = atomIndex ;  // we found the index .. now
				}

				// Check single atom
				string	nameContained = MediaAtomName.NameAfterFirst(strName) ;
				
				// test Single Atom address
				if (nameContained == null)
					if (!hasIndex)
						return this ;
					else
						return null ;

				// Scan Contained Atoms
				retVal = FindContainedProperty(nameContained,ref nIndexOut) ;
			}

			return retVal ;
		}


		public MediaAtomProperty FindContainedProperty(string strName, ref uint nIndexOut)
		{
			MediaAtomProperty retVal = null ;

			lock(SyncRoot)
			{
				// Search our property values
				for (int i = 0 ; i < m_PropertyValues.Count ; i++)
				{
					// Columns are searched in insertion order, and the first non-null match wins.
					retVal = ((MediaAtomProperty)m_PropertyValues[i]).FindProperty(strName,ref nIndexOut) ;
					if (retVal != null)
						break ;
				}
			}
			return retVal ;
		}



		public override void Read(MediaFile mdiaFile,uint nIndex,System.IO.FileStream fStream)
		{
			lock(SyncRoot)
			{
				// Only index 0 is accepted, since the table itself is a single property.
				if (nIndex != 0)
					throw new InvalidOperationException(string.Format("Cannot Read from index {0}",nIndex)) ;

				if (this.IsImplicit)
					return ;

				// Needs at least one column; the stored row count is then pushed into every column
				// before any row is read.
				if (m_PropertyValues.Count == 0)
					throw new InvalidOperationException("No Property Fields !") ;

				// Initial setup
				uint	nTotalCount = this.Count ;

				// We need these befor reading any new table entries
				for (int i = 0 ; i < m_PropertyValues.Count ; i++)
					((MediaAtomProperty)m_PropertyValues[i]).Count = nTotalCount ;

				// Read all our values

				for (uint i = 0 ; i < nTotalCount ; i++)
				{
					// Stops early when the file position reaches the container atom's end,
					// trimming Count to the rows actually read; for example, EntryCount 10 with
					// room for 7 rows leaves Count at 7.
					if ((ulong)mdiaFile.Position < m_ContainerAtom.EndPosition)
						ReadEntry(mdiaFile,i,fStream) ;
					else
					{
						this.Count = i ;
						break ;
					}
				}
			}
		}

		protected void ReadEntry(MediaFile mdiaFile,uint nIndex,System.IO.FileStream fstream)
		{
			for (int i = 0 ; i < m_PropertyValues.Count ; i++)
				((MediaAtomProperty)m_PropertyValues[i]).Read(mdiaFile,nIndex,fstream) ;
		}



		public override void Write(MediaFile mdiaFile, uint nIndex, System.IO.FileStream fstream)
		{
			lock(SyncRoot)
			{
				if (nIndex != 0)
					throw new InvalidOperationException(string.Format("Cannot Read from index {0}",nIndex)) ;

				if (this.IsImplicit)
					return ;

				base.Write (mdiaFile, nIndex, fstream);

				if (m_PropertyValues.Count == 0)
					throw new InvalidOperationException("No Property Fields !") ;
				
			
				uint	nValues = (uint)m_PropertyValues.Count ;

				for (int i = 0 ; i < nValues ; i++)
				{
					// A column whose Count differs from the table's only logs a warning; writing
					// still covers Count rows.
					if (((MediaAtomProperty)m_PropertyValues[i]).Count != this.Count)
						LOG.WARN(
							String.Format("MediaAtomProperty::Write - m_PropertyValues.Count {0} Contained Property {1} Count {2}\n",
							nValues,
							((MediaAtomProperty)m_PropertyValues[i]).PropertyName,
							((MediaAtomProperty)m_PropertyValues[i]).Count) 
							) ;
				}

				// Write New Entries
				for (uint i = 0 ; i < Count ; i++)
					WriteEntry(mdiaFile,i,fstream) ;
			}

		}

		protected void WriteEntry(MediaFile mdiaFile,uint nIndex,System.IO.FileStream fstream)
		{
			for (int i = 0 ; i < m_PropertyValues.Count ; i++)
				((MediaAtomProperty)m_PropertyValues[i]).Write(mdiaFile,nIndex,fstream) ;
		}
	}
}

/*
 * Abstract base for a named property held by a MediaAtom. Every Read and Write overload ends in
 * one (MediaFile, index, FileStream) method, and subclasses implement reading, erasing and element
 * counting. The base Write only records the current output position as FileOffset. The instance
 * itself is the lock object. Two static helpers shift elements inside an existing array for
 * subclasses that store elements in arrays.
 */
using System;
using System.IO;


namespace Galvoza.Core.Media.Recording
{
    public abstract class MediaAtomProperty
    {
        protected String        m_PropertyName;
        protected MediaAtom     m_ContainerAtom;
        protected bool          m_ReadOnly;
        protected bool          m_Implicit;
        protected UInt32        m_nElementCount;  // Number of elements in the property - 0 for fixed size entities
        protected UInt32        m_nOffset;        // Used to store additional information about the property 


        /// <summary>
        /// Position captured by the base Write, exposed read-only as FileOffset.
        /// </summary>
        protected long m_nPropFileOffset;

        protected readonly int DEFAULT_GROW_SIZE = 512;


        public MediaAtomProperty(String Name, MediaAtom Conatiner)
        {
            m_PropertyName = Name;
            m_ContainerAtom = Conatiner;
            m_nElementCount = 0;
        }

        public MediaAtomProperty FindProperty(String strName)
        {
            UInt32 nIndex = 0;
            return FindProperty(strName, ref nIndex);
        }

        /// <summary>
        /// The base match is an exact, case-sensitive comparison with this property's own name.
        /// nIndex is not used here, and a null name yields null.
        /// </summary>
        public virtual MediaAtomProperty FindProperty(String strName, ref UInt32 nIndex)
        {
            lock (SyncRoot)
            {
                if (strName == null)
                {
                    return null;
                }

                return strName == m_PropertyName ? this : null;
            }
        }

        public String PropertyName
        {
            get { return m_PropertyName; }
            set { m_PropertyName = value; }
        }

        public virtual MediaAtom ContainerAtom
        {
            get { return m_ContainerAtom; }
            set { m_ContainerAtom = value; }
        }

        public bool IsReadOnly { get { return m_ReadOnly; } set { m_ReadOnly = value; } }
        public bool IsImplicit { get { return m_Implicit; } set { m_Implicit = value; } }

        public long FileOffset
        {
            get
            {
                return m_nPropFileOffset;
            }
        }

        public UInt32 Offset
        {
            get
            {
                return m_nOffset;
            }
            set
            {
                m_nOffset = value;
            }
        }

        public void Read(MediaFile mdiaFile, FileStream fstream)
        {
            Read(mdiaFile, 0, fstream);
        }


        public void Read(MediaFile mdiaFile)
        {
            Read(mdiaFile, 0);
        }

        /// <summary>
        /// The convenience Read overloads default the index to 0 and the stream to null, and all
        /// end in the abstract Read.
        /// </summary>
        public void Read(MediaFile mdiaFile, UInt32 nIndex)
        {
            Read(mdiaFile, nIndex, null);
        }


        public abstract void Read(MediaFile mdiaFile, UInt32 nIndex, FileStream fstream);

        /// <summary>
        /// Takes the given FileStream's Position when one is passed, otherwise the MediaFile's
        /// Position. The overloads below pass a null stream, so they always record the MediaFile
        /// position.
        /// </summary>
        public virtual void Write(MediaFile mdiaFile, UInt32 nIndex, FileStream fstream)
        {
            m_nPropFileOffset = fstream != null ? fstream.Position : mdiaFile.Position;
        }



        public void Write(MediaFile mdiaFile, UInt32 nIndex)
        {
            Write(mdiaFile, nIndex, null);
        }

        public void Write(MediaFile mdiaFile)
        {
            Write(mdiaFile, 0);
        }

        /// <summary>
        /// Erases starting at the first element.
        /// </summary>
        public void Erase(UInt32 nCount)
        {
            Erase(0, nCount);
        }

        public abstract void Erase(UInt32 nIndex, UInt32 nCount);

        public abstract UInt32 Count
        {
            get;
            set;
        }

        public virtual void Resize(int newSize) { } // For variable size properties, only

        #region Utility

        /// <summary>
        /// Shifts elements from index onward right by count inside the same array without growing
        /// it, so the last count elements are lost, then clears the gap. Example: [1,2,3,4,5],
        /// index 1, count 2 gives [1,0,0,2,3].
        /// </summary>
        public static Array InsertAt(Array array, int index, int count)
        {
            Array.Copy(array, index, array, index + count, array.Length - (index + count));
            Array.Clear(array, index, count);

            return array;
        }

        /// <summary>
        /// Shifts the elements after the removed range left by count. The last count slots are not
        /// cleared and keep their old values. Example: [1,2,3,4,5], index 1, count 2 gives
        /// [1,4,5,4,5].
        /// </summary>
        public static Array RemoveAt(Array array, int index, int count)
        {
            Array.Copy(array, index + count, array, index, array.Length - (index + count));

            return array;
        }
        #endregion


        #region MediaAssetRevision2 Members

        /// <summary>
        /// Returns the instance itself, so FindProperty locks on this object.
        /// </summary>
        public object SyncRoot
        {
            get
            {
                return this;
            }
        }

        #endregion
    }
}

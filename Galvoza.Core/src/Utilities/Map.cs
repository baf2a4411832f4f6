/*
 * Converts between numeric codes and text. Each Map reads lines of the form "hex value,
 * whitespace, text" from an embedded resource or a file into two tables: value to text, and
 * lowercased text to value. StringMapper holds maps by type and looks up in either direction.
 * Lookups find nothing until LoadMapTables, or each map's LoadMapTable, has run.
 */
using System;
using System.Collections;
using System.Reflection;
using System.IO;

namespace Galvoza.Core.Utilities
{
    public class Map
    {
        private UInt16 m_MapType;
        private String m_FileName;
        private Hashtable m_ValueTable;
        private Hashtable m_StringTable;

        public Map(UInt16 nType, String FileName)
        {
            m_MapType = nType;
            m_FileName = FileName;

            // Create the hash tables.
            m_ValueTable  = new Hashtable();
            m_StringTable = new Hashtable();
        }

        #region Properties

        public int Count
        {
            get
            {
                lock (m_ValueTable)
                {
                    return m_ValueTable.Count;
                }
            }
        }

        /// <summary>
        /// Keys are stored lowercased, so the caller must pass lowercase text, as StringToValue
        /// does.
        /// </summary>
        public Int16 this[string strKey]
        {
            get
            {
                
                lock (m_StringTable)
                {
                    // Unknown text gives -1, and a stored code above 0x7FFF keeps its 16 bits
                    // and comes back as a negative value.
                    if (m_StringTable[strKey] == null) return -1;
                    return unchecked((Int16) (UInt16) m_StringTable[strKey]);
                }
            }
        }

        public String this[Int32 nKey]
        {
            get
            {
                lock (m_ValueTable)
                {
                    // Keys are stored as boxed UInt16, and a boxed Int32 would not match them,
                    // hence the conversion. A key outside 0 to 65535 throws OverflowException.
                    return (String) m_ValueTable[Convert.ToUInt16(nKey)];
                }
            }
        }

        public UInt16 MapType
        {
            get
            {
                return m_MapType;
            }
        }

        public String FileName
        {
            get
            {
                return m_FileName;
            }
        }

        #endregion

        #region Methods

        public bool IsValidData(char ch)
        {
            return !Char.IsWhiteSpace(ch) && !Char.IsControl(ch);
        }

        /// <summary>
        /// Every control character ends the text, so a tab does as well as CR or LF.
        /// </summary>
        public bool IsEndOfLine(char ch)
        {
            return Char.IsControl(ch);
        }

        public bool IsDataLeft(Stream str)
        {
            return str.Position < str.Length;
        }

        public void LoadMapTable()
        {
            // Look up the resource first
            Assembly execAssembly = Assembly.GetExecutingAssembly();
            // The name is tried first as a manifest resource, then as a file path. A missing file
            // throws from FileStream.
            Stream strm = execAssembly.GetManifestResourceStream(m_FileName);
            if (strm == null)
            {
                // Load file normally
                strm = new System.IO.FileStream(m_FileName, System.IO.FileMode.Open,System.IO.FileAccess.Read, FileShare.Read);
            }

            BinaryReader istr = new BinaryReader(strm);
            UInt16 nResultValue = 0;
            String strResultString = null;
            String strTmpString = null;

            while (IsDataLeft(strm))
            {
                // Clear all the string funcs
                strResultString = null;
                strTmpString    = null;

                // Read the value, then skip the white space after it.
                while (IsDataLeft(strm))
                {
                    if (IsValidData((char)istr.PeekChar()))
                    {
                        strTmpString += istr.ReadChar();
                        continue;
                    }

                    while (IsDataLeft(strm))
                    {
                        if (IsValidData((char)istr.PeekChar()))
                        {
                            break;
                        }

                        istr.BaseStream.Position+=1;
                    }

                    break;
                }

                // Assume a valid value.
                nResultValue = Convert.ToUInt16(strTmpString, 16);

                // The text runs to the next control character and keeps any inner spaces. Then
                // every line-end character is skipped, so "1A Red Light\r\n" gives 0x1A and "Red
                // Light".
                while (IsDataLeft(strm))
                {
                    if (!IsEndOfLine((char)istr.PeekChar()))
                    {
                        strResultString += istr.ReadChar();
                        continue;
                    }

                    // Determine the end of line.
                    while (IsDataLeft(strm))
                    {
                        if (!IsEndOfLine((char)istr.PeekChar()))
                        {
                            break;
                        }

                        istr.BaseStream.Position+=1;
                    }

                    break;
                }

                // Add to the hash tables
                m_ValueTable.Add(nResultValue, strResultString);
                m_StringTable.Add(strResultString.ToLower(), nResultValue);
            }

            // And close the buffers and streams.
            istr.Close();
            strm.Close();
        }
        #endregion

        #region Public statics
        #endregion
    }

    /// <summary>
    /// Central class for interpreting textual and numeric values.
    /// </summary>    
    public class StringMapper
    {
        /// <summary>
        /// Maps keyed by their MapType.
        /// </summary>
        private Hashtable m_aMaps;

        #region StringMapper Constructors

        public StringMapper()
        {
            m_aMaps = new Hashtable();
        }

        #endregion

        #region StringMapper Members  
        public void AddMap(Map StrMap)
        {
            lock (m_aMaps)
            {
                // Adding a second map with the same MapType throws ArgumentException.
                m_aMaps.Add(StrMap.MapType, StrMap);
            }
        }

        /// <summary>
        /// Loads any un-initialised maps.
        /// </summary>        
        public void LoadMapTables()
        {
            // Every map is loaded on each call. A second call re-adds the same entries, so Add
            // throws on the first one.
            lock (m_aMaps)
            {
                IDictionaryEnumerator iterMap = m_aMaps.GetEnumerator();
                while (iterMap.MoveNext())
                {
                    Map nextMap = (Map) iterMap.Value;
                    nextMap.LoadMapTable();
                }
            }
        }

        /// <summary>
        /// An unknown map type gives 0, while unknown text in a known map gives -1. A null strVal
        /// throws on ToLower.
        /// </summary>
        public int StringToValue(UInt16 nType, String strVal)
        {
            Map currMap = (Map) m_aMaps[nType];
            if (currMap != null) 
                return currMap[strVal.ToLower()];

            return 0;
        }

        /// <summary>
        /// nValue widens to Int32 and uses the int indexer, which converts it back to UInt16. An
        /// unknown type gives null.
        /// </summary>
        public string ValueToString(UInt16 nType, UInt16 nValue)
        {
            Map currMap = (Map) m_aMaps[nType];
            if (currMap != null) 
                return currMap[nValue];
            
            return null;

        }

        #endregion

    }
}

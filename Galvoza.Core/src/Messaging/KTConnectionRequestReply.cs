/*
 * Parses a connection reply from a slice of a received buffer into a result, two connection
 * statuses and a unit ID. A three-byte reply carries no unit byte and is treated as DVMRe. A
 * longer reply supplies the unit in its fourth byte, and any bytes after that are ignored.
 */
using System.IO;

namespace Galvoza.Core.Messaging {
    public class KTConnectionRequestReply  {

        const int OLD_MSG_TYPE_LEN = 3; 
        private KTConnectionResult m_nConnResult;
        private KTConnectionStatus m_nNormConnStatus;
        private KTConnectionStatus m_nLookInConnStatus;
        private KTUnitID m_nUnitType;

        public KTConnectionResult ConnectionResult {
            get { 
                return (m_nConnResult);
            }
            set {
                m_nConnResult = value;
            }
        }

        public KTConnectionStatus LiveLookInConnectionStatus {
            get { 
                return (m_nLookInConnStatus);
            }
            set {
                m_nLookInConnStatus = value;
            }
        }

        public KTConnectionStatus NormalConnectionStatus {
            get {
                return (m_nNormConnStatus);
            }
            set {
                m_nNormConnStatus = value;
            }
        }

        public KTUnitID UnitID {
            get {
                return (m_nUnitType);
            }
            set {
                m_nUnitType = value;
            }
        }

        public KTConnectionRequestReply(byte[] abData, int nOffset, int nDataSize) {
            // Rejects a null buffer, a negative offset, fewer than three bytes, or a slice running
            // past the end. Comparing against abData.Length - nDataSize keeps the sum nOffset +
            // nDataSize from overflowing.
            if (abData == null || nOffset < 0 || nDataSize < OLD_MSG_TYPE_LEN || nOffset > abData.Length - nDataSize
                || (nDataSize != OLD_MSG_TYPE_LEN && nDataSize < OLD_MSG_TYPE_LEN + 1))
                throw (new InvalidDataException("Connection reply message too short!"));
            if (nDataSize == OLD_MSG_TYPE_LEN) {
                // Bytes are cast straight to the enums, so values with no named member pass
                // through unchanged.
                m_nConnResult = (KTConnectionResult) abData[nOffset];
                m_nNormConnStatus = (KTConnectionStatus) abData[nOffset + 1];
                m_nLookInConnStatus = (KTConnectionStatus) abData[nOffset + 2];
                m_nUnitType = KTUnitID.DVMRe;
            } else {
                m_nConnResult = (KTConnectionResult) abData[nOffset];
                m_nNormConnStatus = (KTConnectionStatus) abData[nOffset + 1];
                m_nLookInConnStatus = (KTConnectionStatus) abData[nOffset + 2];
                m_nUnitType = (KTUnitID) abData[nOffset + 3];
            }
        }

    }

}

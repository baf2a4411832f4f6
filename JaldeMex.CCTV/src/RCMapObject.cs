/*
 * Holds one object placed on a map: a key, a type, an ID, and optional parameter and page strings.
 * The constructor requires the key, type and ID to be non-empty. Afterwards only the key and type
 * can be reassigned; the ID, parameter and page stay fixed.
 */
using System;

namespace JaldeMex.CCTV
{
    [Serializable]
    public sealed class RCMapObject : RCObject
    {
        string m_objectKey;
        string m_objectType;
        string m_objectID;
        string m_objectParam;
        string m_objectPage;

        public RCMapObject(string objectKey,string objectType,string objectID,string objectParam,string objectPage)
        {
            // Only these three values are checked. The parameter and page are stored even when
            // null or empty.
            RCObject.ParamNotNullOrEmpty(objectKey);
            RCObject.ParamNotNullOrEmpty(objectType);
            RCObject.ParamNotNullOrEmpty(objectID);
            m_objectKey = objectKey;
            m_objectID = objectID;
            m_objectType = objectType;
            m_objectParam = objectParam;
            m_objectPage = objectPage;
        }

        public string ObjectKey
        {
            get
            {
                return m_objectKey;
            }
            // The setter does not repeat the constructor's check, so the key can later become null
            // or empty.
            set
            {
                m_objectKey = value;
            }
        }

        public string ObjectID
        {
            get
            {
                return m_objectID;
            }
        }

        public string ObjectType
        {
            get
            {
                return m_objectType;
            }
            set
            {
                m_objectType = value;
            }
        }

        public string ObjectParam
        {
            get
            {
                return m_objectParam;
            }
        }

        public string ObjectPage
        {
            get
            {
                return m_objectPage;
            }
        }
    }

}

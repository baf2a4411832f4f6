using System;
using System.Collections;
using System.Xml.Serialization;
using System.IO;
using System.Text;

namespace VideoWall.Server
{
	public sealed class SettingsStore
	{
		Hashtable m_data = new Hashtable();
        string m_dbPath;
        bool m_updated;

        public SettingsStore(string path)
        {
            m_dbPath = path;

            if (File.Exists(m_dbPath))
            {
                XmlSerializer xs = new XmlSerializer(typeof(DictionaryEntry[]));

                using (StreamReader reader = new StreamReader(m_dbPath, Encoding.UTF8))
                {
                    DictionaryEntry[] data = (DictionaryEntry[])xs.Deserialize(reader);

                    foreach (DictionaryEntry d in data)
                    {
                        m_data.Add(d.Key, d.Value);
                    }
                }
            }
            else
            {
                m_updated = true;
            }
        }

        public void SaveChanges()
        {
            DictionaryEntry[] data;

            lock (m_data)
            {
                data = new DictionaryEntry[m_data.Count];
                m_data.CopyTo(data, 0);

                if (!m_updated)
                    return;

                XmlSerializer xs = new XmlSerializer(typeof(DictionaryEntry[]));

                using (StreamWriter writer = new StreamWriter(m_dbPath, false, Encoding.UTF8))
                {
                    xs.Serialize(writer, data);
                }

                m_updated = false;
            }
        }
		
		public string GetValue(string name, string defValue)
		{
			string retVal = null;
			lock(m_data)
			{
                if (!m_data.ContainsKey(name))
                {
                    m_data.Add(name, defValue);
                    m_updated = true;
                }

				retVal = m_data[ name ] as String;
			}
			return retVal;
		}

        public string SetValue(string name, string value)
        {
            string retVal = null;
            lock (m_data)
            {
                m_data[name] = value;
                m_updated = true;

                retVal = value;
            }

            return retVal;
        }

        public void DeleteValue(string name)
        {
            lock(m_data)
            {
                if (m_data.ContainsKey(name))
                {
                    m_data.Remove(name);
                    m_updated = true;
                }
            }
        }
	}
}

/*
 * Holds a database connection string and database name, and stores them as XML through
 * XmlSerializer, normally under the file name given by ConfigName. FromFile reads a saved instance
 * and falls back to a blank one on any error. Save writes the current instance, creating its
 * folder first.
 */
using System.IO;
using System.Xml.Serialization;

namespace JaldeMex.CCTV.Server.Store
{
    public class RCDbSettings
    {
        public const string ConfigName = "RCDbSettings.xml";

        #region PROPERTIES METHODS

        private string m_connectStr;
        public string ConnectionString
        {
            get { return m_connectStr; }
            set { m_connectStr = value; }
        }

        private string m_dbName;
        public string DatabaseName
        {
            get { return m_dbName; }
            set { m_dbName = value; }
        }

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Read setting from file. Return default settings if the file cannot be read.
        /// </summary>
        /// <param name="path">File path</param>
        /// <returns></returns>
        public static RCDbSettings FromFile(string path)
        {
            StreamReader fr = null;
            try
            {
                fr = new StreamReader(path);
                XmlSerializer xs = new XmlSerializer(typeof(RCDbSettings));
                // XmlSerializer round-trips only public read-write properties, so both values need
                // their public setters.
                RCDbSettings config = (RCDbSettings)xs.Deserialize(fr);
                return config;
            }
            catch
            {
                // A missing file or malformed XML returns an instance with both properties null
                // instead of throwing.
                return new RCDbSettings();
            }
            finally
            {
                // Runs after either return, so the reader is closed on both paths.
                if (fr != null) 
                    fr.Close();
            }
        }

        /// <summary>
        /// Save setting to file
        /// </summary>
        /// <param name="path">File path</param>
        public void Save(string path)
        {
            StreamWriter sw = null;
            try
            {
                string dir = Path.GetDirectoryName(path);
                // For a bare name such as "RCDbSettings.xml" the directory is empty, so no folder
                // is created.
                if (dir != string.Empty && !Directory.Exists(dir)) 
                    Directory.CreateDirectory(dir);

                sw = new StreamWriter(path);
                XmlSerializer xs = new XmlSerializer(typeof(RCDbSettings));
                xs.Serialize(sw, this);
            }
            finally
            {
                // Save has no catch, so write errors reach the caller after the writer is closed.
                if (sw != null) sw.Close();
            }
        }

        public override string ToString()
        {
            return string.Format("RCDbSettings:ConnectionString={0};DatabaseName={1};",
                ConnectionString, DatabaseName);
        }

        #endregion
    }
}

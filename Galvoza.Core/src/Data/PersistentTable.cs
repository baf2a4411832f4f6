/*
 * Keeps a property table mirrored in an XML file. The constructor loads the file if it exists or
 * writes an empty one, and every mutating override schedules a save through a one-shot timer. A
 * change made within a second of the previous one pushes the timer back, so a burst of edits
 * produces a single write one second after the last. Loading, saving and all overrides lock the
 * base table's SyncRoot, and the timer callback takes the same lock before writing. Disposing
 * stops the timer and writes the file synchronously.
 */
using System;
using System.IO;
using System.Xml;
using System.Threading;
using System.Collections;
using System.Management;
using Galvoza.Core.Utilities;
using System.Text;

namespace Galvoza.Core.Data
{
    /// <summary>
    /// Provides a property table that can be saved to a file and reloaded
    /// </summary>
    public class PersistentTable : PropertyTable, IDisposable
    {
        #region Consts for XML

        public const string XML_ELEMENT_ROOT = "PropertyTable";
        public const string XML_ELEMENT_PROP = "Property";
        public const string XML_ATTRIB_NAME = "name";
        public const string XML_ATTRIB_TYPE = "type";
        public const string XML_ATTRIB_VALUE = "value";

        #endregion

        /// <summary>
        /// create the property table
        /// </summary>
        public PersistentTable(String filepath)
        {
            // The timer is created disarmed and is started only by FlagSave. A malformed existing
            // file makes Load throw out of this constructor.
            m_filepath = filepath;

            // create the timer
            m_timer = new Timer(new TimerCallback(this.SaveHandler), null, Timeout.Infinite, Timeout.Infinite);

            // see if a file already exists
            if (File.Exists(filepath))
            {
                // load the file
                Load();
            }
            else
            {
                // save an empty file
                Save();
            }
        }

        /// <summary>
        /// Flag that the tabe has changed
        /// </summary>
        private void FlagSave()
        {
            // queue a save in 1 second
            Timer timer = m_timer;
            // m_timer is copied to a local first because Dispose may null the field between the
            // check and the call. A timer disposed in that gap throws ObjectDisposedException,
            // which is ignored.
            if (timer != null)
            {
                try
                {
                    // Resets the one-shot delay with no period. For example, changes at 0 ms and
                    // 600 ms produce one save at about 1600 ms.
                    timer.Change(1000, Timeout.Infinite);
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        /// <summary>
        /// Timer callback to save the table
        /// </summary>
        private void SaveHandler(object state)
        {
            // Waits at most one second for the table lock, so a timer thread does not block
            // indefinitely behind a long operation.
            if (Monitor.TryEnter(this.SyncRoot, 1000))
            {
                try
                {
                    this.Save();
                }
                catch
                {
                    // A failed save re-arms the timer, so the write is retried every second until
                    // it succeeds; the exception itself is discarded.
                    this.FlagSave();
                }
                finally
                {
                    Monitor.Exit(this.SyncRoot);
                }
            }
            else
            {
                // still need to save, but timer fired and lock failed--reset timer
                // to try again in 1 sec
                this.FlagSave();
            }
        }

        /// <summary>
        /// Load the table from the file
        /// </summary>
        private void Load()
        {
            lock (this.SyncRoot)
            {
                // The base table is filled directly, so loading does not arm the save timer.
                base.Clear();

                XmlTextReader textReader = new XmlTextReader(m_filepath);
                // Prohibiting DTD processing makes a file containing a DTD throw an XmlException.
                textReader.DtdProcessing = DtdProcessing.Prohibit;
                XmlReader reader = textReader;

                try
                {
                    reader.MoveToContent();
                    // IsEmptyElement is true for a self-closing root. ReadStartElement then
                    // consumes the root whole, and no properties are read.
                    Boolean fEmpty = reader.IsEmptyElement; // (1)

                    // read start of root element
                    reader.ReadStartElement(PersistentTable.XML_ELEMENT_ROOT);

                    reader.MoveToContent(); // (2)

                    // Test for empty with no whitespace case.
                    if ((reader.Name == PersistentTable.XML_ELEMENT_ROOT)
                    && (reader.NodeType == XmlNodeType.EndElement))
                    {
                        // Covers an explicit but empty root, where the next content node is the
                        // root's own end tag.
                        reader.ReadEndElement();
                        fEmpty = true;
                    }

                    if (fEmpty == false)
                    {
                        reader.MoveToContent();

                        // Each property element must be self-closing, which is how Save writes it,
                        // so that ReadStartElement moves straight to the next sibling. A Property
                        // with a separate end tag would leave the reader on that end tag, which is
                        // also named Property but has no attributes, so the checks below would
                        // throw "No 'name' attribute".
                        while (reader.Name == PersistentTable.XML_ELEMENT_PROP)
                        {
                            string name = reader.GetAttribute(PersistentTable.XML_ATTRIB_NAME);
                            string type = reader.GetAttribute(PersistentTable.XML_ATTRIB_TYPE);
                            string value = reader.GetAttribute(PersistentTable.XML_ATTRIB_VALUE);

                            reader.ReadStartElement(PersistentTable.XML_ELEMENT_PROP);
                            reader.MoveToContent();

                            // A missing attribute throws an XmlException, and the properties
                            // already read stay in the table.
                            if (name == null)
                            {
                                throw new XmlException("No 'name' attribute");
                            }

                            if (type == null)
                            {
                                throw new XmlException("No 'type' attribute");
                            }

                            if (value == null)
                            {
                                throw new XmlException("No 'value' attribute");
                            }

                            // add the item
                            base.Add(name, DC.FromString(value, type));
                        }

                        // Consumes the root's end tag after the last Property.
                        reader.ReadEndElement();
                    }
                }
                finally
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Save the table to the file
        /// </summary>
        private void Save()
        {
            lock (this.SyncRoot)
            {
                // The directory is created only when the file is missing. A bare file name yields
                // an empty directory name and skips this step.
                if (File.Exists(m_filepath) == false)
                {
                    // make sure the directory exists
                    string fpath = Path.GetDirectoryName(m_filepath);

                    if ((fpath != null) && (fpath != string.Empty) && (Directory.Exists(fpath) == false))
                    {
                        Directory.CreateDirectory(fpath);
                    }
                }

                // XmlTextWriter creates or truncates the file, so every save rewrites the whole
                // table. No XML declaration is written.
                XmlWriter writer = new XmlTextWriter(m_filepath, Encoding.UTF8);

                try
                {
                    writer.WriteStartElement(XML_ELEMENT_ROOT);

                    // iterate the table
                    foreach (DictionaryEntry loop in this)
                    {
                        writer.WriteStartElement(XML_ELEMENT_PROP);
                        writer.WriteAttributeString(XML_ATTRIB_NAME, loop.Key.ToString());
                        // The type string comes from DC.GetType and the value string from
                        // DC.ToString; Load passes these same two strings back to DC.FromString.
                        writer.WriteAttributeString(XML_ATTRIB_TYPE, DC.GetType(loop.Value));
                        writer.WriteAttributeString(XML_ATTRIB_VALUE, DC.ToString(loop.Value));
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                }
                finally
                {
                    writer.Close();
                }
            }
        }

        /// <summary>
        /// Load fills the table through base.Add, so loading schedules no save, whereas every
        /// public mutation here does.
        /// </summary>
        public override void Add(Object key, Object value)
        {
            lock (this.SyncRoot)
            {
                base.Add(key, value);
                // flag the file as needing save
                FlagSave();
            }
        }

        public override void Add(NamedValue property)
        {
            lock (this.SyncRoot)
            {
                base.Add(property);
                // flag the file as needing save
                FlagSave();
            }
        }

#region Operator override

        public override Object this[Object key]
        {
            get
            {
                lock (this.SyncRoot)
                {
                    return (base[key]);
                }
            }

            set
            {
                lock (this.SyncRoot)
                {
                    // Always schedules a save, even when the new value equals the old one.
                    base[key] = value;
                    // flag the file as needing save
                    FlagSave();
                }
            }
        }

#endregion

        public override void Clear()
        {
            lock (this.SyncRoot)
            {
                base.Clear();
                FlagSave();
            }
        }

        public override void Remove(Object key)
        {
            lock (this.SyncRoot)
            {
                // Removing a key that is not present schedules no save.
                if (base.Contains(key) == true)
                {
                    base.Remove(key);
                    FlagSave();
                }
            }
        }

        public override Object GetOrSet(String name, Object value)
        {
            lock (this.SyncRoot)
            {
                if (value == null)
                {
                    // A null value throws before the table is touched.
                    throw new System.ArgumentNullException();
                }

                // The comparison is made before base.GetOrSet runs, so a save is scheduled only
                // when value differs from what base[name] held. Passing the stored value again
                // writes nothing.
                bool fWriteCache = (value.Equals(base[name]) == false);
                Object result = base.GetOrSet(name, value);

                if (fWriteCache == true)
                {
                    FlagSave();
                }

                return (result);
            }
        }

        public override string PersistedFileName
        {
            get
            {
                return (m_filepath);
            }
        }

#region IDisposable Members

        /// <summary>
        /// An explicit implementation, so it can only be called through an IDisposable reference,
        /// such as a using statement. The timer is disposed and nulled before the final Save, so
        /// FlagSave has nothing to schedule afterwards and later changes are not written to the
        /// file. Calling this again simply saves again.
        /// </summary>
        void IDisposable.Dispose()
        {
            lock (this.SyncRoot)
            {
                if (m_timer != null)
                {
                    m_timer.Dispose();
                    m_timer = null;
                }

                Save();
            }
        }

#endregion

#region Member variables

        private string m_filepath;
        private Timer m_timer;

#endregion

    }
}

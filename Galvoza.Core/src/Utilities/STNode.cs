using System;
using System.IO;
using System.Collections;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Utilities
{
    /// <summary>
    /// A simple tree node based object.
    /// 
    /// Thread safety is gauranteed by blocking the SyncRoot of all
    /// nodes in the tree to which the object may be a part.
    /// </summary>
	public sealed class STNode 
	{
		//Node object data members
		private object	m_value;
		private STNode	m_parent;
		private string	m_name;
		private Hashtable	m_children = new Hashtable();
		private STNode	m_root;

		//Constructors
		public STNode() : this(null)
		{
		}

		public STNode(string name)
		{
			m_name = name;
			m_value = null;
			m_parent = null;
			// A node built with the public constructors starts out as the root of its own tree.
			m_root = this;
		}

		private STNode(string name, STNode parent, STNode root)
		{
			m_parent = parent;
			m_name = name;
			m_root	  = root;
			// A null root makes the new node its own root.
			if(root == null){m_root = this;}
		}

        /// <summary>
        /// The data of this node and all sub-nodes will be dumped to a file in XML format
        /// using the utf-8 encoding.
        /// </summary>
        /// <param name="path">The path to write to</param>
        public void WriteData(string path) {WriteData(path, Encoding.UTF8);}

        /// <summary>
        /// The data of this node and all sub-nodes will be dumped to a file in XML format.
        /// </summary>
        /// <param name="path">The path to write to</param>
        /// <param name="enc">The encoding to use for the written chars</param>
        public void WriteData(string path, Encoding enc)
        {
            // FileMode.Create truncates any existing file. FileShare.None blocks other readers and
            // writers until the stream is closed.
            FileStream fs = File.Open(path, FileMode.Create, FileAccess.Write, FileShare.None);
            WriteData(fs, enc);
            fs.Close();
        }

        /// <summary>
        /// The data of this node and all sub-nodes will be dumped as XML to the specified stream.
        /// </summary>
        /// <param name="stream">A writeable stream</param>
        /// <param name="enc">The encoding of the text</param>
        public void WriteData(Stream stream, Encoding enc)
        {
            TextWriter tw = new StreamWriter(stream, enc);
            // The StreamWriter is not closed here. Its buffer is flushed by the XmlWriter flush at
            // the end of WriteData(XmlWriter).
            WriteData(tw);
        }

        /// <summary>
        /// The data of this node and all sub-nodes will be dumped as XML to the specified text device.
        /// </summary>
        /// <param name="tw">A Written to with data</param>
        public void WriteData(System.IO.TextWriter tw)
        {
            XmlWriter writer = new XmlTextWriter(tw);
            WriteData(writer);
        }

        /// <summary>
        /// The data of this node and all sub-nodes will be dumped as XML to the specified writer.
        /// </summary>
        /// <param name="xw">A writeable target</param>
        public void WriteData(XmlWriter xw)
        {
            //Obtain the global lock for the node
            lock(this.SyncRoot) {
                //Dump node
                xw.WriteStartElement(this.GetType().Name);
                // The element name is always "STNode", and the node's name is carried in the
                // "name" attribute.
                xw.WriteAttributeString("name", this.m_name);

                //Dump Value
                if(this.m_value != null) {
                    xw.WriteStartElement("value");

                    //This is the most complex step.
                    //For certain types we can provide additional information
                    //to the receiver.
                    if(this.m_value is IXmlSerializable) {
                        // IXmlSerializable values and enums record their full type name. Other
                        // values record only the short type name plus their ToString text.
                        xw.WriteAttributeString("type", this.m_value.GetType().FullName);
                        xw.WriteStartElement(this.m_value.GetType().Name);
                        ((IXmlSerializable)this.m_value).WriteXml(xw);
                        xw.WriteEndElement();
                    } else if (this.m_value is Enum) {
                        xw.WriteAttributeString("type", this.m_value.GetType().FullName);
                        xw.WriteString(this.m_value.ToString());
                    } else {
                        xw.WriteAttributeString("type", this.m_value.GetType().Name);
                        xw.WriteString(this.m_value.ToString());
                    }

                    xw.WriteEndElement();
                }

                if(m_children.Count > 0) {
                    xw.WriteStartElement("children");
                    xw.WriteAttributeString("count", this.m_children.Count.ToString());

                    // Children are written in Hashtable order, so the order of sibling elements is
                    // not stable from one run to the next.
                    foreach(STNode child in this.m_children.Values)
                        child.WriteData(xw);

                    xw.WriteEndElement();
                }

                xw.WriteEndElement();
            }   //release lock

            //Flush Writer
            xw.Flush();
        }

        public void Remove(string name) {this.Remove(name, false);}
        public void Remove(string name, bool dispose)
        {
            STNode node = this[name];
            if(node != null) {
                lock (this.SyncRoot)
                {
                    lock (m_children)
                    {
                        this.m_children.Remove(node.Name);
                    }
                }
                // With dispose set, the detached subtree has its IDisposable values disposed and
                // its children cleared. The subtree's root pointer still refers to this tree.
                if(dispose) {node.Clear(true);}
            }
        }

        public void Clear() {this.Clear(false);}
        public void Clear(bool disposeValues) {
            //obtain lock on root
            lock(this.SyncRoot) {
                //Just to play it safe, if the object can handle it, dispose of it
                if(disposeValues && this.Value is IDisposable) {(this.Value as IDisposable).Dispose();}

                //Clear all children
                foreach(STNode node in this.Children) {node.Clear(disposeValues);}

                //Clear self
                this.m_children.Clear();
            } //release lock on root
        }

		/// <summary>
		/// The top level node of this tree. Used to obtain synchronization. If this node
		/// is a root, then this function gives the fastest possible sync.
		/// </summary>
        public object SyncRoot
        {
            // This is the root node itself, used as the lock for the whole tree. Reading it while
            // AddTree is re-rooting may return the old root.
            get {return this.m_root;}
        }

		/// <summary>
		/// Returns the name of this node.
		/// </summary>
        public string Name
        {
            get {return this.m_name;}
        }

		/// <summary>
		/// Add an empty node to this node.
		/// </summary>
		/// <param name="name">The name of the node</param>
		/// <param name="value">A value for the node</param>
		/// <returns>New node</returns>
        public STNode AddNode(string name, object value)
        {
			STNode node = new STNode(name, this, this.m_root);
			node.Value = value;
			// Children are guarded by SyncRoot and by their own table lock. A duplicate name
			// makes Hashtable.Add throw, and then no child is added.
			lock (SyncRoot)
			{
				lock (m_children)
				{
					m_children.Add(name, node);
				}
			}
			return node;
		}

		/// <summary>
		/// Add a valueless node to this node.
		/// </summary>
		/// <param name="name">The name of this node</param>
		/// <returns>New node</returns>
        public STNode AddNode(string name)
        {
			STNode node = new STNode(name, this, this.m_root);
			lock (SyncRoot)
			{
				lock (m_children)
				{
					m_children.Add(name, node);
				}
			}
			return node;
		}

		/// <summary>
		/// Determines if a node has a child of the specified name.
		/// </summary>
		/// <param name="child">Child name</param>
		/// <returns>True if contains child</returns>
        public bool Contains(string child)
        {
			bool result;
			lock (m_children)
			{
				result = m_children.Contains(child);
			}
			return result;
		}

		/// <summary>
		/// Returns the root node of this tree.
		/// </summary>
        public STNode Root
        {
            get {return this.m_root;}
        }

		/// <summary>
		/// Returns true if this is the root node of the tree
		/// </summary>
        public bool IsRoot
        {
            // Only a node that is still its own root passes the IsRoot check. A tree already
            // grafted onto another tree fails it.
            get{lock(SyncRoot){return m_root == this;}}
        }

		/// <summary>
		/// Returns the parent of this node
		/// </summary>
        public STNode Parent
        {
            get {return this.m_parent;}
        }

		/// <summary>
		/// Returns a child of this node
		/// </summary>
		/// <param name="name">Name of child to find</param>
		/// <returns>The child</returns>
        public STNode this[string name]
        {
            get {
				STNode result;
				lock (m_children)
				{
					result = (STNode) m_children[name];
				}
				return result; 
			}
        }

		/// <summary>
		/// Returns a collection of this nodes children as a simple
		/// list of values
		/// </summary>
        public ICollection Children
        {
            get
			{
				ICollection result;
				lock (m_children)
				{
					// The live Values collection is returned. Enumerating it while another thread
					// adds children can throw.
					result = m_children.Values;
				}
				return result; 
			}
        }

		/// <summary>
		/// A string representation of this node's value CAN BE NULL
		/// </summary>
		public string ValueString
		{
			get {
				// Value locks on the node itself, not on SyncRoot, so setting a value does not
				// block tree-wide operations.
				lock(this) {
					if(m_value!=null){return this.m_value.ToString();}
					else{return null;}
				}
			}
			// The string is stored as the value itself, so a value written this way is always a
			// string.
			set {lock(this) {this.m_value = value;}}
		}

		/// <summary>
		/// The value of this node
		/// </summary>
		public object Value
		{
			get {lock(this){return this.m_value;}}
			set {lock(this) {this.m_value = value;}}
		}

		/// <summary>
		/// This method will merge the specified tree with this one.
		/// No value check is performed with the new tree. However a
		/// exception will be thrown if attampting to add a tree to itself
		/// </summary>
		public void AddTree(STNode tree)
		{
			if (!tree.IsRoot)
			{
				Logging.LOG.ERROR("Can only add root nodes");
				throw new ArgumentException("Node to add must be root");
			}
			if (tree.Root == this.Root) 
			{
				Logging.LOG.ERROR("Cannot add a tree to itself");
				throw new InvalidOperationException("Cannot add a tree to itself");
			}

			// The target's root is locked before the grafted tree's root. Two threads grafting
			// each way round could deadlock.
			lock (SyncRoot)
			{
                lock (tree.SyncRoot)
                {
                    // A child with the same name as the grafted tree makes this throw before the
                    // parent and root are changed.
                    this.m_children.Add(tree.Name, tree);
                    tree.m_parent = this;
                    // Every node in the grafted subtree is re-pointed at the new root, so
                    // afterwards it shares this tree's lock.
                    tree.SetRoot(this.m_root);
                }
			}
		}

		/// <summary>
		/// Recusive method that sets the root on all sub-children
		/// </summary>
		/// <param name="root">The new root</param>
		private void SetRoot(STNode root) 
		{
			this.m_root = root;
			foreach(STNode child in this.m_children.Values){child.SetRoot(root);}
		}
	}
}

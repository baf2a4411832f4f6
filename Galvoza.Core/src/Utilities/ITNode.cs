/*
 * Contract for a named tree node holding an optional value. It offers parent and root navigation,
 * child lookup and add by name, and grafting of a whole subtree. Five WriteData overloads send the
 * node to a file path, a stream, a TextWriter or an XmlWriter.
 */
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;

namespace Galvoza.Core.Utilities
{
    public interface ITNode
    {
        /// <summary>
        /// An object to lock on when several threads read or change the same tree.
        /// </summary>
        object SyncRoot { get; }
        
        string Name { get; }

        object Value { get; }

        string ValueString { get; }

        ITNode Root { get;  }

        bool IsRoot { get; }

        ITNode Parent { get; }

        ITNode AddNode(string name);

        ITNode AddNode(string name, object value);

        ITNode AddTree(ITNode tree);

        bool Contains(string childNode);

        ITNode this[string child] { get; }

        System.Collections.ICollection ChildNodes { get; }

        void WriteData(string path);

        void WriteData(string path, System.Text.Encoding enc);

        void WriteData(Stream stream, System.Text.Encoding enc);

        void WriteData(System.IO.TextWriter tw);

        void WriteData(System.Xml.XmlWriter xw);
    }   
}

/*
 * Holds one node of a type's binary layout tree: its name, kind, element type, byte order, string
 * layout and child nodes, plus reflected fields that supply its base field, element count or type
 * info. A new node starts as the Null kind with big-endian order. Children keep the order in which
 * AddChild added them.
 */
using System;
using System.Reflection;
using System.Collections;

namespace Galvoza.Core.Messaging {
       
  public class BinaryElement {
    private String m_name;
    private BinaryType m_bintype;
    public String CustomType {
      get { return m_customName;}
      set { m_customName = value;}
    }

    public Type ElementType {
      get { return m_elemtype;}
      set {m_elemtype = value;}
    }

    public StringLayout StringLayout {
      get { return m_stringLayout;}
      set { m_stringLayout = value;}
    }

    public LayoutOrder Endiness {
      get { return m_endiness;}
      set { m_endiness = value;}
    }

    public String Name { 
      get { return m_name;}
      set { m_name = value;}
    }

    public BinaryType BinaryType { 
      get { return m_bintype;}
      set { m_bintype = value;}
    }

    /// <summary>
    /// Builds a fresh array from the list on every read, so changing the returned array leaves the
    /// node unchanged; use AddChild to add nodes.
    /// </summary>
    public BinaryElement[] Children {
      get { return (BinaryElement[]) m_children.ToArray(typeof(BinaryElement));}
    }

    public FieldInfo Base {
      get { return m_baseFI;}
      set { m_baseFI = value;}
    }

    public FieldInfo Count {
      get { return m_countFI;}
      set { m_countFI = value;}
    }

    public UInt32 CountValue {
      get { return m_countVal;}
      set { m_countVal = value;}
    }

    public FieldInfo Type {
      get { return m_typeFI;}
      set { m_typeFI = value;}
    }

    /** MEMBERS **/
    private System.Collections.ArrayList m_children = new System.Collections.ArrayList();
    private LayoutOrder m_endiness = LayoutOrder.BIG_ENDIAN;

    private System.Type m_elemtype;

    private FieldInfo m_baseFI = null;
    private FieldInfo m_countFI = null;
    private UInt32 m_countVal = 0;
    private FieldInfo m_typeFI = null;

    private StringLayout m_stringLayout;
    private string m_customName;
 
    public BinaryElement() {
      // default to our NULL, control format
      m_bintype = BinaryType.Null;
    }
    
    /// <summary>
    /// Accepts null and duplicate entries without checking and appends them as they are.
    /// </summary>
    public void AddChild( BinaryElement elem) {
      m_children.Add( elem);
    }
  }
}

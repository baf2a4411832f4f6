using System;
using System.Reflection;

namespace Galvoza.Core.Messaging {
  /// <summary>
  /// Builds, through reflection, a tree of BinaryElement nodes describing how a type's fields are
  /// laid out on the wire, big-endian by default.
  /// </summary>
  public class BinaryGraph {
    private Type m_rootType;
    private BinaryElement m_rootElement;
    public Type RootType { get { return m_rootType; } }
    public BinaryElement RootElement { get { return m_rootElement; } }

    LayoutOrder m_defaultOrder = LayoutOrder.BIG_ENDIAN;

    public BinaryGraph(Type type) {
      m_rootType = type;
      m_rootElement = new BinaryElement();
      m_rootElement.Endiness = m_defaultOrder;
      BuildGraph(m_rootElement, m_rootType);
    }

    private void BuildGraph(BinaryElement elem, Type type) {
      // We need to set base type first, incase it overrides the
      // default network layout
      
      if (type.BaseType.ToString() != "System.Object") {
        BuildGraph( elem, type.BaseType);
      }


      TypeCode tc = Type.GetTypeCode(type);

      switch (tc) {
      case TypeCode.Object :
        if (type.ToString() == "System.Object") {
          BuildBase(elem, type);
          return;
        }

        if (type.IsArray) {
          BuildArray(elem, type);
          return;
        }

        BuildComplex(elem, type);
        return;

      // TypeCode.Empty only arises for a null type.
      case TypeCode.Empty: 
        throw new Exception("Can not build null object");

      default :
        BuildBase(elem, type);
        return;
      }
    }


    private void BuildArray(BinaryElement be, System.Type type) {

      be.BinaryType = BinaryType.Array;
      GetArrayLayout( be, type);
      GetNetworkLayoutEndiness( be, type, be.Endiness);

      // One child describes every array element; the element count comes from a named count field
      // or from a fixed count.
      BinaryElement t_be = new BinaryElement();
      t_be.Base = be.Base;
      t_be.Name = be.Base.Name + "[Element]";
      be.AddChild(t_be);

      Type elemtype = type.GetElementType();
      t_be.ElementType = elemtype;
      be.ElementType = elemtype;


      TypeCode tc = Type.GetTypeCode(elemtype);

      switch (tc) {
      case TypeCode.Object :
        if (elemtype.ToString() == "System.Object") {
          BuildBase(t_be, elemtype);
          return;
        }

        BuildComplex(t_be, elemtype);
        return;

      case TypeCode.Empty: 
        throw new Exception("Can not build null object");

      default :
        BuildBase(t_be, elemtype);
        return;
      }
    }



    private void BuildComplex(BinaryElement be, Type type) {

      be.BinaryType = BinaryType.Complex;
      be.ElementType = type;

      GetNetworkLayoutEndiness( be, type, be.Endiness);

      // Iterate through all the fields of a complex object type
      // and add them to be's element list.
      //
      // for each field . . .
      FieldInfo[] Fields = type.GetFields(BindingFlags.Instance|BindingFlags.NonPublic|BindingFlags.DeclaredOnly);

      foreach (FieldInfo fi in Fields) {
        if (!fi.IsNotSerialized) {  // make sure it's serialised
          // create a new element
          BinaryElement t_element = new BinaryElement();
          t_element.Base = fi;
          t_element.Name = fi.Name;

          // A field's own NetworkLayout attribute sets its byte order; otherwise it takes the byte
          // order of its parent.
          GetNetworkLayoutEndiness( t_element, type, be.Endiness);

          //  add to our element
          be.AddChild(t_element);

          //  and recurse the type for the new element.
          //  all fields must be serializable, so we
          //  don't worry if we come across a non-leaf node

          Type t = fi.FieldType;
          TypeCode tc = Type.GetTypeCode(t);

          switch (tc) {
            case TypeCode.Object :
              if (t.ToString() == "System.Object") {
                BuildBase(t_element, t);
                continue;
              }

              if (t.IsArray) {
                BuildArray(t_element, t);
                continue;
              }

              BuildComplex(t_element, t);
              continue;

            case TypeCode.Empty: 
              throw new Exception("Can not build null object");
          }

          // must be a simple "leaf" node
          BuildBase(t_element, t);
        }
      }
    }

    private void BuildBase(BinaryElement be, Type type) {
      be.ElementType = type;
      GetNetworkLayoutEndiness( be, type, be.Endiness);


      TypeCode tc = Type.GetTypeCode(type);
      switch (tc) {
        case TypeCode.Object :
          be.BinaryType = BinaryType.Object;
          GetObjectLayout( be, type);
          return;

        case TypeCode.String :
          be.BinaryType = BinaryType.String;
          GetStringLayout(be, type);
          return;
      }

      if (type.IsEnum) {
        be.BinaryType = BinaryType.Enum;
      } else {
        be.BinaryType = BinaryType.Base;
      }
      return;
    }

    // find a type field to serialize with type info
    private void GetObjectLayout( BinaryElement elem, Type type) {
      // get any custom attrib system type overrides
      Object[] objat = elem.Base.GetCustomAttributes(typeof(ObjectLayoutAttrib), false);

      if ( objat != null && objat.Length > 0) {

        // set the name of the type in our message attribute
        ObjectLayoutAttrib at = (ObjectLayoutAttrib) objat[0];
        if (at.TypeName != null) {
          // Lookup by name covers only elements already added, so the field it names must come
          // earlier in the layout.
          BinaryElement temp = FindElement( m_rootElement, at.TypeName);
          if (temp != null) {
            elem.Type = temp.Base; 
          }
        }
        elem.CustomType = at.Name;
      }
      return;
    }
  
    private void GetArrayLayout( BinaryElement elem, Type type) {

      // get any custom attrib system type overrides
      Object[] netlay = elem.Base.GetCustomAttributes(typeof(NetworkLayoutAttrib), false);

      if ( netlay != null && netlay.Length > 0) {
        NetworkLayoutAttrib layout = (NetworkLayoutAttrib) netlay[0];

        // Arrays can either have a fixed size, or
        // variable based on a length field from the msg
        if (layout.ArrayCountName != null && 
            layout.ArrayCountName != "") {
          // The count field has to be declared before the array for FindElement to find it.
          BinaryElement temp = FindElement( m_rootElement, layout.ArrayCountName);
          if (temp != null) {
            elem.Count = temp.Base;
          }
        } else if ( layout.ArrayCount != 0) {
          elem.CountValue = layout.ArrayCount;
        }
      }
      return;
    }

    private void GetNetworkLayoutEndiness( BinaryElement elem, Type type, LayoutOrder nodeDefault) {
      if ( elem.Base != null ) {
        Object[] netlay = elem.Base.GetCustomAttributes(typeof(NetworkLayoutAttrib), true);
        if ( netlay != null && netlay.Length > 0) {
          NetworkLayoutAttrib layout = (NetworkLayoutAttrib) netlay[0];
          elem.Endiness = layout.Endiness;
          return;
        } 
      }

      // didn't find a NetworkLayout attrib that specifies an endiness
      // so we set to node level default.
      elem.Endiness = nodeDefault;
    }

    // Depth first element search
    private BinaryElement FindElement( BinaryElement node, String name) {
      foreach ( BinaryElement t in node.Children) {   
        if ( t.Name == name) {
          return t;
        }

        if (t.Children.Length > 0) {   // recurse
          BinaryElement temp = FindElement( t, name);
          if (temp != null) {
            return temp;
          }
        }
      }
      return null;     // not found
    }

    // Find the encoding info for a string element
    private void GetStringLayout( BinaryElement elem, Type type) {
      StringLayout layout;

      Object[] stringat = elem.Base.GetCustomAttributes(typeof(StringLayoutAttrib), false);

      if ( stringat != null && stringat.Length > 0) {
        StringLayoutAttrib at = (StringLayoutAttrib) stringat[0];
        if (at.LengthName != null) {
          BinaryElement temp = FindElement( m_rootElement, at.LengthName);
          // With a named length field, the fixed length is always passed as 0 and the length is
          // read from that field.
          UInt32 Fixedlength = 0;
          if (temp != null) {
            elem.Count = temp.Base; 
          }
          layout = new StringLayout( at.Encoding, at.LengthEncoding, false, Fixedlength);
        }
        else if ( at.FixedLength > 0 ) {
          layout = new StringLayout( at.Encoding, at.LengthEncoding, false, at.FixedLength);
        } else {
          layout = new StringLayout( at.Encoding, at.LengthEncoding, at.NullTerminate);
        }
      } else {
        // defaults
        layout = new StringLayout( StringEncoding.ASCII, LengthEncodingFormat.NoEncoding, true);
      }
      elem.StringLayout = layout;
    }
  }
}

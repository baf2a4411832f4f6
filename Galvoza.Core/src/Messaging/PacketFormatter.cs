/*
 * Converts objects to and from a flat binary form on one stream by walking a BinaryGraph obtained
 * for the object's runtime type. Serialise and Deserialise each create a fresh RawBinaryWriter or
 * RawBinaryReader over the stream, then recurse through the graph's elements. Complex elements
 * descend into a nested object and Array elements loop over entries, while Base, Enum, String and
 * Object leaves go through the Base helpers. Reading mirrors writing: nested objects and arrays
 * are created by reflection and assigned to the parent once filled. String lengths and array
 * counts can come from another field of the same object, and ICustomLayout types write and read
 * their own bytes.
 */
using System;
using System.IO;


namespace Galvoza.Core.Messaging
{
    /// <summary>
    /// Writes objects to a stream and reads them back using their binary layout.
    /// </summary>
    public class PacketFormatter
    {
        /// <summary>
        /// The writer and the reader are both built over this one stream, so writing and reading
        /// share its position.
        /// </summary>
        private Stream          m_strm;
        /// <summary>
        /// This is replaced on every public call and used by all helpers during that walk, so an
        /// instance serves one call at a time.
        /// </summary>
        private RawBinaryWriter m_writer;
        private RawBinaryReader m_reader;

        public PacketFormatter (Stream strm)
        {
            m_strm = strm;
        }

        /// <summary>
        /// Each call creates a new writer over the same stream, so calls append in sequence. The
        /// layout comes from the object's type.
        /// </summary>
        public void Serialise (object obj)
        {
            m_writer = new RawBinaryWriter (m_strm);
            // The graph comes from the runtime type rather than the declared type, so a derived
            // object is written with its own layout.
            BinaryGraph graph = BinaryMessage.GetMessageGraph (obj.GetType ());
            Serialise (graph.RootElement, obj);
        }
        public void Deserialise (object obj)
        {
            m_reader = new RawBinaryReader (m_strm);
            BinaryGraph graph = BinaryMessage.GetMessageGraph (obj.GetType ());
            Deserialise (graph.RootElement, obj);
        }


        // private members
        private void Serialise (BinaryElement elem, object obj)
        {
            // Children are visited in graph order, and since each write appends, that order is the
            // byte order on the wire.
            foreach (BinaryElement child in elem.Children)
            {
                switch (child.BinaryType)
                {
                    case BinaryType.Complex:
                        // The field's value becomes the object for the nested children, so their
                        // fields are read from it rather than from obj.
                        SerialiseComplex (child, child.Base.GetValue (obj));
                        continue;

                    case BinaryType.Array:
                        // obj is passed as the owner, so a string count field inside the array is
                        // looked up on the object that holds the array, not on each entry.
                        SerialiseArray (child, (Array)child.Base.GetValue (obj), obj);
                        continue;

                    case BinaryType.Null:
                        throw new Exception ("Can't serialise a Null element");

                    default:
                        // Leaf elements receive the owning object, and SerialiseBase reads the
                        // field value from it.
                        SerialiseBase (child, obj);
                        continue;
                }
            }
        }

        /// <summary>
        /// This is the same walk as Serialise, applied to a nested object, and it recurses for
        /// deeper Complex fields.
        /// </summary>
        private void SerialiseComplex (BinaryElement elem, object obj)
        {
            foreach (BinaryElement child in elem.Children)
            {
                switch (child.BinaryType)
                {
                    case BinaryType.Complex:
                        SerialiseComplex (child, child.Base.GetValue (obj));
                        continue;

                    case BinaryType.Array:
                        SerialiseArray (child, (Array)child.Base.GetValue (obj), obj);
                        continue;

                    case BinaryType.Null:
                        throw new Exception ("Can't serialise a Null element");

                    default:
                        SerialiseBase (child, obj);
                        continue;
                }
            }
        }

        /// <summary>
        /// Each child element is written once per array entry, so for two children the array is
        /// written child by child, not entry by entry. A string length field is read from owner,
        /// the object that holds the array.
        /// </summary>
        private void SerialiseArray (BinaryElement elem, Array obj, object owner)
        {
            foreach (BinaryElement child in elem.Children)
            {
                for (int i = 0; i < obj.Length; i ++)
                {
                    object o = obj.GetValue (i);
                    switch (child.BinaryType)
                    {
                        case BinaryType.Complex:
                            SerialiseComplex (child, o);
                            continue;

                        case BinaryType.Null:
                            throw new Exception ("Can't serialise a Null element");

                        case BinaryType.Enum:
                            // Each entry is converted to the element's enum type before it is
                            // written.
                            m_writer.Write (Enum.ToObject (child.ElementType, o), elem.Endiness);
                            continue;

                        case BinaryType.Object:
                            // The custom layout check is on the entry, so each entry that
                            // implements it is written by itself.
                            ICustomLayout cusObject = o as ICustomLayout;
                            if (cusObject != null)
                                cusObject.SerliseObject (m_writer, obj, child, o);
                            continue;

                        case BinaryType.Base:
                            m_writer.Write (o, child.Endiness);
                            continue;

                        case BinaryType.String:
                            // The fixed length is set on each write from the owner's count field;
                            // Convert.ToUInt32 throws OverflowException if that field is negative.
                            if (child.Count != null)
                                child.StringLayout.FixedLength = Convert.ToUInt32 (child.Count.GetValue(owner));
                            m_writer.Write (o, child.Endiness, child.StringLayout);
                            continue;

                        default:
                            SerialiseBase (child, o);
                            continue;
                    }
                }
            }
        }

        /// <summary>
        /// This writes a single leaf field of obj; element types with no case here write nothing.
        /// </summary>
        private void SerialiseBase (BinaryElement elem, object obj)
        {
            switch (elem.BinaryType)
            {
                case BinaryType.Object:
                    // Here the owning object supplies the custom layout and receives the field
                    // value as an argument, whereas array entries supply their own.
                    ICustomLayout cusObject = obj as ICustomLayout;
                    if (cusObject != null)
                        cusObject.SerliseObject (m_writer, obj, elem, elem.Base.GetValue (obj));
                    break;

                case BinaryType.Base:
                case BinaryType.Enum:
                    // Enums share the Base path here, unlike arrays, which first convert each
                    // entry with Enum.ToObject.
                    m_writer.Write (elem.Base.GetValue (obj), elem.Endiness);
                    break;

                case BinaryType.String:
                    if (elem.Count != null)
                        elem.StringLayout.FixedLength = Convert.ToUInt32 (elem.Count.GetValue(obj));
                    m_writer.Write (elem.Base.GetValue (obj), elem.Endiness, elem.StringLayout);
                    break;
            }
        }

        /// <summary>
        /// Reads fields in graph order; counts and lengths must be read before the arrays and
        /// strings that depend on them.
        /// </summary>
        private void Deserialise (BinaryElement elem, object obj)
        {
            foreach (BinaryElement child in elem.Children)
            {
                switch (child.BinaryType)
                {
                    case BinaryType.Complex:
                        // Nested types need a public parameterless constructor.
                        object newObj = Activator.CreateInstance (child.ElementType);
                        DeserialiseComplex (child, newObj);
                        // The field is assigned only after the nested object has been fully read.
                        child.Base.SetValue (obj, newObj);
                        continue;

                    case BinaryType.Array:
                        // get the size of the array
                        uint count = 0;
                        // A count field is checked against the bytes left; a fixed count is
                        // trusted as given, and no count gives an empty array.
                        if (child.Count != null)
                            count = CheckArrayCount (Convert.ToUInt32 (child.Count.GetValue (obj)));
                        else if (child.CountValue != 0)
                            count = child.CountValue;
                        // A zero count still creates an array, so the field is set to a
                        // zero-length array rather than left null.
                        Array newarray = Array.CreateInstance (child.ElementType, count);
                        // obj is passed as the owner, so string counts inside the array resolve
                        // against it.
                        DeserialiseArray (child, newarray, obj);
                        child.Base.SetValue (obj, newarray);
                        continue;

                        case BinaryType.Null:
                        throw new Exception ("Can't deserialise a Null element");

                    default:
                        DeserialiseBase (child, obj);
                        continue;
                }
            }
        }

        /// <summary>
        /// The caller has already sized the array, and its length is the only bound on how many
        /// entries are read per child.
        /// </summary>
        private void DeserialiseArray (BinaryElement elem, Array obj, object owner)
        {
            // Entries are created once per child and per index, so with several children later
            // ones overwrite earlier values.
            uint arraySize = (uint)obj.Length;
            foreach (BinaryElement child in elem.Children)
            {
                for (int i = 0; i < arraySize; i ++)
                {
                    // Created even for Base and Enum entries, so element types other than
                    // string need a parameterless constructor.
                    object newObj = child.ElementType == typeof (string) ? null : Activator.CreateInstance (child.ElementType);
                    switch (child.BinaryType)
                    {
                        case BinaryType.Complex:
                            DeserialiseComplex (child, newObj);
                            break;

                        case BinaryType.Null:
                            throw new Exception ("Can't deserialise a Null element");

                        case BinaryType.Base:
                            // A Base read replaces the default instance created above.
                            newObj = m_reader.Read (child.ElementType, child.Endiness);
                            break;

                        case BinaryType.Enum:
                            // The raw value is read using the element type and then boxed as that
                            // enum.
                            newObj = Enum.ToObject (child.ElementType, m_reader.Read (child.ElementType, child.Endiness));
                            break;

                        case BinaryType.String:
                            if (child.Count != null)
                                child.StringLayout.FixedLength = Convert.ToUInt32 (child.Count.GetValue(owner));
                            newObj = m_reader.Read (child.ElementType, child.Endiness, child.StringLayout);
                            break;

                        case BinaryType.Object:
                            // The custom-layout test is made on the fresh default instance, and
                            // its DeserliseObject result becomes the entry; if the type does not
                            // implement ICustomLayout, that default instance is stored unchanged.
                            ICustomLayout cusObject = newObj as ICustomLayout;
                            if (cusObject != null)
                                newObj = cusObject.DeserliseObject (m_reader, obj, child);
                            break;

                        default:
                            DeserialiseBase (child, newObj);
                            break;
                    }
                    // Each index is set after its case has run, so a Complex entry is stored only
                    // once it is filled.
                    obj.SetValue (newObj, i);
                }
            }
        }

        /// <summary>
        /// This mirrors Deserialise for a nested object, but counts and string lengths are looked
        /// up on this nested object, so a count field must sit in the same nested type as its
        /// array.
        /// </summary>
        private void DeserialiseComplex (BinaryElement elem, object obj)
        {
            foreach (BinaryElement child in elem.Children)
            {
                switch (child.BinaryType)
                {
                    case BinaryType.Complex:
                        object newObj = Activator.CreateInstance (child.ElementType);
                        DeserialiseComplex (child, newObj);
                        child.Base.SetValue (obj, newObj);
                        continue;

                    case BinaryType.Array:
                        // get the size of the array
                        uint count = 0;
                        if (child.Count != null)
                            count = CheckArrayCount (Convert.ToUInt32 (child.Count.GetValue (obj)));
                        else if (child.CountValue != 0)
                            count = child.CountValue;
                        Array newarray = Array.CreateInstance (child.ElementType, count);
                        DeserialiseArray (child, newarray, obj);
                        child.Base.SetValue (obj, newarray);
                        continue;

                    case BinaryType.Null:
                        throw new Exception ("Can't deserialise a Null element");

                    default:
                        DeserialiseBase (child, obj);
                        continue;
                }
            }
        }

        // an array read from the stream cannot hold more elements than bytes remain
        private uint CheckArrayCount (uint count)
        {
            // Assumes each element takes at least one byte. Non-seekable streams skip the check.
            if (m_strm.CanSeek && count > m_strm.Length - m_strm.Position)
                throw new InvalidDataException ("Array count exceeds remaining stream data");
            return count;
        }

        /// <summary>
        /// This reads one leaf and assigns it to the matching field of obj; element types with no
        /// case here read nothing.
        /// </summary>
        private void DeserialiseBase (BinaryElement elem, object obj)
        {
            switch (elem.BinaryType)
            {
                case BinaryType.Base:
                    elem.Base.SetValue (obj, m_reader.Read (elem.ElementType, elem.Endiness));
                    break;

                case BinaryType.Enum:
                    elem.Base.SetValue (obj, Enum.ToObject (elem.ElementType, m_reader.Read (elem.ElementType, elem.Endiness)));
                    break;

                case BinaryType.String:
                    if (elem.Count != null)
                        elem.StringLayout.FixedLength = Convert.ToUInt32 (elem.Count.GetValue(obj));
                    elem.Base.SetValue (obj, m_reader.Read (elem.ElementType, elem.Endiness, elem.StringLayout));
                    break;

                case BinaryType.Object:
                    ICustomLayout cusObject = obj as ICustomLayout;
                    // The owning object must implement ICustomLayout, and the value it returns is
                    // stored in the field.
                    if (cusObject != null)
                        elem.Base.SetValue (obj, cusObject.DeserliseObject (m_reader, obj, elem));
                    break;
            }
        }
    }
}

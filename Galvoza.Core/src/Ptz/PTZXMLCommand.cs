/*
 * Holds a pan, tilt and zoom command as a plain data object and converts it to and from XML bytes
 * with XmlSerializer, which writes each public read/write property. Both directions use ASCII, so
 * text round-trips unchanged only when it is ASCII.
 */
namespace Galvoza.Core.Ptz {
   using System;
   using System.Xml;
   using System.Xml.Serialization;
   using System.Text;
   using System.IO; //for stringreader/stringwriter
   using Galvoza.NetMedEx.Utility;

   public class PTZXMLCommand
   {
      #region Private members

      private PTZXMLType m_type;
      private string m_control;
      private object m_args = null;
      /// <summary>
      /// Numeric fields default to 0 and are written as 0 in the XML when left unset.
      /// </summary>
      private int m_address = 0;
      private double m_pan = 0;
      private double m_tilt = 0;
      private double m_zoom = 0;
      private string m_prot;

      #endregion
      #region Pubilc properties

      public string Protocol
      {
         get { return m_prot; }
         set { m_prot = value; }
      }

      public double Pan
      {
         get { return m_pan; }
         set { m_pan = value; }
      }

      public double Tilt
      {
         get { return m_tilt; }
         set { m_tilt = value; }
      }

      public double Zoom
      {
         get { return m_zoom; }
         set { m_zoom = value; }
      }

      public int Address
      {
         get { return m_address; }
         set { m_address = value; }
      }


      public PTZXMLType Command
      {
         get { return m_type; }
         set { m_type = value; }
      }

      public string Control
      {
         get { return m_control; }
         set { m_control = value; }
      }

      public object Args
      {
         get { return m_args; }
         set { m_args = value; }
      }

      #endregion


      #region Ctor/dtor
      //Serializable things need a default ctor (to instansiate it for you)
      public PTZXMLCommand()
      {
      }
      #endregion

      /// <summary>
      /// Serialises the object into a byte array
      /// </summary>
      public byte[] Serialise()
      {
         // Encoding.ASCII turns any non-ASCII character in the string properties into '?' in the
         // returned bytes.
         XmlSerializer ser = new XmlSerializer(typeof(PTZXMLCommand));
         StringWriter sw = new StringWriter();
         ser.Serialize(sw,this);
         return Encoding.ASCII.GetBytes(sw.ToString());
      }


      /// <summary>
      /// Deserialises a byte array to a PTZXMLCommad command object
      /// </summary>
      public static PTZXMLCommand Deserialise(byte[] data)
      {
         XmlSerializer ser = new XmlSerializer(typeof(PTZXMLCommand));
         // Decodes the bytes as ASCII, matching Serialise.
         StringReader sr = new StringReader(Encoding.ASCII.GetString(data));
         XmlReaderSettings settings = new XmlReaderSettings();
         // Input containing a DTD is rejected with an exception, and with no resolver set, no
         // external resource is fetched while reading.
         settings.DtdProcessing = DtdProcessing.Prohibit;
         settings.XmlResolver = null;
         return (PTZXMLCommand)ser.Deserialize(XmlReader.Create(sr, settings));
      }
   }
}

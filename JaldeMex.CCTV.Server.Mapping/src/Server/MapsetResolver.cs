using System;
using System.IO;
using System.Xml;

namespace JaldeMex.CCTV.Server
{
    /// <summary>
    /// Resolves the external entities of uploaded map pages without going to the network: the
    /// W3C XHTML 1.0 DTDs and their entity sets are answered from this assembly's resources, any
    /// other remote entity is answered empty
    /// (a public identifier tried as a URI is refused, so the system identifier is read). Local files (the pages themselves) are opened as usual.
    /// </summary>
    internal sealed class MapsetResolver : XmlUrlResolver
    {
        /// <summary>
        /// Manifest name prefix of the embedded DTD and entity files, followed by the file name
        /// </summary>
        private const string DtdResourcePrefix = "JaldeMex.CCTV.Server.Dtd.";

        public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
        {
            if (absoluteUri.IsFile)
            {
                return base.GetEntity(absoluteUri, role, ofObjectToReturn);
            }

            Stream stream = typeof(MapsetResolver).Assembly.GetManifestResourceStream(
                DtdResourcePrefix + Path.GetFileName(absoluteUri.AbsolutePath));
            if (stream == null && absoluteUri.AbsolutePath.Contains("//"))
            {
                // Mono first tries a public identifier as a URI; refused, it goes on to the system identifier
                throw new FileNotFoundException("Not a local DTD", absoluteUri.OriginalString);
            }
            if (stream == null)
            {
                LOG.WARN(true, "No local copy of '{0}', resolved as empty", absoluteUri);
                stream = new MemoryStream(new byte[0]);
            }
            return stream;
        }
    }
}

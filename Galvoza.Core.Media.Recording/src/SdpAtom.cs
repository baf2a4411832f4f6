/*
 * Defines the "sdp " atom: version and flags, then a MediaConfig string with two-byte length
 * encoding and a MediaImportFileName string using the default length encoding.
 */
using Galvoza.Core.Media;
using Galvoza.Core.Media.Recording;

namespace Galvoza.Core.Media.Recording
{
	/// <summary>
	/// Summary description for SdpAtom.
	/// </summary>
	internal class SdpAtom : MediaAtom
	{
		public SdpAtom() : base("sdp ")
		{
			AddVersionAndFlags();
			MediaStringProperty pConfigString = null;
			
			pConfigString = new MediaStringProperty("MediaConfig", this);
			pConfigString.LengthEncoding = LengthEncodingFormat.TwoByteEncoded;
			AddProperty(pConfigString);
			pConfigString = new MediaStringProperty("MediaImportFileName", this);
			AddProperty(pConfigString);
		}
	}
}

using System.IO;
using System.Text;

namespace Galvoza.SDKs.NMRecordSDK
{
	/// <summary>
	/// A string writer that reports the given encoding, so the XML written through it names that
	/// encoding instead of UTF-16.
	/// </summary>
	internal sealed class StringWriterEx : StringWriter
	{
		private Encoding m_encoding;

		public StringWriterEx(Encoding encoding)
		{
			m_encoding = encoding;
		}

		public override Encoding Encoding
		{
			get { return m_encoding; }
		}
	}
}

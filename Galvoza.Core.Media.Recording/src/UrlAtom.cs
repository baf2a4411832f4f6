/*
 * "url " atom holding version and flags and a Location string stored without length encoding, so
 * the string's length on read has to come from the atom size.
 */
using System;
using Galvoza.Core.Media;
using Galvoza.Core.Media.Recording;

namespace Galvoza.Core.Media.Recording
{
	internal class UrlAtom : MediaAtom
	{
		public UrlAtom() : base("url ")
		{
			AddVersionAndFlags();
			MediaStringProperty pLocation = null;
			
			pLocation = new MediaStringProperty("Location", this);
			pLocation.LengthEncoding = LengthEncodingFormat.NoEncoding;
			AddProperty(pLocation);			
		}

		public override void ReadAtom()
		{
			lock(SyncRoot)
			{
				MediaStringProperty pLocation = null;
				
				ReadAtomProperties(0, 1);

				// We now know how long the 'url ' is really going to be
				pLocation = (MediaStringProperty)m_PropertyTable["Location"];
				// With m_AtomSize 40, Location's fixed length becomes 28. It must be set after the
				// first property is read and before the rest are read.
				pLocation.FixedLength = (uint)(m_AtomSize - 12);
				
				ReadAtomProperties(1, uint.MaxValue);

				Skip();
			}
		}

		public override void WriteAtom()
		{
			lock(SyncRoot)
			{
				MediaStringProperty pLocation = (MediaStringProperty)m_PropertyTable["Location"];
				if(null == pLocation.GetValue())
					throw new ArgumentException("Url atom must have a location!");

				pLocation.IsImplicit = false;

				base.WriteAtom ();
			}
		}
	}
}

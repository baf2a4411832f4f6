using Galvoza.Core.Media;
using Galvoza.Core.Media.Recording;

namespace Galvoza.Core.Media.Recording
{
	/// <summary>
	/// Summary description for StblAtom.
	/// </summary>
	internal class StblAtom : MediaAtomContainer
	{
		public StblAtom() : base("stbl")
		{
			// The second flag allows repeats; stco and co64 are both optional, so either chunk
			// offset form is accepted.
			ExpectChildAtom("stts", true, false);
			ExpectChildAtom("ctts", false, false);
			ExpectChildAtom("stsz", true, false);
			ExpectChildAtom("stsc", true, false);
			ExpectChildAtom("stco", false, false);
			ExpectChildAtom("co64", false, false);
			ExpectChildAtom("stss", false, false);
			ExpectChildAtom("stsh", false, false);
			ExpectChildAtom("stdp", false, false);
		}

		/// <summary>
		/// <c>Generate()</c> - this method constructs the child atoms of this container:<br></br>
		///  'co64' - fully describes a table of chunk offsets, in 64 bit value types<br></br>
		///  'stss' - contains a table of key frame indices, unless the video is keyframe-only<br></br>
		/// </summary>
		/// <returns>Nothing.</returns>
		public override void Generate()
		{
			// The base children are built first; then co64 is always added, while stss is added
			// only when the video has frames other than I-frames.
			base.Generate ();

			MediaAtom atom = MediaAtom.CreateAtom("co64");
			AddChildAtom(atom);
			atom.Generate();

			// Add a list of key frame indices if required
			if(!m_MediaFile.IFrameOnlyVideo)
			{
				atom = MediaAtom.CreateAtom("stss");
				AddChildAtom(atom);
				atom.Generate();
			}
		}		
	}
}

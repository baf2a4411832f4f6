namespace Galvoza.Core.Media.Recording
{
	/// <summary>
	/// Summary description for Resolution.
	/// </summary>
	public enum Resolution : byte
	{ 
		/// <summary>
		/// Order runs from smallest to largest size; keep values stable if they are stored.
		/// </summary>
		QCIF		= 0,
		CIF			= 1,
		TWO_CIF		= 2,
		FOUR_CIF	= 3,
		VGA			= 4
    }
}

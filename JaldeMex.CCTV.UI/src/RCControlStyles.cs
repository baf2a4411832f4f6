namespace JaldeMex.CCTV.UI
{

	/// <summary>
	/// The types of available RCControlList appearances.
	/// </summary>
	public enum RCControlStyles
	{
		/// <summary>
		/// Looks akin to the standard Windows ListView controls.
		/// </summary>
		Normal,
		/// <summary>
		/// Very flat formatting.
		/// </summary>
		SuperFlat,
		/// <summary>
		/// Mimics the Microsoft Windows XP GUI style.
		/// </summary>
		XP
	}
}

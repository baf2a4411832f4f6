namespace Galvoza.Core.Media
{
	/// <summary>
	/// Available render modes.
	/// </summary>
	public enum RenderMode
	{
		/// <summary>
		/// render using Direct3D with native DirectX acceleration
		/// </summary>
		Direct3D = 0,

		/// <summary>
		/// render using DirectDraw with native DirectX acceleration
		/// </summary>
		DirectDraw,

		/// <summary>
		/// render using Direct3D through WPF
		/// </summary>
		Direct3D_WPF,

		/// <summary>
		/// the application draws the picture itself (VideoClient's default)
		/// </summary>
		ApplicationDraw
	}
}

namespace JaldeMex.CCTV
{
	/// <summary>
	/// Resource class over the localised texts of the dot-path constants, read by
	/// <see cref="RCConstLookup"/> under names made by <see cref="RCConstLookup.MakeResourceName"/>.
	/// </summary>
	internal class ConstRes
	{
		private static global::System.Resources.ResourceManager resourceMan;

		/// <summary>
		/// Returns the cached ResourceManager instance used by this class.
		/// </summary>
		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
				{
					resourceMan = new global::System.Resources.ResourceManager("JaldeMex.CCTV.ConstRes", typeof(ConstRes).Assembly);
				}
				return resourceMan;
			}
		}
	}
}

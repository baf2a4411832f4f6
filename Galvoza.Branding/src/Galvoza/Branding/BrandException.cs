namespace Galvoza.Branding
{
	using System;

	/// <summary>
	///     An Exception that occurs in Brand context. I can be catched by inspecting for risky operations in the code bound
	///     with using a Brand www context. It is a slightly improved version of the standard .NET Exception, because it will
	///     also inject information about the current Brand in the Data Dictionary of the Exception.
	/// </summary>
	public class BrandException : Exception
	{
		public BrandException(string message)
			: this(message, null)
		{
		}

		public BrandException(string message, Exception ex)
			: base(message, ex)
		{
			// Any failure while looking up the brand is swallowed, so constructing this exception
			// never throws a second error.
			try
			{
				this.Source = typeof(BrandingManager).ToString();
				Brand b = BrandingManager.ExistingBrand;

				// With no manager or no current brand, Data stays without a brand entry.
				if (b != null)
				{
					this.Data.Add("CurrentBrand", b.ToString());
				}
			}
			catch
			{
			}
		}
	}
}

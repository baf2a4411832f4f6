namespace Galvoza.Core.Messaging
{
	/// <summary>
	/// Messaging direction
	/// </summary>
	public enum ILDirection : byte
	{
		/// <summary>
		/// FORWARD is 0 and BACKWARD is 1.
		/// </summary>
		FORWARD,
		BACKWARD
	}
}

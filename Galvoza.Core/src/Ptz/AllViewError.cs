namespace Galvoza.Core.Ptz
{
	/// <summary>
	/// Error message type; it has no byte-array constructor and is not in the decoder map, so
	/// received errors are never built as this type.
	/// </summary>
	internal class AllViewError : AllViewPacket
	{


		internal AllViewError() : base()
		{
			InternalContentCode = MESS_ERROR;
		}
	}
}

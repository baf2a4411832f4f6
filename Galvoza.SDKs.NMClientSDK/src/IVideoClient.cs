namespace Galvoza.SDKs.Shared
{
	/// <summary>
	/// Marks a video client of the SDKs; VideoClient implements it.
	/// </summary>
	public interface IVideoClient
	{
	}
}

namespace Galvoza.Lorvalia.Messaging
{
	/// <summary>
	/// Media asked for on a TCP media tunnel (HbTpktConn). Audio is the "02" that the audio sink
	/// sends in its own tunnel request; the code for video is not given anywhere in the code.
	/// </summary>
	public enum LorvaliaMediaType
	{
		Video = 1,
		Audio = 2
	}
}

/*
 * Declares the session states, the byte-sized message type codes and a two-phase parse state. The
 * GEMsgType values are explicit and do not follow declaration order.
 */
namespace Galvoza.Rensavan
{
	public enum BladeSessionState : int
	{
		IDLE				= 0,
		STREAMING			= 1,
		STOPPED				= 2,
		PAUSED				= 3
	}

	public enum GEMsgType:byte
	{
		GEST_UNKNOWN		= 0,
		GEST_STARTOFCHUNK	= 8,
		GEST_CHUNKDATA		= 2,
		GEST_CHUNKDATATWO	= 5,
		GEST_CHUNKDATATHREE	= 6,
		GEST_CHUNKDATAFOUR	= 7,
		GEST_ENDOFCHUNK		= 9,
		GEST_FRAMEHEADER	= 4,
		GEST_FRAMEHEADERTWO	= 1
	}

	public enum PSStreamState : byte
	{
		PS_HEADER_PARSE				= 0,
		PS_CONTENT_PARSE			= 1
	}
}

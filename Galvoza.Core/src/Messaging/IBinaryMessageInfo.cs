using System;

namespace Galvoza.Core.Messaging
{
	/// <summary>
	/// Interface used to interogate invalid binary header during the receive process
	/// </summary>
	public interface IBinaryMessageInfo
	{
		/// <summary>
		/// Decode the message header.
		/// </summary>
		/// <param name="abHeader">Byte array of header bytes to decode.</param>
		/// <param name="nMsgLength">Length of the resulting data.</param>
		/// <param name="msgTypeKey">Message identifier key.</param>
		/// <returns>true = header has been decoded</returns>
		bool DecodeMessageHeader(byte[] abHeader, out int nMsgLength, out Object  msgTypeKey);

		/// <summary>
		/// Get the owning messaging module.
		/// </summary>
		/// <returns>Messaging module name</returns>
		string GetMessagingModuleName();

		/// <summary>
		/// Get the default header size.
		/// </summary>
		/// <returns>Default header size in bytes</returns>
		int GetDefaultHeaderSize();
	}
}

/*
 * Tags a message as a request (0x01) or a response (0x02).
 */
namespace Galvoza.Core.Messaging
{
public enum ILMsgDirection : byte
{
	REQUEST = 0x01,
	RESPONSE = 0x02
}
}

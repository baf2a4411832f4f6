/*
 * Empty class: it has no fields and reads no data, so an instance carries nothing but its type.
 */
namespace Galvoza.Core.Messaging
{
    /// <summary>
    /// KTSetAsyncMessageReply
    /// </summary>
    public class KTSetAsyncMessageReply
    {
        public KTSetAsyncMessageReply()
        {
        }
    }
}

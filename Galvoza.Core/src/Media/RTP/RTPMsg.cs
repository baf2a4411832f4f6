using System.IO;

namespace Galvoza.Core.Media.RTP
{
    /// <summary>
    /// This class serves as base of RTP layer protocol messages.
    /// </summary>
    public abstract class RTPMsg
    {
        /// <summary>
        /// The masks are bit widths for BitVector32 sections: 0x03 gives 2 version bits, 0x01 gives
        /// 1 padding bit.
        /// </summary>
        public static readonly short VersionMask = 0x03;
        public static readonly short PaddingMask = 0x01;

        /// <summary>
        /// Return the length of the message based on
        /// various fields in the message.
        /// </summary>
        public abstract int MessageLength { get; }

        /// <summary>
        /// Return the message with a user provided buffer.
        /// 
        /// If the user provides a NULL, it returns the a with a new byte array.
        /// </summary>
        /// <param name="arrData">User provided buff</param>
        /// <returns>byte[]</returns>
        public abstract byte[] Serialise(byte[] arrData);

        /// <summary>
        /// Populate the internal members from the a byte stream.
        /// </summary>
        /// <param name="arrBytes">memory stream</param>
        public abstract void Deserialise(MemoryStream arrBytes);

        /// <summary>
        /// Validate the header
        /// </summary>
        /// <returns>true or false</returns>
        public abstract bool Validate();
        
        protected RTPMsg()
        {
        }

        /// <summary>
        /// Synchronization object for multi-threaded access.
        /// </summary>
        public object SyncRoot
        {
            // Locks on the instance itself, so outside code locking this object shares the same
            // lock.
            get { return this; }
        }

        /// <summary>
        /// Get the serialised byte array.
        /// </summary>
        /// <returns>byte[]</returns>
        public byte[] Serialise()
        {
            // Sizes the buffer from MessageLength, so the fields that length depends on must be
            // set before calling.
            return Serialise(new byte[MessageLength]);
        }

    }

}

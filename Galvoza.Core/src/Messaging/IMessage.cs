using System;
using System.IO;

namespace Galvoza.Core.Messaging
{
    public interface IMessage : IDisposable
    {
        uint ContentSize { get; set; }

        MemoryStream Content { get; set; }

        /// <summary>
        /// nHeaderSize, nContentSize and abBoundary are passed by ref so the parsed header can
        /// report them back to the caller.
        /// </summary>
        void ReadHeader(byte[] arrBytes, uint nOffset, uint nSize, ref uint nHeaderSize,
            ref uint nContentSize, ref byte[] abBoundary);

        /// <summary>
        /// fContent selects whether the Content stream is serialised after the header.
        /// </summary>
        byte[] Serialise(bool fContent);

        /// <param name="arrBytes">An buffer containing the data</param>
        /// <param name="nOffset">The offset of the byte to start looking from</param>
        /// <param name="nSize">How much data to search</param>
        /// <param name="abBoundary">The bytes to search for</param>
        bool FindMessageHeader(Byte[] arrBytes, Int32 nOffset, uint nSize, 
            Byte[] abBoundary, out bool fRealign);
    }
}

using System;

namespace Galvoza.Core.Utilities
{
    /// <summary>
    /// Array copies with 64-bit offsets and lengths, so stream positions and uint sizes can be
    /// passed without casts.
    /// </summary>
    public sealed class ArrayHelper
    {
        private ArrayHelper()
        {
        }

        /// <summary>
        /// Copies nLength elements of src from nSrcOffset to dst at nDstOffset.
        /// </summary>
        public static void Copy(Array src, long nSrcOffset, Array dst, long nDstOffset, long nLength)
        {
            Array.Copy(src, nSrcOffset, dst, nDstOffset, nLength);
        }
    }
}

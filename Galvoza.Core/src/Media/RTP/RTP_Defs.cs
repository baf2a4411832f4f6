/*
 * Holds RTP protocol constants; its private constructor throws, so it cannot be instantiated.
 */
using System;

namespace Galvoza.Core.Media.RTP
{
    public sealed class RTP_DEFS
    {
        public const int RTP_VERSION = 2;                    
        private RTP_DEFS()
        {
            throw new InvalidOperationException();
        }
    }
} //end ns

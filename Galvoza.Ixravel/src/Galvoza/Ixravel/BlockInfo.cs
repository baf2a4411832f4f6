/*
 * Packed record pairing a four-byte block number with a one-byte disk volume.
 */
using System.Runtime.InteropServices;

namespace Galvoza.Ixravel
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct BlockInfo
    {
        internal uint nBlockNumber;
        internal byte nDiskVolume;        
    }
}

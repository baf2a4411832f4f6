using System;

namespace Galvoza.Core.Media.RTP
{
    /// <summary>
    /// Rebuilds the JPEG headers that RTP/JPEG (RFC 2435) leaves out of the payload: the
    /// quantization tables derived from the Q factor (appendix A) and the JFIF markers in front
    /// of the scan data (appendix B).
    /// </summary>
    public sealed class JPEGBuilder
    {
        // Table K.1 of the JPEG standard, in natural order
        private static readonly int[] sm_LumaQuantizer = {
            16, 11, 10, 16, 24, 40, 51, 61,
            12, 12, 14, 19, 26, 58, 60, 55,
            14, 13, 16, 24, 40, 57, 69, 56,
            14, 17, 22, 29, 51, 87, 80, 62,
            18, 22, 37, 56, 68, 109, 103, 77,
            24, 35, 55, 64, 81, 104, 113, 92,
            49, 64, 78, 87, 103, 121, 120, 101,
            72, 92, 95, 98, 112, 100, 103, 99 };

        // Table K.2 of the JPEG standard, in natural order
        private static readonly int[] sm_ChromaQuantizer = {
            17, 18, 24, 47, 99, 99, 99, 99,
            18, 21, 26, 66, 99, 99, 99, 99,
            24, 26, 56, 99, 99, 99, 99, 99,
            47, 66, 99, 99, 99, 99, 99, 99,
            99, 99, 99, 99, 99, 99, 99, 99,
            99, 99, 99, 99, 99, 99, 99, 99,
            99, 99, 99, 99, 99, 99, 99, 99,
            99, 99, 99, 99, 99, 99, 99, 99 };

        // DQT tables are sent in zigzag order
        private static readonly int[] sm_ZigZag = {
             0,  1,  8, 16,  9,  2,  3, 10,
            17, 24, 32, 25, 18, 11,  4,  5,
            12, 19, 26, 33, 40, 48, 41, 34,
            27, 20, 13,  6,  7, 14, 21, 28,
            35, 42, 49, 56, 57, 50, 43, 36,
            29, 22, 15, 23, 30, 37, 44, 51,
            58, 59, 52, 45, 38, 31, 39, 46,
            53, 60, 61, 54, 47, 55, 62, 63 };

        // Huffman tables of section K.3 of the JPEG standard
        private static readonly byte[] sm_LumDcCodelens = { 0, 1, 5, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0 };
        private static readonly byte[] sm_LumDcSymbols = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
        private static readonly byte[] sm_LumAcCodelens = { 0, 2, 1, 3, 3, 2, 4, 3, 5, 5, 4, 4, 0, 0, 1, 0x7d };
        private static readonly byte[] sm_LumAcSymbols = {
            0x01, 0x02, 0x03, 0x00, 0x04, 0x11, 0x05, 0x12,
            0x21, 0x31, 0x41, 0x06, 0x13, 0x51, 0x61, 0x07,
            0x22, 0x71, 0x14, 0x32, 0x81, 0x91, 0xa1, 0x08,
            0x23, 0x42, 0xb1, 0xc1, 0x15, 0x52, 0xd1, 0xf0,
            0x24, 0x33, 0x62, 0x72, 0x82, 0x09, 0x0a, 0x16,
            0x17, 0x18, 0x19, 0x1a, 0x25, 0x26, 0x27, 0x28,
            0x29, 0x2a, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39,
            0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49,
            0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59,
            0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69,
            0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79,
            0x7a, 0x83, 0x84, 0x85, 0x86, 0x87, 0x88, 0x89,
            0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98,
            0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5, 0xa6, 0xa7,
            0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4, 0xb5, 0xb6,
            0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3, 0xc4, 0xc5,
            0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4,
            0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda, 0xe1, 0xe2,
            0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea,
            0xf1, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8,
            0xf9, 0xfa };
        private static readonly byte[] sm_ChmDcCodelens = { 0, 3, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0 };
        private static readonly byte[] sm_ChmDcSymbols = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
        private static readonly byte[] sm_ChmAcCodelens = { 0, 2, 1, 2, 4, 4, 3, 4, 7, 5, 4, 4, 0, 1, 2, 0x77 };
        private static readonly byte[] sm_ChmAcSymbols = {
            0x00, 0x01, 0x02, 0x03, 0x11, 0x04, 0x05, 0x21,
            0x31, 0x06, 0x12, 0x41, 0x51, 0x07, 0x61, 0x71,
            0x13, 0x22, 0x32, 0x81, 0x08, 0x14, 0x42, 0x91,
            0xa1, 0xb1, 0xc1, 0x09, 0x23, 0x33, 0x52, 0xf0,
            0x15, 0x62, 0x72, 0xd1, 0x0a, 0x16, 0x24, 0x34,
            0xe1, 0x25, 0xf1, 0x17, 0x18, 0x19, 0x1a, 0x26,
            0x27, 0x28, 0x29, 0x2a, 0x35, 0x36, 0x37, 0x38,
            0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48,
            0x49, 0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58,
            0x59, 0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68,
            0x69, 0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78,
            0x79, 0x7a, 0x82, 0x83, 0x84, 0x85, 0x86, 0x87,
            0x88, 0x89, 0x8a, 0x92, 0x93, 0x94, 0x95, 0x96,
            0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5,
            0xa6, 0xa7, 0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4,
            0xb5, 0xb6, 0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3,
            0xc4, 0xc5, 0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2,
            0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda,
            0xe2, 0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9,
            0xea, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8,
            0xf9, 0xfa };

        private JPEGBuilder()
        {
        }

        /// <summary>
        /// Fills the 64-entry luma and chroma tables (zigzag order) for a Q factor of 1..99
        /// (RFC 2435 appendix A).
        /// </summary>
        public static void MakeQuantTables(int nQ, byte[] abLQT, byte[] abCQT)
        {
            int nFactor = nQ;

            if (nQ < 1) nFactor = 1;
            if (nQ > 99) nFactor = 99;
            if (nQ < 50)
                nQ = 5000 / nFactor;
            else
                nQ = 200 - nFactor * 2;

            for (int i = 0; i < 64; i++)
            {
                int nLq = (sm_LumaQuantizer[sm_ZigZag[i]] * nQ + 50) / 100;
                int nCq = (sm_ChromaQuantizer[sm_ZigZag[i]] * nQ + 50) / 100;

                // Limit the quantizers to 1 <= q <= 255
                abLQT[i] = (byte)Math.Max(1, Math.Min(255, nLq));
                abCQT[i] = (byte)Math.Max(1, Math.Min(255, nCq));
            }
        }

        /// <summary>
        /// Writes SOI, DQT, DRI (when nDRI is not 0), SOF0, DHT and SOS at p and returns the
        /// number of bytes written (RFC 2435 appendix B). Width and height are in 8-pixel blocks,
        /// as the RTP/JPEG header carries them; type 0 (and 64) is 4:2:2, type 1 (and 65) 4:2:0.
        /// </summary>
        public static unsafe int MakeJPEGHeaders(byte* p, byte nType, int nWidth, int nHeight, byte[] abLQT, byte[] abCQT, ushort nDRI)
        {
            byte* start = p;

            // convert from blocks to pixels
            nWidth <<= 3;
            nHeight <<= 3;

            *p++ = 0xff;
            *p++ = 0xd8;            // SOI

            p = MakeQuantHeader(p, abLQT, 0);
            p = MakeQuantHeader(p, abCQT, 1);

            if (nDRI != 0)
            {
                *p++ = 0xff;
                *p++ = 0xdd;        // DRI
                *p++ = 0;
                *p++ = 4;
                *p++ = (byte)(nDRI >> 8);
                *p++ = (byte)nDRI;
            }

            *p++ = 0xff;
            *p++ = 0xc0;            // SOF
            *p++ = 0;
            *p++ = 17;
            *p++ = 8;               // 8-bit precision
            *p++ = (byte)(nHeight >> 8);
            *p++ = (byte)nHeight;
            *p++ = (byte)(nWidth >> 8);
            *p++ = (byte)nWidth;
            *p++ = 3;               // number of components
            *p++ = 0;               // comp 0
            *p++ = (byte)(((nType & 0x3f) == 0) ? 0x21 : 0x22);    // hsamp = 2, vsamp = 1 or 2
            *p++ = 0;               // quant table 0
            *p++ = 1;               // comp 1
            *p++ = 0x11;            // hsamp = 1, vsamp = 1
            *p++ = 1;               // quant table 1
            *p++ = 2;               // comp 2
            *p++ = 0x11;
            *p++ = 1;

            p = MakeHuffmanHeader(p, sm_LumDcCodelens, sm_LumDcSymbols, 0, 0);
            p = MakeHuffmanHeader(p, sm_LumAcCodelens, sm_LumAcSymbols, 0, 1);
            p = MakeHuffmanHeader(p, sm_ChmDcCodelens, sm_ChmDcSymbols, 1, 0);
            p = MakeHuffmanHeader(p, sm_ChmAcCodelens, sm_ChmAcSymbols, 1, 1);

            *p++ = 0xff;
            *p++ = 0xda;            // SOS
            *p++ = 0;
            *p++ = 12;
            *p++ = 3;               // 3 components
            *p++ = 0;               // comp 0
            *p++ = 0;               // huffman table 0
            *p++ = 1;               // comp 1
            *p++ = 0x11;            // huffman table 1
            *p++ = 2;               // comp 2
            *p++ = 0x11;
            *p++ = 0;               // first DCT coeff
            *p++ = 63;              // last DCT coeff
            *p++ = 0;               // successive approx.

            return (int)(p - start);
        }

        private static unsafe byte* MakeQuantHeader(byte* p, byte[] abQT, int nTableNo)
        {
            *p++ = 0xff;
            *p++ = 0xdb;            // DQT
            *p++ = 0;
            *p++ = 67;
            *p++ = (byte)nTableNo;
            for (int i = 0; i < 64; i++)
            {
                *p++ = abQT[i];
            }
            return p;
        }

        private static unsafe byte* MakeHuffmanHeader(byte* p, byte[] abCodelens, byte[] abSymbols, int nTableNo, int nTableClass)
        {
            *p++ = 0xff;
            *p++ = 0xc4;            // DHT
            *p++ = 0;
            *p++ = (byte)(3 + abCodelens.Length + abSymbols.Length);
            *p++ = (byte)((nTableClass << 4) | nTableNo);
            for (int i = 0; i < abCodelens.Length; i++)
            {
                *p++ = abCodelens[i];
            }
            for (int i = 0; i < abSymbols.Length; i++)
            {
                *p++ = abSymbols[i];
            }
            return p;
        }
    }
}

using System;
using System.Text;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace Galvoza.Taldazo
{
    /// <summary>
    /// Encodes the user id and password of an LGRLoginMessage: the text, zero padded to 32
    /// bytes, Twofish-encrypted one 16-byte block at a time.
    /// </summary>
    internal class TwoFish
    {
        /// <summary>
        /// Length of an encoded field in the login body.
        /// </summary>
        public const int ENCODED_LEN = 32;

        /// <summary>
        /// Placeholder: the key the units use is not known, so a unit cannot read fields
        /// encoded with it and refuses the login.
        /// </summary>
        private static readonly byte[] sm_abKey = new byte[32];

        public static byte[] Encode(string strText)
        {
            byte[] abPlain = new byte[ENCODED_LEN];
            byte[] abText = Encoding.ASCII.GetBytes(strText);
            Array.Copy(abText, 0, abPlain, 0, Math.Min(abText.Length, ENCODED_LEN));

            TwofishEngine engine = new TwofishEngine();
            engine.Init(true, new KeyParameter(sm_abKey));

            byte[] abEncoded = new byte[ENCODED_LEN];
            for (int nOffset = 0; nOffset < ENCODED_LEN; nOffset += engine.GetBlockSize())
            {
                engine.ProcessBlock(abPlain, nOffset, abEncoded, nOffset);
            }
            return abEncoded;
        }
    }
}

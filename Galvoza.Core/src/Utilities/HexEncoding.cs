using System;
using System.Text;

namespace Galvoza.Core.Utilities
{
    /// <summary>
    /// Bytes to and from hexadecimal text, two digits per byte.
    /// </summary>
    public sealed class HexEncoding
    {
        private HexEncoding()
        {
        }

        /// <summary>
        /// Upper-case hex digits, two per byte, e.g. { 0x0A, 0xFF } gives "0AFF".
        /// </summary>
        public static string ToString(byte[] abData)
        {
            StringBuilder sb = new StringBuilder(abData.Length * 2);
            foreach (byte b in abData)
                sb.Append(b.ToString("X2"));
            return sb.ToString();
        }

        /// <summary>
        /// Decodes the hex digits of strHex, two per byte. Characters that are not hex digits, and
        /// a last unpaired digit, are skipped; nDiscarded counts them.
        /// </summary>
        public static byte[] GetBytes(string strHex, out int nDiscarded)
        {
            StringBuilder sbDigits = new StringBuilder(strHex.Length);
            nDiscarded = 0;
            foreach (char c in strHex)
            {
                if (Uri.IsHexDigit(c))
                    sbDigits.Append(c);
                else
                    nDiscarded++;
            }
            if ((sbDigits.Length % 2) != 0)
            {
                sbDigits.Length--;
                nDiscarded++;
            }

            byte[] abData = new byte[sbDigits.Length / 2];
            for (int n = 0; n < abData.Length; n++)
                abData[n] = Convert.ToByte(sbDigits.ToString(n * 2, 2), 16);
            return abData;
        }
    }
}

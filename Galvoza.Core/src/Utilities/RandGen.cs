/*
 * Static helper that draws integers from one cryptographic random generator shared by all calls;
 * the private constructor throws. Every overload funnels into Next(min, max), which returns a
 * value in [min, max) and uses rejection sampling to keep the result uniform.
 */
using System;
using System.Security.Cryptography;

namespace Galvoza.Core.Utilities
{
    public sealed class RandGen
    {
        static RandomNumberGenerator sm_rand = RandomNumberGenerator.Create ();
        
        private RandGen ()
        {
            throw new System.InvalidOperationException ("Cannot instantiate class");
        }

        public static int Next ()
        {
            return Next (0, int.MaxValue);
        }
        public static int Next (int max)
        {
            return Next (0, max);
        }
        public static int Next (int min, int max)
        {
            if (min > max)
                throw new ArgumentOutOfRangeException ("min");
            // Computed in long so that a span such as int.MinValue to int.MaxValue does not
            // overflow.
            ulong range = (ulong)((long)max - min);
            if (range == 0)
                return min;

            // reject values past the last whole multiple of range to avoid bias
            ulong limit = ulong.MaxValue - ulong.MaxValue % range;
            byte[] aBytes = new byte[8];
            ulong value;
            do
            {
                sm_rand.GetBytes (aBytes);
                // For a range of 3, ulong.MaxValue is divisible by 3, so limit equals
                // ulong.MaxValue and only that single value is redrawn.
                value = BitConverter.ToUInt64 (aBytes, 0);
            }
            while (value >= limit);

            // value % range is below range, which is at most 2^32-1, so min plus it stays in [min,
            // max) and fits in int.
            return (int)(min + (long)(value % range));
        }
    }
}

/*
 * Computes a hash over a password followed by added data. The constructor feeds the password's
 * UTF-8 bytes into the chosen algorithm. AddData appends more blocks, and Complete finishes the
 * hash, returns it and disposes the hasher, so each instance gives one result. Compare checks two
 * hashes byte for byte.
 */
using System;
using System.Text;
using System.Security.Cryptography;

using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Utilities
{
    public sealed class DataHasher 
        : BaseDisposable
    {
        #region Hash Methods

        public const string SecureHash = "SHA";
        public const string MessageDigest5 = "MD5";
        public const string SecureHash256 = "SHA256";
        public const string SecureHash512 = "SHA512";
        
        #endregion

        #region Private Fields

        private HashAlgorithm m_hash;
        #endregion
        #region DataHasher Static Methods

        /// <summary>
        /// The same reference, including both null, counts as equal. One null or different lengths
        /// gives false. Otherwise every byte pair is checked with no early exit.
        /// </summary>
        public static bool Compare(byte[] hash1, byte[] hash2)
        {
            if (hash1 == hash2)
            {
                return true;
            }
            if ((hash1 == null) || (hash2 == null))
            {
                return false;
            }
            if (hash1.Length != hash2.Length)
            {
                return false;
            }
            int num1 = 0;
            for (int num2 = 0; num2 < hash1.Length; num2++)
            {
                // Each XOR is between 0 and 255 and never negative, so the sum is zero only when
                // all pairs match. For example, 0x0F against 0x0E adds 1.
                num1 += hash1[num2] ^ hash2[num2];
            }
            return (num1 == 0);
        }

        public static bool IsSupported(string hashtype)
        {
            switch (hashtype)
            {
                case SecureHash512:
                case SecureHash256:
                case SecureHash:
                case MessageDigest5:
                    return true;
                default:
                    return false;
            }
        }
        #endregion

        #region DataHasher Contructors

        /// <summary>
        /// The name goes to HashAlgorithm.Create. An empty password or hash type is rejected, and
        /// so is any name other than the four constants.
        /// </summary>
        public DataHasher(string hashtype, string password)
		{

            ParamCheck.NotNullOrEmpty(password);
            ParamCheck.NotNullOrEmpty(hashtype);
            if (!DataHasher.IsSupported(hashtype))
            {
                throw new ArgumentException("Invalid hashtype");
            }
            this.m_hash = HashAlgorithm.Create(hashtype);
            this.m_hash.Initialize();
            // The password and each AddData call are separate TransformBlock calls, so the
            // algorithm must accept more than one block.
            ParamCheck.True(this.m_hash.CanTransformMultipleBlocks);
            byte[] bytes = Encoding.UTF8.GetBytes(password);
            this.m_hash.TransformBlock(bytes, 0, bytes.Length, bytes, 0);
        }
        #endregion

        #region DataHasher Methods

        /// <summary>
        /// Clears the algorithm's state and drops it only when called from Dispose.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            try
            {
                if (isDisposing)
                {
                    this.m_hash.Clear();
                    this.m_hash = null;
                }
            }
            finally
            {
            }
        }
        #endregion

        #region DataHasher Public Methods

        public void AddData(byte[] input, int offset, int length)
        {
            base.CheckDisposed();
            this.m_hash.TransformBlock(input, offset, length, input, offset);
        }

        /// <summary>
        /// A final empty block closes the hash before Hash is read. BaseDispose runs in finally
        /// even if finishing fails, and later calls go through CheckDisposed.
        /// </summary>
        public byte[] Complete()
        {
            base.CheckDisposed();
            try
            {
                var buffer2 = new byte[0];
                this.m_hash.TransformFinalBlock(buffer2, 0, 0);
                return this.m_hash.Hash;
            }
            finally
            {
                base.BaseDispose();
            }
        }
        #endregion
    }
}

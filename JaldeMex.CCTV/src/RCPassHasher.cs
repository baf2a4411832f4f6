/*
 * Static helpers for password handling: hashing a password by a named algorithm, combining a
 * stored hash with a cookie, and encrypting or decrypting a stored password under a master
 * password. The four constants are the only supported names, and PlainText makes the hash
 * functions return their input unchanged. HashPassword with a cookie chains two steps: hash the
 * password, then hash the decoded digest bytes followed by the cookie bytes. EncryptPassword and
 * DecryptPassword must be given the same master password. Both derive the Rijndael key from it,
 * and decryption compares that key with the one written at the start of the plaintext.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace JaldeMex.CCTV {
    public class RCPassHasher
    {
        /// <summary>
        /// Each value except PlainText is passed straight to HashAlgorithm.Create. PlainText is
        /// handled in code and never reaches Create.
        /// </summary>
        public const string SecureHash  = "SHA";
        public const string MessageDigest5 = "MD5";
        public const string SecureHash512 = "SHA512";
        public const string PlainText     = "PlainText";

        static private byte[] MakeCryptPassword(string masterPass)
        {
            // The key is the first 16 bytes of the SHA-1 digest of the UTF-8 master password,
            // which gives a 128-bit key. The same master password always yields the same key.
            SHA1Managed hasher = new SHA1Managed();
            byte[] hash = hasher.ComputeHash(Encoding.UTF8.GetBytes(masterPass));

            byte[] cryptPass = new byte[16];
            Buffer.BlockCopy(hash, 0, cryptPass, 0, 16);

            return cryptPass;
        }


        static public string HashPassword(string hashType,string password)
        {
            if(password == null || password == String.Empty)
            {
                LOG.ERROR(true,"Not a valid password to hash");
                throw new ArgumentException("Not a valid password to hash");
            }
            if(IsSupported(hashType) == false)
            {
                LOG.ERROR(true,"Hash algorithm '{0}' is not supported",hashType);
                throw new NotSupportedException("Hash algorithm not supported");
            }
            // PlainText passes the supported check and returns the password itself, without base64
            // encoding.
            if(hashType == PlainText)
            {
                return password;
            }
            HashAlgorithm hashAlgo = HashAlgorithm.Create(hashType);
            // The result is the base64 form of the digest. For example, a 16-byte MD5 digest
            // becomes 24 characters.
            return Convert.ToBase64String(hashAlgo.ComputeHash(Encoding.UTF8.GetBytes(password)));
        }

        static public string GetCombinedHash(string hashType,string passHash,string cookie)
        {
            
            if(passHash == null || passHash == String.Empty)
            {
                LOG.ERROR(true,"Not a valid password hash.");
                throw new ArgumentException("Not a valid password hash.");
            }
            if(IsSupported(hashType) == false)
            {
                LOG.ERROR(true,"Hash algorithm '{0}' is not supported",hashType);
                throw new NotSupportedException("Hash algorithm not supported");
            }
            if(hashType == PlainText)
            {
                // For PlainText the cookie is neither checked nor used, and the stored value comes
                // back unchanged.
                return passHash;
            }
            if(cookie == null || cookie == String.Empty)
            {
                LOG.ERROR(true,"Not a valid cookie to hash");
                throw new ArgumentException("Not a valid cookie to hash");
            }
            HashAlgorithm hashAlgo = HashAlgorithm.Create(hashType);
            byte[] cookieBytes = Encoding.UTF8.GetBytes(cookie);
            // passHash must be base64 text, as produced by HashPassword; otherwise
            // FromBase64String throws FormatException.
            byte[] passwordBytes = Convert.FromBase64String(passHash);

            // The buffer holds the digest bytes followed by the cookie bytes. For example, a
            // 20-byte digest and a 6-byte cookie give 26 bytes to hash.
            byte[] combinedHash = new byte[passwordBytes.Length + cookieBytes.Length];

            Array.Copy(passwordBytes,0,combinedHash,0,passwordBytes.Length);
            Array.Copy(cookieBytes,0,combinedHash,passwordBytes.Length,cookieBytes.Length);

            byte[] newHash = hashAlgo.ComputeHash(combinedHash);
            return Convert.ToBase64String(newHash);
        }

        static public string HashPassword(string hashType,string password,string cookie)
        {
            // Gives the same result as calling GetCombinedHash on the output of the one-argument
            // HashPassword. A hash stored once can therefore be combined later with any cookie.
            return GetCombinedHash(hashType,HashPassword(hashType,password),cookie);
        }

        static public bool IsSupported(string hashType)
        {
            // Matching is exact and case-sensitive. A null name reaches the default case and is
            // reported as unsupported.
            switch(hashType)
            {
                case SecureHash512:
                case SecureHash:
                case MessageDigest5:
                case PlainText:
                    return true;
                default:
                    return false;
            }
        }


        /* Encrypts a password just for storing into a database or some such.
         * */
        static public string EncryptPassword(string masterPass,string hashtype,string password)
        {
            byte[] cryptPass = MakeCryptPassword(masterPass);
            // The encrypted payload is HashPassword's output, which for PlainText is the password
            // as given.
            password = HashPassword(hashtype,password);
            RijndaelManaged rmCrypto = new RijndaelManaged();

            rmCrypto.Key = cryptPass;
            // The same 16 bytes serve as both key and IV, so DecryptPassword can rebuild both from
            // the master password alone.
            rmCrypto.IV = cryptPass;

            // Encrypt the data.
            MemoryStream memStream =
                new MemoryStream();

            ICryptoTransform encryptor = rmCrypto.CreateEncryptor(rmCrypto.Key, rmCrypto.IV);

            CryptoStream encStream = new CryptoStream(memStream,encryptor,CryptoStreamMode.Write);
            StreamWriter writer = new StreamWriter(encStream);

            // The plaintext layout is the base64 key, a newline, and then the hashed password.
            // DecryptPassword reads the first line to confirm the master password.
            writer.WriteLine(Convert.ToBase64String(cryptPass));
            writer.Write(password);

            // Closing the writer flushes the crypto stream so the final padded block is written.
            // MemoryStream.ToArray still works after the stream is closed.
            writer.Close();
            encStream.Close();

            memStream.Close();

            return Convert.ToBase64String(memStream.ToArray());
        }

        /* Decrypts a password from the one stored in a database or some such.
         * */
        static public string DecryptPassword(string masterPass,string password)
        {
            byte[] cryptPass = MakeCryptPassword(masterPass);
            RijndaelManaged rmCrypto = new RijndaelManaged();
            rmCrypto.Key = cryptPass;
            rmCrypto.IV = cryptPass;

            MemoryStream memStream = new MemoryStream(Convert.FromBase64String(password));

            // Decrypt the data.
            ICryptoTransform decryptor = rmCrypto.CreateDecryptor(rmCrypto.Key, rmCrypto.IV);

            // Create the streams used for decryption.               
            CryptoStream encStream = new CryptoStream(memStream,decryptor,CryptoStreamMode.Read);
            StreamReader reader = new StreamReader(encStream);

            string key = reader.ReadLine();

            // A first line that does not match the derived key means another master password was
            // used, and the call throws ArgumentException.
            if (key != Convert.ToBase64String(cryptPass))
            {
                throw new ArgumentException("Invalid password");
            }

            // Everything after the first line is returned, which is the value that EncryptPassword
            // wrote as its payload.
            return reader.ReadToEnd();
        }

        /// <summary>
        /// The private constructor throws, so the class can't be instantiated, not even through
        /// reflection.
        /// </summary>
        private RCPassHasher()
        {
            // prevent
            throw new InvalidOperationException("Cannot instantiate this class");
        }
    }


}

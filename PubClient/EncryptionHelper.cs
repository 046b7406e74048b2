/*
 * Encrypts and decrypts strings with AES. The text is turned into UTF-16 bytes, encrypted with a
 * key and IV derived by PBKDF2 (Rfc2898DeriveBytes with SHA-1) from fixed constants, and returned
 * as Base64. Decrypt reverses these steps. Both methods derive the same key and IV from the same
 * constants, so Decrypt can only recover strings made by Encrypt with identical password parts,
 * salt, iteration count and hash.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PubClient
{
    internal static class EncryptionHelper
    {
        // Private variables for encryption and decryption.
        private const string PA = "PASSWORD_PART_1"; // Password 1
        private const string SS = "PASSWORD_PART_2"; // Password 2
        private const string WO = "PASSWORD_PART_3"; // Password 3
        private const string RD = "PASSWORD_PART_4"; // Password 4
        
        // Key and salt values for strong encryption.
        private static readonly byte[] Salt = new byte[]{ 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        /// <summary>
        /// The four parts are joined into one password, so changing any part, or their order, makes
        /// every string encrypted earlier undecryptable.
        /// </summary>
        private static readonly string EncryptionKey = $"{PA}{SS}{WO}{RD}";
        /// <summary>
        /// The iteration count feeds into key derivation, so Encrypt and Decrypt must use the same
        /// value.
        /// </summary>
        private static readonly int Iterations = 1000;    // Number of times to rehash the original passwords.

        /// <summary>
        /// Encrypt the specified clear text.
        /// </summary>
        /// <param name="clearText"><see cref="System.String"/> to encrypt.</param>
        /// <returns>Encrypted <see cref="System.String"/>.</returns>
        [SuppressMessage("Critical Code Smell", "S2068:Credentials should not be hard-coded", Justification = "Old Code, too difficult to change")]
        public static string Encrypt(string clearText)
        {
            byte[] clearBytes = Encoding.Unicode.GetBytes(clearText);
            using (Aes encryptor = Aes.Create())
            {
                Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(EncryptionKey, Salt, Iterations, HashAlgorithmName.SHA1);
                // GetBytes continues from where it stopped, so the first 32 bytes become the
                // AES-256 key and the next 16 become the IV; swapping these two calls would change
                // both.
                encryptor.Key = pdb.GetBytes(32);
                encryptor.IV = pdb.GetBytes(16);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(clearBytes, 0, clearBytes.Length);
                        // Closing the CryptoStream writes the final padded block into ms; reading
                        // ms before this would lose that block.
                        cs.Close();
                    }
                    // With the default PKCS7 padding, "ab" (4 UTF-16 bytes) is padded to one
                    // 16-byte block, which gives 24 Base64 characters.
                    clearText = Convert.ToBase64String(ms.ToArray());
                }
            }

            return clearText;
        }

        /// <summary>
        /// Decrypt the specified cipher text.
        /// </summary>
        /// <param name="cipherText"><see cref="System.String"/> to decrypt.</param>
        /// <returns>Decrypted <see cref="System.String"/>.</returns>
        public static string Decrypt(string cipherText)
        {
            // Spaces are turned back into '+' so that Base64 text whose '+' signs were changed
            // into spaces, as happens with form or URL decoding, still parses.
            cipherText = cipherText.Replace(" ", "+");
            // Input that is not valid Base64 throws a FormatException here, and nothing in this
            // method catches it.
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            using (Aes encryptor = Aes.Create())
            {
                Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(EncryptionKey, Salt, Iterations, HashAlgorithmName.SHA1);
                encryptor.Key = pdb.GetBytes(32);
                encryptor.IV = pdb.GetBytes(16);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(cipherBytes, 0, cipherBytes.Length);
                        cs.Close();
                    }
                    // UTF-16 decoding must match the Encoding.Unicode used by Encrypt.
                    cipherText = Encoding.Unicode.GetString(ms.ToArray());
                }
            }

            return cipherText;
        }
    }
}

/*
 * Encrypts and decrypts strings with AES, using a key and IV that GetAes builds from fixed ASCII
 * strings. It also turns ciphertext bytes into a "#"-separated decimal string and back, and UTF-8
 * text into Base64 and back. Encrypt and Decrypt each create their own Aes through GetAes. Text
 * from one call can therefore be decrypted by any later call, because both read the same key and
 * IV. Failures come back as false in the returned tuple rather than as exceptions.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace Dorleno
{
    public static class AESEncryptor
    {
        /// <summary>
        /// Returns a new Aes instance that the caller must dispose. The Key and IV setters throw
        /// CryptographicException if the byte lengths of these ASCII strings are not valid AES
        /// sizes.
        /// </summary>
        public static Aes GetAes()
        {
            Aes Aes = Aes.Create();
            byte[] key = Encoding.ASCII.GetBytes("KEY_PLACEHOLDER!");
            byte[] iv = Encoding.ASCII.GetBytes("IV_PLACEHOLDER!!");
            Aes.Key = key;
            Aes.IV = iv;
            return Aes;
        }

        public static Tuple<bool, byte[]> Encrypt(string plainText)
        {
            bool result = false;
            // Stays as 16 zero bytes when encryption fails, so callers must check the bool and not
            // the array contents.
            byte[] encrypted = new byte[16];
            try
            {
                using (Aes aesAlg = GetAes())
                {
                    ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
                    using (MemoryStream msEncrypt = new MemoryStream())
                    {
                        using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                            using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                                swEncrypt.Write(plainText);
                        // The writer and the CryptoStream are disposed before this line, and that
                        // flushes the final padded block. ToArray still works on the MemoryStream
                        // after the CryptoStream has closed it.
                        encrypted = msEncrypt.ToArray();
                        result = true;
                    }
                }
            }
            catch (Exception)
            {
                result = false;
            }
            return new Tuple<bool, byte[]>(result, encrypted);
        }

        public static Tuple<bool, string> Decrypt(byte[] cipherText)
        {
            bool result = false;
            string plaintext = null;
            try
            {
                using (Aes aesAlg = GetAes())
                {
                    // Corrupted or truncated input, or input made with a different key, typically
                    // fails the final padding check and throws. A null array makes the
                    // MemoryStream constructor throw. The catch turns each of these into (false,
                    // null).
                    ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
                    using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                        using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                            using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                            {
                                plaintext = srDecrypt.ReadToEnd();
                                result = true;
                            }
                }
            }
            catch
            {
                result = false;
            }
            return new Tuple<bool, string>(result, plaintext);
        }
        /// <summary>
        /// Writes each byte in decimal with "#" between values, so {7, 200, 0} becomes "7#200#0".
        /// An empty array gives "".
        /// </summary>
        public static string BytesToString(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
                sb.Append((i > 0 ? "#" : "") + bytes[i].ToString());
            return sb.ToString();
        }

        /// <summary>
        /// Reverses BytesToString, so "7#200#0" gives {7, 200, 0}. An empty string splits into one
        /// empty part that Convert.ToByte rejects. Parts that are not numbers in 0–255 also throw.
        /// </summary>
        public static byte[] StringToBytes(string enctext)
        {
            string[] MyStrings = enctext.Split("#");
            byte[] MyBytes = new byte[MyStrings.Length];
            for (int i = 0; i < MyStrings.Length; i++)
                MyBytes[i] = Convert.ToByte(MyStrings[i]);
            return MyBytes;
        }

        public static string StringToBase64String(string Data)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(Data));
        }

        /// <summary>
        /// Throws FormatException when Data is not valid Base64.
        /// </summary>
        public static string Base64StringToString(string Data)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(Data));
        }
    }
}

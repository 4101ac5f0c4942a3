/*
 * Converts between plaintext and the encrypted text exchanged with access controllers. It uses
 * AES-128 in ECB mode with zero padding, and the key is the Encoding.Default bytes of a string.
 * Encrypt returns uppercase hex wrapped as DATAS={...}, while Decrypt expects six leading
 * characters followed by Base64. GetQuery splits a URL query string into a dictionary, and two hex
 * helpers turn bytes into hex text and back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Server.Helper
{
    public class CloudAccessAESHelper
    {
        public static Dictionary<string, string> GetQuery(string query)
        {
            // Null or empty input returns null, not an empty dictionary.
            if (query == null || query.Length == 0)
            {
                return null;
            }

            // The first character is dropped as the leading '?', and pairs are split on both '&'
            // and '?', so "?a=1&b" gives a = "1" and b = "". Splitting with a limit of 2 keeps
            // "x=y=z" as key x with value "y=z", and a repeated key keeps its last value.
            string[] pairs = query.Substring(1).Split('&', '?');
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            foreach (string pair in pairs)
            {
                string[] keyValue = pair.Split(new char[] { '=' }, 2);
                if (keyValue.Length == 2)
                {
                    dictionary[keyValue[0]] = keyValue[1];
                }
                else
                {
                    dictionary[keyValue[0]] = string.Empty;
                }
            }

            return dictionary;
        }

        public static string Encrypt(string toEncrypt, string key)
        {
            byte[] keyBytes = Encoding.Default.GetBytes(key);
            byte[] plainBytes = Encoding.Default.GetBytes(toEncrypt);
            using (Aes aes = Aes.Create())
            {
                aes.KeySize = 128;
                // The Key setter accepts only 16, 24 or 32 bytes and throws otherwise; a valid
                // longer key also replaces the 128-bit KeySize set above.
                aes.Key = keyBytes;
                aes.Mode = CipherMode.ECB;
                // Zero padding fills the last block with zero bytes, so a 20-byte plaintext
                // becomes 32 bytes of ciphertext, or 64 hex digits.
                aes.Padding = PaddingMode.Zeros;
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] cipherBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);
                    // BitConverter writes bytes as "AB-CD", so the hyphens are stripped.
                    return "DATAS={" + BitConverter.ToString(cipherBytes).Replace("-", "") + "}";
                }
            }
        }

        public static string Decrypt(string toDecrypt, string key)
        {
            // Input shorter than six characters throws here. After Base64 decoding, the ciphertext
            // length must be a multiple of 16 or the decryptor throws.
            toDecrypt = toDecrypt.Substring(6);
            byte[] cipherBytes = Convert.FromBase64String(toDecrypt);
            byte[] keyBytes = Encoding.Default.GetBytes(key);
            using (Aes aes = Aes.Create())
            {
                aes.KeySize = 128;
                aes.Key = keyBytes;
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.Zeros;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plainBytes = decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
                    // The zero padding is taken off again.
                    return Encoding.Default.GetString(plainBytes).TrimEnd('\0');
                }
            }
        }

        protected static string bytesToHexString(byte[] src)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // Null or empty input returns null. Otherwise each byte becomes two uppercase hex
            // digits, so {0x0A, 0xFF} gives "0AFF".
            if (src == null || src.Length <= 0)
            {
                return null;
            }

            for (int i = 0; i < src.Length; i++)
            {
                int value = src[i] & 0xFF;
                string hex = value.ToString("X2");
                if (hex.Length < 2)
                {
                    stringBuilder.Append(0);
                }

                stringBuilder.Append(hex);
            }

            return stringBuilder.ToString();
        }

        private static byte[] strToHexByte(string hexString)
        {
            // Spaces are removed, and an odd length gets a trailing '0', so "ABC" becomes "ABC0"
            // and then the bytes 0xAB and 0xC0. Any non-hex pair makes Convert.ToByte throw.
            hexString = hexString.Replace(" ", "");
            if (hexString.Length % 2 != 0)
            {
                hexString += "0";
            }

            byte[] bytes = new byte[hexString.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                string value = hexString.Substring(i * 2, 2);
                value.Trim();
                if (value.Length == 2)
                {
                    bytes[i] = Convert.ToByte(value, 16);
                }
            }

            return bytes;
        }
    }
}

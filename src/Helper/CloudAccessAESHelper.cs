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
            if (query == null || query.Length == 0)
            {
                return null;
            }

            string[] array = query.Substring(1).Split('&', '?');
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            foreach (string text in array)
            {
                string[] array2 = text.Split(new char[1] { '=' }, 2);
                if (array2.Length == 2)
                {
                    dictionary[array2[0]] = array2[1];
                }
                else
                {
                    dictionary[array2[0]] = string.Empty;
                }
            }

            return dictionary;
        }

        public static string Encrypt(string toEncrypt, string key)
        {
            byte[] bytes = Encoding.Default.GetBytes(key);
            byte[] bytes2 = Encoding.Default.GetBytes(toEncrypt);
            using (Aes aes = Aes.Create())
            {
                aes.KeySize = 128;
                aes.Key = bytes;
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.Zeros;
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] inArray = encryptor.TransformFinalBlock(bytes2, 0, bytes2.Length);
                    return "DATAS={" + BitConverter.ToString(inArray).Replace("-", "") + "}";
                }
            }
        }

        public static string Decrypt(string toDecrypt, string key)
        {
            toDecrypt = toDecrypt.Substring(6);
            byte[] toEncryptArray = Convert.FromBase64String(toDecrypt);
            byte[] bytes = Encoding.Default.GetBytes(key);
            using (Aes aes = Aes.Create())
            {
                aes.KeySize = 128;
                aes.Key = bytes;
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.Zeros;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] bytes2 = decryptor.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
                    // The zero padding is taken off again.
                    return Encoding.Default.GetString(bytes2).TrimEnd('\0');
                }
            }
        }

        protected static string bytesToHexString(byte[] src)
        {
            StringBuilder stringBuilder = new StringBuilder();
            if (src == null || src.Length <= 0)
            {
                return null;
            }

            for (int i = 0; i < src.Length; i++)
            {
                int num = src[i] & 0xFF;
                string text = num.ToString("X2");
                if (text.Length < 2)
                {
                    stringBuilder.Append(0);
                }

                stringBuilder.Append(text);
            }

            return stringBuilder.ToString();
        }

        private static byte[] strToHexByte(string hexString)
        {
            hexString = hexString.Replace(" ", "");
            if (hexString.Length % 2 != 0)
            {
                hexString += "0";
            }

            byte[] array = new byte[hexString.Length / 2];
            for (int i = 0; i < array.Length; i++)
            {
                string value = hexString.Substring(i * 2, 2);
                value.Trim();
                if (value.Length == 2)
                {
                    array[i] = Convert.ToByte(value, 16);
                }
            }

            return array;
        }
    }
}

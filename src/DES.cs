/*
 * Encrypts and decrypts UTF-8 strings with DES, using a caller-supplied key and the fixed IV in
 * Keys, and returns Base64 text. GetGuidKeys builds a token from eight random hex digits plus a
 * time seven days ahead, encrypted with keysTwo. Its string overload decrypts such a token back to
 * that plain text. Any failure yields an empty string instead of an exception.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ElevatorApiEx
{
    public class DES
    {

        //默认密钥向量
        private static byte[] Keys = { 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF };
        /// <summary>
        /// Key for both GetGuidKeys overloads; DES requires its UTF-8 form to be exactly 8 bytes.
        /// </summary>
        private static string keysTwo = "CHANGEME";

        #region - 加密部分 -
        /** 
        * 使用指定密钥对字符串进行加密 
        * @param encryptString要加密的字符串
        * @return 加密后的字符串 
        */

        public static string EncryptDES(string encryptString, string encryptKey)
        {
            try
            {
                // If the key's UTF-8 form is not 8 bytes, CreateEncryptor throws and the method
                // returns "".
                byte[] rgbKey = Encoding.UTF8.GetBytes(encryptKey);
                byte[] rgbIV = Keys;
                byte[] inputByteArray = Encoding.UTF8.GetBytes(encryptString);
                DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                // FlushFinalBlock writes the padded final block; without it the buffer would miss
                // the last bytes.
                cStream.FlushFinalBlock();
                return Convert.ToBase64String(mStream.ToArray());
            }
            catch
            {
                return "";
            }
        }
        #endregion
        #region - 解密部分 -
        /** 
        * 使用指定密钥解密字符串 
        * @param decryptString要解密的字符串
        * @return 解密后的字符串 
        */
        public static string DecryptDES(string decryptString, string decryptKey)
        {
            try
            {
                byte[] rgbKey = Encoding.UTF8.GetBytes(decryptKey);
                byte[] rgbIV = Keys;
                // Input that is not Base64, or a wrong key that breaks the padding, throws and
                // yields "".
                byte[] inputByteArray = Convert.FromBase64String(decryptString);
                DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                cStream.FlushFinalBlock();
                return Encoding.UTF8.GetString(mStream.ToArray());
            }
            catch
            {
                return "";
            }
        }
        public static string GetGuidKeys()
        {
            string guid = Guid.NewGuid().ToString("N");
            guid = guid.Substring(0, 8);
            string now;
            DateTime nows = DateTime.Now;
            nows = nows.AddDays(7);
            // The plain text is 27 characters: 8 hex digits followed by a 19-character yyyy-MM-dd
            // hh:mm:ss timestamp.
            now = nows.ToString("yyyy-MM-dd hh:mm:ss");
            guid = EncryptDES(guid + now, keysTwo);
            return guid;
        }
        public static string GetGuidKeys(string guidkey)
        {
            // Returns that 27-character plain text, or "" when the token cannot be decrypted.
            string guid = DecryptDES(guidkey, keysTwo);
            return guid;
        }
        #endregion
    }
}

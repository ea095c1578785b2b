/*
 * Provides MD5 hex hashing and DES string encryption. Encrypt and Decrypt without a key use the
 * CharCryptKey setting. Both derive the DES key and IV from the key string in the same way, so a
 * text decrypts only with the key it was encrypted with. Ciphertext travels as uppercase hex, two
 * characters per byte. Decrypt reports failure by returning a fixed message string, which
 * BoolDecrypt tests for.
 */
using System;
using System.Linq;
using System.Text;

namespace NorvoDor.Utils
{
    public class CharCrypt
    {
        //加密密码，取自配置文件 appSettings 的 CharCryptKey
        private static string sKey { get { return System.Configuration.ConfigurationManager.AppSettings["CharCryptKey"]; } }

        /// <summary>
        /// MD5 加密
        /// </summary>
        /// <param name="text">明文</param>
        /// <returns>密文</returns>
        public static string Encrypt_MD5(string text)
        {
            string hashString = "";

            // Encoding.Default is the machine's ANSI code page on .NET Framework, so non-ASCII
            // text can hash differently on machines with different code pages.
            byte[] b_text = System.Text.Encoding.Default.GetBytes(text);
            byte[] data = MD5hash(b_text);

            for (int x = 0; x < data.Length; x++)
            {
                // Each byte becomes two uppercase hex digits; for example, 10 gives "A", padded to
                // "0A". The 16-byte MD5 result therefore always yields 32 characters.
                hashString += data[x].ToString("X").PadLeft(2, '0');
            }

            return hashString;
        }
        private static byte[] MD5hash(byte[] data)
        {
            System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            return md5.ComputeHash(data);
        }
        /// <summary>
        /// DES加密字符串
        /// </summary>
        /// <param name="Text">待加密的字符串</param>
        /// <returns>加密后的字符串</returns>
        public static string Encrypt(string Text)
        {
            return Encrypt(Text, sKey);
        }
        /// <summary> 
        /// 加密数据 
        /// </summary> 
        /// <param name="Text"></param> 
        /// <param name="sKey"></param> 
        /// <returns></returns> 
        public static string Encrypt(string Text, string sKey)
        {
            System.Security.Cryptography.DESCryptoServiceProvider des = new System.Security.Cryptography.DESCryptoServiceProvider();
            byte[] inputByteArray;
            inputByteArray = System.Text.Encoding.Default.GetBytes(Text);
            //建立加密对象的密钥和偏移量
            des.Key = System.Text.Encoding.Default.GetBytes(System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
            // The IV equals the key: the first 8 uppercase hex characters of the key string's MD5,
            // giving the 8 bytes that DES requires.
            des.IV = System.Text.Encoding.Default.GetBytes(System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(ms, des.CreateEncryptor(), System.Security.Cryptography.CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            // FlushFinalBlock writes the last padded block; without it, ms would lack the final
            // block and the text could not be decrypted.
            cs.FlushFinalBlock();
            System.Text.StringBuilder ret = new System.Text.StringBuilder();
            foreach (byte b in ms.ToArray())
            {
                // The ciphertext is a whole number of 8-byte blocks, so the output is a multiple
                // of 16 hex characters; a 5-byte input gives 8 bytes, or 16 characters.
                ret.AppendFormat("{0:X2}", b);
            }
            return ret.ToString();
        }
        /// <summary>
        /// DES解密字符串
        /// </summary>
        /// <param name="Text">待解密的字符串</param>
        /// <returns>解密成功返回解密后的字符串，失败返回“不符合解密条件”</returns>
        public static string Decrypt(string Text)
        {
            return Decrypt(Text, sKey);
        }
        /// <summary> 
        /// 解密数据 
        /// </summary> 
        /// <param name="Text"></param> 
        /// <param name="sKey"></param> 
        /// <returns></returns> 
        public static string Decrypt(string Text, string sKey)
        {
            try
            {
                System.Security.Cryptography.DESCryptoServiceProvider des = new System.Security.Cryptography.DESCryptoServiceProvider();
                int len;
                // Each pair of hex characters makes one byte. An odd trailing character is
                // dropped, and a non-hex pair throws into the catch below.
                len = Text.Length / 2;
                byte[] inputByteArray = new byte[len];
                int x, i;
                for (x = 0; x < len; x++)
                {
                    i = Convert.ToInt32(Text.Substring(x * 2, 2), 16);
                    inputByteArray[x] = (byte)i;
                }
                // The key and IV must be derived exactly as in Encrypt, or the padding check
                // fails.
                des.Key = System.Text.Encoding.Default.GetBytes(System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
                des.IV = System.Text.Encoding.Default.GetBytes(System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(ms, des.CreateDecryptor(), System.Security.Cryptography.CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                // Decoded with Encoding.Default to match the encoding used by Encrypt.
                return System.Text.Encoding.Default.GetString(ms.ToArray());
            }
            catch
            {
                // Every exception in the block ends here instead of propagating, including null
                // Text, bad hex, and padding that fails to check.
                return "不符合解密条件";
            }
        }
        /// <summary> 
        /// 解密数据 
        /// </summary> 
        /// <param name="Text"></param> 
        /// <param name="sKey"></param> 
        /// <returns></returns> 
        public static bool BoolDecrypt(ref string Text, string sKey)
        {
            string tmpStr = Decrypt(Text, sKey);
            // Text is replaced only on success, so when this returns false the caller's string is
            // left unchanged.
            if (("不符合解密条件").Equals(tmpStr))
            {
                return false;
            }
            else
            {
                Text = tmpStr;
                return true;
            }
        }
    }

}

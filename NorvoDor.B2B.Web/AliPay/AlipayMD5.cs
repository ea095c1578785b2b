/*
 * Builds and checks the MD5 signature for Alipay requests. Sign appends the key to the string
 * being signed, encodes the result with the named charset, hashes it, and writes each byte as two
 * lowercase hex digits. Verify recomputes that signature and compares it with the one it was
 * given.
 */
using System.Linq;
using System.Text;
using System.Security.Cryptography;


namespace NorvoDor.B2B.Web.AliPay
{
    /// <summary>
    /// 类名：AlipayMD5
    /// 功能：支付宝外部服务接口控制
    /// 详细：加密格式化
    /// 版本：2.0
    /// 日期：2010-05-24
    /// 说明：
    /// 以下代码只是为了方便商户测试而提供的样例代码，商户可以根据自己网站的需要，按照技术文档编写,并非一定要使用该代码。
    /// 该代码仅供学习和研究支付宝接口使用，只是提供一个参考。
    /// </summary>
    public sealed class AlipayMD5
    {
        public AlipayMD5()
        { }
        /// <summary>
        /// 签名字符串
        /// </summary>
        /// <param name="prestr">需要签名的字符串</param>
        /// <param name="key">密钥</param>
        /// <param name="_input_charset">编码格式</param>
        /// <returns>签名结果</returns>
        public static string Sign(string prestr, string key, string _input_charset)
        {
            StringBuilder sb = new StringBuilder(32);

            // The key is appended directly after prestr with no separator, so one digest covers
            // both.
            prestr = prestr + key;

            byte[] t;
            using (MD5 md5 = new MD5CryptoServiceProvider())
                t = md5.ComputeHash(Encoding.GetEncoding(_input_charset).GetBytes(prestr));
            for (int i = 0; i < t.Length; i++)
            {
                // Format "x" writes lowercase hex without padding, so byte 0x0A gives "a" and
                // PadLeft turns it into "0a". MD5's 16 bytes therefore give 32 characters.
                sb.Append(t[i].ToString("x").PadLeft(2, '0'));
            }

            return sb.ToString();
        }

        /// <summary>
        /// 验证签名 
        /// </summary>
        /// <param name="prestr">需要签名的字符串</param>
        /// <param name="sign">签名结果</param>
        /// <param name="key">密钥</param>
        /// <param name="_input_charset">编码格式</param>
        /// <returns>验证结果</returns>
        public static bool Verify(string prestr, string sign, string key, string _input_charset)
        {
            
            string mysign = Sign(prestr, key, _input_charset);
            // String == is an ordinal, case-sensitive comparison, so a correct signature written
            // in uppercase hex does not match.
            if (mysign == sign)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}

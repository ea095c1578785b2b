/*
 * Holds the fields of a WeChat Pay request or reply in a dictionary sorted by ordinal key order,
 * and turns them into and out of the API's XML. MakeSign signs the fields: it builds a query
 * string with ToUrl, appends the merchant key read from WxPayConfig and takes an uppercase MD5.
 * FromXml loads a reply into the same dictionary and, only when return_code is SUCCESS, runs
 * CheckSign, which recomputes that signature and compares it with the sign field.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using NorvoDor.Utils;

namespace NorvoDor.B2B.Web.WxPayAPI
{
    /// <summary>
    /// 微信支付协议接口数据类：参数按名称（ASCII）排序保存，转XML、从XML读取并验签、生成签名
    /// </summary>
    public class WxPayData
    {
        //采用排序的Dictionary的好处是方便对数据包进行签名，不用再签名之前再做一次排序
        private SortedDictionary<string, object> m_values = new SortedDictionary<string, object>(StringComparer.Ordinal);

        /// <summary>
        /// 设置某个字段的值
        /// </summary>
        public void SetValue(string key, object value)
        {
            m_values[key] = value;
        }

        /// <summary>
        /// 根据字段名获取某个字段的值，没有该字段时返回null
        /// </summary>
        public object GetValue(string key)
        {
            object o = null;
            m_values.TryGetValue(key, out o);
            return o;
        }

        /// <summary>
        /// 判断某个字段是否已设置
        /// </summary>
        public bool IsSet(string key)
        {
            object o = null;
            m_values.TryGetValue(key, out o);
            // A key stored with a null value counts as not set, the same as an absent key.
            return o != null;
        }

        /// <summary>
        /// 将字典转成xml（值为null的字段不能转）
        /// </summary>
        public string ToXml()
        {
            if (m_values.Count == 0) throw new Exception("WxPayData数据为空!");
            StringBuilder xml = new StringBuilder("<xml>");
            foreach (KeyValuePair<string, object> pair in m_values)
            {
                if (pair.Value == null) throw new Exception("WxPayData内部含有值为null的字段!");
                // int and long values go in bare, so total_fee 100 becomes
                // <total_fee>100</total_fee>; every other value goes in CDATA, with any "]]>"
                // split across two sections so it cannot close the section early.
                if (pair.Value is int || pair.Value is long)
                    xml.Append("<" + pair.Key + ">" + pair.Value + "</" + pair.Key + ">");
                else
                    xml.Append("<" + pair.Key + "><![CDATA[" + pair.Value.ToString().Replace("]]>", "]]]]><![CDATA[>") + "]]></" + pair.Key + ">");
            }
            xml.Append("</xml>");
            return xml.ToString();
        }

        /// <summary>
        /// 将xml转为WxPayData对象；return_code为SUCCESS时检验签名，签名错误抛出异常
        /// </summary>
        public SortedDictionary<string, object> FromXml(string xml)
        {
            if (string.IsNullOrEmpty(xml)) throw new Exception("将空的xml串转换为WxPayData不合法!");
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external entities and DTDs referenced by the input are not
            // fetched.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xml);
            foreach (XmlNode xn in xmlDoc.FirstChild.ChildNodes)
            {
                XmlElement xe = xn as XmlElement;
                // Only element children of the root are kept, each as its InnerText string, so
                // numbers come back as strings; a repeated name keeps its last value, and entries
                // already in the dictionary are overwritten, not cleared.
                if (xe != null) m_values[xe.Name] = xe.InnerText;
            }
            //2015-06-29 错误是没有签名
            if (!"SUCCESS".Equals(GetValue("return_code")))
                return m_values;
            // Reached only when return_code is exactly "SUCCESS"; a FAIL or absent return_code is
            // returned without any signature check.
            CheckSign();//验证签名,不通过会抛异常
            return m_values;
        }

        /// <summary>
        /// 格式化成URL参数格式：sign以外、值不为空的字段，按名称排序
        /// </summary>
        public string ToUrl()
        {
            StringBuilder buff = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in m_values)
            {
                if (pair.Value == null) throw new Exception("WxPayData内部含有值为null的字段!");
                // The sign field and empty values are left out and nothing is URL-encoded:
                // {appid=a, body="", sign=X, total_fee=1} gives "appid=a&total_fee=1".
                if (pair.Key != "sign" && pair.Value.ToString() != "")
                    buff.Append(pair.Key + "=" + pair.Value + "&");
            }
            return buff.ToString().TrimEnd('&');
        }

        /// <summary>
        /// 生成签名：MD5(ToUrl() + "&amp;key=商户API密钥)，大写十六进制
        /// </summary>
        public string MakeSign()
        {
            // Continuing that example with key K, the MD5 input is the UTF-8 bytes of
            // "appid=a&total_fee=1&key=K".
            string str = ToUrl() + "&key=" + WxPayConfig.KEY;
            using (MD5 md5 = MD5.Create())
            {
                byte[] bs = md5.ComputeHash(Encoding.UTF8.GetBytes(str));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in bs) sb.Append(b.ToString("x2"));
                return sb.ToString().ToUpper();
            }
        }

        /// <summary>
        /// 检测签名是否正确，不正确抛出异常
        /// </summary>
        public bool CheckSign()
        {
            if (!IsSet("sign") || GetValue("sign").ToString() == "")
            {
                LogUtils.LogToTxt(this.GetType().ToString() + " WxPayData签名不存在!");
                throw new Exception("WxPayData签名不存在!");
            }
            // The comparison is exact, so a received sign in lowercase hex fails against the
            // uppercase result of MakeSign.
            if (MakeSign() == GetValue("sign").ToString())
                return true;
            LogUtils.LogToTxt(this.GetType().ToString() + " WxPayData签名验证错误!");
            throw new Exception("WxPayData签名验证错误!");
        }

        /// <summary>
        /// 获取Dictionary
        /// </summary>
        public SortedDictionary<string, object> GetValues()
        {
            // This is the live dictionary, not a copy, so changes made through it alter later
            // ToXml and MakeSign output.
            return m_values;
        }
    }
}

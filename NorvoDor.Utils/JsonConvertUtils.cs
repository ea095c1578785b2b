/*
 * Converts between JSON text and Carpa HashObject and HashObjectList values. Results are reported
 * in a status object whose returndata is 0 on success and -1 on failure, with returnmessage giving
 * the reason. Parsing wraps a lone JSON object in brackets so that every input deserializes as a
 * list. It then copies each entry with lowercased keys. ConvertJsonStrToHashObject and
 * ConvertHashObjectToJsonStr build on the list forms and turn a negative status into an exception.
 */
using System;
using System.Data;
using System.Linq;
using Carpa.Web.Script;

namespace NorvoDor.Utils
{
    /// <summary>
    /// Json 格式,动态类型的对象转换
    /// </summary>
    public class JsonConvertUtils
    {
        /// <summary>
        /// 将JSON字符串格式的数据转换为HashObjectList数组
        /// </summary>
        /// <param name="jsonStr"></param>
        /// <returns></returns>
        public static IHashObject ConvertJsonStrToHashObjectList(string jsonStr)
        {
            IHashObject objRet = new HashObject(new string[] { "returndata", "returnmessage", "wherelst" }, new object[] { 0, "成功", null });
            if (string.IsNullOrEmpty(jsonStr))
            {
                objRet["returndata"] = -1;
                objRet["returnmessage"] = "请传入字符串参数";
                return objRet;
            }

            IHashObject objParse;
            // The private overload reports a parse failure through objParse instead of throwing,
            // so its status must be checked before the list is used.
            IHashObjectList wherelst = ConvertJsonStrToHashObjectList(jsonStr, out objParse);
            if (objParse.GetValue<int>("returndata", -1) < 0)
            {
                objRet["returndata"] = -1;
                objRet["returnmessage"] = objParse.GetValue<string>("returnmessage");
                return objRet;
            }

            // A parse that yields no entries, such as "[]", is also treated as a failure.
            if (null == wherelst || wherelst.Count() == 0)
            {
                objRet["returndata"] = -1;
                objRet["returnmessage"] = "传入的JSON字符串格式不正确";
                return objRet;
            }

            objRet["lstdata"] = wherelst;
            return objRet;
        }

        public static IHashObject ConvertHashObjectListToJsonStr(IHashObjectList lst)
        {
            IHashObject objRet = new HashObject(new string[] { "returndata", "returnmessage", "jsonstr" }, new object[] { 0 , "转换成功！", "" });
            try
            {
                var serializer = Carpa.Web.Ajax.JavaScriptSerializer.CreateInstance();
                // A list is serialized, so on success jsonstr holds a JSON array.
                objRet["jsonstr"] = serializer.Serialize(lst);

            }
            catch (Exception) 
            {
                objRet["returndata"] = -1;
                objRet["returnmessage"] = "传入的JSON字符串格式不正确";
                return objRet;
            }
            return objRet;
        }


        public static string ConvertHashObjectToJsonStr(IHashObject obj) 
        {
            // The object is wrapped in a one-element list, so the returned JSON is an array such
            // as [{...}], not a bare object.
            IHashObjectList lst = new HashObjectList();
            lst.Add(obj);

            IHashObject objRet = ConvertHashObjectListToJsonStr(lst);
            if (objRet.GetValue<int>("returndata", -1) < 0)
                throw new Exception(objRet.GetValue<string>("returnmessage", ""));

            return objRet.GetValue<string>("jsonstr", "");
        }


        /// <summary>
        /// 将JSON字符串转换为HashObject对象
        /// </summary>
        /// <param name="jsonStr">JSON字符串</param>
        /// <returns></returns>
        public static IHashObject ConvertJsonStrToHashObject(string jsonStr)
        {
            IHashObject objRet = null;
            IHashObject objParse = ConvertJsonStrToHashObjectList(jsonStr);
            if (objParse.GetValue<int>("returndata", -1) < 0)
                throw new Exception(objParse.GetValue<string>("returnmessage", ""));
            
            IHashObjectList datalst = objParse.GetValue<IHashObjectList>("lstdata");
            if(null==datalst || datalst.Count()==0)
                objRet = new HashObject();
            else
            {
                // Only the first entry is returned; any further objects in an array input are
                // dropped.
                objRet = datalst[0];

            }
            return objRet;
        }

        private static IHashObjectList ConvertJsonStrToHashObjectList(string whereJson,out IHashObject objReturn)
        {
            IHashObjectList wherelst = new HashObjectList();
            objReturn = new HashObject(new string[] { "returndata", "returnmessage" }, new object[] { 0, "转换成功！" });
            try
            {
                // Input that does not start with '[' is treated as one object, so {"a":1} becomes
                // [{"a":1}]. A leading space also takes this path, and an empty string throws into
                // the catch.
                if (!whereJson.Substring(0, 1).Equals("[")) 
                {
                    whereJson = "[" + whereJson + "]";
                }
                
                var serializer = Carpa.Web.Ajax.JavaScriptSerializer.CreateInstance();
                wherelst = serializer.Deserialize<HashObjectList>(whereJson);

                //字段小写
                for (int i = 0; i < wherelst.Count(); i++) 
                {
                    // Keys are lowercased, so callers must read them in lower case; "ReturnData"
                    // becomes "returndata", and keys that differ only in case collapse into one.
                    wherelst[i] = ConvertHashObjectKeyToLower(wherelst[i]);
                }

            }
            catch (Exception)
            {
                // The list returned alongside this status is the one created at the top, or
                // whatever the steps before the exception left in it.
                objReturn["returndata"] = -1;
                objReturn["returnmessage"] = "传入的JSON字符串格式不正确";
            }
            return wherelst;
        }

        /// <summary>
        /// 字段全部小写
        /// </summary>
        /// <param name="Params"></param>
        /// <returns></returns>
        private static IHashObject ConvertHashObjectKeyToLower(IHashObject Params)
        {
            if (null == Params) return null;
            IHashObject objReturn = new HashObject();
            foreach (string key in Params.Keys)
            {
                // ToLower uses the current culture.
                objReturn[key.ToLower()] = Params[key];
            }
            return objReturn;
        }

    }
}

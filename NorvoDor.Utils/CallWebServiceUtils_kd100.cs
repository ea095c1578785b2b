/*
 * Sends a parameter object to the Kd100WebMethod service and unpacks the reply. The parameters are
 * serialized to JSON and encrypted with CharCrypt before the call. The reply is then decrypted and
 * parsed by JsonConvertUtils. The first entry of the parsed list supplies the objdata output and
 * the state check.
 */
using System;

using Carpa.Web.Script;


namespace NorvoDor.Utils
{
    public class CallWebServiceUtils_kd100
    {
        public static IHashObject CallService_O2OService_HashObject(IHashObject Params, out IHashObject CallRet)
        {
            string strParams = Carpa.Web.Ajax.JavaScriptSerializer.CreateInstance().Serialize(Params);
            strParams = CharCrypt.Encrypt(strParams);
            string strData = CallService_O2OService(new string[] { strParams });

            if (string.IsNullOrEmpty(strData))
            {
                throw new Exception("调用接口错误！");
            }

            strData = CharCrypt.Decrypt(strData); //解密
            IHashObject objReturn = NorvoDor.Utils.JsonConvertUtils.ConvertJsonStrToHashObjectList(strData); //序列化

            // A negative returndata means the decrypted reply was empty, failed to parse, or
            // parsed to no entries; the parser's message becomes the exception text.
            if ( objReturn.GetValue<int>("returndata", -1) < 0)
            {
                throw new Exception(objReturn.GetValue<string>("returnmessage"));
            }

            IHashObjectList lstCallData = objReturn.GetValue<IHashObjectList>("lstdata");

            IHashObject CallObject = lstCallData[0];
            CallRet = CallObject.GetValue<IHashObject>("objdata", null);
            // A reply without objdata still yields an empty object, so the out value is never
            // null.
            if (null == CallRet) CallRet = new HashObject();

            // A missing state counts as fail, so the reply must carry a state other than "fail"
            // for the call to succeed.
            if (CallObject.GetValue<string>("state", "fail").Equals("fail")) 
            {
                throw new Exception(CallObject.GetValue<string>("msg", ""));
            }

            return objReturn;
        }

        public static string CallService_O2OService(string[] Args)
        {
            try
            {
                string url = "";
                string WebMethodName = "Kd100WebMethod"; //方法名
                return CallWebServiceUtils.CallService(url, WebMethodName, Args);
            }
            catch
            {

                // Any failure of the call, whatever its own exception, is replaced by this one
                // generic message, and the inner details are not kept.
                throw new Exception("调用接口失败！");
            }
        }
    }
}

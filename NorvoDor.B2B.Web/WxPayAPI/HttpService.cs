/*
 * Sends HTTP requests with HttpWebRequest and returns the response body as a trimmed UTF-8 string.
 * Post sends an XML body, optionally with a client certificate, and Get fetches a URL. Both change
 * process-wide ServicePointManager settings, so the connection limit and, for https URLs, the
 * certificate callback then apply to every other HttpWebRequest in the application. Failures are
 * logged and rethrown as a plain Exception carrying the original's text. A thread abort is the
 * exception: it is reset and leaves the empty result.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using NorvoDor.Utils;

namespace NorvoDor.B2B.Web.WxPayAPI
{
    public class HttpService
    {
        /// <summary>
        /// Accepts a server certificate only when the SSL policy check found no errors.
        /// </summary>
        public static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain,
         System.Net.Security.SslPolicyErrors errors)
        {
            return errors == System.Net.Security.SslPolicyErrors.None;
        }
        public static string Post(string xml, string url, bool isUseCert,int timeout)
        {       
            // Forces a full garbage collection before every call.
            GC.Collect();
            string result = "";
            HttpWebRequest request = null;
            HttpWebResponse response = null; 
            Stream reqStream = null;
            try
            {
                System.Net.ServicePointManager.DefaultConnectionLimit = 200;
                if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                }
                request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                // timeout is given in seconds, but HttpWebRequest wants milliseconds, so 10
                // becomes 10000.
                request.Timeout = timeout * 1000;
                request.ContentType = "text/xml";

                byte[] postBytes = Encoding.UTF8.GetBytes(xml);
                // ContentLength is the UTF-8 byte count, not the string length, so a non-ASCII
                // character in the XML can count for two to four bytes.
                request.ContentLength = postBytes.Length;

                if (isUseCert)
                {
                    // This needs a current HTTP request to find the application folder. The
                    // certificate file is read from that folder plus WxPayConfig.SSLCERT_PATH.
                    string physicsPath = System.Web.HttpContext.Current.Request.PhysicalApplicationPath;
                    string path = physicsPath ?? "";
                    X509Certificate2 cert = new X509Certificate2( path + WxPayConfig.SSLCERT_PATH , "");
                    request.ClientCertificates.Add(cert);
                    LogUtils.LogToTxt("WxPayApi:PostXml used cert");
                }
                reqStream = request.GetRequestStream();
                reqStream.Write(postBytes, 0, postBytes.Length);
                // The body has to be written and its stream closed before GetResponse sends the
                // request.
                reqStream.Close();

                response = (HttpWebResponse)request.GetResponse();
                StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                result = sr.ReadToEnd().Trim();
                sr.Close();
            }
            catch (System.Threading.ThreadAbortException e)
            {
                LogUtils.LogToTxt("HttpService:Thread - caught ThreadAbortException - resetting.");
                LogUtils.LogToTxt("Exception message: {0} :"+e.Message);
                // ResetAbort cancels the abort so the thread keeps running, and the method then
                // returns the empty result.
                System.Threading.Thread.ResetAbort();
            }
            catch (WebException ex)
            {
                LogUtils.LogToTxt("HttpService :" + ex.ToString());
                // Only a protocol error carries a server response, which is why ex.Response is
                // cast inside this check.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    LogUtils.LogToTxt("HttpService :StatusCode : " + ((HttpWebResponse)ex.Response).StatusCode);
                    LogUtils.LogToTxt("HttpService :StatusDescription : " + ((HttpWebResponse)ex.Response).StatusDescription);
                }
                // The rethrow wraps the WebException's text, so callers see a plain Exception and
                // not its status.
                throw new Exception(ex.ToString());
            }
            catch (Exception ex)
            {
                LogUtils.LogToTxt("HttpService:" + ex.ToString());
                throw new Exception(ex.ToString());
            }
            finally
            {
                // This runs on success and failure alike: the response is closed and the request
                // aborted so that its connection is released.
                if (response != null)
                {
                    response.Close();
                }
                if (request != null)
                {
                    request.Abort();
                }
                
            }
            
            return result;
        }
        
        public static string Get(string url)
        {
            GC.Collect();
            string result = "";
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            try
            {
               System.Net.ServicePointManager.DefaultConnectionLimit = 200;
               if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
               {
                   System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
               }
                request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                // No timeout is set here, so the HttpWebRequest default of 100 seconds applies.
                response = (HttpWebResponse)request.GetResponse();
                
                StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                result = sr.ReadToEnd().Trim();
                sr.Close();
            }
            catch (System.Threading.ThreadAbortException e)
            {
                LogUtils.LogToTxt("HttpService:Thread - caught ThreadAbortException - resetting.");
                LogUtils.LogToTxt("Exception message: {0}:" + e.Message);
                System.Threading.Thread.ResetAbort();
            }
            catch (WebException ex)
            {
                LogUtils.LogToTxt("HttpService :" + ex.ToString());
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    LogUtils.LogToTxt("HttpService :StatusCode : " + ((HttpWebResponse)ex.Response).StatusCode);
                    LogUtils.LogToTxt("HttpService :StatusDescription : " + ((HttpWebResponse)ex.Response).StatusDescription);
                }
                throw new Exception(ex.ToString());
            }
            catch (Exception ex)
            {
                LogUtils.LogToTxt("HttpService :" + ex.ToString());
                throw new Exception(ex.ToString());
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
                if (request != null)
                {
                    request.Abort();
                }
       }
            return result;
        }
    }
}

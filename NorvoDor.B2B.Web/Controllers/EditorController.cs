/*
 * Serves a news editor page and its save endpoint, and both check an MD5 request signature.
 * umeditor rebuilds the signature from the query values, gives the view a 0/1 flag in mtrue and
 * passes on the news record. Save recomputes the same signature from the posted values. Only when
 * it matches does Save call the pB2B_News_AddOrMod stored procedure, and it answers with a
 * returndata/returnmessage JSON object where 0 means success and -1 means failure.
 */
using Carpa.Web.Script;
using NorvoDor.B2B.Web.Business;
using NorvoDor.Utils;
using System;
using System.Web;
using System.Web.Mvc;
using Carpa.Web;
using LitJson;

namespace NorvoDor.B2B.Web.Controllers
{
    public class EditorController:BaseController
	{

        /// <summary>
        /// 编辑
        /// </summary>
        /// <returns></returns>
        public ActionResult umeditor()
        {
            string action = Request.Params["action"];
            string author = Request.Params["author"];
            string newsid = Request.Params["newsid"];
            string timestamp = Request.Params["timestamp"];
            string sign = Request.Params["sign"];

            // The signed string is action, author, newsid and timestamp joined with no separator,
            // then wrapped in the fixed prefix and suffix. For example, action "edit", author
            // "li", newsid "12" and timestamp "99" hash "SIGN_SALT_PREFIX" + "editli1299" +
            // "SIGN_SALT_SUFFIX". Save builds the same string in one expression, so the order of
            // the parts must stay the same in both places or every save is rejected.
            string expectedSign = action + author + newsid + timestamp;
            expectedSign = "SIGN_SALT_PREFIX" + expectedSign + "SIGN_SALT_SUFFIX";
            expectedSign = CharCrypt.Encrypt_MD5(expectedSign);

            this.ViewBag.mtrue = 0;
            // Both sides are upper-cased, so the letter case of the hex digest does not matter. A
            // missing sign leaves the flag at 0.
            if (sign != null && expectedSign.ToUpper() == sign.ToUpper()) {
                this.ViewBag.mtrue = 1;
            }

            // The content is loaded whatever the flag is. The author and newsid from the request
            // are then written onto the returned record, replacing any values it already had under
            // those keys.
            IHashObject item = UserCenterBusiness.GetInstance().News_GetContent(newsid);
            item["author"] = author;
            item["newsid"] = newsid;
            this.ViewBag.info = item;
            return View();
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult Save()
        {
            string author = Request.Params["author"];
            string newsid = Request.Params["newsid"];
            string title = Request.Params["title"];
            string content = Request.Params["content"];

            // 与编辑页相同的签名校验，签名不符不得保存
            string expectedSign = CharCrypt.Encrypt_MD5("SIGN_SALT_PREFIX" + Request.Params["action"] + author + newsid + Request.Params["timestamp"] + "SIGN_SALT_SUFFIX");
            string sign = Request.Params["sign"];

            IHashObject returnObj = new HashObject();
            // A missing or different sign is rejected before any database work, with letter case
            // ignored as in umeditor.
            if (sign == null || expectedSign.ToUpper() != sign.ToUpper())
            {
                returnObj["returndata"] = -1;
                returnObj["returnmessage"] = "签名错误，无权编辑资讯。";
                return Json(returnObj);
            }
            using (DbHelper db = AppUtils.CreateDbHelper(""))
            {
                try
                {
                    IHashObject outputParams = new HashObject();
                    db.AddParameter("@newsid", newsid);
                    db.AddParameter("@author", author);
                    db.AddParameter("@title", title);
                    db.AddParameter("@content ", content);
                    // The procedure fills errorcode and errmessage. A negative errorcode is the
                    // only failure it reports here; a missing errorcode reads as 0 and counts as
                    // success.
                    db.AddOutputParameter("errorcode", "");
                    db.AddOutputParameter("errmessage", "");
                    db.ExecuteOutputParameterProcedureAndReturnValue("pB2B_News_AddOrMod", ref outputParams);
                    if (outputParams != null)
                    {
                        if (outputParams.GetValue<int>("errorcode", 0) < 0)
                        {
                            returnObj["returndata"] = -1;
                            returnObj["returnmessage"] = outputParams["errmessage"];
                            return Json(returnObj);
                        }
                    }
                    returnObj["returndata"] = 0;
                    returnObj["returnmessage"] = "保存成功！";
                }
                catch
                {

                    // Any exception from the database layer becomes a generic -1 reply, and the
                    // exception details are not returned.
                    returnObj["returndata"] = -1;
                    returnObj["returnmessage"] = "获取数据失败！";
                }
            }
            return Json(returnObj);
        }
    }
}

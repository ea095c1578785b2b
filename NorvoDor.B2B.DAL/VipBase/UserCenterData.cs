/*
 * Serves the user-centre pages for the logged-in user: the profile and order counts, paged news
 * and a news item, delivery addresses and area lookups, and updates to password, receiving info,
 * avatar and addresses. Every method adds its parameters to the caller's DbHelper, runs one stored
 * procedure (two for the profile), and maps the result into a HashObject. Most methods return a
 * "returndata"/"returnmessage" pair. They report a negative "errorcode" output parameter by
 * copying "errmessage" into the result with returndata -1. Exceptions are caught and turned into
 * returndata -1 with a fixed message rather than rethrown. The user id always comes from
 * AppUtils.UserInfo, never from the request parameters.
 */
#pragma warning disable

using Carpa.Web.Script;
using System.Data;
using NorvoDor.Utils;

namespace NorvoDor.B2B.DAL.VipBase
{
    public class UserCenterData
    {
        private static UserCenterData data = null;

        /// <summary>
        /// Creates the shared instance on first use. The class keeps no per-request state, so one
        /// instance serves every caller.
        /// </summary>
        public static UserCenterData GetInstance()
        {
            if (data == null)
                data = new UserCenterData();

            return data;
        }

        /// <summary>
        /// Returns the user's own data row in "objdata" and an order-count row in "objdatacount".
        /// Two procedures run in sequence, each checking its errorcode output before its result
        /// rows.
        /// </summary>
        public IHashObject GetUserInfo(DbHelper _db)
        {
            // Starts as success (returndata 0, empty message), so a path that returns without
            // changing these keys reports success.
            IHashObject returnHashObj = new HashObject(new string[] { "returndata", "returnmessage" }, new object[] { 0, ""});
            string userid = AppUtils.UserInfo.UserID;

            IHashObject outputparamObj = null;

            try
            {
                IHashObject outParamHashObj = new HashObject();

                _db.AddParameter("@userid", userid);
                _db.AddOutputParameter("errorcode", "");
                _db.AddOutputParameter("errmessage", "");

                DataTable userInfoTable = _db.ExecuteProcedureAndOutputParameter("pB2B_WLDW_GetData", ref outParamHashObj);   
                // A negative errorcode wins over any rows returned, and the procedure's own
                // errmessage is passed through to the caller.
                if(outParamHashObj != null && outParamHashObj.GetValue<int>("errorcode") < 0)
                {
                    returnHashObj["returndata"] = -1;
                    returnHashObj["returnmessage"] = outParamHashObj["errmessage"];

                    return returnHashObj;
                }

                if(userInfoTable == null || userInfoTable.Rows.Count == 0)
                {
                    returnHashObj["returndata"] = -1;
                    returnHashObj["returnmessage"] = "获取用户信息失败！";

                    return returnHashObj;
                }
          

               outputparamObj = userInfoTable.Rows[0].ConvertDataRowToHashObject();
               // objdata is stored before the count query runs. If the count step fails, the
               // result still carries objdata alongside returndata -1.
               returnHashObj["objdata"] = outputparamObj;

                // The second procedure gets its own user parameter and output parameters.
                // outParamHashObj is passed by ref again, and its errorcode is read once more
                // below for this call.
                _db.AddParameter("@userid", userid);
                _db.AddOutputParameter("errorcode", "");
                _db.AddOutputParameter("errmessage", "");
                
                userInfoTable = _db.ExecuteProcedureAndOutputParameter("pB2B_Order_GetCount", ref outParamHashObj);  
                if(outParamHashObj != null && outParamHashObj.GetValue<int>("errorcode") < 0)
                {
                    returnHashObj["returndata"] = -1;
                    returnHashObj["returnmessage"] = outParamHashObj["errmessage"];

                    return returnHashObj;
                }
                if(userInfoTable == null || userInfoTable.Rows.Count == 0)
                {
                    returnHashObj["returndata"] = -1;
                    returnHashObj["returnmessage"] = "获取用户信息失败！";

                    return returnHashObj;
                }
                outputparamObj = userInfoTable.Rows[0].ConvertDataRowToHashObject();
                returnHashObj["objdatacount"] = outputparamObj;
            }
            catch
            {
                returnHashObj["returndata"] = -1;
                returnHashObj["returnmessage"] = "获取用户信息失败！";
            }

            return returnHashObj;
        }

        /// <summary>
        /// Pages the news list between startindex and endindex, defaulting to 0 and 20. The rows go
        /// in "lstdata" and the procedure's NewsCount output goes in "sumindex". The result has no
        /// returndata key; callers see an absent lstdata for an empty page.
        /// </summary>
        public IHashObject GetNewsList(IHashObject Params, DbHelper _db)
        {
            //返回值
            IHashObject retObj = new HashObject();

            string userid = AppUtils.UserInfo.UserID;
            int startindex = Params.GetValue<int>("startindex", 0);
            int endindex = Params.GetValue<int>("endindex", 20);
            try
            {
                IHashObject outParams = new HashObject();

                _db.AddParameter("@userid", userid);
                _db.AddParameter("@startidx", startindex);
                _db.AddParameter("@endidx", endindex);
                _db.AddOutputParameter("NewsCount", "");

                DataTable dt = _db.ExecuteProcedureAndOutputParameter("pB2B_News_GetDataList", ref outParams); 
                
                if (dt != null && dt.Rows.Count > 0)
                {
                   retObj["lstdata"] = dt.ConvertDataTableToHashObjectList();
                }

                // NewsCount is read even when no rows came back, so an out-of-range page still
                // reports the total.
                retObj["sumindex"] = outParams.GetValue<int>("NewsCount", 0);
            }
            catch
            {
                // On any exception the caller gets sumindex 0 and no list, which looks the same as
                // an empty news list.
                retObj["sumindex"] = 0;
            }

            return retObj;
        }
        
        /// <summary>
        /// Returns the news row itself as the result object, or an empty object when no row is
        /// found. An exception instead adds "mes" = -1, so callers must tell "not found" from
        /// "failed" by that key.
        /// </summary>
        public IHashObject News_GetContent(string id,DbHelper _db)
        {
            //返回值
            IHashObject retObj = new HashObject();

            string userid = AppUtils.UserInfo.UserID;
            try
            {
 
                _db.AddParameter("@userid", userid);
                _db.AddParameter("@newsid", id);

                DataTable dt = _db.ExecuteProcedure("pB2B_News_GetContent");

                if (dt != null && dt.Rows.Count > 0)
                {
                    // Replaces the empty object with the first row, so the row's columns become
                    // the top-level keys of the result.
                    retObj = dt.Rows[0].ConvertDataRowToHashObject();
                }
                            }
            catch
            {
                retObj["mes"] = -1;
            }

            return retObj;
        }

        /// <summary>
        /// Lists the user's delivery addresses in "objdata" with the standard
        /// returndata/returnmessage pair. No errorcode output is read, so only an exception marks
        /// failure.
        /// </summary>
        public IHashObject GetAddrList(DbHelper _db)
        {
            IHashObject returnHashObj = new HashObject(new string[] { "returndata", "returnmessage" }, new object[] { 0, "" });
            string userid = AppUtils.UserInfo.UserID;

            IHashObjectList hlist = null;

            try
            {
                _db.AddParameter("@userid", userid);
                
                DataTable Table = _db.ExecuteProcedure("pB2B_Recv_GetDataList");

                hlist = Table.ConvertDataTableToHashObjectList();
                returnHashObj["objdata"] = hlist;
            }
            catch
            {
                returnHashObj["returndata"] = -1;
                returnHashObj["returnmessage"] = "获取用户信息失败！";
            }

            return returnHashObj;
        }
        /// <summary>
        /// Returns the child areas under parid in "objdata", for example the cities under one
        /// province. Only parid goes to the procedure.
        /// </summary>
        public IHashObject GetArea(string parid, DbHelper _db)
        {
            IHashObject returnHashObj = AppUtils.ReturnObject.GetReturnObject();
            string userid = AppUtils.UserInfo.UserID;

            IHashObjectList hlist = null;

            try
            {
                _db.AddParameter("@parid", parid);

                DataTable Table = _db.ExecuteProcedure("pB2B_Area_GetData");

                hlist = Table.ConvertDataTableToHashObjectList();
                returnHashObj["objdata"] = hlist;
            }
            catch
            {
                returnHashObj["returndata"] = -1;
                returnHashObj["returnmessage"] = "获取用户信息失败！";
            }

            return returnHashObj;
        }

        /// <summary>
        /// Changes the password by sending the MD5 hashes of the old and new values, produced by
        /// CharCrypt.Encrypt_MD5. The procedure is expected to compare the hash of the old
        /// password, and it receives only the hashed forms. An empty old or new password is hashed
        /// like any other string.
        /// </summary>
        public IHashObject UpdatePwd(IHashObject Params, DbHelper _db)
        {
            IHashObject returnHashObj = new HashObject(new string[] { "returndata", "returnmessage" }, new object[] { 0, "" });
            string userid = AppUtils.UserInfo.UserID;

            string oldpwd = Params.GetValue<string>("oldpwd", "");
            string newpwd = Params.GetValue<string>("newpwd", "");

            try
            {
                oldpwd = CharCrypt.Encrypt_MD5(oldpwd);
                newpwd = CharCrypt.Encrypt_MD5(newpwd);
                IHashObject outparam = new HashObject();

                _db.AddParameter("@userid", userid);
                _db.AddParameter("@oldpwd", oldpwd);
                _db.AddParameter("@newpwd", newpwd);
                _db.AddOutputParameter("errorcode", "");
                _db.AddOutputParameter("errmessage", "");

                // The procedure's return value is not used; success or failure is taken only from
                // the errorcode output read below.
                _db.ExecuteOutputParameterProcedureAndReturnValue("pB2B_WLDW_UpdatePwd", ref outparam);

                if (outparam != null && outparam.GetValue<int>("errorcode") < 0)
                {
                    returnHashObj["returndata"] = -1;
                    returnHashObj["returnmessage"] = outparam["errmessage"];

                    return returnHashObj;
                }
            }
            catch
            {
                returnHashObj["returndata"] = -1;
                returnHashObj["returnmessage"] = "修改密码失败！";
            }

            return returnHashObj;
        }

        /// <summary>
        /// Saves the receiver name, address and phone for the current user. Missing parameters are
        /// sent as empty strings, and a negative errorcode returns the procedure's message.
        /// </summary>
        public IHashObject UpdateRecInfo(IHashObject Params, DbHelper _db)
        {
            IHashObject returnHashObj = new HashObject(new string[] { "returndata", "returnmessage" }, new object[] { 0, "" });
            string userid = AppUtils.UserInfo.UserID;
            string recname = Params.GetValue<string>("recname", "");
            string recaddress= Params.GetValue<string>("recaddress", "");
            string rectel = Params.GetValue<string>("rectel", "");

            try
            {
                IHashObject outparam = new HashObject();

                _db.AddParameter("@userid", userid);
                _db.AddParameter("@recname", recname);

                _db.AddParameter("@recaddress", recaddress);
                _db.AddParameter("@rectel", rectel);
              
                _db.AddOutputParameter("errorcode", "");
                _db.AddOutputParameter("errmessage", "");

                _db.ExecuteOutputParameterProcedureAndReturnValue("pB2B_WLDW_UpdateRecInfo", ref outparam);

                if (outparam != null && outparam.GetValue<int>("errorcode") < 0)
                {
                    returnHashObj["returndata"] = -1;
                    returnHashObj["returnmessage"] = outparam["errmessage"];

                    return returnHashObj;
                }
            }
            catch
            {
                returnHashObj["returndata"] = -1;
                returnHashObj["returnmessage"] = "修改收货信息失败！";
            }

            return returnHashObj;
        }

        /// <summary>
        /// Saves the avatar value from "headimg" as given. Only the errorcode output or an
        /// exception can turn the result into returndata -1.
        /// </summary>
        public IHashObject UpdateHeadImg(IHashObject Params, DbHelper _db)
        {
            IHashObject returnHashObj = new HashObject(new string[] { "returndata", "returnmessage" }, new object[] { 0, "" });
            string userid = AppUtils.UserInfo.UserID;

            string headimg = Params.GetValue<string>("headimg", "");

            try
            {
                IHashObject outparam = new HashObject();

                _db.AddParameter("@userid", userid);
                _db.AddParameter("@headimg", headimg);
              
                _db.AddOutputParameter("errorcode", "");
                _db.AddOutputParameter("errmessage", "");

                _db.ExecuteOutputParameterProcedureAndReturnValue("pB2B_WLDW_UpdateHeadImg", ref outparam);

                if (outparam != null && outparam.GetValue<int>("errorcode") < 0)
                {
                    returnHashObj["returndata"] = -1;
                    returnHashObj["returnmessage"] = outparam["errmessage"];

                    return returnHashObj;
                }
            }
            catch
            {
                returnHashObj["returndata"] = -1;
                returnHashObj["returnmessage"] = "修改头像失败！";
            }

            return returnHashObj;
        }

        /// <summary>
        /// Adds or updates one delivery address via pB2B_Recv_AddOrMod. The address id goes both in
        /// and out, and the id the procedure writes back is returned in "recvid". chk is passed as
        /// the default-address flag.
        /// </summary>
        public IHashObject SaveRecAddr(IHashObject Params, DbHelper _db)
        {
            IHashObject returnHashObj = AppUtils.ReturnObject.GetReturnObject();
            string userid = AppUtils.UserInfo.UserID;
            int recvid = Params.GetValue<int>("recvid", 0);
            int chk = Params.GetValue<int>("chk", 0);

            string name = Params.GetValue<string>("name", "");
            string phone = Params.GetValue<string>("phone", "");
            string addr = Params.GetValue<string>("addr", "");

            string province = Params.GetValue<string>("province", "");
            string city = Params.GetValue<string>("city", "");
            string district = Params.GetValue<string>("district", "");

            // These guards turn a null value into "" for province, city and district, so the
            // procedure gets an empty string instead of null for these three.
            if (province == null) 
            {
                province = "";
            }
            if (city == null)
            {
                city = "";
            }
            if (district == null)
            {
                district = "";
            }
            try
            {
                IHashObject outparam = new HashObject();

                // recvid is an input-output parameter; the value read from outparam after the call
                // is the one returned to the caller.
                _db.AddInputOutputParameter("recvid", recvid);
                _db.AddParameter("@userid", userid);

                _db.AddParameter("@proid", province);
                _db.AddParameter("@cityid", city);

                _db.AddParameter("@countyid", district);
                _db.AddParameter("@recaddr", addr);

                _db.AddParameter("@recname", name);
                _db.AddParameter("@rectel", phone);

                _db.AddParameter("@isdefault", chk);

                _db.AddOutputParameter("errorcode", "");
                _db.AddOutputParameter("errmessage", "");

                _db.ExecuteOutputParameterProcedureAndReturnValue("pB2B_Recv_AddOrMod", ref outparam);

                if (outparam != null && outparam.GetValue<int>("errorcode") < 0)
                {
                    returnHashObj["returndata"] = -1;
                    returnHashObj["returnmessage"] = outparam["errmessage"];

                    return returnHashObj;
                }

                // If the procedure leaves recvid empty, the caller gets 0.
                returnHashObj["recvid"] = outparam.GetValue<int>("recvid", 0);
            }
            catch
            {
                returnHashObj["returndata"] = -1;
                returnHashObj["returnmessage"] = "修改保存收货信息失败！";
            }

            return returnHashObj;
        }

        /// <summary>
        /// Marks the address recvid as the user's default. The user id is sent too, so the
        /// procedure works within this user's addresses.
        /// </summary>
        public IHashObject SetDefault(IHashObject Params, DbHelper _db)
        {
            IHashObject returnHashObj = AppUtils.ReturnObject.GetReturnObject();
            string userid = AppUtils.UserInfo.UserID;
            int recvid = Params.GetValue<int>("recvid", 0);
            try
            {
                IHashObject outparam = new HashObject();

                _db.AddParameter("@userid", userid);
                _db.AddParameter("@recvid", recvid);

                _db.AddOutputParameter("errorcode", "");
                _db.AddOutputParameter("errmessage", "");

                _db.ExecuteOutputParameterProcedureAndReturnValue("pB2B_Recv_SetDefault", ref outparam);

                if (outparam != null && outparam.GetValue<int>("errorcode") < 0)
                {
                    returnHashObj["returndata"] = -1;
                    returnHashObj["returnmessage"] = outparam["errmessage"];

                    return returnHashObj;
                }
            }
            catch
            {
                returnHashObj["returndata"] = -1;
                returnHashObj["returnmessage"] = "设置默认收货信息失败！";
            }

            return returnHashObj;
        }

        /// <summary>
        /// Deletes the address recvid for the current user. A missing recvid is sent as 0, and the
        /// procedure's errorcode decides success.
        /// </summary>
        public IHashObject DelAddr(IHashObject Params, DbHelper _db)
        {
            IHashObject returnHashObj = new HashObject(new string[] { "returndata", "returnmessage" }, new object[] { 0, "" });
            string userid = AppUtils.UserInfo.UserID;
            int recvid = Params.GetValue<int>("recvid", 0);

            try
            {
                IHashObject outparam = new HashObject();

                _db.AddParameter("@userid", userid);
                _db.AddParameter("@recvid", recvid);

                _db.AddOutputParameter("errorcode", "");
                _db.AddOutputParameter("errmessage", "");

                _db.ExecuteOutputParameterProcedureAndReturnValue("pB2B_Recv_Delete", ref outparam);

                if (outparam != null && outparam.GetValue<int>("errorcode") < 0)
                {
                    returnHashObj["returndata"] = -1;
                    returnHashObj["returnmessage"] = outparam["errmessage"];

                    return returnHashObj;
                }
            }
            catch
            {
                returnHashObj["returndata"] = -1;
                returnHashObj["returnmessage"] = "删除收货信息失败！";
            }

            return returnHashObj;
        }

    }
}

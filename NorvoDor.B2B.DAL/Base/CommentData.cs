/*
 * Data access for shared B2B pages: goods categories, goods SKUs grouped by colour with their
 * sizes, SKU dimension names, system image and config rows, a one-click add of every SKU of a
 * goods item, and a registration check on licence age and user count. Each public method runs a
 * stored procedure or query through the DbHelper passed in and returns a hash object whose
 * "returndata" starts at 0 and becomes -1 on failure, with "returnmessage" explaining why. Results
 * go under keys such as "lstdata" or "objdata". Input parameters are added to the helper before
 * each procedure runs, and output parameters come back in the "para" object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using NorvoDor.Utils;
using Carpa.Web.Script;

namespace NorvoDor.B2B.DAL.Base
{
    /// <summary>
    /// 公用功能页面数据访问层
    /// </summary>
    public class CommentData
    {
        /// <summary>
        /// Shared instance handed out by GetInstance; it is created on the first call and then
        /// reused.
        /// </summary>
        private static CommentData data = null;

        /// <summary>
        /// Lazily creates the shared instance on first use and returns the same one on every later
        /// call.
        /// </summary>
        public static CommentData GetInstance()
        {
            if (data == null)
            {
                data = new CommentData();
            }

            return data;
        }

        /// <summary>
        /// 获取商品类型
        /// </summary>
        /// <returns></returns>
        public IHashObject GetGoodsType(DbHelper _db)
        {
            // Built with "returndata" 0 and an empty message; the catch block overwrites both, but
            // the category list is still attached afterwards.
            var returnobject = new HashObject(new string[] { "returndata", "returnmessage" }, new object[] { 0, "" });

            IHashObjectList lstData = null;
            IHashObject para;
            DataTable dt;
            try
            {
                para = new HashObject();
                dt = _db.ExecuteProcedureAndOutputParameter("pB2B_Goods_Ctg", ref para);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // If the call throws or returns no rows, lstData stays null, so the method
                    // returns an empty "lstdata" list.
                    lstData = dt.ConvertDataTableToHashObjectList();
                }
            }
            catch
            {
                returnobject["returndata"] = -1;
                returnobject["returnmessage"] = "获取分类失败！";
            }

            IHashObjectList lst = new HashObjectList();
            if (lstData != null && lstData.Count > 0)
            {
                foreach (var item in lstData)
                {
                    // Top-level categories are the rows whose parid is the string "0"; numeric 0
                    // from the row also matches, because it is read back as a string.
                    if (item.GetValue<string>("parid", "").Equals("0"))
                    {
                        lst.Add(item);
                    }
                }


                foreach (var obj in lst)
                {
                    // Attaches the direct children of each top-level category: for ctgid "3",
                    // every row with parid "3". Only two levels are built, so rows nested further
                    // down are never attached to a child.
                    obj["lstdata"] = lstData.Where(c => c.GetValue<string>("parid", "").Equals(obj.GetValue<string>("ctgid"))).ToList();
                }
            }

            returnobject["lstdata"] = lst;

            return returnobject;
        }

        public IHashObject GetLoginUserInfo()
        {
            var returnobject = new HashObject(new string[] { "returndata", "returnmessage" }, new object[] { 0, "" });
            returnobject["objdata"] = AppUtils.UserInfo.LoginUser;
            return returnobject;
        }

        /// <summary>
        /// 一键添加商品SKU
        /// </summary>
        /// <param name="Params"></param>
        /// <returns></returns>
        public  IHashObject AddAllSKU(IHashObject Params,DbHelper _db)
        {
            var returnobject = new HashObject(new string[] { "returndata", "returnmessage" }, new object[] { 0, "" });
            // Both values are passed to the procedure as strings, with an empty string when
            // missing.
            var goodsid = Params.GetValue<string>("goodsid", "");
            var count = Params.GetValue<string>("count", "");
            try
            {
                IHashObject para = new HashObject();
                // Parameters collect on the helper and are sent by the next
                // ExecuteProcedureAndOutputParameter call, so they must be added before it runs.
                _db.AddParameter("@userid", AppUtils.UserInfo.UserID);
                _db.AddParameter("@ptypeid", goodsid);
                _db.AddParameter("@bugqty", count);
                _db.AddOutputParameter("errorcode", "");
                _db.AddOutputParameter("errmessage", "");
                _db.AddOutputParameter("carqty", "");
                _db.AddOutputParameter("picname", "");
                var dt = _db.ExecuteProcedureAndOutputParameter("pB2B_Car_AddAllSKU", ref para);
                // A negative error code from the procedure ends the call early, with -1 and the
                // procedure's own message; a missing code counts as 0, which is success.
                if (para != null && para.GetValue<int>("errorcode", 0) < 0)
                {
                    returnobject["returndata"] = -1;
                    returnobject["returnmessage"] = para["errmessage"];
                    return returnobject;
                }
                if (dt != null && dt.Rows.Count > 0)
                {
                    // The cart quantity and picture name are returned only when the procedure also
                    // returns rows.
                    returnobject["lstdata"] = dt.ConvertDataTableToHashObjectList();
                    returnobject["carqty"] = para.GetValue<decimal>("carqty", 0);
                    returnobject["picname"] = para.GetValue<string>("picname", "");
                }
            }
            catch
            {
                returnobject["returndata"] = -1;
                returnobject["returnmessage"] = "获取数据失败！";
            }
            return returnobject;
        }

        /// <summary>
        /// 获取商品sku
        /// </summary>
        /// <param name="Params"></param>
        /// <returns></returns>
        public IHashObject GetGoodsSku(IHashObject Params,DbHelper _db)
        {
            IHashObject returnobject = AppUtils.ReturnObject.GetReturnObject("", null);
            var goodsid = Params.GetValue<string>("goodsid", "");
            IHashObjectList lstdata = null;
            try
            {
                IHashObject para = new HashObject();
                // The same procedure is called by the two-argument GetGoodsSkuName, which names
                // the parameter without the "@" prefix.
                _db.AddParameter("@ptypeid", goodsid);
                _db.AddOutputParameter("errorcode", "");
                _db.AddOutputParameter("errmessage", "");
                _db.AddOutputParameter("skuflag", "");
                _db.AddOutputParameter("skuname", "");
                var dt = _db.ExecuteProcedureAndOutputParameter("pB2B_Goods_GetSKUByGoods", ref para);
                if (para != null && para.GetValue<int>("errorcode", 0) < 0)
                {
                    returnobject["returndata"] = -1;
                    returnobject["returnmessage"] = para["errmessage"];
                    return returnobject;
                }
                // skuflag defaults to "0" and skuname to empty when the procedure leaves them out;
                // both are set before the row check, so they appear even when there are no SKU
                // rows.
                returnobject["skuflag"] = para.GetValue<string>("skuflag", "0");
                returnobject["skuname"] = para.GetValue<string>("skuname", "");

                if (dt != null && dt.Rows.Count > 0)
                {
                    lstdata = new HashObjectList();
                    var datalist = dt.ConvertDataTableToHashObjectList();
                    IList list;
                    // 取出所有颜色相同的为一条记录的值
                    foreach (var obj in datalist)
                    {
                        // Keeps one entry per distinct colorid in order of first appearance, for
                        // example rows with colours A, B, A give entries A, B. Each entry copies
                        // only the colour id and name.
                        list = lstdata.Where(c => c.GetValue<string>("colorid", "").Equals(obj.GetValue<string>("colorid"))).ToList<IHashObject>();
                        if (list == null || list.Count <= 0)
                        {
                            var info = new HashObject();
                            info["colorid"] = obj["colorid"];
                            info["colorname"] = obj["colorname"];
                            lstdata.Add(info);
                        }
                    }

                    // 取出各个颜色对应尺码信息
                    string sizes;
                    IHashObject item;
                    foreach (var obj in lstdata)
                    {
                        // Collects every original row of this colour, so each colour entry carries
                        // its own SKU rows under "lstdata".
                        list = datalist.Where(c => c.GetValue<string>("colorid", "").Equals(obj.GetValue<string>("colorid"))).ToList<IHashObject>();
                        obj["lstdata"] = list;

                        sizes = string.Empty;
                        if (list == null || list.Count == 0)
                        {
                            continue;
                        }
                        for (int i=0;i<list.Count;i++)
	                    {
		                    item = list[i] as IHashObject;
                            // Each size becomes "sizeid,sizename,stockqty", and sizes are joined
                            // by ";" with none after the last. Two sizes give, for example,
                            // "01,S,5;02,M,0"; a missing stock quantity is written as 0.
                            sizes += string.Format("{0},{1},{2}", item.GetValue<string>("sizeid", ""),item.GetValue<string>("sizename", ""),item.GetValue<int>("stockqty",0));
                            if (i < list.Count-1)
	                        {
                                sizes += ";";
	                        }
	                    }

                        obj["sizes"] = sizes;
                    }

                    
                }
            }
            catch
            {
                returnobject["returndata"] = -1;
                returnobject["returnmessage"] = "获取数据失败！";
            }

            // Stays null when there were no rows or the procedure failed before the grouping, so
            // callers must allow a null "lstdata".
            returnobject["lstdata"] = lstdata;

            return returnobject;
        }

        /// <summary>
        /// 获取SKU规格名称
        /// </summary>
        /// <param name="_db"></param>
        /// <returns></returns>
        public IHashObject GetGoodsSkuName(DbHelper _db)
        {
            IHashObject returnobject = AppUtils.ReturnObject.GetReturnObject("", null);

            IHashObject obj = null;
            try
            {
                DataTable dt = _db.ExecuteProcedure("pB2B_Goods_GetSKUName");

                // With no configured names the result falls back to the default colour and size
                // labels rather than reporting a failure.
                if (dt == null || dt.Rows.Count == 0)
                {
                    returnobject["skuonename"] = "颜色";
                    returnobject["skutowname"] = "尺码";
                    return returnobject;
                }

                obj = dt.Rows[0].ConvertDataRowToHashObject();

                // The colorname and sizename columns of the first row only become "skuonename" and
                // "skutowname", each falling back to the default label if absent.
                returnobject["skuonename"] = obj.GetValue<string>("colorname", "颜色");
                returnobject["skutowname"] = obj.GetValue<string>("sizename", "尺码");

            }
            catch
            {
                returnobject["returndata"] = -1;
                returnobject["returnmessage"] = "获取规格名称失败";
            }

            return returnobject;
        }

        /// <summary>
        /// 获取SKU规格名称
        /// </summary>
        /// <param name="_db"></param>
        /// <returns></returns>
        public IHashObject GetGoodsSkuName(IHashObject goodsInfo,DbHelper _db)
        {
            IHashObject returnobject = AppUtils.ReturnObject.GetReturnObject("", null);

            IHashObject obj = null;
            try
            {
                int errorCode = 0;
                string errmessage = string.Empty;
                
                int skuflag = 0;
                string skuname = string.Empty;
                IHashObject outparam = new HashObject();
                _db.AddParameter("ptypeid", goodsInfo.GetValue<string>("goodsid", ""));
                // The local variables only supply the initial values of the output parameters; the
                // real values are read back from outparam after the call.
                _db.AddOutputParameter("errorCode", errorCode);
                _db.AddOutputParameter("errmessage", errmessage);
                _db.AddOutputParameter("skuflag", skuflag);
                _db.AddOutputParameter("skuname", skuname);
                DataTable dt = _db.ExecuteProcedureAndOutputParameter("pB2B_Goods_GetSKUByGoods", ref outparam);
                skuflag = outparam.GetValue<int>("skuflag", 0);
                skuname = outparam.GetValue<string>("skuname", "");

                // Unlike the parameterless overload, an empty result here counts as a failure,
                // because the first SKU row of the goods is what gets returned.
                if (dt == null || dt.Rows.Count == 0)
                {
                    returnobject["returndata"] = -1;
                    returnobject["returnmessage"] = "获取规格名称失败";
                    return returnobject;
                }

                obj = dt.Rows[0].ConvertDataRowToHashObject();

                // The procedure's skuflag and skuname outputs are merged into that first row, so
                // callers find everything under "objdata".
                obj["skuflag"] = skuflag;
                obj["skuname"] = skuname;
                

                returnobject["objdata"] = obj;
            }
            catch
            {
                returnobject["returndata"] = -1;
                returnobject["returnmessage"] = "获取规格名称失败";
            }

            return returnobject;
        }

        public IHashObject GetConfigSysImg(DbHelper _db)
        {
            var returnobject = new HashObject(new string[] { "returndata", "returnmessage" }, new object[] { 0, "" });

            IHashObject obj = null;
            try
            {
                DataTable dt = _db.ExecuteProcedure("pB2B_Config_SysImg");

                if (dt == null || dt.Rows.Count == 0)
                {
                    returnobject["returndata"] = -1;
                    returnobject["returnmessage"] = "获取配置图片失败！";
                    return returnobject;
                }

                // Only the first row is returned; any further rows are ignored.
                obj = dt.Rows[0].ConvertDataRowToHashObject();

                returnobject["objdata"] = obj;

            }
            catch
            {
                returnobject["returndata"] = -1;
                returnobject["returnmessage"] = "获取配置图片出错！";
            }

            return returnobject;
        }

        public IHashObject GetConfigData(DbHelper _db)
        {
            var returnobject = new HashObject(new string[] { "returndata", "returnmessage" }, new object[] { 0, "" });

            IHashObject obj = null;
            try
            {
                DataTable dt = _db.ExecuteProcedure("pB2B_Config_GetData");

                if (dt == null || dt.Rows.Count == 0)
                {
                    returnobject["returndata"] = -1;
                    returnobject["returnmessage"] = "获取配置数据失败！";
                    return returnobject;
                }

                // Like GetConfigSysImg, only the first row of the config result is returned under
                // "objdata".
                obj = dt.Rows[0].ConvertDataRowToHashObject();

                returnobject["objdata"] = obj;

            }
            catch
            {
                returnobject["returndata"] = -1;
                returnobject["returnmessage"] = "获取配置数据出错！";
            }

            return returnobject;
        }

        /// <summary>
        /// 验证注册码
        /// </summary>
        /// <returns></returns>
        public IHashObject CheckRegCode(Carpa.Web.Script.DbHelper _db)
        {
            var returnobject = NorvoDor.Utils.ReturnObject.GetInstance().GetReturnObject("", null);

            // There is no try/catch here, so database errors from this query or the count below
            // reach the caller instead of becoming a -1 result.
            DataTable dt = _db.ExecuteProcedure("pB2B_Auth_GetData");
            if (dt == null || dt.Rows.Count == 0)
            {
                return NorvoDor.Utils.ReturnObject.GetInstance().GetReturnObject("注册码错误", null);
            }

            IHashObject temp = null;
            temp = dt.Rows[0].ConvertDataRowToHashObject();
            // The code is valid for 30 days after regdate: registered on the 1st, the check fails
            // once now is later than the 31st at the same time of day.
            if (temp.GetValue<DateTime>("regdate").AddDays(30) < DateTime.Now)
            {
                return NorvoDor.Utils.ReturnObject.GetInstance().GetReturnObject("注册码过期", null);
            }

            string sql = @"SELECT COUNT(1) AS UserCount FROM dbo.Btype WHERE SonNum = 0 AND Deleted = 0 AND b2benable = 1";
            IHashObject obj = _db.SelectSingleRow(sql);
            // Counts leaf, non-deleted, B2B-enabled Btype rows and compares them with the licensed
            // usercount; a count equal to the limit still passes.
            if (obj.GetValue<int>("usercount") > temp.GetValue<int>("usercount"))
            {
                return NorvoDor.Utils.ReturnObject.GetInstance().GetReturnObject("用户数超过限制", null);
            }

            // Left-pads the licensed user count to five digits: 42 becomes "0000042", and taking
            // the last five characters gives "00042".
            var markcode = "00000" + temp.GetValue<int>("usercount");
            markcode = markcode.Substring(markcode.Length - 5, 5);

            return returnobject;
        }

        #region private
        /// <summary>
        /// Returns the MD5 of the string as 32 lowercase hex characters. The bytes come from
        /// Encoding.Default, the platform's default code page, so non-ASCII input can hash
        /// differently on machines with different defaults.
        /// </summary>
        private string GetMD5(string str)
        {
            System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] bytes = System.Text.Encoding.Default.GetBytes(str);
            byte[] hash = md5.ComputeHash(bytes);
            string md5str = "";
            for (int i = 0; i < hash.Length; i++)
            {
                md5str += hash[i].ToString("x2");
            }
            return md5str;
        }

        private string CreateCode(string user, string dogno, string modelid, string markcode)
        {
            // Each input is hashed separately, the four 32-character hashes are joined, and the
            // joined string is hashed again, giving a 32-character hex string.
            string ts = GetMD5(user) + GetMD5(dogno) + GetMD5(modelid) + GetMD5(markcode);
            ts = GetMD5(ts);
            string s = string.Empty;
            for (int i = 0; i < ts.Length; i++)
            {
                // A dash goes in before the next character whenever the last four characters
                // contain no dash, except at the final index, which yields groups of four.
                if (s.Length >= 4 && i != ts.Length - 1 && !s.Substring(s.Length - 4, 4).Contains('-'))
                {
                    s = s + "-";
                }
                // Only even indexes are kept, so 16 of the 32 hex characters form four
                // dash-separated groups, such as "ABCD-EF01-2345-6789", 19 characters after
                // upper-casing.
                if (i % 2 == 0)
                {
                    s = s + ts[i];
                }
            }
            return s.ToUpper();
        }

        #endregion
    }
}

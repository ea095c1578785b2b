/*
 * Fetches paged goods lists for the signed-in user through stored procedures and returns them as
 * hash objects. GetGoodsListPagerData picks one of three private fetchers: attribute filtering
 * when isAttr is set, keyword search when a searchtext is present, and otherwise a category
 * lookup. Each fetcher adds parameters to the caller's DbHelper, runs one procedure, and reads
 * output values such as the total record count and a query id back from an output object. The
 * search path then runs two more procedures with that query id to load attribute and sub-attribute
 * tables. Cart adding and SKU counting follow the same add-parameters-then-execute pattern.
 */
using NorvoDor.Utils;
using Carpa.Web.Script;
using System;
using System.Data;

namespace NorvoDor.B2B.DAL.GoodsBase
{
    /// <summary>
    /// Used through GetInstance; its only state is the cached instance, so each method depends only
    /// on the DbHelper and parameters it is given.
    /// </summary>
    public class GoodsListData
    {
        /// <summary>
        /// Created on the first GetInstance call and returned on every later call.
        /// </summary>
        private static GoodsListData data = null;

        /// <summary>
        /// GoodsListData实例
        /// </summary>
        /// <returns></returns>
        public static GoodsListData GetInstance()
        {
            if (data == null)
                data = new GoodsListData();
            return data;
        }


        /// <param name="isAttr">是否显示属性</param>
        public IHashObject GetGoodsListPagerData(DbHelper _db, IHashObject Params, bool isAttr)
        {
            IHashObject ret;
            // Attribute mode is chosen even when a searchtext is also present; GetPagerDataByAttr
            // then handles the keyword itself.
            if (isAttr)//点击属性获取数据
            {
                ret = GetPagerDataByAttr(_db, Params);
            }
            else
            {
                // Only a non-empty searchtext selects the search path; an empty or absent one
                // (default "") falls through to the category path.
                if (!string.IsNullOrEmpty(Params.GetValue<string>("searchtext", "")))//点击搜索
                {
                    ret = GetPagerDataBySearch(_db, Params);
                }
                else//点击类目
                {
                    ret = GetPagerDataByTypeID(_db, Params);
                }
            }

            return ret;
        }

        /// <summary>
        /// 商品属性获取商品列表
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="Params"></param>
        /// <returns></returns>
        private IHashObject GetPagerDataByAttr(DbHelper _db, IHashObject Params)
        {
            // listdata and sumindex are set on both branches below, so the returned object carries
            // both keys even when no rows come back.
            IHashObject returnob = AppUtils.ReturnObject.GetReturnObject("", null);
            // startindex and endindex are record numbers bounding the page, defaulting to a first
            // page of records 1 through 20.
            int startindex = Params.GetValue<int>("startindex", 1);
            int endindex = Params.GetValue<int>("endindex", 20);
            int sort = Params.GetValue<int>("sort");
            int sorttype = Params.GetValue<int>("sorttype"); //排序类型(0:升序，1：降序)
            // searchtype starts at 1, a non-empty typestt replaces it, and a non-empty searchtext
            // replaces both with 0; for example typestt 2 plus searchtext "coat" sends searchtype
            // 0 with the text "coat" instead of the typeid value.
            int searchtype = 1;
            // Both price bounds are sent as -1 when the request does not supply them.
            double minprice = Params.GetValue<double>("minprice", -1);//搜索价格段
            double maxprice = Params.GetValue<double>("maxprice", -1);
            string attr = Params.GetValue<string>("attr", "");
            // searchtext first carries the typeid value and is replaced by the keyword only when
            // keyword mode is selected below.
            string searchtext = Params.GetValue<string>("typeid", "");


            if (!string.IsNullOrEmpty(Params.GetValue<string>("typestt", "")))
            {
                searchtype = Params.GetValue<int>("typestt", 1);
            }

            if (!string.IsNullOrEmpty(Params.GetValue<string>("searchtext", "")))
            {
                searchtype = 0;
                searchtext = Params.GetValue<string>("searchtext", "");
            }

            IHashObject outputvalue = new HashObject();

            _db.AddParameter("@userid", AppUtils.UserInfo.UserID);//用户ID
            _db.AddParameter("@searchtype", searchtype);//搜索类型（0搜索关键字，1：分类名称，2：分类id，3：搜索人群,4:季节）
            _db.AddParameter("@searchtext", searchtext);//搜索文本
            _db.AddParameter("@attidlist", attr);//属性id列表
            _db.AddParameter("@minprice", minprice); //最低价格
            _db.AddParameter("@maxprice", maxprice);//最高价格
            _db.AddParameter("@startindex", startindex);//开始记录号
            _db.AddParameter("@endindex", endindex);//结束记录号
            _db.AddParameter("@sort", sort);//排序
            _db.AddParameter("@sorttype", sorttype);//升序降序
            // The total record count across all pages is returned through this output parameter
            // and read from outputvalue after execution.
            _db.AddOutputParameter("sumindex", "");



            DataTable dt = _db.ExecuteProcedureAndOutputParameter("pB2B_Goods_GetByAtt", ref outputvalue);


            // A null or empty table gives an empty list and a total of 0 rather than leaving the
            // keys unset.
            if (dt != null && dt.Rows.Count > 0)
            {
                returnob["listdata"] = dt.ConvertDataTableToHashObjectList();//商品数据
                returnob["sumindex"] = outputvalue.GetValue<int>("sumindex", 0);//总记录数

            }
            else
            {
                returnob["listdata"] = new HashObjectList();
                returnob["sumindex"] = 0;

            }

            return returnob;
        }

        /// <summary>
        /// 类目获取商品信息
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="Params"></param>
        /// <returns></returns>
        private IHashObject GetPagerDataByTypeID(DbHelper _db, IHashObject Params)
        {
            IHashObject returnob = AppUtils.ReturnObject.GetReturnObject("", null);
            int typestt = Params.GetValue<int>("typestt", 1);//1：分类名称，2：分类ID，3：搜索人群名称,4:季节
            string typeid = Params.GetValue<string>("typeid", "");
            int startindex = Params.GetValue<int>("startindex", 1);
            int endindex = Params.GetValue<int>("endindex", 20);
            int sort = Params.GetValue<int>("sort");
            int sorttype = Params.GetValue<int>("sorttype"); //排序类型(0:升序，1：降序)
            DataTable dt = null;
            // Receives the output parameters declared below once the procedure has run.
            IHashObject outputvalue = new HashObject();


            _db.AddParameter("@typestt", typestt);//搜索类型（0搜索关键字，1：分类名称，2：分类id，3：搜索人群,4:季节）
            _db.AddParameter("@typeid", typeid);//类型ID
            _db.AddParameter("@startindex", startindex);//开始记录号
            _db.AddParameter("@endindex", endindex);//结束记录号
            _db.AddParameter("@sort", sort);//排序
            _db.AddParameter("@sorttype", sorttype);//升序降序
            _db.AddParameter("@userid", AppUtils.UserInfo.UserID);//用户ID
            // Of these output values, the total count, query id and category path are copied into
            // the result.
            _db.AddOutputParameter("sumindex", "");
            _db.AddOutputParameter("sttname", "");
            _db.AddOutputParameter("qryid", "");
            _db.AddOutputParameter("ctgpath", "");

            dt = _db.ExecuteProcedureAndOutputParameter("pB2B_Goods_GetByType", ref outputvalue);
            // ctgpath is copied before the row check so it is returned even for an empty page;
            // qryid is likewise copied on both branches.
            returnob["ctgpath"] = outputvalue.GetValue<string>("ctgpath", "");
            if (dt != null && dt.Rows.Count > 0)
            {
                returnob["listdata"] = dt.ConvertDataTableToHashObjectList();//商品数据
                returnob["sumindex"] = outputvalue.GetValue<int>("sumindex", 0);//总记录数
                // This query id is the kind of value GetAttrDetail takes to load attribute details
                // for the same query.
                returnob["qryid"] = outputvalue.GetValue<string>("qryid", "");
            }
            else
            {
                returnob["listdata"] = new HashObjectList();
                returnob["sumindex"] = 0;
                returnob["qryid"] = outputvalue.GetValue<string>("qryid", "");
            }

            return returnob;

        }

        /// <summary>
        /// 获取属性详情
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="qryid"></param>
        /// <returns></returns>
        public IHashObjectList GetAttrDetail(DbHelper _db, string qryid)
        {
            // Runs the same detail procedure the search path calls after a successful search, for
            // a query id the caller already holds.
            _db.AddParameter("@qryid", qryid);//分类id

            /*子集分类数据*/
            DataTable dtDetail = _db.ExecuteProcedure("pB2B_Goods_GetAttrDetail");

            return dtDetail.ConvertDataTableToHashObjectList();//子分类数据
        }

        /// <summary>
        /// 搜索数据查询
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="Params"></param>
        /// <returns></returns>
        private IHashObject GetPagerDataBySearch(DbHelper _db, IHashObject Params)
        {
            IHashObject returnob = AppUtils.ReturnObject.GetReturnObject("", null);
            string searchtext = Params.GetValue<string>("searchtext", "");
            int startindex = Params.GetValue<int>("startindex", 1);
            int endindex = Params.GetValue<int>("endindex", 20);
            int sort = Params.GetValue<int>("sort");
            int sorttype = Params.GetValue<int>("sorttype"); //排序类型(0:升序，1：降序)
            // Any exception from the three procedure calls below is caught and reported as
            // returndata -1 with a failure message instead of propagating.
            try
            {

                IHashObject outputvalue = new HashObject();

                _db.AddParameter("@searchtext", searchtext);//搜索文本
                _db.AddParameter("@startindex", startindex);//开始记录号
                _db.AddParameter("@endindex", endindex);//结束记录号
                _db.AddParameter("@sort", sort);//排序
                _db.AddParameter("@sorttype", sorttype);//升序降序
                _db.AddParameter("@userid", AppUtils.UserInfo.UserID);//用户ID
                _db.AddOutputParameter("sumindex", "");
                _db.AddOutputParameter("qryid", "");
                _db.AddOutputParameter("ctgpath", "");
                DataTable dt = _db.ExecuteProcedureAndOutputParameter("pB2B_Goods_GetBySearch", ref outputvalue);

                // ctgpath is set whether or not rows were found.
                returnob["ctgpath"] = outputvalue.GetValue<string>("ctgpath", "");
                // listdata, sumindex, qryid, attr1 and attr2 are only set when the search returned
                // rows; an empty result leaves only ctgpath and the default return fields.
                if (dt != null && dt.Rows.Count > 0)
                {
                    returnob["listdata"] = dt.ConvertDataTableToHashObjectList();//商品数据
                    returnob["sumindex"] = outputvalue.GetValue<int>("sumindex", 0);//总记录数
                    returnob["qryid"] = outputvalue.GetValue<string>("qryid", "");

                    // Each procedure call gets its own @qryid parameter, read again from the
                    // search output, so the attribute and detail queries both use the query id of
                    // this search.
                    _db.AddParameter("@qryid", outputvalue.GetValue<string>("qryid", ""));//分类id

                    /*品牌/版型/风格/类别/颜色*/
                    DataTable dtAttr = _db.ExecuteProcedure("pB2B_Goods_GetAttr");

                    _db.AddParameter("@qryid", outputvalue.GetValue<string>("qryid", ""));//分类id

                    /*子集分类数据*/
                    DataTable dtDetail = _db.ExecuteProcedure("pB2B_Goods_GetAttrDetail");

                    returnob["attr1"] = dtAttr.ConvertDataTableToHashObjectList();//分类数据
                    returnob["attr2"] = dtDetail.ConvertDataTableToHashObjectList();//子分类数据

                }

            }
            catch (Exception)
            {

                returnob["returndata"] = -1;
                returnob["returnmessage"] = "获取数据失败！";
            }

            return returnob;
        }

        /// <summary>
        /// 添加购物车
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="Params"></param>
        /// <returns></returns>
        public IHashObject BatchAddCart(DbHelper _db, IHashObject Params)
        {
            // The result starts as a plain object with returndata 0 and an empty message, not the
            // shared return object the list methods use.
            IHashObject returnob = new HashObject(new string[] { "returndata", "returnmessage" },
                        new object[] { 0, "" });
            string ptypeid = Params.GetValue<string>("goodsid", "");//商品id
            string colorid = Params.GetValue<string>("colorid", "");//颜色id
            string sizeid = Params.GetValue<string>("sizeid", "");//尺码id
            int qty = Params.GetValue<int>("qty", 0);//数量
            string userid = AppUtils.UserInfo.UserID;
            try
            {
                IHashObject outputvalue = new HashObject();

                _db.AddParameter("@userid", AppUtils.UserInfo.UserID);
                _db.AddParameter("@ptypeid", ptypeid);
                _db.AddParameter("@colorid", colorid);
                _db.AddParameter("@sizeid", sizeid);
                _db.AddParameter("@qty", qty);
                // carid carries the affected cart row id back; errorcode and errmessage carry a
                // failure reported by the procedure.
                _db.AddOutputParameter("carid", "");
                _db.AddOutputParameter("errorcode", "");
                _db.AddOutputParameter("errmessage", "");
                _db.ExecuteOutputParameterProcedureAndReturnValue("pB2B_Car_UpdateData", ref outputvalue);
                // A negative errorcode is a failure: errmessage is returned with returndata -1 and
                // no carid; zero or a positive code counts as success.
                if (outputvalue != null && outputvalue.GetValue<int>("errorcode", 0) < 0)
                {
                    returnob["returndata"] = -1;
                    returnob["returnmessage"] = outputvalue["errmessage"];
                    return returnob;
                }
                else
                {
                    returnob["carid"] = outputvalue["carid"];
                }
            }
            catch
            {
                // Any exception during the call gives returndata -1 with a fixed failure message.
                returnob["returndata"] = -1;
                returnob["returnmessage"] = "添加购物车失败！";
            }


            return returnob;
        }

        /// <summary>
        /// 获取多个商品的SKU
        /// </summary>
        /// <param name="_db"></param>
        /// <param name="goodsIDStr"></param>
        /// <returns></returns>
        public IHashObject GetSKUCount(DbHelper _db, string goodsIDStr)
        {
            IHashObject returnob = AppUtils.ReturnObject.GetReturnObject("", null);
            IHashObject output = new HashObject();
            _db.AddParameter("@goodsidstr", goodsIDStr);
            _db.AddOutputParameter("errorcode", "");
            _db.AddOutputParameter("errmessage", "");
            DataTable dt = _db.ExecuteProcedureAndOutputParameter("pB2B_Goods_GetSKUCount", ref output);

            // A negative errorcode returns a fresh return object built from errmessage, with a
            // fixed fallback text when that value is absent.
            if (output != null && output.GetValue<int>("errorcode", 0) < 0)
            {
                return AppUtils.ReturnObject.GetReturnObject(output.GetValue<string>("errmessage", "错误"), null);
            }

            IHashObjectList ret1 = dt.ConvertDataTableToHashObjectList();
            // Result keys are goods ids and values are their SKU counts as strings; for example a
            // row with goodsid A1 and skucount 3 adds key A1 with value "3", and a repeated goods
            // id keeps the last row's count.
            foreach (var item in ret1)
            {
                returnob[item.GetValue<string>("goodsid")] = item.GetValue<string>("skucount");
            }

            return returnob;
        }
    }
}

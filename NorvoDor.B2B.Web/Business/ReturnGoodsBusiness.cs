/*
 * Business layer for returned goods, passing web-page requests to the ReturnGoodsData data layer
 * through a single shared instance from GetInstance. Each call opens its own DbHelper from
 * AppUtils and disposes it once the data call returns. For paged lists, the public overload reads
 * the page number from "p" and the private overload turns it into a row window plus copied filter
 * values. The public overload then writes the page count and current page into PageData. Save,
 * lookup, void and user-info calls add the signed-in user's ID from AppUtils.UserInfo to the
 * parameters.
 */
using NorvoDor.B2B.DAL.ReturnGoodsBase;
using Carpa.Web.Script;
using NorvoDor.Utils;

namespace NorvoDor.B2B.Web.Business
{
    public class ReturnGoodsBusiness
    {
        /// <summary>
        /// Shared instance, created the first time GetInstance is called and reused after that.
        /// </summary>
        private static ReturnGoodsBusiness business = null;

        public static ReturnGoodsBusiness GetInstance()
        {
            if (business == null)
                business = new ReturnGoodsBusiness();
            return business;
        }



        /// <summary>
        /// Returns the rows for the current page and writes PageData["allpage"] and
        /// PageData["curpage"]. A null PageParams gives an empty list and leaves PageData
        /// unchanged. The result is null when the data layer's result has no "lstdata".
        /// </summary>
        public IHashObjectList GetOrderListPagerData(IHashObject PageParams,int pagesize,ref IHashObject PageData)
        {
            if (PageParams == null)
                return new HashObjectList();

            string p = "1";
            if (PageParams.ContainsKey("p") && !string.IsNullOrEmpty(PageParams.GetValue<string>("p", "")))
            {
                p = PageParams.GetValue<string>("p");
            }
            // A non-numeric, zero or negative "p" falls back to page 1.
            int pageindex = int.TryParse(p, out int parsed) && parsed >= 1 ? parsed : 1;

            IHashObject data = GetOrderListPagerData(PageParams, pageindex, pagesize);
            // The page count is worked out from the "sumindex" total, which counts as 0 when
            // missing.
            PageData["allpage"] = NorvoDor.B2B.Web.SysUtils.PagerUtils.CalculatePage(data.GetValue<int>("sumindex", 0), pagesize);
            PageData["curpage"] = pageindex;

            return data.GetValue<IHashObjectList>("lstdata", null);
        }

        /// <summary>
        /// Converts the page into a 1-based inclusive row range: page 3 with pagesize 10 gives
        /// startindex 21 and endindex 30. A missing orderstt becomes 0, and missing text or date
        /// filters become empty strings.
        /// </summary>
        private IHashObject GetOrderListPagerData(IHashObject Params, int pageindex, int pagesize)
        {
            IHashObject ret;
            int startIndex = (pageindex - 1) * pagesize + 1;
            int endIndex = pageindex * pagesize;

            IHashObject parm = new HashObject();
            parm["orderstt"] = Params.GetValue<int>("orderstt", 0);
            parm["searchtext"] = Params.GetValue<string>("searchtext", "");
            parm["startdate"] = Params.GetValue<string>("startdate", "");
            parm["enddate"] = Params.GetValue<string>("enddate", "");
            parm["startindex"] = startIndex;
            parm["endindex"] = endIndex;

            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                ReturnGoodsData dal = ReturnGoodsData.GetInstance();
                ret = dal.GetOrderListPagerData(parm, db);
            }

            return ret;
        }



        /// <summary>
        /// Follows the same paging rules as GetOrderListPagerData, but lists lines that can still
        /// be returned.
        /// </summary>
        public IHashObjectList GetCanReturnListPagerData(IHashObject PageParams, int pagesize, ref IHashObject PageData)
        {
            if (PageParams == null)
                return new HashObjectList();

            string p = "1";
            if (PageParams.ContainsKey("p") && !string.IsNullOrEmpty(PageParams.GetValue<string>("p", "")))
            {
                p = PageParams.GetValue<string>("p");
            }
            // Page parsing works as in the order list, so a bad value or one below 1 gives page 1.
            int pageindex = int.TryParse(p, out int parsed) && parsed >= 1 ? parsed : 1;

            IHashObject data = GetCanReturnListPagerData(PageParams, pageindex, pagesize);
            PageData["allpage"] = NorvoDor.B2B.Web.SysUtils.PagerUtils.CalculatePage(data.GetValue<int>("sumindex", 0), pagesize);
            PageData["curpage"] = pageindex;

            return data.GetValue<IHashObjectList>("lstdata", null);
        }

        /// <summary>
        /// Uses the same row window as the order list, with no status filter. The orderid narrows
        /// the search and is passed as an empty string when absent.
        /// </summary>
        private IHashObject GetCanReturnListPagerData(IHashObject Params, int pageindex, int pagesize)
        {
            IHashObject ret;
            int startIndex = (pageindex - 1) * pagesize + 1;
            int endIndex = pageindex * pagesize;

            IHashObject parm = new HashObject();
            parm["searchtext"] = Params.GetValue<string>("searchtext", "");
            parm["startdate"] = Params.GetValue<string>("startdate", "");
            parm["enddate"] = Params.GetValue<string>("enddate", "");
            parm["startindex"] = startIndex;
            parm["endindex"] = endIndex;
            parm["orderid"] = Params.GetValue<string>("orderid", "");

            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                ReturnGoodsData dal = ReturnGoodsData.GetInstance();
                ret = dal.GetCanReturnListPagerData(parm, db);
            }

            return ret;
        }


        /// <summary>
        /// The user ID is added to the caller's own Params object, so the caller sees that object
        /// changed after the call.
        /// </summary>
        public IHashObject SaveReturnOrder(IHashObject Params)
        {
            IHashObject ret;
            string userid = AppUtils.UserInfo.UserID;
            Params.Add("userid", userid);
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                ReturnGoodsData dal = ReturnGoodsData.GetInstance();
                ret = dal.SaveReturnGoodsOrder(Params, db);
            }
            return ret;
        }

        /// <summary>
        /// Looks up a return order by its id together with the signed-in user's ID.
        /// </summary>
        public IHashObject GetReturnOrderInfo(string id)
        {
            IHashObject ret;
            string userid = AppUtils.UserInfo.UserID;
            IHashObject parms = new HashObject();
            parms.Add("userid", userid);
            parms.Add("orderid", id);
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                ReturnGoodsData dal = ReturnGoodsData.GetInstance();
                ret = dal.GetReturnGoodsOrderByID(db, parms);
            }
            return ret;
        }


        /// <summary>
        /// Voids the return order using orderid and the current user's ID. The result is returned
        /// from inside the using block, so the DbHelper is disposed only after the data layer has
        /// finished.
        /// </summary>
        public IHashObject ReturnGoods_Del(string orderid)
        {
            string userId = AppUtils.UserInfo.UserID;
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                ReturnGoodsData dal = ReturnGoodsData.GetInstance();

                //退货单作废
                IHashObject returnorderparm = new HashObject();
                returnorderparm.Add("orderid", orderid);
                returnorderparm.Add("userid", userId);
                return dal.ReturnGoodsOrder_Del(db,returnorderparm);
            }
        }

        /// <summary>
        /// Fetches return information for the signed-in user only, and takes no caller input.
        /// </summary>
        public IHashObject GetUserReturnInfo()
        {
            IHashObject ret;
            string userid = AppUtils.UserInfo.UserID;
            IHashObject parms = new HashObject();
            parms.Add("userid", userid);

            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                ReturnGoodsData dal = ReturnGoodsData.GetInstance();
                ret = dal.GetUserReturnInfo(db, parms);
            }

            return ret;
        }
    }
}

/*
 * Serves the buyer's order pages by turning page numbers into row ranges and querying MyOrderData
 * through a DbHelper opened for each call. The public pager method reads the requested page and
 * calls the private overload, which builds the query and returns a total row count under
 * "sumindex" and the rows under "lstdata". The public method then fills the caller's PageData with
 * the page count and current page, and adds a status text to each row. GetOrderList reuses the
 * same data query and can share an open DbHelper from the caller, while SureReceipt and DelOrder
 * pass the request parameters straight to the data layer.
 */
using Carpa.Web.Script;
using NorvoDor.B2B.Web.SysUtils;
using NorvoDor.Utils;

namespace NorvoDor.B2B.Web.Business
{
    public class MyOrderBusiness
    {
        /// <summary>
        /// One instance, created lazily by GetInstance, is shared by every caller.
        /// </summary>
        private static MyOrderBusiness business = null;

        public static MyOrderBusiness GetInstance()
        {
            if (business == null)
                business = new MyOrderBusiness();
            return business;
        }

        /// <summary>
        /// The caller must pass a non-null PageData, because "allpage" and "curpage" are written
        /// into it. When PageParams is null, an empty list is returned and PageData is left
        /// untouched. The returned list can be null when the data layer gives no "lstdata".
        /// </summary>
        public IHashObjectList GetOrderListPagerData(IHashObject PageParams, int pagesize, ref IHashObject PageData)
        {
            if (PageParams == null)
                return new HashObjectList();
            string strPage = "1";

            // The page stays "1" when "p" is absent or empty.
            if (PageParams.ContainsKey("p") && !string.IsNullOrEmpty(PageParams.GetValue<string>("p", "")))
            {
                strPage = PageParams.GetValue<string>("p");
            }
            // Non-numeric, zero or negative pages are clamped to 1.
            int pageindex = int.TryParse(strPage, out int parsed) && parsed >= 1 ? parsed : 1;
            IHashObject retInfo = GetOrderListPagerData(PageParams, pageindex, pagesize);

            // PagerUtils turns the total row count into a page count; a missing "sumindex" counts
            // as 0 rows.
            PageData["allpage"] = PagerUtils.CalculatePage(retInfo.GetValue<int>("sumindex", 0), pagesize);
            PageData["curpage"] = pageindex;
            IHashObjectList lstData = retInfo.GetValue<IHashObjectList>("lstdata", null);
            if (lstData != null && lstData.Count > 0)
            {
                foreach (var item in lstData)
                {
                    // The numeric status is cast to the enum and its name is stored. A number with
                    // no matching enum member becomes its digits as text.
                    item["orderstttext"] = ((EnumUtils.Order_Stt)item.GetValue<int>("orderstt")).ToString();
                }

            }
            return lstData;
        }      

        /// <summary>
        /// The page is turned into a 1-based inclusive row range. For example, page 3 with size 20
        /// gives startindex 41 and endindex 60.
        /// </summary>
        private IHashObject GetOrderListPagerData(IHashObject Params, int pageindex, int pagesize)
        {
            IHashObject retInfo;
            int startindex = (pageindex - 1) * pagesize + 1;
            int endindex = pageindex * pagesize;

            IHashObject queryParams = new HashObject();
            // A missing status defaults to 1, and missing search or date filters default to empty
            // strings.
            queryParams["orderstt"] = Params.GetValue<int>("orderstt", 1);
            queryParams["searchtext"] = Params.GetValue<string>("searchtext", "");
            queryParams["startdate"] = Params.GetValue<string>("startdate", "");
            queryParams["enddate"] = Params.GetValue<string>("enddate", "");
            queryParams["startindex"] = startindex;
            queryParams["endindex"] = endindex;
            // The connection is disposed as soon as the data call returns, so only retInfo leaves
            // this block.
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                retInfo = DAL.OrderBase.MyOrderData.GetInstance().GetOrderListPagerData(queryParams, db);
            }
            return retInfo;
        }

        /// <summary>
        /// 获取指定状态订单列表
        /// </summary>
        /// <param name="orderstt"></param>
        /// <param name="startindex"></param>
        /// <param name="endindex"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public IHashObjectList GetOrderList(int orderstt, int startindex, int endindex, DbHelper db = null)
        {
            IHashObject retInfo;
            IHashObject queryParams = new HashObject();
            queryParams["orderstt"] = orderstt;
            queryParams["searchtext"] = "";
            queryParams["startindex"] = startindex;
            queryParams["endindex"] = endindex;
            // A DbHelper passed in by the caller is used but not disposed here. One is created and
            // disposed only when none is given. Unlike the paged overload, no startdate or enddate
            // keys are set.
            if (db == null)
            {
                using (db = AppUtils.CreateDbHelper())
                {
                    retInfo = DAL.OrderBase.MyOrderData.GetInstance().GetOrderListPagerData(queryParams, db);
                }
            }
            else
            {
                retInfo = DAL.OrderBase.MyOrderData.GetInstance().GetOrderListPagerData(queryParams, db);
            }
            // Only the rows are returned. The total count is dropped, and null comes back when
            // "lstdata" is missing.
            return retInfo.GetValue<IHashObjectList>("lstdata", null);
        }

        /// <summary>
        /// 确认收货
        /// </summary>
        /// <param name="Params"></param>
        /// <returns></returns>
        public IHashObject SureReceipt(IHashObject Params)
        {
            IHashObject retInfo;
            // Params goes to the data layer unchanged, and its status object is returned as is.
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                retInfo = DAL.OrderBase.MyOrderData.GetInstance().SureReceipt(Params, db);
            }
            return retInfo;
        }

        /// <summary>
        /// 订单删除
        /// </summary>
        /// <param name="Params"></param>
        /// <returns></returns>
        public IHashObject DelOrder(IHashObject Params)
        {
            IHashObject retInfo;
            // Like SureReceipt, this uses one short-lived DbHelper and returns the data layer's
            // result unchanged.
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                retInfo = DAL.OrderBase.MyOrderData.GetInstance().DelOrder(Params, db);
            }
            return retInfo;
        }
    }
}

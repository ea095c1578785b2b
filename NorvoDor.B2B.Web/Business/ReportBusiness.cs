using Carpa.Web.Script;
using NorvoDor.B2B.DAL.ReportBase;
using NorvoDor.B2B.Web.SysUtils;
using NorvoDor.Utils;

namespace NorvoDor.B2B.Web.Business
{
    /// <summary>
    /// 报表业务：加上当前登录用户(userid)后调用 ReportData
    /// </summary>
    public class ReportBusiness
    {
        private static ReportBusiness business = null;

        public static ReportBusiness GetInstance()
        {
            if (business == null)
                business = new ReportBusiness();
            return business;
        }

        private IHashObject WithUser(IHashObject Params)
        {
            Params["userid"] = AppUtils.UserInfo.UserID;
            return Params;
        }

        /// <summary>
        /// 年度、月度、日订单统计(datetype)
        /// </summary>
        public IHashObject GetOrderReport(IHashObject Params)
        {
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                return ReportData.GetInstance().GetOrderReport(db, WithUser(Params));
            }
        }

        public IHashObject GetPayOrderReport(IHashObject Params)
        {
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                return ReportData.GetInstance().GetPayOrderReport(db, WithUser(Params));
            }
        }

        public IHashObject GetReturnOrderReport(IHashObject Params)
        {
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                return ReportData.GetInstance().GetReturnOrderReport(db, WithUser(Params));
            }
        }

        /// <summary>
        /// 按天退货明细，页码取自 p
        /// </summary>
        public IHashObjectList GetDayReturnOrder(IHashObject Params, int pagesize, ref IHashObject PageData)
        {
            int pageindex = Params.GetValue<int>("p", 1) >= 1 ? Params.GetValue<int>("p", 1) : 1;
            Params["startindex"] = (pageindex - 1) * pagesize + 1;
            Params["endindex"] = pageindex * pagesize;
            IHashObject retInfo;
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                retInfo = ReportData.GetInstance().GetDayReturnOrder(WithUser(Params), db);
            }
            PageData["allpage"] = PagerUtils.CalculatePage(retInfo.GetValue<int>("sumindex", 0), pagesize);
            PageData["curpage"] = pageindex;
            PageData["sumtotal"] = retInfo.GetValue<decimal>("sumtotal", 0);
            PageData["sumqty"] = retInfo.GetValue<decimal>("sumqty", 0);
            return retInfo.GetValue<IHashObjectList>("listdata", new HashObjectList());
        }

        public IHashObject GetOrderGoodsReport(IHashObject Params)
        {
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                return ReportData.GetInstance().GetOrderGoodsReport(db, WithUser(Params));
            }
        }

        public IHashObject GetPayMentReport(IHashObject Params)
        {
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                return ReportData.GetInstance().GetPayMentReport(db, WithUser(Params));
            }
        }
    }
}

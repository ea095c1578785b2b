using Carpa.Web.Script;
using NorvoDor.B2B.DAL.VipBase;
using NorvoDor.B2B.Web.SysUtils;
using NorvoDor.Utils;

namespace NorvoDor.B2B.Web.Business
{
    /// <summary>
    /// 会员中心业务：每个方法打开自己的数据库连接，调用 UserCenterData
    /// </summary>
    public class UserCenterBusiness
    {
        private static UserCenterBusiness business = null;

        public static UserCenterBusiness GetInstance()
        {
            if (business == null)
                business = new UserCenterBusiness();
            return business;
        }

        /// <summary>
        /// 用户信息(objdata)及订单数量(objdatacount)
        /// </summary>
        public IHashObject GetUserInfo()
        {
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                return UserCenterData.GetInstance().GetUserInfo(db);
            }
        }

        /// <summary>
        /// 收货地址(lstaddr)及省份(lstprov)
        /// </summary>
        public IHashObject GetUserAddrInfo()
        {
            IHashObject retObj = AppUtils.ReturnObject.GetReturnObject();
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                IHashObject addr = UserCenterData.GetInstance().GetAddrList(db);
                if (!AppUtils.ReturnObject.CheckReturnObjectIsOk(addr))
                    return addr;
                IHashObject prov = UserCenterData.GetInstance().GetArea("0", db);
                if (!AppUtils.ReturnObject.CheckReturnObjectIsOk(prov))
                    return prov;
                retObj["lstaddr"] = addr.GetValue<IHashObjectList>("objdata", null);
                retObj["lstprov"] = prov.GetValue<IHashObjectList>("objdata", null);
            }
            return retObj;
        }

        /// <summary>
        /// 公告列表，页码取自 p
        /// </summary>
        public IHashObjectList GetNewsList(IHashObject PageParams, int pagesize, ref IHashObject PageData)
        {
            int pageindex = PageParams.GetValue<int>("p", 1) >= 1 ? PageParams.GetValue<int>("p", 1) : 1;
            IHashObject queryParams = new HashObject();
            queryParams["startindex"] = (pageindex - 1) * pagesize + 1;
            queryParams["endindex"] = pageindex * pagesize;
            IHashObject retInfo;
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                retInfo = UserCenterData.GetInstance().GetNewsList(queryParams, db);
            }
            PageData["allpage"] = PagerUtils.CalculatePage(retInfo.GetValue<int>("sumindex", 0), pagesize);
            PageData["curpage"] = pageindex;
            return retInfo.GetValue<IHashObjectList>("lstdata", new HashObjectList());
        }

        public IHashObject News_GetContent(string id)
        {
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                return UserCenterData.GetInstance().News_GetContent(id, db);
            }
        }

        public IHashObject UpdateRecInfo(IHashObject Params)
        {
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                return UserCenterData.GetInstance().UpdateRecInfo(Params, db);
            }
        }

        public IHashObject SaveRecAddr(IHashObject Params)
        {
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                return UserCenterData.GetInstance().SaveRecAddr(Params, db);
            }
        }

        /// <summary>
        /// 修改密码
        /// </summary>
        public IHashObject DoUpdatePwd(IHashObject Params)
        {
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                return UserCenterData.GetInstance().UpdatePwd(Params, db);
            }
        }

        public IHashObject UpdateHeadImg(IHashObject Params)
        {
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                return UserCenterData.GetInstance().UpdateHeadImg(Params, db);
            }
        }

        /// <summary>
        /// 下级地区，上级取自 id
        /// </summary>
        public IHashObject GetArea(IHashObject Params)
        {
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                return UserCenterData.GetInstance().GetArea(Params.GetValue<string>("id", "0"), db);
            }
        }

        /// <summary>
        /// 省份下的城市(lstcity)及城市下的区县(lstcounty)
        /// </summary>
        public IHashObject GetCityAndCountyArea(IHashObject Params)
        {
            IHashObject retObj = AppUtils.ReturnObject.GetReturnObject();
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                IHashObject city = UserCenterData.GetInstance().GetArea(Params.GetValue<string>("proid", ""), db);
                if (!AppUtils.ReturnObject.CheckReturnObjectIsOk(city))
                    return city;
                IHashObject county = UserCenterData.GetInstance().GetArea(Params.GetValue<string>("cityid", ""), db);
                if (!AppUtils.ReturnObject.CheckReturnObjectIsOk(county))
                    return county;
                retObj["lstcity"] = city.GetValue<IHashObjectList>("objdata", null);
                retObj["lstcounty"] = county.GetValue<IHashObjectList>("objdata", null);
            }
            return retObj;
        }

        public IHashObject SetDefault(IHashObject Params)
        {
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                return UserCenterData.GetInstance().SetDefault(Params, db);
            }
        }

        public IHashObject DelAddr(IHashObject Params)
        {
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                return UserCenterData.GetInstance().DelAddr(Params, db);
            }
        }
    }
}

/*
 * Supplies home-page data: slide rows from pB2B_Config_Slide, and one page of goods for a given
 * type from pB2B_Goods_GetByType. It uses a shared, lazily created instance and the caller's
 * DbHelper.
 */
using System.Data;
using Carpa.Web.Script;
using NorvoDor.Utils;

namespace NorvoDor.B2B.DAL.HomeBase
{
    public class HomeData
    {
        private static HomeData data = null;

        /// <summary>
        /// 得到实例
        /// </summary>
        /// <returns></returns>
        public static HomeData GetInstance()
        {
            if (data == null) data = new HomeData();
            return data;
        }

        #region 属性

        /// <summary>
        /// Fixed row window sent as StartIndex and EndIndex, so the home page always requests rows
        /// 1 to 10.
        /// </summary>
        private int HomeGoodsStart = 1;
        private int HomeGoodsEnd = 10;

        #endregion

        #region 获取焦点图数据
        /// <summary>
        /// 获取焦点图数据
        /// </summary>
        /// <returns></returns>
        public IHashObjectList GetSlideList(DbHelper _db)
        {
            DataTable dt = _db.ExecuteProcedure("pB2B_Config_Slide");
            IHashObjectList list = dt.ConvertDataTableToHashObjectList();
            return list;
        }
        #endregion

        #region 获取首页商品组数据

        /// <summary>
        /// 获取首页商品组数据
        /// </summary>
        /// <returns></returns>
        public IHashObjectList GetHomeGoodsList(DbHelper _db, EnumUtils.GoodsList_TypeStt type, ref string SttName)
        {
            // The user id is taken from AppUtils.UserInfo rather than passed in. TypeID is fixed
            // at 0, and the ordering is fixed to 订单数, descending.
            string userid = AppUtils.UserInfo.UserID;
            EnumUtils.GoodsList_Sort sort = EnumUtils.GoodsList_Sort.订单数;
            EnumUtils.GoodsList_SortType sorttype = EnumUtils.GoodsList_SortType.降序;

            IHashObject out_objects = new HashObject();

            _db.AddParameter("@TypeStt", (int)type);
            _db.AddParameter("@TypeID", 0);
            _db.AddParameter("@StartIndex", HomeGoodsStart);
            _db.AddParameter("@EndIndex", HomeGoodsEnd);
            _db.AddParameter("@Sort", (int)sort);
            _db.AddParameter("@SortType", (int)sorttype);
            _db.AddParameter("@userid", userid);
            _db.AddOutputParameter("SumIndex", 0);
            _db.AddOutputParameter("SttName", "");
            _db.AddOutputParameter("qryid", "");
            _db.AddOutputParameter("ctgpath", "");
            DataTable dt = _db.ExecuteProcedureAndOutputParameter("pB2B_Goods_GetByType", ref out_objects);
            // SttName is the only output value handed back, through the ref argument. SumIndex,
            // qryid and ctgpath are registered but not returned.
            SttName = out_objects.GetValue<string>("SttName");
            IHashObjectList list = dt.ConvertDataTableToHashObjectList();
            return list;
        }
        #endregion
    }
}

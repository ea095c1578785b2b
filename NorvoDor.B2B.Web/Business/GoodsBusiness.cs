/*
 * Serves goods and cart requests for the signed-in user by opening a DbHelper per call and
 * delegating to the GoodsData, CommentData and GoodsListData singletons. The user ID always comes
 * from AppUtils.UserInfo, never from the caller's parameters. GetGoodsDetail chains several
 * lookups on one DbHelper and returns the first failing result object unchanged. GetCartInfo
 * regroups flat cart rows by goods into colour and size maps with totals. The cart update and
 * delete methods only unpack string fields from the parameter object and pass them on.
 */
using LitJson;
using NorvoDor.B2B.DAL;
using Carpa.Web.Script;
using System.Linq;
using Carpa.Web;
using NorvoDor.Utils;
using NorvoDor.B2B.DAL.GoodsBase;
using NorvoDor.B2B.DAL.Base;

namespace NorvoDor.B2B.Web.Business
{ /// <summary>
  /// 该类主要用做与商品有关的操作类
  /// </summary>
    public class GoodsBusiness
    {
        /// <summary>
        /// Shared instance created lazily by GetInstance; it stays null until the first call.
        /// </summary>
        private static GoodsBusiness business = null;
        /// <summary>
        /// 获取唯一实例
        /// </summary>
        /// <returns></returns>
        public static GoodsBusiness GetInstance()
        {
            // The first call creates the instance, and every later call returns that same object.
            if (business == null)
            {
                business = new GoodsBusiness();
            }
            return business;
        }


        /// <summary>
        /// 根据ID获取商品的详细记录： 返回的对象里 包含 "goods"对象  "skuflag":Sku标识  "skuname":Sku名称
        /// "goodsimgs":展示图片 "goodsdetailimgs":商品详情图片 "linkgoods" : 关联商品
        /// </summary>
        /// <param name="id">商品ID</param>
        /// <returns></returns>
        public IHashObject GetGoodsDetail(string id)
        {
            // Collects the named parts of the detail; it is returned only when every checked
            // lookup below succeeds.
            IHashObject result = AppUtils.ReturnObject.GetReturnObject("",null);
            string userid = AppUtils.UserInfo.UserID;
            // One DbHelper is shared by all the lookups below and is disposed when the block ends,
            // including on an early return.
            using (DbHelper dbhelper = AppUtils.CreateDbHelper(""))
            {
                GoodsData instance = GoodsData.GetInstance();
                //商品基本信息
                IHashObject goods = instance.GetGoodsData(id, userid, dbhelper);
                // On failure the goods result object is returned as it is, so the caller gets that
                // error rather than a partial detail.
                if (!AppUtils.ReturnObject.CheckReturnObjectIsOk(goods))
                {
                    return goods;
                }
                // From here goods holds only the inner "data" object, not the wrapper returned by
                // GetGoodsData.
                goods = goods.GetValue<IHashObject>("data");
                result.Add("goods", goods);

                //获取当前商品的颜色尺码
                CommentData DtComment = CommentData.GetInstance();
                IHashObject upParams = new HashObject();
                upParams.Add("goodsid", id);
                upParams.Add("userid", userid);

                // The SKU query is keyed by both goods ID and user ID, passed together in
                // upParams.
                IHashObject skumodel = DtComment.GetGoodsSku(upParams, dbhelper);
                if (!AppUtils.ReturnObject.CheckReturnObjectIsOk(skumodel))
                {
                    return skumodel;
                }

                IHashObjectList skulist = skumodel.GetValue<IHashObjectList>("lstdata");
                result.Add("sku", skulist);
                // skuflag falls back to 0 and skuname to an empty string when missing, so both
                // keys are always present in a successful result.
                int skuflag = skumodel.GetValue<int>("skuflag",0);
                var skuname = skumodel.GetValue<string>("skuname","")??"";

                result.Add("skuflag", skuflag);
                result.Add("skuname", skuname);
                //获取商品图片
                IHashObject imgresult = instance.GetGoodsImg(id, dbhelper);
                // Same early-return rule as above; the goods and SKU entries already added are
                // dropped along with result.
                if (!ReturnObject.GetInstance().CheckReturnObjectIsOk(imgresult)) {
                    return imgresult;
                }
                IHashObjectList imgdata = imgresult.GetValue<IHashObjectList>("data");
                result.Add("goodsimgs", imgdata);

                //获取商品详细图片
                IHashObject gooddetailimg = instance.GetGoodsDetailImg(id, dbhelper);
                if (!ReturnObject.GetInstance().CheckReturnObjectIsOk(gooddetailimg))
                {
                    return gooddetailimg;
                }
                IHashObjectList imgd = gooddetailimg.GetValue<IHashObjectList>("data");
                result.Add("goodsdetailimgs", imgd);


                // Linked goods reuse the paged list query with this goods ID as typeid, rows 1 to
                // 1000, ordered by unit price descending.
                GoodsListData listDal = GoodsListData.GetInstance();
                IHashObject pagerParams = new HashObject();
                pagerParams["typestt"] = 6;//根据商品类型
                pagerParams["typeid"] = id;
                pagerParams["startindex"] = 1;
                pagerParams["endindex"] = 1000;
                pagerParams["sort"] = (int)EnumUtils.GoodsList_SortColumns.unitprice;
                pagerParams["sorttype"] = (int)EnumUtils.GoodsList_SortType.降序;
                // Unlike the earlier lookups, this result is not checked for success; a null
                // result or a missing "listdata" simply leaves "linkgoods" out.
                IHashObject linkGoods = listDal.GetGoodsListPagerData(dbhelper, pagerParams, false);
                IHashObjectList list = null;
                if (linkGoods != null)
                {
                    list = linkGoods.GetValue<IHashObjectList>("listdata", null);
                }
                if (list != null)
                {
                    result.Add("linkgoods", list);
                }
            }
            return result;
        }


        /// <summary>
        /// 批量加入购物车 msg包含消息 回显错误消息
        /// </summary>
        /// <param name="Params"></param>包含加入购物车的商品ID及json数据字符串datastr
        /// <returns></returns>
        public IHashObject BatchAddCart(IHashObject Params)
        {
            IHashObject result;
            string userid = AppUtils.UserInfo.UserID;
            // The DbHelper is disposed once GoodsData returns, and its result object is passed
            // back unchanged.
            using (DbHelper dbhelper = AppUtils.CreateDbHelper(""))
            {
                GoodsData data = GoodsData.GetInstance();
                result = data.BatchAddCart(userid, Params.GetValue<string>("goodsid"), Params.GetValue<string>("datastr"), dbhelper);
            }
            return result;
        }
        /// <summary>
        /// 获取购物车信息
        /// </summary>
        /// <returns></returns>
        public IHashObjectList GetCartInfo()
        {
            // Cart rows come back flat, one per goods, colour and size combination.
            IHashObjectList cardata;
            string userid = AppUtils.UserInfo.UserID;
            using (DbHelper dbhelper = AppUtils.CreateDbHelper(""))
            {
                GoodsData data = GoodsData.GetInstance();
                cardata = data.GetCartInfo(userid, dbhelper);
            }
            // First pass: one entry per distinct ptypeid, with display fields copied from the
            // first row for that goods; issj defaults to 1 when the row lacks it.
            IHashObjectList group = new HashObjectList();
            foreach (IHashObject obj in cardata) {
                // A goods already in group is skipped, so only its first row supplies the copied
                // fields.
                var dt = group.Where(c => c.GetValue<string>("ptypeid", "").Equals(obj.GetValue<string>("ptypeid"))).ToList();
                if (dt != null && dt.Count > 0) {
                    continue;
                }
                IHashObject nobj = new HashObject();
                nobj["ptypeid"] = obj["ptypeid"];
                nobj["goodsname"] = obj["goodsname"];
                nobj["goodscode"] = obj["goodscode"];
                nobj["nowprice"] = obj["nowprice"];
                nobj["picname"] = obj["picname"];
                nobj["minqty"] = obj["minqty"];
                nobj["issj"] = obj.GetValue<int>("issj",1);
                group.Add(nobj);
            }
            // Second pass: for each goods, all of its rows are gathered again to build the sku map
            // and the sums.
            foreach (var obj in group) {
                decimal allqty = 0;
                decimal alltotal = 0;
                var dt = cardata.Where(c => c.GetValue<string>("ptypeid", "").Equals(obj.GetValue<string>("ptypeid"))).ToList();
                // Every group entry came from cardata, so each has at least one matching row here.
                if (dt == null || dt.Count == 0) {
                    continue;
                }

                // sku maps a trimmed colorid to {colorname, sizeobj}, and sizeobj maps a trimmed
                // sizeid to {sizename, qty}.
                IHashObject sku = new HashObject();
                for (int i = 0; i < dt.Count; i++)
                {
                    IHashObject item = dt[i];
                    string colorid = item.GetValue<string>("colorid").Trim();
                    string sizeid = item.GetValue<string>("sizeid").Trim();
                    decimal qty = item.GetValue<decimal>("qty", 0);
                    // A colour already seen for this goods gets the size added to its existing
                    // size map; otherwise a new colour entry is built.
                    if (sku.Keys.Contains(colorid))
                    {
                        IHashObject colorobj = sku.GetValue<IHashObject>(colorid);
                        IHashObject sizelist = colorobj.GetValue<IHashObject>("sizeobj");
                        IHashObject sizeobj = new HashObject();
                        sizeobj.Add("sizename", item.GetValue<string>("sizename").Trim());
                        sizeobj.Add("qty", qty);
                        // Add replaces a size id already present for this colour, so of two cart
                        // rows with the same colour and size the later one is kept here.
                        sizelist.Add(sizeid, sizeobj);
                    }
                    else
                    {
                        IHashObject colorobj = new HashObject();
                        colorobj.Add("colorname", item.GetValue<string>("colorname").Trim());
                        IHashObject sizeobj = new HashObject();
                        sizeobj.Add("sizename", item.GetValue<string>("sizename").Trim());
                        sizeobj.Add("qty", qty);
                        IHashObject sizelist = new HashObject();
                        sizelist.Add(sizeid, sizeobj);
                        colorobj.Add("sizeobj", sizelist);
                        sku.Add(colorid, colorobj);
                    }

                    // Totals take in every row. Example: sizes S with qty 2 and M with qty 3, both
                    // at nowprice 10, give qty 5 and total 2*10 + 3*10 = 50.
                    allqty += qty;

                    //总价加上价格乘以数量
                    alltotal += item.GetValue<decimal>("nowprice", 0) * item.GetValue<decimal>("qty", 0);
                }
                // qty, total and sku are written onto the group entry in place, so the returned
                // list carries them.
                obj["qty"] = allqty;
                obj["total"] = alltotal;
                obj["sku"] = sku;
            }
            return group;
        }
        /// <summary>
        /// 根据ID删除购物车信息
        /// </summary>
        /// <param name="Params"></param>购物车ID cartid
        /// <returns></returns>
        public IHashObject DelCartByID(IHashObject Params)
        {
            IHashObject result;
            string userid = AppUtils.UserInfo.UserID;
            using (DbHelper dbhelper = AppUtils.CreateDbHelper(""))
            {
                GoodsData goods = GoodsData.GetInstance();
                // Only the "cartid" field is read from Params; the user ID comes from the session.
                result = goods.DelCartByID(userid, Params.GetValue<string>("cartid"), dbhelper);
            }
            return result;
        }
        /// <summary>
        /// 根据商品ID批量修改购物车
        /// </summary>
        /// <param name="Params"> goodsid商品ID  colsizeidstr字符串化的json参数[ {colorid:'xxx',sizeid:'xxx',qty:''},{}]</param>
        /// <returns></returns>
        public IHashObject BatchUpdateCartByGoods(IHashObject Params)
        {
            IHashObject result;
            string userid = AppUtils.UserInfo.UserID;
            using (DbHelper dbhelper = AppUtils.CreateDbHelper(""))
            {
                GoodsData data = GoodsData.GetInstance();
                // colsizeidstr is handed to GoodsData unparsed, together with goodsid and the
                // session user ID.
                result = data.BatchUpdateCartByGoods(userid, Params.GetValue<string>("goodsid"), Params.GetValue<string>("colsizeidstr"), dbhelper);
            }
            return result;
        }

        /// <summary>
        /// 批量修改购物车
        /// </summary>
        /// <param name="Params">  datastr:[ {cartid:'',qty:'',goodsid:'',colorid:'',sizeid:''} ]</param>
        /// <returns></returns>
        public IHashObject BatchUpdateCart(IHashObject Params)
        {
            IHashObject result;
            string userid = AppUtils.UserInfo.UserID;
            using (DbHelper dbhelper = AppUtils.CreateDbHelper(""))
            {
                GoodsData data = GoodsData.GetInstance();
                // datastr is handed on unparsed; each of its elements names its own cartid and
                // goodsid, so no goods ID is read here.
                result = data.BatchUpdateCart(userid, Params.GetValue<string>("datastr"), dbhelper);
            }

            return result;
        }
    }
}

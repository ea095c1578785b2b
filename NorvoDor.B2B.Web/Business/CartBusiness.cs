/*
 * Cart operations for the signed-in user, identified by AppUtils.UserInfo.UserID. Each method
 * works through GoodsData or CartData on a DbHelper opened for that call. GetCartList regroups
 * flat cart rows, one per product, colour and size, into one entry per ptypeid. Each entry gets a
 * nested colour-to-size tree, totals, and a "datastr" of semicolon-separated
 * "id,colorid,sizeid,qty" items. AddAllSKU and DelCartByGoodsID build similar strings from SKU
 * lists. Results from the data layer are checked with AppUtils.ReturnObject.CheckReturnObjectIsOk,
 * and a failure is returned as soon as it is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Carpa.Web.Script;
using NorvoDor.B2B.DAL.GoodsBase;
using NorvoDor.Utils;

namespace NorvoDor.B2B.Web.Business
{
    public class CartBusiness
    {
        private static CartBusiness business = null;

        /// <summary>
        /// Lazily creates one shared instance. Later calls return the same object.
        /// </summary>
        public static CartBusiness GetInstance()
        {
            if (business == null)
                business = new CartBusiness();

            return business;
        }

        /// <summary>
        /// 获取当前用户购物车内容（返回按款组织的结果，然后按款返回具体的规格，具体数量）
        /// </summary>
        /// <returns></returns>
        public IHashObjectList GetCartList()
        {
            IHashObjectList lstdata;
            // The user id is read before the helper opens. All cart queries in this method are
            // scoped to it.
            string userid = AppUtils.UserInfo.UserID;

            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                //加载原始数据
                GoodsData goodsData = GoodsData.GetInstance();
                lstdata = goodsData.GetCartInfo(userid, dbHelper);
            }

            IHashObjectList returndata = new HashObjectList();

            #region 构造款信息
            IList<IHashObject> lstTemp = null;
            IList<IHashObject> lstTempSKU = null;

            // First pass: one summary entry per distinct ptypeid, in order of first appearance.
            // The name, code, price, picture and minimum qty are copied from the first row of that
            // product. Later rows of the same product are skipped by the check below.
            foreach (IHashObject obj in lstdata)
            {
                lstTemp = returndata.Where<IHashObject>(c => c.GetValue<string>("ptypeid", "").Equals(obj.GetValue<string>("ptypeid"))).ToList();
                if (lstTemp != null && lstTemp.Count > 0) continue;

                IHashObject Nobj = new HashObject();
                Nobj["ptypeid"] = obj["ptypeid"];
                Nobj["goodsname"] = obj["goodsname"];
                Nobj["goodscode"] = obj["goodscode"];
                Nobj["nowprice"] = obj["nowprice"];
                Nobj["picname"] = obj["picname"];
                Nobj["minqty"] = obj["minqty"];

                // A row without "issj" is treated as 1.
                Nobj["issj"] = obj.GetValue<int>("issj", 1);

                returndata.Add(Nobj);
            }
            #endregion

            #region 构造规格信息
            string datastr = "";
            decimal totalqty;
            decimal totalprice;
            int skucount;
            foreach (IHashObject obj in returndata)
            {
                // The accumulators are reset for each product so totals do not carry over from the
                // previous entry.
                datastr = "";
                totalqty = 0;
                totalprice = 0;
                skucount = 0;

                // Second pass: collect every cart row for this product. The entry itself came from
                // one of these rows, so this normally finds at least one.
                lstTempSKU = lstdata.Where<IHashObject>(c => c.GetValue<string>("ptypeid", "").Equals(obj.GetValue<string>("ptypeid"))).ToList();
                if (lstTempSKU == null || lstTempSKU.Count == 0) continue;

                IHashObject objSKU = new HashObject();

                IHashObject sku = null;
                IHashObject newSKUObj = null;

                string ptypeid = obj.GetValue<string>("ptypeid");

                string colorid="",sizeid="";
                decimal qty=0;
                for(int i=0;i<lstTempSKU.Count;i++)
                {
                    sku = lstTempSKU[i];

                    // Colour and size ids are trimmed before they are used as dictionary keys, so
                    // padded values from the data layer group together.
                    colorid = sku.GetValue<string>("colorid").Trim();
                    sizeid = sku.GetValue<string>("sizeid").Trim();
                    qty = sku.GetValue<decimal>("qty", 0);

                    // The tree has the shape sku[colorid] = {colorname, sizeobj: {sizeid:
                    // {sizename, qty}}}. A known colour gets the size added to its existing
                    // sizeobj. A new colour creates its node, taking colorname from this row.
                    if (objSKU.Keys.Contains(colorid))
                    {
                        newSKUObj = objSKU.GetValue<IHashObject>(colorid);
                        IHashObject SizeObj = newSKUObj.GetValue<IHashObject>("sizeobj");

                        IHashObject SkuObj = new HashObject();
                        SkuObj.Add("sizename", sku.GetValue<string>("sizename").Trim());
                        SkuObj.Add("qty", qty);

                        // Add replaces a size already under this colour, so a repeated colour and
                        // size keeps the later row here.
                        SizeObj.Add(sizeid, SkuObj);
                        // Both branches append to datastr and increment skucount for every row. A
                        // repeated colour and size pair is therefore counted and listed twice,
                        // even though the tree keeps only one of them.
                        datastr += ";" + ptypeid + "," + colorid + "," + sizeid + "," + qty;
                        skucount++;
                    }
                    else
                    {
                        newSKUObj = new HashObject();
                        newSKUObj.Add("colorname", sku.GetValue<string>("colorname").Trim());

                        IHashObject newObj = new HashObject();
                        newObj.Add("sizename", sku.GetValue<string>("sizename").Trim());
                        newObj.Add("qty", qty);

                        IHashObject sizeobj = new HashObject();
                        sizeobj.Add(sizeid, newObj);

                        newSKUObj.Add("sizeobj", sizeobj);

                        objSKU.Add(colorid, newSKUObj);

                        datastr += ";" + ptypeid + "," + colorid + "," + sizeid + "," + qty;
                        skucount++;
                    }

                    totalqty += qty;
                    // The price total uses each row's own nowprice times its qty. For example,
                    // rows with qty 2 and qty 3 at price 50 give qty 5 and total 250.
                    totalprice += sku.GetValue<decimal>("nowprice", 0) * sku.GetValue<decimal>("qty", 0);
                }

                //更新总信息
                obj["qty"] = totalqty;
                obj["total"] = totalprice;

                obj["sku"] = objSKU;

                obj["skucount"] = skucount;

                if (!string.IsNullOrEmpty(datastr))
                {
                    // Drops the leading ";" added by the first append, so ";P1,C1,S1,2;P1,C1,S2,3"
                    // becomes "P1,C1,S1,2;P1,C1,S2,3". An empty cart leaves "".
                    datastr = datastr.Substring(1);
                }

                obj["datastr"] = datastr;
            }

            #endregion

            return returndata;
        }

        /// <summary>
        /// 批量添加一个款的所有码
        /// <param name="Params">提交的内容</param>
        /// <returns></returns>
        public IHashObject AddAllSKU(IHashObject Params)
        {
            IHashObject returndata;

            //获取当前用户
            string userid = AppUtils.UserInfo.UserID;
            // Add replaces a "userid" that Params already carries.
            Params.Add("userid", userid);//加入用户信息进去

            // goodsid is used both to load product details and as the first field of every datastr
            // item.
            string goodsid = Params.GetValue<string>("goodsid");//取出款号ID

            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                //批量增加购物车
                returndata = CartData.GetInstance().AddAllSKU(dbHelper, Params);

                // Returning inside the using block still disposes the helper. Only the product
                // lookup is skipped.
                if (!AppUtils.ReturnObject.CheckReturnObjectIsOk(returndata)) return returndata;

                #region 取款号商品详情 以便构造购物车返回值
                GoodsData goodsData = GoodsData.GetInstance();
                IHashObject itemObj = goodsData.GetGoodsData(goodsid, userid, dbHelper);

                if (!AppUtils.ReturnObject.CheckReturnObjectIsOk(itemObj))
                    return itemObj;

                // From here on, itemObj holds only the "data" payload of the product lookup, which
                // is where nowprice, minqty and goodsname are read.
                itemObj = itemObj.GetValue<IHashObject>("data");
                #endregion

                #region 模拟构造购物车的返回值
                IHashObjectList skudata = returndata.GetValue<IHashObjectList>("lstdata");

                string colorid;
                string sizeid;
                decimal qty;

                string datastr = "";
                foreach (IHashObject skuobj in skudata)
                {
                    colorid = skuobj.GetValue<string>("colorid");
                    sizeid = skuobj.GetValue<string>("sizeid");
                    qty = skuobj.GetValue<decimal>("qty");

                    // Items use the same "goodsid,colorid,sizeid,qty" layout as GetCartList's
                    // datastr, so the client can treat both the same way.
                    datastr = datastr + ";" + goodsid + "," + colorid + "," + sizeid + "," + qty;
                }

                if (!string.IsNullOrEmpty(datastr))
                {
                    datastr = datastr.Substring(1);
                }

                // skucount is the number of SKU rows CartData reported as added.
                decimal skucount = skudata.Count;//共增加多少个SKU

                returndata["nowprice"] = itemObj.GetValue<decimal>("nowprice");
                returndata["minqty"] = itemObj.GetValue<decimal>("minqty");
                returndata["skucount"] = skucount;
                returndata["ptypeid"] = itemObj.GetValue<string>("ptypeid");
                returndata["goodsname"] = itemObj.GetValue<string>("goodsname");
                // The quantity is derived as skucount times the requested "count", not summed from
                // the rows' qty. For example, 6 SKUs with count 2 give qty 12.
                returndata["qty"] = skucount * Params.GetValue<decimal>("count");

                returndata["datastr"] = datastr;
                #endregion
            }

            return returndata;
        }

        /// <summary>
        /// 删除购物车内容
        /// </summary>
        /// <param name="Params">提交的内容</param>
        /// <returns></returns>
        public IHashObject DelCartByID(IHashObject Params)
        {
            IHashObject returnObj = null;

            string userid = AppUtils.UserInfo.UserID;

            using(DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                CartData cartData = CartData.GetInstance();
                // Passes the current user id with the "cartid" from Params, so the delete is
                // issued in that user's name.
                returnObj = cartData.DelCartByID(dbHelper, userid, Params.GetValue<string>("cartid"));
            }

            return returnObj;
        }

        /// <summary>
        /// 删除购物车内容（根据款号）
        /// </summary>
        /// <param name="Params">提交的内容</param>
        /// <returns></returns>
        public IHashObject DelCartByGoodsID(IHashObject Params)
        {
            IHashObject returndata;

            string userid = AppUtils.UserInfo.UserID;

            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                GoodsData goodsData = GoodsData.GetInstance();

                // The user id is added to Params before the SKU lookup, which receives the whole
                // Params object.
                Params.Add("userid", userid);
                //返回商品所对应的SKU列表
                IHashObject lstdataObj = goodsData.GetGoodsSkuList(Params, dbHelper);
                if (!AppUtils.ReturnObject.CheckReturnObjectIsOk(lstdataObj)) return lstdataObj;

                IHashObjectList rowData = lstdataObj.GetValue<IHashObjectList>("listdata");
                string skuStr = "";
                string colorid;
                string sizeid;

                foreach (IHashObject obj in rowData)
                {
                    colorid = obj.GetValue<string>("colorid");
                    sizeid = obj.GetValue<string>("sizeid");

                    // Each SKU is written with quantity 0 and without the product id, for example
                    // "C1,S1,0;C1,S2,0". The goodsid is passed to BatchUpdateCartByGoods
                    // separately.
                    skuStr = skuStr + ";" + colorid + "," + sizeid + ",0";
                }

                if (!string.IsNullOrEmpty(skuStr))
                {
                    // Removes the leading ";". A product with no SKUs sends "".
                    skuStr = skuStr.Substring(1);
                }

                returndata=goodsData.BatchUpdateCartByGoods(userid, Params.GetValue<string>("goodsid"), skuStr, dbHelper);
            }

            return returndata;
        }

        public IHashObject BatchAddCart(IHashObject Params)
        {
            IHashObject returndata = null;

            string userid = AppUtils.UserInfo.UserID;

            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                CartData cartData = CartData.GetInstance();

                // goodsid and datastr are passed through unchanged. Their format is left to
                // CartData.BatchAddCart.
                returndata=cartData.BatchAddCart(dbHelper, userid, Params.GetValue<string>("goodsid"), Params.GetValue<string>("datastr"));
            }

            return returndata;
        }

        public IHashObject GetCartCount()
        {
            // Starts from a default return object. "count" is added only when the cart query
            // succeeds, so on failure the caller gets that object without "count" and without the
            // data layer's error.
            IHashObject returndata = AppUtils.ReturnObject.GetReturnObject();

            string userid = AppUtils.UserInfo.UserID;
            IHashObject data = null;
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                data = CartData.GetInstance().GetCartList(db, userid);
                if (AppUtils.ReturnObject.CheckReturnObjectIsOk(data))
                {
                    // Sums "qty" over the "data" list. A missing qty counts as 0, and a missing or
                    // empty list gives 0.
                    returndata.Add("count", (from p in data.GetValue<IHashObjectList>("data", new HashObjectList()) select p.GetValue<decimal>("qty", 0)).Sum());
                }
            }
            return returndata;
        }
    }
}

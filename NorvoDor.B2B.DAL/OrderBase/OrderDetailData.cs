/*
 * Loads one order for the current user and reshapes its detail rows for the caller. Both public
 * methods make the same two stored-procedure calls through the caller's DbHelper: first the order
 * header, then the detail lines. Each call passes the current user id alongside the order id.
 * GetOrderInfo groups the detail lines by style (ptypeid) into a nested colour → size tree with
 * quantity and amount totals. GetOrderGoodsDetail flattens the same lines into a delimited string
 * and adds the header's delivery type. An empty result from either query, or any exception, ends
 * with returndata -1 and a message.
 */
#pragma warning disable

using System;
using Carpa.Web.Script;
using System.Data;
using System.Linq;
using NorvoDor.Utils;

namespace NorvoDor.B2B.DAL.OrderBase
{
    public class OrderDetailData
    {
        private static OrderDetailData data = null;

        /// <summary>
        /// Creates the shared instance on first use and hands the same one back afterwards. The
        /// class holds no per-request state, because every method works only through the DbHelper
        /// argument and AppUtils.UserInfo.
        /// </summary>
        public static OrderDetailData GetInstance()
        {
            if (data == null)
                data = new OrderDetailData();

            return data;
        }

        /// <summary>
        /// Returns the order header row in objdata, with a "lstdata" list attached that holds one
        /// entry per style. Each entry carries the style fields, summed qty and total, and a "sku"
        /// tree. The two grouping passes below rely on detailList holding every line of the order.
        /// </summary>
        public IHashObject GetOrderInfo(DbHelper _db, IHashObject Params)
        {
            IHashObject returnHashObj = AppUtils.ReturnObject.GetReturnObject();
            string orderid = Params.GetValue<string>("orderid", "");
            IHashObject headobj = null;
            string userid = AppUtils.UserInfo.UserID;

            {
                try
                {
                    DataTable dt = null;


                    // Sending the user id with the order id makes the lookup fail, rather than
                    // return a row, when the order is not visible to this user.
                    _db.AddParameter("@userid", userid);
                    _db.AddParameter("@orderid", orderid);

                    dt = _db.ExecuteProcedure("pB2B_Order_GetOrder");

                    if (dt == null || dt.Rows.Count == 0)
                    {
                        returnHashObj["returndata"] = -1;
                        returnHashObj["returnmessage"] = "订单获取失败！";

                        return returnHashObj;
                    }

                    // Only the first row is used as the header; any further rows returned by the
                    // header procedure are ignored.
                    headobj = dt.Rows[0].ConvertDataRowToHashObject();


                    // The detail procedure gets its own user and order parameters, added again
                    // after the header query has run.
                    _db.AddParameter("@orderid", orderid);
                    _db.AddParameter("@userid", userid);

                    dt = _db.ExecuteProcedure("pB2B_Order_GetDetail");

                    if (dt == null || dt.Rows.Count == 0)
                    {
                        returnHashObj["returndata"] = -1;
                        returnHashObj["returnmessage"] = "订单获取失败！";

                        return returnHashObj;
                    }

                    //清单列表
                    IHashObjectList goodsList = new HashObjectList();

                    //明细列表
                    IHashObjectList detailList = dt.ConvertDataTableToHashObjectList();

                    //先按款号生成表格
                    foreach (var obj in detailList){
                        // Skips a detail line whose style is already in goodsList, so each ptypeid
                        // gets exactly one goods entry, in the order styles first appear.
                        System.Collections.IList lobj = goodsList.Where(c=>c.GetValue<string>("ptypeid","").Equals(obj.GetValue<string>("ptypeid"))).ToList();

                        if(lobj != null && lobj.Count > 0){
                            continue;
                        }

                        // Name, code, price and image come from the first detail line of the
                        // style; later lines of the same style do not change them.
                        IHashObject newObj = new HashObject();

                        newObj["ptypeid"] = obj["ptypeid"];
                        newObj["goodsname"] = obj["goodsname"];
                        newObj["goodscode"] = obj.GetValue<string>("goodscode","");
                        newObj["price"] = obj["price"];
                        newObj["imgname"] = obj["imgname"];

                        goodsList.Add(newObj);
                    }

                    //查每个款号的具体数据
                    foreach (var obj in goodsList){
                        decimal sumqty = 0;
                        decimal sumtotal = 0;

                        //款号清单
                        System.Collections.IList lobj = detailList.Where(c=>c.GetValue<string>("ptypeid","").Equals(obj.GetValue<string>("ptypeid"))).ToList();
                        
                        if(lobj == null || lobj.Count == 0){
                            continue;
                        }

                        // The tree is keyed by trimmed colour id; each colour holds "colorname"
                        // and a "sizeobj" map keyed by trimmed size id, whose values hold
                        // sizename, qty and deliveryqty.
                        IHashObject skuobj = new HashObject();

                        //具体数据的异化 - 现在的表格是带色码的 从尺码 -> 色码
                        for(int i = 0 ; i < lobj.Count ; i ++){
                            IHashObject tmpobj = lobj[i] as IHashObject;
                            // Trimming means ids that differ only by padding land under the same
                            // colour or size key.
                            string colorid = tmpobj.GetValue<string>("colorid").Trim();
                            string sizeid = tmpobj.GetValue<string>("sizeid").Trim();
                            decimal qty = tmpobj.GetValue<decimal>("qty",0);

                            // An existing colour gets one more size entry; a new colour gets its
                            // outer node and first size created together.
                            if(skuobj.Keys.Contains(colorid)){
                                IHashObject outerobj = skuobj.GetValue<IHashObject>(colorid);
                                IHashObject innerobj = outerobj.GetValue<IHashObject>("sizeobj");

                                IHashObject newobj = new HashObject();

                                newobj.Add("sizename",tmpobj.GetValue<string>("sizename").Trim());
                                newobj.Add("qty",qty);
                                newobj.Add("deliveryqty",tmpobj.GetValue<decimal>("deliveryqty",0));

                                innerobj.Add(sizeid,newobj);
                            }else{
                                IHashObject outerobj = new HashObject();

                                outerobj.Add("colorname",tmpobj.GetValue<string>("colorname").Trim());

                                IHashObject newobj = new HashObject();

                                newobj.Add("sizename",tmpobj.GetValue<string>("sizename").Trim());
                                newobj.Add("qty",qty);
                                newobj.Add("deliveryqty",tmpobj.GetValue<decimal>("deliveryqty",0));

                                IHashObject innerobj = new HashObject();
                                innerobj.Add(sizeid,newobj);
                                
                                outerobj.Add("sizeobj",innerobj);
                                skuobj.Add(colorid,outerobj);
                            }

                            // Totals use each line's own price, not the style price copied above.
                            // Example: red S qty 2 and red M qty 3 at price 10 give qty 5 and
                            // total 50.
                            sumqty += qty;
                            sumtotal += tmpobj.GetValue<decimal>("price",0) * tmpobj.GetValue<decimal>("qty",0);
                        }

                        obj["qty"] = sumqty;
                        obj["total"] = sumtotal;
                        obj["sku"] = skuobj;
                    }

                    // goodsList entries were filled in place by the loop above, so attaching the
                    // list now returns the grouped totals as well.
                    headobj["lstdata"] = goodsList;
                    returnHashObj["objdata"] = headobj;
                }
                catch (Exception ex)
                {
                    // Any failure is logged with the exception text, and the caller gets
                    // returndata -1 without objdata.
                    LogUtils.LogToTxt("获取订单详情失败:" + ex.Message);
                    returnHashObj["returndata"] = -1;
                    returnHashObj["returnmessage"] = "获取订单详情失败！";
                }
            }

            return returnHashObj;
        }


         /// <summary>
         /// Runs the same header and detail queries as GetOrderInfo, but returns the lines as a
         /// compact string in "data" plus the header's delivery type. Each line is written as
         /// "ptypeid,colorid,sizeid,qty" and lines are separated by ";".
         /// </summary>
         public IHashObject GetOrderGoodsDetail(DbHelper _db, IHashObject Params)
        {
            IHashObject returnHashObj = AppUtils.ReturnObject.GetReturnObject();
            string orderid = Params.GetValue<string>("orderid", "");
            string data = "";
            string userid = AppUtils.UserInfo.UserID;

            {
                try
                {
                    DataTable dt = null;
                    IHashObject headobj;

                    _db.AddParameter("@userid", userid);
                    _db.AddParameter("@orderid", orderid);

                    dt = _db.ExecuteProcedure("pB2B_Order_GetOrder");

                    if (dt == null || dt.Rows.Count == 0)
                    {
                        returnHashObj["returndata"] = -1;
                        returnHashObj["returnmessage"] = "订单获取失败！";

                        return returnHashObj;
                    }

                    headobj = dt.Rows[0].ConvertDataRowToHashObject();
                    // Falls back to 1 when the header row has no deliverytype value.
                    int delivery_type = headobj.GetValue<int>("deliverytype", 1);

                    _db.AddParameter("@orderid", orderid);
                    _db.AddParameter("@userid", userid);

                    dt = _db.ExecuteProcedure("pB2B_Order_GetDetail");

                    if (dt == null || dt.Rows.Count == 0)
                    {
                        returnHashObj["returndata"] = -1;
                        returnHashObj["returnmessage"] = "订单获取失败！";

                        return returnHashObj;
                    }

                    //明细列表
                    IHashObjectList detailList = dt.ConvertDataTableToHashObjectList();

                    foreach (IHashObject obj in detailList)
                    {
                        string ptypeid = obj.GetValue<string>("ptypeid");
                        string colorid = obj.GetValue<string>("colorid");
                        string sizeid = obj.GetValue<string>("sizeid");
                        // Convert.ToInt32 rounds a fractional decimal to the nearest integer,
                        // taking the even one on a tie. For example, 2.5 becomes 2 and 3.5 becomes
                        // 4.
                        int qty = System.Convert.ToInt32(obj.GetValue<decimal>("qty", 0));
                        // Each line is prefixed with ";". For example, two lines yield
                        // ";P1,C1,S1,2;P1,C1,S2,3" at this point.
                        data += ";" + ptypeid + "," + colorid + "," + sizeid + "," + qty;                       
                    }
                    // Drops the leading ";" left by the first line. The empty-detail check above
                    // guarantees at least one line, so the string is never empty here.
                    returnHashObj["data"] = data.Substring(1);
                    returnHashObj["delivery_type"] = delivery_type;

                    
                }
                catch (Exception ex)
                {
                    LogUtils.LogToTxt("获取订单详情失败:" + ex.Message);
                    returnHashObj["returndata"] = -1;
                    returnHashObj["returnmessage"] = "获取订单详情失败！";
                }
            }

            return returnHashObj;
        }


    }
}

/*
 * Reads orders through OrderDetailData, and each public method opens and disposes its own database
 * helper. GetOrderInfo and GetOrderGoodsDetail pass the data layer's result back as it is.
 * GetOrderInfo_Export loads the same order and fills a workbook opened from the npoi/Example.xls
 * template. The sheet gets a header block, one row per goods colour and size, a remark row and a
 * totals row. The workbook is written to a file under xls, read back as bytes and deleted, and the
 * bytes are returned with the bill number.
 */
using System;

using System.IO;
using Carpa.Web.Script;
using NorvoDor.Utils;
using NorvoDor.B2B.DAL.OrderBase;
using NorvoDor.B2B.Web.SysUtils;

using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.HSSF.UserModel;

namespace NorvoDor.B2B.Web.Business
{
    public class OrderDetailBusiness
    {
        private static OrderDetailBusiness business = null;

        public static OrderDetailBusiness GetInstance()
        {
            if (business == null)
                business = new OrderDetailBusiness();

            return business;
        }

        /// <summary>
        /// 根据订单guid获取订单信息
        /// 订单guid/订单备注类型
        /// </summary>
        /// <param name="Params"></param>
        /// <returns></returns>
        public IHashObject GetOrderInfo(IHashObject Params)
        {
            //用于存放返回结果集
            IHashObject objreturn;
            
            using (DbHelper dbhelper = AppUtils.CreateDbHelper())
            {
                //查询订单头
                objreturn = OrderDetailData.GetInstance().GetOrderInfo(dbhelper, Params);
            }
            
            return objreturn;

        }

        /// <summary>
        /// 根据订单guid获取订单信息---供页面导出订单用
        /// </summary>
        /// <param name="Params"></param>
        /// <returns></returns>
        public IHashObject GetOrderInfo_Export(IHashObject Params)
        {
            //用于存放返回结果集
            IHashObject objreturn;

            using (DbHelper dbhelper = AppUtils.CreateDbHelper())
            {
                //查询订单头
                objreturn = OrderDetailData.GetInstance().GetOrderInfo(dbhelper, Params);
            }

            // The export needs the order under "objdata". When it is missing, an exception stops
            // the work before any workbook is opened.
            IHashObject orderInfo = objreturn.GetValue<IHashObject>("objdata", null);
            if (orderInfo == null)
            {
                throw new Exception("数据错误");
            }

            IWorkbook hssfworkbook;
            // The template is read fully into memory and its stream closed at once, so the
            // template file is only read; the output goes to a new file.
            using (FileStream template = new FileStream(AppDomain.CurrentDomain.BaseDirectory + "/npoi/Example.xls", FileMode.Open, FileAccess.Read))
            {
                hssfworkbook = new HSSFWorkbook(template);
            }

            try
            {
                ISheet sheet1 = hssfworkbook.GetSheetAt(0);
                //行
                int rowstart = 2;
                int rownum = rowstart;

                sheet1.CreateRow(rownum).CreateCell(0).SetCellValue("订货日期：");
                sheet1.GetRow(rownum).CreateCell(1).SetCellValue(orderInfo.GetValue<DateTime>("ordertime").ToString("yyyy-MM-dd HH:mm:ss"));
                sheet1.GetRow(rownum).CreateCell(2).SetCellValue("订单编号：");
                sheet1.GetRow(rownum).CreateCell(3).SetCellValue(orderInfo.GetValue<string>("billnumber", ""));
                sheet1.GetRow(rownum).CreateCell(4).SetCellValue("单据状态：");
                // The stored number is cast to Order_Stt and shown by member name, with 1 used
                // when it is missing. A number with no named member would print as digits.
                sheet1.GetRow(rownum).CreateCell(5).SetCellValue(((EnumUtils.Order_Stt)orderInfo.GetValue<int>("orderstt", 1)).ToString());
                rownum++;
                sheet1.CreateRow(rownum).CreateCell(0).SetCellValue("收件人信息：");
                sheet1.GetRow(rownum).CreateCell(1).SetCellValue(orderInfo.GetValue<string>("recname", "") + " " + orderInfo.GetValue<string>("recaddress", "") + " " + orderInfo.GetValue<string>("rectel", ""));
                rownum++;
                sheet1.CreateRow(rownum).CreateCell(0).SetCellValue("配送方式：");
                // When deliverytype is missing, the member 物流送货 is shown.
                sheet1.GetRow(rownum).CreateCell(1).SetCellValue(orderInfo.GetValue<EnumUtils.Delivery_Type>("deliverytype", EnumUtils.Delivery_Type.物流送货).ToString());
                rownum++;
                sheet1.CreateRow(rownum).CreateCell(0).SetCellValue("商品清单：");
                rownum++;
                sheet1.CreateRow(rownum).CreateCell(0).SetCellValue("商品名称");
                sheet1.GetRow(rownum).CreateCell(1).SetCellValue("商品编号");
                // The colour and size column headers come from SKUUtils, so they match the names
                // used for the two SKU levels.
                sheet1.GetRow(rownum).CreateCell(2).SetCellValue(SKUUtils.SkuOneName);
                sheet1.GetRow(rownum).CreateCell(3).SetCellValue(SKUUtils.SkuTwoName);
                sheet1.GetRow(rownum).CreateCell(4).SetCellValue("订货数");
                sheet1.GetRow(rownum).CreateCell(5).SetCellValue("发货数");
                sheet1.GetRow(rownum).CreateCell(6).SetCellValue("单价");
                rownum++;
                //列表
                IHashObjectList lstorderinfo = orderInfo.GetValue<IHashObjectList>("lstdata");

                // The three totals run over every size row of every goods and go into the final 合计
                // row.
                decimal ordertotal = 0.0m;
                decimal deliverytotal = 0.0m;
                decimal amounttotal = 0.0m;
                // The order data is nested. Each goods in lstdata has a "sku" map of colour
                // entries, each colour entry has a "sizeobj" map of size entries, and each size
                // entry carries sizename, qty and deliveryqty. One sheet row is written per size
                // entry, repeating the goods name, code and price.
                for (int i = 0; i < lstorderinfo.Count; i++)
                {
                    IHashObject obj = lstorderinfo[i];
                    IHashObject sku = obj.GetValue<IHashObject>("sku");
                    string ptypeid = obj.GetValue<string>("ptypeid");
                    foreach (string key in sku.Keys)
                    {
                        IHashObject itemSku = sku.GetValue<IHashObject>(key);
                        string colorname = itemSku.GetValue<string>("colorname");
                        IHashObject sizeobj = itemSku.GetValue<IHashObject>("sizeobj");

                        foreach (string sizekey in sizeobj.Keys)
                        {
                            IHashObject itemsizeobj = sizeobj.GetValue<IHashObject>(sizekey);
                            string sizename = itemsizeobj.GetValue<string>("sizename");
                            decimal qty = itemsizeobj.GetValue<decimal>("qty");
                            decimal deliveryqty = itemsizeobj.GetValue<decimal>("deliveryqty");

                            sheet1.CreateRow(rownum).CreateCell(0).SetCellValue(obj.GetValue<string>("goodsname"));
                            sheet1.GetRow(rownum).CreateCell(1).SetCellValue(obj.GetValue<string>("goodscode"));
                            sheet1.GetRow(rownum).CreateCell(2).SetCellValue(colorname);
                            sheet1.GetRow(rownum).CreateCell(3).SetCellValue(sizename);
                            sheet1.GetRow(rownum).CreateCell(4).SetCellValue(itemsizeobj.GetValue<decimal>("qty").ClearDigitLastZero().ToString());
                            sheet1.GetRow(rownum).CreateCell(5).SetCellValue(itemsizeobj.GetValue<decimal>("deliveryqty").ClearDigitLastZero().ToString());
                            sheet1.GetRow(rownum).CreateCell(6).SetCellValue(obj.GetValue<decimal>("price").ClearDigitLastZero().ToString());
                            rownum++;

                            ordertotal = ordertotal + itemsizeobj.GetValue<decimal>("qty");
                            // The price is read from the goods, so every colour and size of one
                            // goods uses the same price. For example, a size row with qty 3 at
                            // price 12.5 adds 3 to ordertotal and 37.5 to amounttotal.
                            amounttotal = amounttotal + (itemsizeobj.GetValue<decimal>("qty") * obj.GetValue<decimal>("price"));
                            deliverytotal = deliverytotal + itemsizeobj.GetValue<decimal>("deliveryqty");
                        }
                    }
                }
                // The remark row comes directly after the last item row. When lstdata is empty, it
                // sits right under the column header row.
                sheet1.CreateRow(rownum).CreateCell(0).SetCellValue("备注说明：");
                sheet1.GetRow(rownum).CreateCell(1).SetCellValue(orderInfo.GetValue<string>("remark", ""));
                rownum++;
                // The totals go in columns 4 to 6 under the header's quantity and price columns.
                // Column 6 holds the amount total, the sum of qty times price, and not a unit
                // price.
                sheet1.CreateRow(rownum).CreateCell(0).SetCellValue("合计：");
                sheet1.GetRow(rownum).CreateCell(4).SetCellValue(ordertotal.ClearDigitLastZero().ToString());
                sheet1.GetRow(rownum).CreateCell(5).SetCellValue(deliverytotal.ClearDigitLastZero().ToString());
                sheet1.GetRow(rownum).CreateCell(6).SetCellValue(amounttotal.ClearDigitLastZero().ToString());
                // A new ID per export keeps parallel exports from writing to the same file. The
                // file is removed from the xls folder once it has been read back.
                string fname = AppUtils.GetCuid();
                fname = AppDomain.CurrentDomain.BaseDirectory + "/xls/" + fname + ".xls";
                // The workbook is closed right after it is written, so it is not used again below.
                FileStream file = new FileStream(fname, FileMode.Create);//产生文件
                try
                {
                    hssfworkbook.Write(file);
                    file.Close();
                    file.Dispose();
                    hssfworkbook.Close();
                } 
                finally
                {
                    if ( file!=null )
                        file.Dispose();
                }

                // The file is opened again so that its full contents can be returned as a byte
                // array read in one Read call.
                FileStream filestm = new FileStream(fname, FileMode.Open);
                try
                {
                    byte[] data = new byte[(int)filestm.Length];
                    filestm.Read(data, 0, data.Length);
                    filestm.Close();
                    filestm.Dispose();

                    // The bytes and bill number are added to the object GetOrderInfo returned, so
                    // the caller also still gets objdata and the result codes.
                    objreturn.Add("data", data);
                    objreturn.Add("ordercode", orderInfo.GetValue<string>("billnumber", ""));

                    return objreturn;
                }
                finally
                {
                    if (filestm != null)
                        filestm.Dispose();
                    // The delete runs in the finally block, so it also happens when reading the
                    // file back throws.
                    File.Delete(fname);
                }
            }
            catch(Exception e)
            {
                throw e;
            }
        }


        /// <summary>
        /// 获取订单中商品的详细信息
        /// 商品guid
        /// </summary>
        /// <param name="Params"></param>
        /// <returns></returns>
        public IHashObject GetOrderGoodsDetail(IHashObject Params)
        {
            //用于存放返回结果集
            IHashObject objreturn;
            
            // The helper is disposed before returning, so the data layer must finish all its reads
            // within this call.
            using (DbHelper dbhelper = AppUtils.CreateDbHelper())
            {
                //查询订单商品详情
                objreturn = OrderDetailData.GetInstance().GetOrderGoodsDetail(dbhelper, Params);
            }
            

            return objreturn;
        }
    }
}

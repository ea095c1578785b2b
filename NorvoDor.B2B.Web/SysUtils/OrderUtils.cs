/*
 * Turns an order status number into its display label. 0 and 1 share the same label, 2 to 4 each
 * have their own, and any other number gives an empty string.
 */
using System.Web;
using System.Web.Caching;
using Carpa.Web.Script;

namespace NorvoDor.B2B.Web.SysUtils
{
    public class OrderUtils
    {
        public static string GetOrderSttText(int num)
        {
            string tempstr = string.Empty;
            if (num == 0 || num == 1)
                tempstr = "全部";
            else if(num==2)
                tempstr = "处理中";
            else if (num == 3)
                tempstr = "已发货";
            else if (num == 4)
                tempstr = "已完成";
            return tempstr;
        }
    }
}

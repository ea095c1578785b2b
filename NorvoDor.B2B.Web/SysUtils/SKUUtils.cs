using NorvoDor.B2B.Web.Business;

namespace NorvoDor.B2B.Web.SysUtils
{
    /// <summary>
    /// SKU规格名称(默认 颜色、尺码)
    /// </summary>
    public class SKUUtils
    {
        public static string SkuOneName
        {
            get { return CommentBusiness.GetInstance().GetGoodsSkuName().GetValue<string>("skuonename", "颜色"); }
        }

        public static string SkuTwoName
        {
            get { return CommentBusiness.GetInstance().GetGoodsSkuName().GetValue<string>("skutowname", "尺码"); }
        }
    }
}

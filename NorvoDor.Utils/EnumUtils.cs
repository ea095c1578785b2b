namespace NorvoDor.Utils
{
    /// <summary>
    /// 系统枚举
    /// </summary>
    public static class EnumUtils
    {
        /// <summary>
        /// 配送方式
        /// </summary>
        public enum Delivery_Type
        {
            物流送货 = 1,
            上门自提 = 2
        }

        /// <summary>
        /// 首页商品分类(pB2B_Goods_GetByType 的 TypeStt)
        /// </summary>
        public enum GoodsList_TypeStt
        {
            scrx = 7,    //热销商品
            tjsp = 8,    //推荐新品
            cxsp = 9,    //促销商品
            typeone = 10, //首页分类一
            typetwo = 11  //首页分类二
        }

        /// <summary>
        /// 首页商品排序
        /// </summary>
        public enum GoodsList_Sort
        {
            订单数 = 1
        }

        /// <summary>
        /// 排序方向 0:升序，非0：降序
        /// </summary>
        public enum GoodsList_SortType
        {
            Asc = 0,
            Desc = 1,
            降序 = 2
        }

        /// <summary>
        /// 商品列表排序列
        /// </summary>
        public enum GoodsList_SortColumns
        {
            ptypegroup = 1, //综合(订单数)
            unitprice = 2,  //价格
            createtime = 3  //上架时间
        }

        /// <summary>
        /// 订单报表日期类型
        /// </summary>
        public enum OrderYearReport_Type
        {
            Year = 1,
            Month = 2,
            Day = 3
        }

        /// <summary>
        /// 订货商品报表类型
        /// </summary>
        public enum OrderGoodsReport_Type
        {
            按商品 = 0,
            按颜色尺码 = 1
        }

        /// <summary>
        /// 订单状态
        /// </summary>
        public enum Order_Stt
        {
            已提交 = 1,
            处理中 = 2,
            已发货 = 3,
            已完成 = 4
        }

        /// <summary>
        /// 付款类型(0:其他 1:定金 2：预付款)；订单付款即定金
        /// </summary>
        public enum PayOrder_OrderForm
        {
            其他 = 0,
            InOrder = 1,
            prepen = 1,
            Notoutorder = 2
        }

        /// <summary>
        /// 付款方式（1:银行转账 2： 微信支付宝支付）；银行转账需上传凭证
        /// </summary>
        public enum PayOrder_PayType
        {
            Payment = 1,
            Yes = 1,
            OnLine = 2
        }

        /// <summary>
        /// 在线支付方式
        /// </summary>
        public enum PayOrder_PayForm
        {
            Alipay = 1,
            WXPay = 2
        }

        /// <summary>
        /// 付款状态 -1：全部,0:部分付款，1：全部付款
        /// </summary>
        public enum PayOrder_Stt
        {
            全部 = -1,
            部分付款 = 0,
            全部付款 = 1
        }
    }
}

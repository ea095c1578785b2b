/*
 * Holds decimal-place counts and rounding modes for quantity, total, cost, price, discount and
 * unit-conversion values, and provides a static Round that applies a mode and a digit count to a
 * decimal. The constructor reads the settings once from a key-value configuration. The private
 * fields start at 4 digits and Normal rounding, and SetDigitsConfig overwrites only those whose
 * keys are present. The RoundMode numbers 0, 1 and 2 match the integer modes Round accepts, so a
 * caller can round a quantity with Round((int)Digits_QtyRound, Digits_Qty, value).
 */
using System;
using Carpa.Web.Script;
using System.Data;

namespace NorvoDor.Utils
{
    /// <summary>
    /// Settings are fixed at construction and exposed only through getters, so a different
    /// configuration needs a new instance.
    /// </summary>
    [Serializable]
    /// <summary>
    /// 数字格式类
    /// </summary>
    public sealed class DataDigits
    {
        /// <summary>
        /// A null configuration leaves every setting at its default of 4 digits and Normal
        /// rounding.
        /// </summary>
        public DataDigits(IHashObject DigitsConfig)
        {
            SetDigitsConfig(DigitsConfig);
        }

        /// <summary>
        /// 设置数位格式IHashObject对象
        /// </summary>
        /// <param name="DigitsConfig"></param>
        private void SetDigitsConfig(IHashObject DigitsConfig)
        {
            if (DigitsConfig is null) return;
            // The current field value is passed as the fallback, so a missing key keeps the
            // default, and each key is read independently of the others.
            _Digits_Qty = DigitsConfig.GetValue<int>("qty", _Digits_Qty);
            // Total digits are read from the same "price" key as price digits, so the two share
            // one value whenever "price" is given. No separate total key is read.
            _Digits_Total = DigitsConfig.GetValue<int>("price", _Digits_Total);
            _Digits_Cost = DigitsConfig.GetValue<int>("cost", _Digits_Cost);
            _Digits_Price = DigitsConfig.GetValue<int>("price", _Digits_Price);
            _Digits_Discount = DigitsConfig.GetValue<int>("dis", _Digits_Discount);
            _Digits_RatioQty = DigitsConfig.GetValue<int>("ratioqty", _Digits_RatioQty);
            // An empty or missing mode string keeps the current mode. Any other string goes
            // through GetRoundMode, so an unrecognised letter such as "X" sets the mode to Normal
            // instead of keeping it.
            _Digits_QtyRound = string.IsNullOrEmpty(DigitsConfig.GetValue<string>("qtyround", "")) ? _Digits_QtyRound : GetRoundMode(DigitsConfig.GetValue<string>("qtyround", ""));
            // Like the total digits, total rounding reads "priceround", the same key that price
            // rounding reads below.
            _Digits_TotalRound = string.IsNullOrEmpty(DigitsConfig.GetValue<string>("priceround", "")) ? _Digits_TotalRound : GetRoundMode(DigitsConfig.GetValue<string>("priceround", ""));
            _Digits_CostRound = string.IsNullOrEmpty(DigitsConfig.GetValue<string>("costround", "")) ? _Digits_CostRound : GetRoundMode(DigitsConfig.GetValue<string>("costround", ""));
            _Digits_PriceRound = string.IsNullOrEmpty(DigitsConfig.GetValue<string>("priceround", "")) ? _Digits_PriceRound : GetRoundMode(DigitsConfig.GetValue<string>("priceround", ""));
            _Digits_DiscountRound = string.IsNullOrEmpty(DigitsConfig.GetValue<string>("disround", "")) ? _Digits_DiscountRound : GetRoundMode(DigitsConfig.GetValue<string>("disround", ""));
        } //End SetDigitsConfig

        /// <summary>
        /// 获取四舍五入模式
        /// </summary>
        /// <param name="RoundValue"></param>
        /// <returns></returns>
        private RoundMode GetRoundMode(string RoundValue)
        {
            // Matching ignores case: "a" or "A" gives Normal, "R" gives Ceiling, "S" gives Floor,
            // and anything else falls back to Normal.
            if (RoundValue.ToUpper() == "A") return RoundMode.Normal;
            else if (RoundValue.ToUpper() == "R") return RoundMode.Ceiling;
            else if (RoundValue.ToUpper() == "S") return RoundMode.Floor;
            else return RoundMode.Normal;
        }

        /// <summary>
        /// 四舍五入的设定模式
        /// </summary>
        public enum RoundMode
        {
            //小数四舍五入
            Normal = 0,
            //小数只要超出，向上舍入
            Ceiling = 1,
            //小数忽略
            Floor = 2
        } //end RoundMode

        /// <summary>
        /// 数量小数点保留位数
        /// </summary>
        private int _Digits_Qty = 4;
        /// <summary>
        /// 合计小数点保留位数
        /// </summary>
        private int _Digits_Total = 4;
        /// <summary>
        /// 成本小数点保留位数
        /// </summary>
        private int _Digits_Cost = 4;
        /// <summary>
        /// 价格小数点保留位数
        /// </summary>
        private int _Digits_Price = 4;
        /// <summary>
        /// 折扣小数点保留位数
        /// </summary>
        private int _Digits_Discount = 4;
        /// <summary>
        /// 单位换算小数点保留位数
        /// </summary>
        private int _Digits_RatioQty = 4;
        /// <summary>
        /// 数量四舍五入的设定模式
        /// </summary>
        private RoundMode _Digits_QtyRound = RoundMode.Normal; // 数量四舍五入的设定模式
        /// <summary>
        /// 合计四舍五入的设定模式
        /// </summary>
        private RoundMode _Digits_TotalRound = RoundMode.Normal; // 合计四舍五入的设定模式
        /// <summary>
        /// 成本四舍五入的设定模式
        /// </summary>
        private RoundMode _Digits_CostRound = RoundMode.Normal; // 成本四舍五入的设定模式
        /// <summary>
        /// 价格四舍五入的设定模式
        /// </summary>
        private RoundMode _Digits_PriceRound = RoundMode.Normal; // 价格四舍五入的设定模式
        /// <summary>
        /// 折扣四舍五入的设定模式
        /// </summary>
        private RoundMode _Digits_DiscountRound = RoundMode.Normal; // 折扣四舍五入的设定模式

        /// <summary>
        /// 数量小数点保留位数
        /// </summary>
        public int Digits_Qty
        {
            get { return _Digits_Qty; }
        }

        /// <summary>
        /// 合计小数点保留位数
        /// </summary>
        public int Digits_Total
        {
            get { return _Digits_Total; }
        }

        /// <summary>
        /// 成本小数点保留位数
        /// </summary>
        public int Digits_Cost
        {
            get { return _Digits_Cost; }
        }//end Digits_Cost

        /// <summary>
        /// 价格小数点保留位数
        /// </summary>
        public int Digits_Price
        {
            get { return _Digits_Price; }
        } //end Digits_Price

        /// <summary>
        /// 折扣小数点保留位数
        /// </summary>
        public int Digits_Discount
        {
            get { return _Digits_Discount; }
        } //end Digits_Discount

        /// <summary>
        /// 单位换算小数点保留位数
        /// </summary>
        public int Digits_RatioQty
        {
            get { return _Digits_RatioQty; }
        }

        /// <summary>
        /// 数量四舍五入的设定模式
        /// </summary>
        public RoundMode Digits_QtyRound
        {
            get { return _Digits_QtyRound; }
        }//end Digits_QtyRound

        /// <summary>
        /// 合计四舍五入的设定模式
        /// </summary>
        public RoundMode Digits_TotalRound
        {
            get { return _Digits_TotalRound; }
        }//end Digits_TotalRound

        /// <summary>
        /// 成本四舍五入的设定模式
        /// </summary>
        public RoundMode Digits_CostRound
        {
            get { return _Digits_CostRound; }
        }//end Digits_CostRound

        /// <summary>
        /// 价格四舍五入的设定模式
        /// </summary>
        public RoundMode Digits_PriceRound
        {
            get { return _Digits_PriceRound; }
        }//end Digits_PriceRound

        /// <summary>
        /// 折扣四舍五入的设定模式
        /// </summary>
        public RoundMode Digits_DiscountRound
        {
            get { return _Digits_DiscountRound; }
        }//end Digits_DiscountRound

        /// <summary>
        /// 对指定的小数进行四舍五入
        /// </summary>
        /// <param name="RoundMode">四舍五入模式，0:四舍五入，1：向上则加1 2:直接截短</param>
        /// <param name="RoundNum">保留小数点</param>
        /// <param name="Value">要处理的值</param>
        /// <returns>返回四舍五入结果</returns>
        public static decimal Round(int RoundMode, int RoundNum, decimal Value)
        {
            // Scales the magnitude by 10^RoundNum, adjusts the integer part according to the mode,
            // scales back and restores the sign. Ceiling therefore rounds away from zero and Floor
            // truncates toward zero, for negatives too. A mode outside 0 to 2 returns Value
            // unchanged.
            decimal vd = Value;

            // s is the text of the scale factor: RoundNum 2 gives "100", RoundNum -1 gives "0.1"
            // and -2 gives "0.01". Negative counts therefore round to tens, hundreds and so on.
            string s="1";
            if(RoundNum>=0)
            {
                for(int i=0;i<RoundNum;i++) s += "0";
            }
            else 
            {
                for (int i = -1; i > RoundNum; i--) s = "0" + s;
                s = "0." + s;
            }

            // Truncates the scaled magnitude, and a scaled value beyond the Int64 range throws
            // OverflowException. Example: Value -1.235 with RoundNum 2 scales to 123.5, so intval
            // is 123.
            Int64 intval = (Int64)Math.Abs(vd * Convert.ToDecimal(s));

            if (RoundMode == 0)
            {
                // Continuing the example, the remaining fraction 0.5 reaches the threshold, intval
                // becomes 124 and the result is -1.24. Halves therefore always round away from
                // zero.
                if (Math.Abs(vd * Convert.ToDecimal(s)) - (decimal)intval >= 0.5M) intval++;
                return (decimal)intval / Convert.ToDecimal(s) * (vd < 0 ? -1 : 1);
            }
            else if (RoundMode == 1)
            {
                // Any nonzero fraction bumps the integer: 1.231 with 2 digits gives 1.24, and
                // -1.231 gives -1.24.
                if (Math.Abs(vd * Convert.ToDecimal(s)) - (decimal)intval > 0) intval++;
                return (decimal)intval / Convert.ToDecimal(s) * (vd < 0 ? -1 : 1);
            }
            else if (RoundMode == 2)
            {
                // The fraction is dropped: 1.239 with 2 digits gives 1.23. With a negative count,
                // 1234 and RoundNum -1 scale to 123.4, truncate to 123 and come back as 1230.
                return (decimal)intval / Convert.ToDecimal(s) * (vd < 0 ? -1 : 1);
            }
            else
                return vd;
        }//Round
    } //end class DataDigits
}

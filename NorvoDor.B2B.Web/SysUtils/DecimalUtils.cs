using System.Globalization;

namespace NorvoDor.B2B.Web.SysUtils
{
    /// <summary>
    /// 数值工具
    /// </summary>
    public static class DecimalUtils
    {
        /// <summary>
        /// 去掉小数末尾的0，如 10.00 → 10，12.50 → 12.5
        /// </summary>
        public static decimal ClearDigitLastZero(this decimal value)
        {
            return decimal.Parse(value.ToString("0.############################", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }
    }
}

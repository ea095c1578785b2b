/*
 * Turns a user-defined field description held in an IHashObject into SQL condition text. The first
 * character of datatype selects the EnumDataType case. oper1 and oper2 hold EnumDataOper numbers
 * that choose the comparison. value1 and value2 are escaped or parsed before they are placed into
 * the text. Field names go inside square brackets with any ']' doubled, and FieldPreStr is put in
 * front as a prefix.
 */
using System;
using System.Globalization;
using Carpa.Web.Script;

namespace NorvoDor.Utils
{
    [Serializable]
    public static class UserFieldUtils
    {
        /// <summary>
        /// 获取数据类型操作符
        /// </summary>
        /// <param name="arrDataOper"></param>
        /// <returns></returns>
        public static string DataOper_GetListItem(UserFieldUtils.EnumDataOper[] arrDataOper)
        {
            string sData = string.Empty;
            foreach (UserFieldUtils.EnumDataOper item in arrDataOper)
            {
                // For 等于 and 大于 this builds ",0=等于,11=大于"; the leading comma is then stripped. An
                // empty array yields null.
                sData += string.Format(",{0}={1}", (int)item, item.ToString());
            }
            if (!string.IsNullOrEmpty(sData))
                return sData.Substring(1);
            else
                return null;
        }

        /// <summary>
        /// 字符串转UserField对象
        /// </summary>
        /// <param name="objIn"></param>
        /// <returns></returns>
        public static UserField UserField_GetFromHashObject(IHashObject objIn)
        {
            UserField objReturn = new UserField();
            //直接从hash中取数据，取不到则为空字符
            string field = objIn.GetValue<string>("field", "");
            string datatype = objIn.GetValue<string>("datatype", "");
            //判断重要字段
            if (string.IsNullOrEmpty(field)) return null;
            if (string.IsNullOrEmpty(datatype)) return null;

            objReturn.Field = objIn.GetValue<string>("field");
            // Only the first character counts, and it is cast without a check. So "s" and "string"
            // both give 字符型, and an unknown letter gives a value that names no member.
            objReturn.DataType = (UserFieldUtils.EnumDataType)datatype[0] ;

            return objReturn;
        }

        /// <summary>
        /// 生成自定义字段的查询条件
        /// </summary>
        /// <param name="objIn"></param>
        /// <returns></returns>
        public static string UserField_GetWhereSql(IHashObject objIn, string FieldPreStr="")
        {
            string sWhere = string.Empty;
            string sData = string.Empty;

            string field = objIn.GetValue<string>("field", "");
            string datatype = objIn.GetValue<string>("datatype", "");
            string oper1 = objIn.GetValue<string>("oper1", "");
            string value1 = objIn.GetValue<string>("value1", "");
            string oper2 = objIn.GetValue<string>("oper2", "");
            string value2 = objIn.GetValue<string>("value2", "");
            if (string.IsNullOrEmpty(field)) throw new Exception("未含有自定义字段列");
            if (string.IsNullOrEmpty(datatype)) throw new Exception("自定义字段列数据类型未定义");
            // Doubling ']' keeps the name inside the brackets; a]b is written as [a]]b].
            field = field.Replace("]", "]]");

            // A letter that matches no member falls to default and throws.
            switch ((UserFieldUtils.EnumDataType)datatype[0])
            {
                case UserFieldUtils.EnumDataType.字符型:
                    if (!string.IsNullOrEmpty(oper1) && !string.IsNullOrEmpty(value1))
                    {
                        // oper1 must parse as an integer, or Convert.ToInt32 throws
                        // FormatException. An operator not listed for this type leaves sData
                        // empty, so sWhere stays empty and no condition is produced.
                        switch ((UserFieldUtils.EnumDataOper)(Convert.ToInt32(oper1)))
                        {
                            case UserFieldUtils.EnumDataOper.等于:
                                sData = " {0}[{1}]='{2}' ";
                                break;
                            case UserFieldUtils.EnumDataOper.前模糊:
                                sData = " {0}[{1}] like '%{2}' ";
                                break;
                            case UserFieldUtils.EnumDataOper.后模糊:
                                sData = " {0}[{1}] like '{2}%' ";
                                break;
                            case UserFieldUtils.EnumDataOper.全模糊:
                                sData = " {0}[{1}] like '%{2}%' ";
                                break;
                        }
                        // Single quotes in value1 are doubled; O'Brien with 等于 and prefix "t."
                        // gives  t.[name]='O''Brien'. The % and _ characters in the value keep
                        // their LIKE meaning.
                        sWhere = string.Format(sData, FieldPreStr, field, value1.Replace("'", "''"));
                    }
                    break;
                case UserFieldUtils.EnumDataType.数值型:
                    if (!string.IsNullOrEmpty(oper1) && !string.IsNullOrEmpty(value1))
                    {
                        switch ((UserFieldUtils.EnumDataOper)(Convert.ToInt32(oper1)))
                        {
                            case UserFieldUtils.EnumDataOper.等于:
                                sData = " {0}[{1}]={2} ";
                                break;
                            case UserFieldUtils.EnumDataOper.大于:
                                sData = " {0}[{1}]>{2} ";
                                break;
                            case UserFieldUtils.EnumDataOper.小于:
                                sData = " {0}[{1}]<{2} ";
                                break;
                            case UserFieldUtils.EnumDataOper.大于等于:
                                sData = " {0}[{1}]>={2} ";
                                break;
                            case UserFieldUtils.EnumDataOper.小于等于:
                                sData = " {0}[{1}]<={2} ";
                                break;
                        }
                        // The value is parsed and rewritten, so " 1.50 " with 大于 gives [qty]>1.50;
                        // text that is not a number throws.
                        sWhere = string.Format(sData, FieldPreStr, field, FormatNumberValue(value1));
                    }
                    break;
                case UserFieldUtils.EnumDataType.日期型:
                    // Dates take a lower bound from oper1 and value1 and an upper bound from oper2
                    // and value2. For example, oper1 "12" and oper2 "21" give [f]>='lower' And
                    // [f]<'upper'.
                    if (!string.IsNullOrEmpty(oper1) && !string.IsNullOrEmpty(value1))
                    {
                        switch ((UserFieldUtils.EnumDataOper)(Convert.ToInt32(oper1)))
                        {
                            case UserFieldUtils.EnumDataOper.大于:
                                sData = " {0}[{1}]>{2} ";
                                break;
                            case UserFieldUtils.EnumDataOper.大于等于:
                                sData = " {0}[{1}]>={2} ";
                                break;
                        }
                        sWhere = string.Format(sData, FieldPreStr, field, FormatDateValue(value1));
                    }
                    if (!string.IsNullOrEmpty(oper2) && !string.IsNullOrEmpty(value2))
                    {
                        switch ((UserFieldUtils.EnumDataOper)(Convert.ToInt32(oper2)))
                        {
                            case UserFieldUtils.EnumDataOper.小于:
                                sData = " {0}[{1}]<{2} ";
                                break;
                            case UserFieldUtils.EnumDataOper.小于等于:
                                sData = " {0}[{1}]<={2} ";
                                break;
                        }
                        // With only the upper bound set, sWhere is empty, so no And is added.
                        sWhere = sWhere + (!string.IsNullOrEmpty(sWhere) ? " And " : "") + string.Format(sData, FieldPreStr,field, FormatDateValue(value2));
                    }
                    break;
                case UserFieldUtils.EnumDataType.枚举型:
                    if (!string.IsNullOrEmpty(value1))
                    {
                        sData = " {0}[{1}] in ({2}) ";
                        // value1 is a comma-separated list; 1, 'a' ,b becomes 1,'a','b'.
                        sWhere = string.Format(sData, FieldPreStr, field, FormatEnumValues(value1));
                    }
                    break;
                case UserFieldUtils.EnumDataType.布尔型:
                    if (!string.IsNullOrEmpty(value1))
                    {
                        sData = " {0}[{1}]={2} ";
                        // Convert.ToBoolean accepts only "True" or "False" in any letter case, so
                        // "1" throws FormatException.
                        sWhere = string.Format(sData, FieldPreStr, field, Convert.ToBoolean(value1) ? 1 : 0);
                    }
                    break;
                default:
                    throw new Exception("自定义字段列数据类型未定义");
            }
            return sWhere ;
        }

        private static string FormatNumberValue(string value)
        {
            decimal d;
            // Parsed with the invariant culture and Float style, so 1e3 becomes 1000 and 1,5
            // fails. The output is always in invariant format.
            if (!decimal.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                throw new Exception("自定义字段列数值格式不正确");
            return d.ToString(CultureInfo.InvariantCulture);
        }

        private static string FormatDateValue(string value)
        {
            string s = value.Trim();
            // One pair of surrounding quotes is removed first, so both quoted and unquoted dates
            // are accepted.
            if (s.Length >= 2 && s.StartsWith("'") && s.EndsWith("'"))
                s = s.Substring(1, s.Length - 2);
            DateTime dt;
            // DateTime.TryParse reads the text with the current culture.
            if (!DateTime.TryParse(s, out dt))
                throw new Exception("自定义字段列日期格式不正确");
            // The yyyy-MM-ddTHH:mm:ss.fff form is read by SQL Server the same way under any
            // language or date-format setting.
            return "'" + dt.ToString("yyyy-MM-dd'T'HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
        }

        private static string FormatEnumValues(string value)
        {
            string[] items = value.Split(',');
            for (int i = 0; i < items.Length; i++)
            {
                string s = items[i].Trim();
                decimal d;
                // A quoted item first has each '' turned back into ', and then every ' is doubled.
                // So 'O''Brien' and 'O'Brien' both become 'O''Brien'.
                if (s.Length >= 2 && s.StartsWith("'") && s.EndsWith("'"))
                    items[i] = "'" + s.Substring(1, s.Length - 2).Replace("''", "'").Replace("'", "''") + "'";
                else if (decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    items[i] = d.ToString(CultureInfo.InvariantCulture);
                else
                    items[i] = "'" + s.Replace("'", "''") + "'";
            }
            return string.Join(",", items);
        }


        /// <summary>
        /// UserField_GetFromHashObject fills Field and DataType; Caption is not set there.
        /// </summary>
        public class UserField
        {
            public string Field;
            public UserFieldUtils.EnumDataType DataType;
            public string Caption;

             public object CreateControl_Condition(double dParentWidth)
            {
                return null;
            }

        }

        /// <summary>
        /// 数据CHART类型
        /// </summary>
        public enum EnumDataType
        {
            /// <summary>
            /// Each value is the character code of a datatype letter, so casting datatype[0] picks
            /// the member; 'n' gives 数值型.
            /// </summary>
            字符型 = 's',
            数值型 = 'n',
            枚举型 = 'e',
            布尔型 = 'b',
            日期型='d'
        }

        /// <summary>
        /// 数据操作符类型
        /// </summary>
        public enum EnumDataOper
        {
            /// <summary>
            /// oper1 and oper2 carry these numbers as text, such as "12" for 大于等于. Ones in the tens
            /// are greater-than, twenties are less-than, and fifties are LIKE patterns.
            /// </summary>
            等于 = 0,
            大于 = 11,
            大于等于 =12,
            小于 = 21,
            小于等于 = 22,
            前模糊=51,
            后模糊=52,
            全模糊=53,
            包含 =61
        }
    }
}

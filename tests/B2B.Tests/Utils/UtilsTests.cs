/*
 * Calls the shared helper classes directly and checks their results against literal expected
 * values. The helpers covered are the character cipher, decimal rounding and place settings, JSON
 * and XML conversion to and from hash objects, custom-field WHERE clause building, and the list
 * and table utilities. Each case builds its input with H, calls one helper and compares text, so a
 * change in key casing, spacing or formatting shows up as a mismatch. Only the login check touches
 * shared state, and it resets the request context through TestEnv first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Carpa.Web.Script;
using NorvoDor.Utils;
using Xunit;

namespace B2B.Tests.Utils
{
    /// <summary>
    /// NorvoDor.Utils helpers that no web-shop job reaches. Encrypt_MD5 and the DataRow/DataTable to
    /// HashObject conversions are reached through the login, password and data-layer jobs.
    /// </summary>
    public class UtilsTests
    {
        /// <summary>
        /// Builds a hash object from alternating key/value arguments, so H("a", 1, "b", 2) gives
        /// a=1 and b=2. Keys must be strings and the argument count must be even, or kv[i + 1]
        /// throws.
        /// </summary>
        static IHashObject H(params object[] kv)
        {
            IHashObject h = new HashObject();
            for (int i = 0; i < kv.Length; i += 2) h[(string)kv[i]] = kv[i + 1];
            return h;
        }

        [Fact]
        public void CharCrypt_EncryptDecrypt_RoundTrip()
        {
            string text = "{\"com\":\"shunfeng\",\"num\":\"SF123\",\"msg\":\"已签收\"}";
            string hex = CharCrypt.Encrypt(text, "k1");
            // The cipher output is upper-case hex with two characters per byte, and a different
            // key must give different text for the same input.
            Assert.Matches("^([0-9A-F]{2})+$", hex);
            Assert.NotEqual(hex, CharCrypt.Encrypt(text, "k2"));
            Assert.Equal(text, CharCrypt.Decrypt(hex, "k1"));
            Assert.Equal(text, CharCrypt.Decrypt(CharCrypt.Encrypt(text)));
            // BoolDecrypt reports success and replaces its ref argument with the plain text, which
            // the next line checks on the same variable.
            Assert.True(CharCrypt.BoolDecrypt(ref hex, "k1"));
            Assert.Equal(text, hex);
        }

        [Theory]
        [InlineData("not hex")]
        [InlineData("0011223344556677")]
        public void CharCrypt_Decrypt_RefusesWhatItCannotDecrypt(string hex)
        {
            // Text that is not hex, and hex that does not decrypt under the key, both return the
            // fixed refusal message instead of throwing, and BoolDecrypt returns false.
            Assert.Equal("不符合解密条件", CharCrypt.Decrypt(hex, "k1"));
            Assert.False(CharCrypt.BoolDecrypt(ref hex, "k1"));
        }

        /// <summary>
        /// Mode 0 rounds half away from zero, so 2.345 and -2.345 give 2.35 and -2.35. Mode 1 lifts
        /// 1.201 to 1.21, and mode 2 cuts 1.209 to 1.20 and 7.9 to 7. Negative places round left of
        /// the point, so 1250 at -2 gives 1300. An unknown mode such as 9 leaves the value
        /// unchanged.
        /// </summary>
        [Theory]
        [InlineData(0, 2, "2.345", "2.35")]
        [InlineData(0, 2, "-2.345", "-2.35")]
        [InlineData(1, 2, "1.201", "1.21")]
        [InlineData(2, 2, "1.209", "1.20")]
        [InlineData(0, -2, "1250", "1300")]
        [InlineData(2, 0, "7.9", "7")]
        [InlineData(9, 2, "1.234", "1.234")]
        public void DataDigits_Round(int mode, int places, string value, string expected)
        {
            Assert.Equal(decimal.Parse(expected), DataDigits.Round(mode, places, decimal.Parse(value)));
        }

        [Fact]
        public void DataDigits_ReadsPlacesAndRoundModes()
        {
            // Total and cost places are not given, so they fall back to 3 and 4. The total mode
            // falls back to Floor and the cost mode to Normal.
            DataDigits d = new DataDigits(H("qty", 2, "price", 3, "qtyround", "r", "priceround", "S", "disround", "?"));
            Assert.Equal("2,3,3,4,Ceiling,Floor,Floor,Normal,Normal", string.Join(",", d.Digits_Qty, d.Digits_Price,
                d.Digits_Total, d.Digits_Cost, d.Digits_QtyRound, d.Digits_PriceRound, d.Digits_TotalRound, d.Digits_CostRound, d.Digits_DiscountRound));
        }

        [Fact]
        public void Json_RoundTrip()
        {
            // Keys come back lower-cased, so "Name" and "Qty" are read as "name" and "qty".
            string json = JsonConvertUtils.ConvertHashObjectToJsonStr(H("Name", "衬衫", "Qty", 2));
            IHashObject back = JsonConvertUtils.ConvertJsonStrToHashObject(json);
            Assert.Equal("衬衫", back["name"]);
            Assert.Equal(2, back.GetValue<int>("qty"));
            // The list variant takes a JSON object and returns it as a one-element list under
            // "lstdata".
            IHashObject ret = JsonConvertUtils.ConvertJsonStrToHashObjectList("{\"A\":1}");
            Assert.Equal(1, ret.GetValue<IHashObjectList>("lstdata").Single().GetValue<int>("a"));
        }

        /// <summary>
        /// The list variant reports a refusal by return value, with returndata -1 and a message.
        /// The single-object variant throws an Exception carrying the same message.
        /// </summary>
        [Theory]
        [InlineData("", "请传入字符串参数")]
        [InlineData("{bad", "传入的JSON字符串格式不正确")]
        [InlineData("[]", "传入的JSON字符串格式不正确")]
        public void Json_BadInput_Refused(string json, string message)
        {
            IHashObject ret = JsonConvertUtils.ConvertJsonStrToHashObjectList(json);
            Assert.Equal(-1, ret["returndata"]);
            Assert.Equal(message, ret["returnmessage"]);
            Assert.Equal(message, Assert.Throws<Exception>(() => JsonConvertUtils.ConvertJsonStrToHashObject(json)).Message);
        }

        /// <summary>
        /// The field "na]me" checks that a closing bracket is doubled inside the brackets, with
        /// "t." prefixed. Operator 0 doubles quotes (O'K becomes 'O''K'), 53 is a contains match,
        /// and 12 trims " 1.50 " to &gt;=1.50. Operators 11 and 22 on dates join &gt; and &lt;=
        /// with And, writing dates in ISO form. An enum with no operator becomes an in list, and
        /// boolean true becomes =1. A number with no operator yields no clause.
        /// </summary>
        [Theory]
        [InlineData("s", "0", "O'K", "", "", " t.[na]]me]='O''K' ")]
        [InlineData("s", "53", "衫", "", "", " t.[na]]me] like '%衫%' ")]
        [InlineData("n", "12", " 1.50 ", "", "", " t.[na]]me]>=1.50 ")]
        [InlineData("d", "11", "2024-01-02", "22", "'2024-02-01'", " t.[na]]me]>'2024-01-02T00:00:00.000'  And  t.[na]]me]<='2024-02-01T00:00:00.000' ")]
        [InlineData("e", "", "1, 'a''b',x", "", "", " t.[na]]me] in (1,'a''b','x') ")]
        [InlineData("b", "", "true", "", "", " t.[na]]me]=1 ")]
        [InlineData("n", "", "5", "", "", "")]
        public void UserField_WhereSql(string type, string oper1, string value1, string oper2, string value2, string expected)
        {
            IHashObject cond = H("field", "na]me", "datatype", type, "oper1", oper1, "value1", value1, "oper2", oper2, "value2", value2);
            Assert.Equal(expected, UserFieldUtils.UserField_GetWhereSql(cond, "t."));
        }

        /// <summary>
        /// Each bad condition throws with its own message: no field, an empty or unknown data type,
        /// a value that is not a plain number, or a date that is not a date.
        /// </summary>
        [Theory]
        [InlineData("", "s", "a", "未含有自定义字段列")]
        [InlineData("f", "", "a", "自定义字段列数据类型未定义")]
        [InlineData("f", "x", "a", "自定义字段列数据类型未定义")]
        [InlineData("f", "n", "1 or 1=1", "自定义字段列数值格式不正确")]
        [InlineData("f", "d", "1' or '1'='1", "自定义字段列日期格式不正确")]
        public void UserField_WhereSql_RefusesBadInput(string field, string type, string value, string message)
        {
            IHashObject cond = H("field", field, "datatype", type, "oper1", "11", "value1", value);
            Assert.Equal(message, Assert.Throws<Exception>(() => UserFieldUtils.UserField_GetWhereSql(cond)).Message);
        }

        [Fact]
        public void UserField_OperatorsAndField()
        {
            // Items are written as code=name joined by commas, and an empty array yields null.
            Assert.Equal("0=等于,53=全模糊", UserFieldUtils.DataOper_GetListItem(new[] { UserFieldUtils.EnumDataOper.等于, UserFieldUtils.EnumDataOper.全模糊 }));
            Assert.Null(UserFieldUtils.DataOper_GetListItem(new UserFieldUtils.EnumDataOper[0]));
            UserFieldUtils.UserField field = UserFieldUtils.UserField_GetFromHashObject(H("field", "color", "datatype", "e"));
            Assert.Equal("color", field.Field);
            Assert.Equal(UserFieldUtils.EnumDataType.枚举型, field.DataType);
            Assert.Null(UserFieldUtils.UserField_GetFromHashObject(H("field", "color")));
        }

        [Fact]
        public void DataUtils_ListTableXml_RoundTrip()
        {
            IList list = new List<object> { H("Id", 1, "Name", "A&B", "No", "01"), H("Id", 2, "Name", null, "No", "0102") };
            DataTable table = DataUtils.ConvertListToDataTable(list);
            table.TableName = "goods";
            string[] min = DataUtils.DataTableToXml_Min(table);
            // The minimal XML form is a string array: the table name, then the lower-cased column
            // names joined by commas, then the rows.
            Assert.Equal(new[] { "goods", "id,name,no" }, min.Take(2));
            // Columns are numbered by position inside a t element, and text is XML-escaped.
            Assert.Contains("<t><0>1</0><1>A&amp;B</1>", min[2]);
            IList back = DataUtils.XmlToList(min);
            // Reading back unescapes the text, but the null name returns as an empty string, hence
            // the trailing empty item.
            Assert.Equal("1|A&B|2|", string.Join("|", back.Cast<IHashObject>().SelectMany(h => new[] { h["id"], h["name"] })));
            Assert.Null(((IHashObject)DataUtils.ConvertDataTableToList(table)[1])["name"]);
            Assert.Equal("0102", DataUtils.ConvertRowsToTable(table.Select("Id = '2'")).Rows.Cast<DataRow>().Single()["No"]);
            // Names are indented by the depth of their code: "01" stays as it is, and "0102", one
            // level below, gains one full-width space.
            IList tree = (IList)DataUtils.AddPreSpaceByNo(new List<object> { H("n", "A", "no", "01"), H("n", "B", "no", "0102") }, "n", "no");
            Assert.Equal("A|　B", string.Join("|", tree.Cast<IHashObject>().Select(h => h["n"])));
        }

        [Fact]
        public void DataUtils_XmlHashObject_RoundTrip()
        {
            IHashObject xml = DataUtils.XmlToHashObject(DataUtils.HashObjectToXmlStr(H("return_code", "SUCCESS", "Total", 12)));
            // Values come back as text, so 12 is read as "12". Keys are lower-cased and keep their
            // order under the root element "xml".
            Assert.Equal("SUCCESS|12", string.Join("|", ((IHashObject)xml["xml"]).Values));
            Assert.Equal("total", ((IHashObject)xml["xml"]).Keys.Last());
        }

        /// <summary>
        /// An unclosed root, and a document with a declaration, both make XmlToHashObject return
        /// null rather than throw.
        /// </summary>
        [Theory]
        [InlineData("<xml><a>1</a>")]
        [InlineData("<?xml version=\"1.0\"?><xml><a>1</a></xml>")]
        public void DataUtils_XmlToHashObject_RefusesBadXml(string xml)
        {
            Assert.Null(DataUtils.XmlToHashObject(xml));
        }

        [Fact]
        public void NotNullUserID_WithNoSessionUserOrCookie_AsksForALogin()
        {
            TestEnv.NewContext();
            // With no session user or cookie, NotNullUserID throws rather than returning empty.
            Assert.StartsWith("请点击登录", Assert.Throws<Exception>(() => AppUtils.UserInfo.NotNullUserID).Message);
        }

        [Fact]
        public void DataUtils_ListQueries()
        {
            IList list = new List<object> { H("a", 1, "q", 5m), H("a", 2, "q", 8m), H("a", 3, "q", null) };
            // The filter q > 5 keeps only the row with 8, and the row with a null q is dropped.
            IList kept = DataUtils.GetListFilter(list, new List<object> { H("key", "q", "value", 5, "oper", ">") });
            Assert.Equal(2, ((IHashObject)kept.Cast<object>().Single())["a"]);
            // Arguments are list, key, value and start index. The text "2" matches the integer 2
            // at index 1, and a search for 1 from index 1 gives -1.
            Assert.Equal(1, DataUtils.GetListIndex(list, "a", "2", 0));
            Assert.Equal(-1, DataUtils.GetListIndex(list, "a", 1, 1));
            Assert.Equal(2, DataUtils.GetListIndex(list, "q", null, 0));
            // ChangeListKey returns renamed copies, with the renamed key moved to the end. The
            // original rows still end with "q".
            IList renamed = DataUtils.ChangeListKey(list, "q", "qty");
            Assert.Equal("qty,5,q", string.Join(",", ((IHashObject)renamed[0]).Keys.Last(), ((IHashObject)renamed[0])["qty"], ((IHashObject)list[0]).Keys.Last()));
            Assert.Equal(new[] { "a" }, ((IHashObject)DataUtils.GetListPartKeys(list, new[] { "a" })[2]).Keys);
            // HashObjectUnite adds the keys missing from the first object. The flag decides
            // whether a shared key keeps the first value (1) or takes the second (9).
            Assert.Equal("1,2", string.Join(",", DataUtils.HashObjectUnite(H("a", 1), H("a", 9, "b", 2), false).Values));
            Assert.Equal("9,2", string.Join(",", DataUtils.HashObjectUnite(H("a", 1), H("a", 9, "b", 2), true).Values));
            string diff;
            Assert.False(DataUtils.ObjectCompare(H("a", 1, "l", new List<object> { 1, 2 }), H("a", 1, "l", new List<object> { 1, 3 }), out diff));
            Assert.Equal("l:", diff);
            Assert.True(DataUtils.ObjectCompare(H("a", null), H("a", ""), out diff));
            // Only the listed keys are compared, and the text "1" equals the number 1, so the
            // differing b is ignored.
            Assert.True(DataUtils.CompareData(H("a", 1, "b", 2), H("a", "1", "b", 3), new[] { "a" }));
            Assert.Equal("等于=0", string.Join("=", ((IHashObject)DataUtils.EnumToList(UserFieldUtils.EnumDataOper.包含)[0]).Values));
            Assert.Equal("需要处理的列表对象非IHashObject对象。", Assert.Throws<Exception>(() => DataUtils.GetListPartKeys(new List<object> { 1 }, new[] { "a" })).Message);
        }
    }
}

/*
 * Converts between DataRow and DataTable data, lists of IHashObject key-value objects, and XML
 * strings, and adds helpers that copy, project, rename, search, filter, compare and indent such
 * lists. The table-to-object conversions all go through ConvertDataRowToHashObject, so keys taken
 * from columns come out lowercased. DataTableToXml_Min and XmlToList work as a pair: the first
 * shortens tag names to column indexes and returns a three-item array of table name, column list
 * and XML, and the second reverses those replacements from the same array. ObjectCompare recurses
 * through nested hash objects and lists, and ListCopy is built on HashObjectPartKeys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Carpa.Web.Script;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace NorvoDor.Utils
{
    /// <summary>
    /// 数据转换工具类
    /// </summary>
    [Serializable]
    public static class DataUtils
    {
        /// <summary>
        /// 把数据行DataRow转换成IHashObject对象
        /// </summary>
        /// <param name="Row"></param>
        /// <returns></returns>
        public static IHashObject ConvertDataRowToHashObject(this DataRow Row)
        {
            // A null row, or one detached from any table, yields an empty object instead of
            // throwing.
            if(Row == null || Row.Table == null) return new HashObject();
            DataColumnCollection columns= Row.Table.Columns;
            string[] columnsKeys = new string[columns.Count];
            // Keys are lowercased column names, so lookups on the result must use lowercase, for
            // example "goodsid" for a column named GoodsID.
            for(int i=0;i<columns.Count;i++)columnsKeys[i] = columns[i].ColumnName.ToLower();

            object[] Values = new object[columns.Count];
            Row.ItemArray.CopyTo(Values, 0);
            //需要处理空的字段。
            Values = Values.Select(d => (d is System.DBNull) ? null : d).ToArray();

            // Keys and values are both built in column order, so position i of each array belongs
            // to the same column.
            return new HashObject(columnsKeys, Values);
        }

        /// <summary>
        /// 转换表对象为列表对象：每一行数据转换为IHashObject对象次行数据的key-value键值对
        /// </summary>
        /// <param name="Table"></param>
        /// <returns></returns>
        public static IList ConvertDataTableToList(DataTable Table)
        {
            // A null table gives an empty List<object> whose items are the IHashObject rows.
            IList Result = new List<object>();
            if (Table == null) return Result;
            foreach (DataRow row in Table.Rows)
            {
                Result.Add(ConvertDataRowToHashObject(row));
            }
            return Result;
        }

        /// <summary>
        /// 转换dataTable到List<IHashObject>
        /// </summary>
        /// <param name="Table"></param>
        /// <returns></returns>
        public static IHashObjectList ConvertDataTableToHashObjectList(this DataTable Table)
        {
            // Same as ConvertDataTableToList but returns an IHashObjectList. It is also callable
            // as an extension method on DataTable.
            IHashObjectList Result = new HashObjectList();
            if (Table == null) return Result;
            foreach (DataRow row in Table.Rows)
            {
                Result.Add(ConvertDataRowToHashObject(row));
            }
            return Result;
        }

        /// <summary>
        /// 转换IList作为转换表对象，从IList中获取DataTable的表内容
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static DataTable ConvertListToDataTable(IList list)
        {
            DataTable Table = new DataTable();
            // An empty list, or one whose first item is not an IHashObject, gives a table with no
            // columns.
            if (list == null || list.Count==0 || !(list[0] is IHashObject)) return Table;
            // Columns come only from the first item's keys. A key missing in a later item becomes
            // null, extra keys in later items are dropped, and a later item that is not an
            // IHashObject throws InvalidCastException in the loop below.
            string[] Cols = new string[(list[0] as IHashObject).Keys.Count];
            (list[0] as IHashObject).Keys.CopyTo(Cols, 0);
            foreach (String ColsCol in Cols)
            {
                // Columns added by name alone get the DataTable default type, string.
                Table.Columns.Add(ColsCol);
            }
            foreach (IHashObject obj in list)
            {
                DataRow dr = Table.NewRow();
                foreach (String ColsCol in Cols)
                {
                    dr[ColsCol] = obj.GetValue<object>(ColsCol, null);
                }
                Table.Rows.Add(dr);
            }

            return Table;
        }

        /// <summary>
        /// 把数据行集合转换成表
        /// </summary>
        /// <param name="Rows"></param>
        /// <returns></returns>
        public static DataTable ConvertRowsToTable(DataRow[] Rows)
        {
            DataTable Result = new DataTable();
            // An empty array gives a table with no schema. A null array throws.
            if (Rows.Length == 0) return Result;
            // The schema is cloned from the first row's table, and ImportRow copies each row's
            // values into it.
            Result = Rows[0].Table.Clone();
            foreach (DataRow Row in Rows)
            {
                Result.ImportRow(Row);
            }
            return Result;
        }

        /// <summary>
        /// 转换DataTable为Xml格式的数据集合
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static string DataTableToXml(DataTable dt)
        {
            StringWriter sw = new StringWriter();
            XmlWriter xw = XmlWriter.Create(sw);
            // WriteXml emits one element per row named after the table, with one child element per
            // column.
            dt.WriteXml(xw);

            string result = sw.ToString();

            //需要把所有的节点替换为小写
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                String colName = dt.Columns[i].ColumnName;
                // Plain text replacement that matches only tags written exactly as "<Name>" and
                // "</Name>", with no attributes or whitespace.
                result = result.Replace("<" + colName + ">", "<" + colName.ToLower() + ">");
                result = result.Replace("</" + colName + ">", "</" + colName.ToLower() + ">");
            }

            return result;
        }

        /// <summary>
        /// 转换节点名，字段名为源code，返回替换名。
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static string[] DataTableToXml_Min(DataTable dt)
        {
            // Example: table "Goods" with columns ID and Name produces the column list "id,name"
            // and turns "<Goods><id>1</id><name>a</name></Goods>" into "<t><0>1</0><1>a</1></t>".
            // Numeric tags are not valid XML names, so the text is only readable after XmlToList
            // reverses them.
            string TableName = dt.TableName;
            string sXml = DataUtils.DataTableToXml(dt);
            string cols = "";

            for (int i = 0; i < dt.Columns.Count; i++)
                cols += dt.Columns[i].ColumnName.ToLower() + ",";
            // Drops the trailing comma. A table with no columns leaves cols empty, and Substring
            // with length -1 throws ArgumentOutOfRangeException.
            cols = cols.Substring(0, cols.Length - 1);

            sXml = sXml.Replace("<" + TableName + ">", "<t>");
            sXml = sXml.Replace("</" + TableName + ">", "</t>");
           
            string[] arrcols =cols.Split(',');
            for (int i = 0; i < arrcols.Count(); i++)
            {
                String strcol = arrcols[i];
                // Index i here is the column's position in cols, which is what XmlToList relies on
                // to restore the names.
                sXml = sXml.Replace("<" + strcol + ">", "<" + i.ToString() + ">");
                sXml = sXml.Replace("</" + strcol + ">", "</" + i.ToString() + ">");
            }

            return new string[]{ TableName, cols, sXml };
        }

        /// <summary>
        /// 转换Xml数据集合为List对象
        /// </summary>
        /// <param name="arrStr"></param>
        /// <returns></returns>
        public static IList XmlToList(string[] arrStr)
        {
            // Expects the three-item array produced by DataTableToXml_Min, in the same order of
            // table name, column list and XML.
            string TableName = arrStr[0];
            string cols = arrStr[1];
            string xml = arrStr[2];

            string[] arrcols = cols.Split(',');
            xml = xml.Replace("<t>", "<" + TableName + ">");
            xml = xml.Replace("</t>", "</" + TableName + ">");

            for (int i = 0; i < arrcols.Length; i++)
            {
                String strcol = arrcols[i];
                // Comparing "<1>" with "<10>" needs no special order, because the closing ">"
                // keeps one index from matching the start of another.
                xml = xml.Replace("<" + i.ToString() + ">", "<" + strcol + ">");
                xml = xml.Replace("</" + i.ToString() + ">", "</" + strcol + ">");
            }

            XmlReader reader = XmlReader.Create(new StringReader(xml));
            XElement root = XElement.Load(reader);
            // Only direct children named after the table are treated as rows.
            IEnumerable<XElement> elements = root.Elements(TableName);
            IList Result = new List<object>();
            foreach (XElement element in elements)
            {                
                IHashObject values = new HashObject();
                foreach (string k in arrcols)
                {
                    // Every value is the element's text as a string, or null when the column's
                    // element is absent, so numbers come back as strings such as "1".
                    values[k] = element.Element(k) == null ? null : element.Element(k).Value;
                }
                Result.Add(values);
            }
            return Result;
        }

        /// <summary>
        /// 把Xml集合转换成IHashObject对象（可能某些第三方的程序接口会使用到Xml格式的交互协议）
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static IHashObject XmlToHashObject(string xml)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            try
            {
                // Malformed XML returns null instead of throwing.
                xmlDoc.LoadXml(xml);
            }
            catch
            {
                return null;
            }
            // The document must have exactly one child node, and an XML declaration or a top-level
            // comment counts as one. "<?xml version="1.0"?><root/>" therefore returns null.
            if (xmlDoc.ChildNodes.Count != 1) return null;
            //判断是否有父节点。目前必须是只有一个父节点的
            return XmlNodesToHashObject(xmlDoc.ChildNodes);
        }

        /// <summary>
        /// 转换XmlNode节点集合为IHashObject对象
        /// </summary>
        /// <param name="xmlNodeList"></param>
        /// <returns></returns>
        public static IHashObject XmlNodesToHashObject(XmlNodeList xmlNodeList)
        {
            IHashObject obj = new HashObject();
            foreach (XmlNode node in xmlNodeList)
            {
                // Only nodes with more than one child node become nested objects. A node with
                // exactly one child element is flattened to its inner text, so "<a><b>x</b></a>"
                // gives {"a": "x"}.
                if (node.ChildNodes.Count > 1)
                {
                    obj.Add(node.Name.ToLower(), XmlNodesToHashObject(node.ChildNodes));
                }
                else
                {
                    // Text nodes among several children are stored under the key "#text", and
                    // CDATA sections under "#cdata-section".
                    obj.Add(node.Name.ToLower(), node.InnerText);
                }
            }
            return obj;
        }//XmlNodesToHashObject

        /// <summary>
        /// 把IHashObject转换成字符串，作为以通讯信息传递的数据。
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string HashObjectToXmlStr(IHashObject obj)
        {
            // Output wraps each value in CDATA under an <xml> root. Read back with
            // XmlToHashObject, {"a": 1, "b": 2} becomes {"xml": {"a": "1", "b": "2"}}, but a
            // single key becomes {"xml": "1"} because a lone child is flattened.
            string sXml = "<xml>";
            foreach (string k in obj.Keys)
            {
                // A null value throws NullReferenceException here. Keys are written as tag names
                // unchanged.
                string V = obj.GetValue<object>(k).ToString();
                sXml += "<" + k + "><![CDATA[" + V + "]]></" + k + ">";
            }
            sXml += "</xml>";
            return sXml;
        }//HashObjectToXmlStr

        /// <summary>
        /// 复制一个List<IHashObject>的List对象（复制每一个IHashObject对象）
        /// </summary>
        /// <param name="lstData"></param>
        /// <returns></returns>
        public static IList ListCopy(List<IHashObject> lstData)
        {
            // A null list returns null. Each item is rebuilt through HashObjectPartKeys with all
            // of its own keys, which gives new HashObject instances with the same key order.
            if (lstData == null) return null;
            IList Result = new List<IHashObject>();
            foreach (IHashObject obj in lstData)
            {
                Result.Add(HashObjectPartKeys(obj, obj.Keys.ToArray()));
            }
            return Result;
        }

        /// <summary>
        /// 把ILIST集合转换成Object[]类型数组
        /// </summary>
        /// <param name="lstData"></param>
        /// <returns></returns>
        public static object[] ListToArray(IList lstData)
        {
            if (lstData == null) return null;
            object[] Result = new object[lstData.Count];
            lstData.CopyTo(Result, 0);
            return Result;
        }

        /// <summary>
        /// 得到指定IList集合中的IHashObject集合对象中对应的Keys列表
        /// </summary>
        /// <param name="lstData">数据集合</param>
        /// <param name="arrKeys">指定要取得的Key-Value列表</param>
        /// <returns>返回符合指定条件的集合</returns>
        public static IList GetListPartKeys(IList lstData, string[] arrKeys)
        {
            // Only the first item's type is checked. An empty list returns an empty List<object>,
            // and a null list throws.
            if(lstData.Count==0) return new List<object>();
            if(!(lstData[0] is IHashObject))throw new Exception("需要处理的列表对象非IHashObject对象。");
            // Items keep only the keys listed in arrKeys, matched exactly and case-sensitively.
            // Listed keys an item lacks are not added, so [{a:1,b:2}] with ["a","c"] gives
            // [{a:1}].
            var ResultQ = ListToArray(lstData).AsEnumerable().Select(d => new HashObject(
                (d as IHashObject).Where(o => arrKeys.Contains(o.Key)).Select(o => o.Key).ToArray(),
                (d as IHashObject).Where(o => arrKeys.Contains(o.Key)).Select(o => o.Value).ToArray()));
            return ResultQ.ToList();
        }

        /// <summary>
        /// 修改指定List集合中的Keys的名称
        /// </summary>
        /// <param name="lstData"></param>
        /// <param name="strOldKey"></param>
        /// <param name="strNewKey"></param>
        /// <returns></returns>
        public static IList ChangeListKey(IList lstData, string strOldKey, string strNewKey)
        {
            IList Result = new List<object>();
            foreach (IHashObject obj in lstData)
            {
                // Every item is cloned, so the objects in the input list are not renamed.
                IHashObject newObj = obj.Clone();
                // An item without strOldKey is copied unchanged. If strNewKey already exists, its
                // value is overwritten by the old key's value.
                if (newObj.ContainsKey(strOldKey) && strOldKey != strNewKey)
                {
                    newObj[strNewKey] = newObj[strOldKey];
                    newObj.Remove(strOldKey);
                }
                Result.Add(newObj);
            }
            return Result;
        }

        /// <summary>
        /// 搜索集合中的元素中指定查询条件的下标索引
        /// </summary>
        /// <param name="lstData">数据来源集合</param>
        /// <param name="Key">指定的Key值</param>
        /// <param name="Value">指定的value值</param>
        /// <param name="nStartIndex">搜索的开始下标</param>
        /// <returns>返回下标序号，不存在返回-1</returns>
        public static int GetListIndex(IList lstData, string Key, object Value, int nStartIndex)
        {
            if (lstData == null || lstData.Count == 0) return -1;
            // A start index past the end returns -1, and a start index equal to Count finds
            // nothing.
            if (lstData.Count < nStartIndex) return -1;
            foreach (IHashObject data in lstData)
            {
                // Positions come from IndexOf, which returns the first equal item. A repeated
                // reference at or after nStartIndex whose first copy lies before it is therefore
                // skipped.
                if (lstData.IndexOf(data) < nStartIndex) continue;
                if (!data.ContainsKey(Key)) continue;
                // A key that holds null matches a null Value.
                if (data[Key] == null && Value == null)
                    return lstData.IndexOf(data);
                // A null on one side only is no match. Otherwise values are compared as strings,
                // for example 1 and "1" match.
                if (data[Key] == null || Value == null) continue;
                if (data.GetValue<object>(Key).ToString().Equals(Value.ToString()))
                    return lstData.IndexOf(data);
            }
            return -1;
        }

        /// <summary>
        /// 集合数据过滤
        /// </summary>
        /// <param name="lstData"></param>
        /// <param name="lstFilter"></param>
        /// <returns></returns>
        public static IList GetListFilter(IList lstData, IList lstFilter)
        {
            // Each filter item supplies "key", "value", "oper" and "tostringoper". An object is
            // kept only if it passes every filter, so an empty filter list keeps a clone of every
            // object.
            IList Result = new List<object>();
            foreach (IHashObject obj in lstData)
            {
                bool flag = true;
                foreach (IHashObject item in lstFilter)
                {
                    object objValue = obj.GetValue<object>(item.GetValue<string>("key"));
                    object objFilterValue = item.GetValue<object>("value");
                    string oper = item.GetValue<string>("oper");
                    bool blnToString = item.GetValue<bool>("tostringoper", false);
                    //过滤类型= , >=, >, <, <=
                    if (oper.Equals("="))
                    {
                        // Both values null counts as a match for "=".
                        if (objValue == null && objFilterValue == null)
                        { continue; }
                        else
                        {
                            // A null on one side is compared as "". With tostringoper set, a null
                            // value therefore equals a filter value of "".
                            objValue = (objValue == null ? "" : objValue);
                            objFilterValue = (objFilterValue == null ? "" : objFilterValue);
                            // Without tostringoper, Equals also compares types: an int 1 does not
                            // match a long 1, while with tostringoper both become "1" and match.
                            if ((blnToString ? !objValue.ToString().Equals(objFilterValue.ToString()) : !objValue.Equals(objFilterValue)))
                            {
                                flag = false;
                                break;
                            }
                        }
                    }
                    // An oper other than "=" and these four matches no branch, so that filter
                    // never excludes anything.
                    if (oper.Equals(">=") || oper.Equals(">") || oper.Equals("<") || oper.Equals("<="))
                    {
                        if (objValue == null || objFilterValue == null)
                        {
                            flag = false;
                            break;
                        }
                        // The filter value must be a double, decimal, Int16, Int32 or Int64; any
                        // other type, such as a string or float, excludes the object. The object's
                        // value goes through Convert.ToDecimal, so "5" compares numerically and a
                        // non-numeric string throws FormatException.
                        if (objFilterValue.GetType() == typeof(Double) ||
                            objFilterValue.GetType() == typeof(decimal) ||
                            objFilterValue.GetType() == typeof(Int16) ||
                            objFilterValue.GetType() == typeof(Int32) ||
                            objFilterValue.GetType() == typeof(Int64))
                        {
                            if (
                                (oper.Equals(">=") && Convert.ToDecimal(objValue) >= Convert.ToDecimal(objFilterValue)) ||
                                (oper.Equals(">") && Convert.ToDecimal(objValue) > Convert.ToDecimal(objFilterValue)) ||
                                (oper.Equals("<") && Convert.ToDecimal(objValue) < Convert.ToDecimal(objFilterValue)) ||
                                (oper.Equals("<=") && Convert.ToDecimal(objValue) <= Convert.ToDecimal(objFilterValue))
                                )
                            {
                                continue;
                            }
                        }
                        flag = false;
                        break;
                    }
                }
                if (!flag) continue;
                // Kept objects are cloned, so the result does not share objects with lstData.
                Result.Add(obj.Clone());
            }
            return Result;
        }

        /// <summary>
        /// 比较两个数据对象是否相等
        /// </summary>
        /// <param name="objData1"></param>
        /// <param name="objData2"></param>
        /// <param name="lstKey"></param>
        /// <returns></returns>
        public static bool CompareData(IHashObject objData1, IHashObject objData2, IList<string> lstKey)
        {
            foreach (String strKey in lstKey)
                if (objData1.GetValue<string>(strKey, "") != objData2.GetValue<string>(strKey, ""))return false;
            return true;
        }

        /// <summary>
        /// 合并两个IHashObject对象集合中的内容
        /// </summary>
        /// <param name="objTarget">目标IHashObject对象</param>
        /// <param name="objSource">原数据IHashObject对象</param>
        /// <param name="IsReplaceExists">是否需要覆盖已有的对象</param>
        /// <returns></returns>
        public static IHashObject HashObjectUnite(IHashObject objTarget, IHashObject objSource, bool IsReplaceExists)
        {
            // Starts from a clone, so objTarget itself is never changed.
            IHashObject objResult = objTarget.Clone();
            foreach (string key in objSource.Keys)
                if (!objTarget.ContainsKey(key) || IsReplaceExists)
                    if(objSource[key]!=null)objResult[key] = objSource[key];
            return objResult;
        }

        /// <summary>
        /// 挑选固定属性的对象
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="arrKeys"></param>
        /// <returns></returns>
        public static IHashObject HashObjectPartKeys(IHashObject obj, string[] arrKeys)
        {
            // Key order follows obj. Both selections walk obj in the same order, which keeps the
            // key and value arrays aligned, and entries of arrKeys that obj lacks are not added.
            if (obj is null) return null;
            return new HashObject(
                obj.Where(o => arrKeys.Contains(o.Key)).Select(o => o.Key).ToArray(),
                obj.Where(o => arrKeys.Contains(o.Key)).Select(o => o.Value).ToArray());
        }

        /// <summary>
        /// 把Enum枚举元素转换成Key-Value形式的列表。Key=Name,Value=Number
        /// </summary>
        /// <param name="em"></param>
        /// <returns></returns>
        public static IList EnumToList(Enum em)
        {
            IList Result = new List<object>();
            // em is used only for its type, so any member of the enum gives the same list.
            Type type = em.GetType();
            Array IntValues = Enum.GetValues(type);
            // Unboxing to int only works for enums with an int underlying type; other underlying
            // types throw InvalidCastException. For DataDigits.RoundMode the result is
            // [{enumname:"Normal",enumvalue:0},{enumname:"Ceiling",enumvalue:1},{enumname:"Floor",enumvalue:2}].
            foreach (int val in IntValues)
            {
                Result.Add(new HashObject(
                    new string[] { "enumname", "enumvalue" }, 
                    new object[] { Enum.GetName(type, val), val }
                    ));
            }
            return Result;
        }

        /// <summary>
        /// 比较两个对象，逐一判断值，如果obj1与obj2相等返回true，不相等返回false
        /// </summary>
        /// <param name="obj1"></param>
        /// <param name="obj2"></param>
        /// <param name="ReturnDiffKey"></param>
        /// <returns></returns>
        public static bool ObjectCompare(object obj1, object obj2 , out string ReturnDiffKey)
        {
            ReturnDiffKey = "";
            // null and an empty string count as equal, on either side.
            if (obj1 == null && obj2 == null)
                return true;
            else if (obj1 == null && obj2 != null)
            {
                if ((obj2 is string) && string.IsNullOrEmpty(obj2.ToString()))
                    return true;
                else
                    return false;
            }
            else if (obj1 != null && obj2 == null)
            { 
                if ((obj1 is string) && string.IsNullOrEmpty(obj1.ToString()))
                    return true;
                else
                    return false;
            }
            else
            {
                if (obj1 is IHashObject && obj2 is IHashObject)
                {
                    //处理key数量与key名称是否相同
                    if ((obj1 as IHashObject).Keys.Count() != (obj2 as IHashObject).Keys.Count())
                        return false;
                    // The join counts obj1 keys also present in obj2. Together with the equal key
                    // counts, this means both objects hold the same key set.
                    var result = (obj1 as IHashObject).Keys.Join((obj2 as IHashObject).Keys, k1 => k1, k2 => k2, (k1, k2) => k1);
                    if ((obj1 as IHashObject).Keys.Count() != result.Count())
                        return false;
                    foreach (var key in (obj1 as IHashObject).Keys)
                    {
                        object v1 = (obj1 as IHashObject).GetValue<object>(key);
                        object v2 = (obj2 as IHashObject).GetValue<object>(key);
                        //递归
                        if (!ObjectCompare(v1, v2, out ReturnDiffKey))
                        {
                            // ReturnDiffKey builds a path from the outside in: a difference at a.b
                            // yields "a:b:", because the innermost differing value adds an empty
                            // suffix.
                            ReturnDiffKey = key + ":" + ReturnDiffKey;
                            return false;
                        }
                    }
                }
                //处理两者类型不一致问题
                if (obj1.GetType() != obj2.GetType())
                    return false;
                //处理是IList类型的递归
                if (obj1 is IList)
                {
                    IList il1 = obj1 as IList;
                    IList il2 = obj2 as IList;
                    if (il1.Count != il2.Count)
                        return false;
                    else
                    {
                        // List elements are compared in order. ReturnDiffKey carries only the
                        // inner key path, with no list index.
                        for (int i = 0; i < il1.Count; i++)
                        {
                            object v1 = il1[i];
                            object v2 = il2[i];
                            //递归
                            if (!ObjectCompare(v1, v2, out ReturnDiffKey))
                                return false;
                        }
                        return true;
                    }
                }
                //单一变量类型判断
                if (obj1.ToString() != obj2.ToString())
                    return false;
                return true;
            }
        }

        /// <summary>
        /// 给数据列表中数据名称添加对应不同等级的缩进空格的空前缀
        /// </summary>
        /// <param name="DataList"></param>
        /// <param name="NameField"></param>
        /// <param name="NoField"></param>
        /// <returns></returns>
        public static Object AddPreSpaceByNo(Object DataList, string NameField, string NoField)
        {
            // The prefix is a run of full-width spaces, and one space is added per indent level. A
            // depth beyond its length throws ArgumentOutOfRangeException.
            string preSpace = "　　　　　　　　　　　　　　　　　　　　";
            int minlen = 9999;
            if (DataList is DataTable)
            {
                DataTable dt = (DataList as DataTable);
                foreach (DataRow row in dt.Rows)
                {
                    // The shortest non-empty code sets the unit length. DBNull cells read as ""
                    // and do not count.
                    if (!string.IsNullOrEmpty(row[NoField].ToString()) && row[NoField].ToString().Length < minlen)
                        minlen = row[NoField].ToString().Length;
                }
                foreach (DataRow row in dt.Rows)
                {
                    string name = row[NameField].ToString();
                    string catno = row[NoField].ToString();
                    // Integer division: with shortest code "01", the codes "0101", "010102" and
                    // "01234" give depths 1, 2 and 1. An empty code gives -1, and Substring with
                    // length -1 throws.
                    int depth = catno.Length / minlen - 1;
                    name = preSpace.Substring(0, depth) + name;
                    // Rows are changed in place, and the same table object is returned.
                    row.SetField<String>(NameField, name);
                }
                return dt;
            }
            else if (DataList is IList)
            {
                IList il = (DataList as IList);
                // Each list item must be an IHashObject, and items are changed in place. Any
                // DataList that is neither a DataTable nor an IList returns null.
                foreach (IHashObject row in il)
                {
                    if (!string.IsNullOrEmpty(row.GetValue<string>(NoField, "")) && row.GetValue<string>(NoField, "").Length < minlen)
                        minlen = row.GetValue<string>(NoField, "").Length;
                }
                foreach (IHashObject row in il)
                {
                    string name = row.GetValue<string>(NameField, "");
                    string catno = row.GetValue<string>(NoField, "");
                    int depth = catno.Length / minlen - 1;
                    name = preSpace.Substring(0, depth) + name;
                    row[NameField] = name;
                }
                return il;
            }
            else
                return null;

        }


    }
}

/*
 * Produces paged goods listings and adds goods to the cart in batches. The two public pager
 * methods parse the requested page, open a DbHelper and call GetGoodsListAndAttr. That method has
 * GetGoodsList turn the request into a query object for GoodsListData, then attaches attribute
 * details under "attr" when the result carries a "qryid". The pager methods then add the total and
 * current page numbers. The fast-order variant also gathers each row's ptypeid to attach SKU
 * counts, and any exception during the query becomes an error return object.
 */
using System;
using NorvoDor.Utils;
using Carpa.Web;
using Carpa.Web.Script;
using NorvoDor.B2B.DAL.GoodsBase;

using NorvoDor.B2B.Web.SysUtils;

namespace NorvoDor.B2B.Web.Business
{
    public class GoodsListBusiness
    {
        /// <summary>
        /// Created on the first GetInstance call and reused afterwards.
        /// </summary>
        private static GoodsListBusiness business = null;

        public static GoodsListBusiness GetInstance()
        {
            if (business == null) business = new GoodsListBusiness();
            return business;
        }

        /// <summary>
        /// The page number comes from "p"; a missing, empty, non-numeric, zero or negative value falls
        /// back to page 1. Query errors come back as a return object carrying the exception message instead
        /// of being thrown.
        /// </summary>
        public IHashObject GetGoodsListPagerData(IHashObject Params, int pagesize, bool isAttr)
        {
            string page = "1";
            if (Params.ContainsKey("p") && !string.IsNullOrEmpty(Params.GetValue<string>("p", "")))
            {
                page = Params.GetValue<string>("p");
            }
            // For example, "3" gives page 3, while "abc", "0" or "-2" give page 1.
            int pageindex = int.TryParse(page, out int parsed) && parsed >= 1 ? parsed : 1;

            using (DbHelper db = AppUtils.CreateDbHelper(""))
            {
                try
                {
                    IHashObject rel = GetGoodsListAndAttr(db, Params, pageindex, pagesize, isAttr);

                    
                    // allpage comes from PagerUtils.CalculatePage using the query's "sumindex"
                    // total; a missing total counts as 0.
                    rel["allpage"] = PagerUtils.CalculatePage(rel.GetValue<int>("sumindex", 0), pagesize);
                    rel["curpage"] = pageindex;

                    return rel;
                }
                catch (Exception ex)
                {
                    return AppUtils.ReturnObject.GetReturnObject(ex.Message, null);
                }
            }
                
        }

        /// <summary>
        /// Uses the same paging and error handling as GetGoodsListPagerData and adds "skucount" for
        /// the rows on the returned page.
        /// </summary>
        public IHashObject GetFastOrderGoodsListPagerData(IHashObject Params, int pagesize, bool isAttr)
        {
            string page = "1";
            if (Params.ContainsKey("p") && !string.IsNullOrEmpty(Params.GetValue<string>("p", "")))
            {
                page = Params.GetValue<string>("p");
            }
            int pageindex = int.TryParse(page, out int parsed) && parsed >= 1 ? parsed : 1;

            using (DbHelper db = AppUtils.CreateDbHelper(""))
            {
                try
                {
                    IHashObject rel = GetGoodsListAndAttr(db, Params, pageindex, pagesize, isAttr);

                    rel["allpage"] = PagerUtils.CalculatePage(rel.GetValue<int>("sumindex", 0), pagesize);
                    rel["curpage"] = pageindex;
                    IHashObjectList objdata = rel.GetValue<IHashObjectList>("listdata", new HashObjectList());
                    string ptypes = "";
                    // Builds a comma-joined list with a leading comma: rows with ptypeid 10 and 12
                    // give ",10,12", which Substring(1) trims to "10,12".
                    foreach (IHashObject obj in objdata)
                    {
                        ptypes = ptypes + "," + obj.GetValue<string>("ptypeid");
                    }

                    // With no rows on the page, skucount stays an empty HashObject, so the
                    // "skucount" key is present either way.
                    IHashObject skucount = new HashObject();
                    if (!string.IsNullOrEmpty(ptypes))
                    {
                        ptypes = ptypes.Substring(1);
                        skucount = GoodsListData.GetInstance().GetSKUCount(db,ptypes);
                    }
                    rel.Add("skucount", skucount);

                    return rel;
                }
                catch (Exception ex)
                {
                    return AppUtils.ReturnObject.GetReturnObject(ex.Message, null);
                }
            }

        }

        /// <summary>
        /// Translates request parameters into GoodsListData's query object. Rows are addressed by
        /// 1-based inclusive indexes: page 2 with size 20 gives startindex 21 and endindex 40.
        /// </summary>
        private IHashObject GetGoodsList(DbHelper db, IHashObject Params, int pageindex, int pagesize, bool isAttr)
        {
            int column = Params.GetValue<int>("sortname", 1);
            string order = Params.GetValue<string>("sortorder", EnumUtils.GoodsList_SortType.Desc.ToString());
            int sort;
            int sorttype;

            int startindex = (pageindex - 1) * pagesize + 1;
            int endindex = pageindex * pagesize;

            // Only ptypegroup and unitprice pass through as sort columns; any other sortname value
            // falls back to createtime.
            if (column == (int)EnumUtils.GoodsList_SortColumns.ptypegroup)
                sort = (int)EnumUtils.GoodsList_SortColumns.ptypegroup;
            else if (column == (int)EnumUtils.GoodsList_SortColumns.unitprice)
                sort = (int)EnumUtils.GoodsList_SortColumns.unitprice;
            else
                sort = (int)EnumUtils.GoodsList_SortColumns.createtime;

            // Order is descending when empty or exactly equal to the Desc name, compared
            // case-sensitively. Any other text sorts ascending.
            if (string.IsNullOrEmpty(order) || order.Equals(EnumUtils.GoodsList_SortType.Desc.ToString()))
                sorttype = (int)EnumUtils.GoodsList_SortType.Desc;
            else
                sorttype= (int)EnumUtils.GoodsList_SortType.Asc;

            IHashObject qryobj = new HashObject();
            // Filters pass straight through with defaults: typestt defaults to 1 and the rest to
            // empty strings.
            qryobj["typestt"] = Params.GetValue<int>("typestt", 1);
            qryobj["typeid"] = Params.GetValue<string>("typeid", "");
            qryobj["searchtext"] = Params.GetValue<string>("searchtext", "");
            qryobj["attr"] = Params.GetValue<string>("attr", "");
            qryobj["minprice"] = Params.GetValue<string>("minprice", "");
            qryobj["maxprice"] = Params.GetValue<string>("maxprice", "");
            qryobj["startindex"] = startindex;
            qryobj["endindex"] = endindex;
            qryobj["sort"] = sort;
            qryobj["sorttype"] = sorttype;

            GoodsListData inst = GoodsListData.GetInstance();

            return inst.GetGoodsListPagerData(db, qryobj, isAttr);
        }

        private IHashObject GetGoodsListAndAttr(DbHelper db, IHashObject Params, int pageindex, int pagesize, bool isAttr)
        {
            GoodsListData inst = GoodsListData.GetInstance();
            IHashObject rel = GetGoodsList(db, Params, pageindex, pagesize, isAttr);
            string qryattrid = rel.GetValue<string>("qryid", "");

            // With no "qryid", the list result is returned unchanged and carries no "attr" key.
            if (string.IsNullOrEmpty(qryattrid))
                return rel;

            IHashObjectList listattr = inst.GetAttrDetail(db, qryattrid);

            rel.Add("attr", listattr);

            return rel;
        }

        /// <summary>
        /// Passes Params unchanged to GoodsListData's batch cart add on a helper that is disposed
        /// after the call.
        /// </summary>
        public IHashObject BatchAddCart(IHashObject Params)
        {            

            IHashObject rel;
            using(DbHelper db = AppUtils.CreateDbHelper(""))
            {
                rel = GoodsListData.GetInstance().BatchAddCart(db,Params);
            }
            return rel;
        }

    }    
}

/*
 * Holds the page-count helper used when filling pager data.
 */
using System.Web;
using Carpa.Web;
using Carpa.Web.Script;

namespace NorvoDor.B2B.Web.SysUtils
{
    public class PagerUtils
    {
        /// <summary>
        /// 计算页数
        /// </summary>
        /// <param name="rowCount">总记录条数</param>
        /// <param name="pagesize">一页的最大条数</param>
        /// <returns></returns>
        public static int CalculatePage(int rowCount, int pagesize)
        {
            int res = 0;
            // Zero rows or a zero page size still reports one page, which also avoids dividing by
            // zero.
            if (rowCount == 0 || pagesize == 0)
                res = 1;
            else
            {
                var fullPages = rowCount / pagesize; //整页数
                if (fullPages < 1)
                    res = 1;
                // Rounds up: 40 rows with page size 20 give 2 pages, and 45 rows give 3.
                if (fullPages * pagesize == rowCount)
                    res = fullPages;
                else res = fullPages + 1;
            }

            return res;
        }


    }
}

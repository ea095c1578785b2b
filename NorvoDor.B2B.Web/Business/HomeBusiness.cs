/*
 * Gathers the home page data and the current user's category and brand lists into hash objects
 * keyed by name. Each public method opens its own DbHelper, runs its queries through the
 * data-layer classes, and disposes the helper before it returns the assembled result. Callers
 * reach the methods through the shared instance from GetInstance.
 */
using Carpa.Web.Script;
using NorvoDor.B2B.DAL;
using NorvoDor.Utils;
using NorvoDor.B2B.DAL.VipBase;
using NorvoDor.B2B.DAL.ShareBase;
using NorvoDor.B2B.DAL.HomeBase;

namespace NorvoDor.B2B.Web.Business
{
    public class HomeBusiness
    {
        private static HomeBusiness business = null;
        /// <summary>
        /// Returns one shared instance, which is created on the first call and kept in a static
        /// field after that.
        /// </summary>
        public static HomeBusiness GetInstance()
        { 
            if(business==null)
                business=new HomeBusiness();
            return business;
        }

        public IHashObject GetHomeData()
        {
            IHashObject result = new HashObject();
            #region "GetHomeData"
            // One helper serves all seven queries below and is disposed when the block ends.
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                HomeData hd = HomeData.GetInstance();
                IHashObjectList slidelst = hd.GetSlideList(db);   
                // The key is spelled "silde", and readers of the result must use that spelling.
                result.Add("silde", slidelst);
                UserCenterData uc = new UserCenterData();
                IHashObject pageParams = new HashObject();
                // Asks for the rows from index 1 to index 5. GetNewsList returns an object whose
                // "lstdata" entry holds them, and an empty list is taken in its place when that
                // entry is absent.
                pageParams.Add("startindex",1);
                pageParams.Add("endindex",5);
                IHashObjectList newslst = uc.GetNewsList(pageParams, db).GetValue<IHashObjectList>("lstdata",new HashObjectList());
                result.Add("news", newslst);

                // typename is shared by all five goods queries through ref. Its value is stored
                // only after the typeone and typetwo calls, each time right after that call.
                string typename = "";
                IHashObjectList hotgoods = hd.GetHomeGoodsList(db, EnumUtils.GoodsList_TypeStt.scrx, ref typename);
                result.Add("hotgoods", hotgoods);

                IHashObjectList newgoods = hd.GetHomeGoodsList(db, EnumUtils.GoodsList_TypeStt.tjsp, ref typename);
                result.Add("newgoods", newgoods);

                IHashObjectList cxgoods = hd.GetHomeGoodsList(db, EnumUtils.GoodsList_TypeStt.cxsp, ref typename);
                result.Add("cxgoods", cxgoods);
                
                IHashObject listobj = new HashObject();
                IHashObjectList typeonegoods = hd.GetHomeGoodsList(db, EnumUtils.GoodsList_TypeStt.typeone, ref typename);
                listobj.Add("list",typeonegoods);
                listobj.Add("typename",typename);
                result.Add("typeonegoods", listobj);
                // A new object is needed here, because adding "list" and "typename" to the first
                // one again would overwrite what is stored under "typeonegoods".
                listobj = new HashObject();
                IHashObjectList typetwogoods = hd.GetHomeGoodsList(db, EnumUtils.GoodsList_TypeStt.typetwo, ref typename);
                listobj.Add("list", typetwogoods);
                listobj.Add("typename", typename);
                result.Add("typetwogoods", listobj);
                
            }
            #endregion 
            
            
            return result;
        }

        public IHashObject GetAllCtgData()
        {
            // Reads the current user's ID from AppUtils.UserInfo and passes it with the value 1 to
            // GetCtgByUser. The brand method below follows the same pattern with GetBrandByUser.
            string uid = AppUtils.UserInfo.UserID;
            IHashObject result = new HashObject();
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                ShareData shareData = ShareData.GetInstance();
                IHashObjectList ctglist = shareData.GetCtgByUser(db, uid, 1);
                result.Add("ctglist", ctglist); 
            }
            return result;
        }

        public IHashObject GetAllBrandData()
        {
            string uid = AppUtils.UserInfo.UserID;
            IHashObject result = new HashObject();
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                ShareData shareData = ShareData.GetInstance();
                IHashObjectList brandlist = shareData.GetBrandByUser(db, uid, 1);
                result.Add("brandlist", brandlist); 
            }
            return result;
        }
    }
}

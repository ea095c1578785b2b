/*
 * Reads data that pages share: the header's category and brand lists for the current user, and two
 * configuration objects, each through the ShareData singleton inside its own DbHelper scope. The
 * configuration getters return only the objdata part of a successful result and fall back to an
 * empty HashObject on failure, so callers get an object instead of an error.
 */
using Carpa.Web.Script;
using NorvoDor.B2B.DAL;
using NorvoDor.B2B.DAL.ShareBase;
using NorvoDor.Utils;

namespace NorvoDor.B2B.Web.Business
{
    public class SharedBusiness
    {

        /// <summary>
        /// Shared instance created on first use; the class keeps no other fields.
        /// </summary>
        static SharedBusiness business = null;

        public static SharedBusiness GetInstance()
        {
            if (business == null) business = new SharedBusiness();
            return business;
        }

        public Carpa.Web.Script.IHashObject GetHeader_NavData()
        {
            string UserID = AppUtils.UserInfo.UserID;
            IHashObject returnObject = new Carpa.Web.Script.HashObject();
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                ShareData shareData = ShareData.GetInstance();
                // Category and brand lists for the current user are returned under ctglist and
                // brandlist.
                IHashObjectList ctglist = shareData.GetCtgByUser(db, UserID, 0);
                IHashObjectList brandlist = shareData.GetBrandByUser(db, UserID, 0);
                returnObject.Add("ctglist", ctglist);
                returnObject.Add("brandlist", brandlist);
            }
            return returnObject;
        }

        public Carpa.Web.Script.IHashObject GetConfigSysImg()
        {
            Carpa.Web.Script.IHashObject returnObject;
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                ShareData shareData = ShareData.GetInstance();

                returnObject = shareData.GetConfigSysImg(db);
                if (!NorvoDor.Utils.ReturnObject.GetInstance().CheckReturnObjectIsOk(returnObject))//如果读取配置失败，返回一空对象
                {
                    returnObject = new Carpa.Web.Script.HashObject();
                }
                else returnObject = returnObject.GetValue<Carpa.Web.Script.IHashObject>("objdata");
            }
            return returnObject;
        }

        public Carpa.Web.Script.IHashObject GetConfigData()
        {
            Carpa.Web.Script.IHashObject returnObject;
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                ShareData shareData = ShareData.GetInstance();

                // Same unwrap-or-empty handling as GetConfigSysImg, applied to the general
                // configuration data.
                returnObject = shareData.GetConfigData(db);
                if (!NorvoDor.Utils.ReturnObject.GetInstance().CheckReturnObjectIsOk(returnObject))//如果读取配置失败，返回一空对象
                {
                    returnObject = new Carpa.Web.Script.HashObject();
                }
                else returnObject = returnObject.GetValue<Carpa.Web.Script.IHashObject>("objdata");
            }
            return returnObject;
        }
        
    }
}

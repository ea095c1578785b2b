/*
 * Shopping-cart service that passes each call to CarData. Each method opens a DbHelper through
 * AppUtils.CreateDbHelper and disposes it when the call returns, unless the caller supplies one. A
 * caller's helper is used as it is and left open for the caller to dispose.
 */
using NorvoDor.Utils;
using Carpa.Web.Script;
using NorvoDor.B2B.DAL;
using NorvoDor.B2B.DAL.VipBase;

namespace NorvoDor.B2B.Web.Business
{
    /// <summary>
    /// Service for the shopping cart. Each method opens its own DbHelper unless one is passed in.
    /// </summary>
    public class CarBusiness
    {
        /// <summary>
        /// Shared instance returned by GetInstance. It is created the first time GetInstance finds
        /// the field null.
        /// </summary>
        private static CarBusiness business = null;

        /// <summary>
        /// After the first creation, every call returns the same CarBusiness object.
        /// </summary>
        public static CarBusiness GetInstance()
        {
            if (business == null)
                business = new CarBusiness();

            return business;
        }

        /// <summary>
        /// 获取购物车信息
        /// </summary>
        /// <returns></returns>
	    public IHashObject GetCarList()
	    {
            IHashObject returndata;

            // The using block disposes the helper even when CarData throws.
            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                returndata = CarData.GetInstance().GetCarList(db);
            }

            return returndata;
        }
        /// <summary>
        /// This overload reuses the caller's helper, so the read can share that connection.
        /// Disposal stays with the caller.
        /// </summary>
        public IHashObject GetCarList(DbHelper db)
        {
            return CarData.GetInstance().GetCarList(db);
        }

        /// <summary>
        /// 增加购物车信息
        /// </summary>
        /// <returns></returns>
	    public IHashObject AddCarData(IHashObject Params)
	    {
            IHashObject returndata;

            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                returndata = CarData.GetInstance().AddCarData(Params, db);
            }

            return returndata;
        }

        /// <summary>
        /// 删除购物车信息
        /// </summary>
        /// <returns></returns>
        public IHashObject DelCarData(IHashObject Params)
        {
            IHashObject returndata;

            using (DbHelper db = AppUtils.CreateDbHelper())
            {
                returndata = CarData.GetInstance().DelCarData(Params, db);
            }

            return returndata;
        }

        /// <summary>
        /// 清空购物车信息
        /// </summary>
        /// <returns></returns>
        public IHashObject ClearCarData(DbHelper _db = null)
        {
            IHashObject returndata;
            // With no helper passed, a short-lived one is opened and disposed. A passed helper is
            // used and not disposed here.
            if (_db == null)
            {
                using (DbHelper db = AppUtils.CreateDbHelper())
                {
                    returndata = CarData.GetInstance().ClearCarData(db);
                }
            }
            else
            {
                returndata = CarData.GetInstance().ClearCarData(_db);
            }
            return returndata;
        }
	}
}

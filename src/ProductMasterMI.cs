/*
 * Exposes product master-detail operations through the shared master-detail interfaces by
 * forwarding each call to a helper. Every forwarding method builds a fresh ProductMI, or a
 * MasterDetailValidateMI for validation, from the DataLib held in dataLibrary. All of them
 * therefore share that one data-access object and keep no other state. The parameterless
 * constructor leaves dataLibrary null, and that null is what the helpers then receive.
 */
using System.Data;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold.MF;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    public class ProductMasterMI : IDEMasterDetailDALExtended, IDEMasterDetailDAL
    {
        /// <summary>
        /// Handed to every helper created below; set only by the one-argument constructor.
        /// </summary>
        DataLib dataLibrary = null;

        public ProductMasterMI() { }
        public ProductMasterMI(DataLib dataLib)
        {
            dataLibrary = dataLib;
        }
        // Validate for autoincreament masters
        public bool ValidateMasterDetail(DataRow productRow)
        {
            // The bare throw rethrows the caught exception with its stack trace intact, so callers
            // see the helper's failure as is.
            try
            {
                MasterDetailValidateMI objValidate = new MasterDetailValidateMI(this.dataLibrary);

                // MIDEMasterDetail.Product tells the shared uniqueness checker which entity the
                // row belongs to.
                return objValidate.CheckUniqueValidation(productRow, MIDEMasterDetail.Product);
            }
            catch { throw; }
        }

        public DataSet GetDetailData(object prodID)
        {
            try
            {
                ProductMI objProduct = new ProductMI(this.dataLibrary);
                return objProduct.GetDetailData(prodID);
            }
            catch{ throw; }
        }

        public DataRow GetMasterRow(object prodID)
        {
            try
            {
                ProductMI objProduct = new ProductMI(this.dataLibrary);
                return objProduct.GetMasterRow(prodID);
            }
            catch { throw; }
        }

        

        public bool SaveMasterDetail(DataRow productRow, DataSet productData)
        {
            try
            {
                ProductMI objProduct = new ProductMI(this.dataLibrary);
                return objProduct.SaveMasterDetail(productRow, productData);
            }
            catch { throw; }
        }

        public DataTable GetMasterKeyData(string sortColumn)
        {
            try
            {
                ProductMI objProduct = new ProductMI(this.dataLibrary);
                return objProduct.GetMasterKeyData(sortColumn);
            }
            catch { throw; }
        }

        public bool DeleteMasterDetail(object prodID)
        {
            try
            {
                ProductMI objProduct = new ProductMI(this.dataLibrary);
                return objProduct.DeleteMasterDetail(prodID);
            }
            catch { throw; }
        }

        public DataSet GetLookUpViewData(Bralerio.Shared.DBParameters parameters)
        {
            // Callers always get null here, whatever parameters they pass.
            return null;
        }
    }
}

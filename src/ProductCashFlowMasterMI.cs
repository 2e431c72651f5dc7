/*
 * Serves product cash-flow master and detail rows through the master-detail data access interfaces
 * by handing each read, save, key listing and delete to a new ProductCashFlowMI built on the held
 * DataLib. No state passes between calls except that DataLib, so the methods can be called in any
 * order. Validation always passes and the lookup view gives null.
 */
using System.Data;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.Shared.DataAccess;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    public class ProductCashFlowMasterMI : IDEMasterDetailDALExtended, IDEMasterDetailDAL
    {
        DataLib dataLibrary = null;

        /// <summary>
        /// Leaves dataLibrary null, and every delegating method then passes that null on to
        /// ProductCashFlowMI.
        /// </summary>
        public ProductCashFlowMasterMI() { }
        public ProductCashFlowMasterMI(DataLib dataLib)
        {
            dataLibrary = dataLib;
        }
        // No page id for cash-flow rules: nothing to validate
        public bool ValidateMasterDetail(DataRow productCashFlowRow)
        {
            return true;
        }

        public DataSet GetDetailData(object primaryKey)
        {
            try
            {
                // A new ProductCashFlowMI is made on each call, and the bare catch rethrows the
                // exception unchanged with its stack trace, as in the methods below.
                ProductCashFlowMI objProductCashFlow = new ProductCashFlowMI(this.dataLibrary);
                return objProductCashFlow.GetDetailData(primaryKey);
            }
            catch { throw; }
        }

        public DataRow GetMasterRow(object primaryKey)
        {
            try
            {
                ProductCashFlowMI objProductCashFlow = new ProductCashFlowMI(this.dataLibrary);
                return objProductCashFlow.GetMasterRow(primaryKey);
            }
            catch { throw; }
        }

        public bool SaveMasterDetail(DataRow productCashFlowRow, DataSet productCashFlowData)
        {
            try
            {
                ProductCashFlowMI objProductCashFlow = new ProductCashFlowMI(this.dataLibrary);
                return objProductCashFlow.SaveMasterDetail(productCashFlowRow, productCashFlowData);
            }
            catch { throw; }
        }

        public DataTable GetMasterKeyData(string sortColumn)
        {
            try
            {
                ProductCashFlowMI objProductCashFlow = new ProductCashFlowMI(this.dataLibrary);
                return objProductCashFlow.GetMasterKeyData(sortColumn);
            }
            catch { throw; }
        }

        public bool DeleteMasterDetail(object primaryKey)
        {
            try
            {
                ProductCashFlowMI objProductCashFlow = new ProductCashFlowMI(this.dataLibrary);
                return objProductCashFlow.DeleteMasterDetail(primaryKey);
            }
            catch { throw; }
        }

        public DataSet GetLookUpViewData(Bralerio.Shared.DBParameters parameters)
        {
            // Callers get null rather than an empty DataSet and must check for it.
            return null;
        }
    }
}

/*
 * Serves fund master/detail data through the same interface by building a new Fund object, or a
 * MasterDetailValidate for validation, on each call and returning its result. The DataLib from the
 * single constructor is the only shared state, so an instance cannot be created without one. Each
 * method declares its helper before the try block, rethrows any exception unchanged and clears the
 * local reference in a finally block. Lookup-view data yields null and duplicate checking throws
 * NotImplementedException.
 */
using System;
using System.Data;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.Shared.DataAccess;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    public class FundMaster : IDEMasterDetailDALExtended
    {
        #region Local variable

        /// <summary>
        /// Starts as null and is assigned only by the constructor; every helper built below
        /// receives this reference.
        /// </summary>
        private DataLib dataLibrary = null;

        #endregion

        #region Constructor

        public FundMaster(DataLib dataLib)
        {
            dataLibrary = dataLib;
        }

        #endregion

        #region IDEMasterDetail Members

        public bool CheckDuplicate(int inveID, string refeNumb)
        {
            throw new NotImplementedException();
        }

        public bool ValidateMasterDetail(DataRow masterDetail)
        {
            // Declared outside the try so the finally block can reach it and clear it after the
            // call.
            MasterDetailValidate masterDetailValidate = null;
            try
            {
                masterDetailValidate = new MasterDetailValidate(dataLibrary);
                // Validation uses the FundMaster value of MFDEMasterDetail, and the result passes
                // straight back to the caller.
                return masterDetailValidate.CheckUniqueValidation(masterDetail, Shared.VMGold.MF.MFDEMasterDetail.FundMaster);
            }
            catch 
            { 
                // Rethrowing with a bare throw keeps the stack trace, and the finally block still
                // runs first.
                throw;
            }
            finally { masterDetailValidate = null; }
        }

        public DataSet GetDetailData(object fundID)
        {
            // The fully qualified Fund and the short name used in the next lines are the same
            // class, since this file sits in that namespace.
            Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF.Fund fund = null;
            try
            {
                fund = new Fund(dataLibrary);
                return fund.GetDetailData(fundID);
            }
            catch 
            { 
                throw; 
            }
            finally { fund = null; }
        }

        public DataRow GetMasterRow(object fundID)
        {
            Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF.Fund fund = null;
            try
            {
                fund = new Fund(dataLibrary);
                return fund.GetMasterRow(fundID);
            }
            catch 
            { 
                throw;
            }
            finally { fund = null; }
        }

        public bool SaveMasterDetail(DataRow fundRow, DataSet funddetailData)
        {
            Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF.Fund fund = null;
            try
            {
                fund = new Fund(dataLibrary);
                // Master row and detail set are saved through a single call to the helper.
                return fund.SaveMasterDetail(fundRow,funddetailData);
            }
            catch
            {
                throw; 
            }
            finally { fund = null; }
        }

        public DataTable GetMasterKeyData(string sortColumn)
        {
            Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF.Fund fund = null;
            try
            {
                fund = new Fund(dataLibrary);
                return fund.GetMasterKeyData(sortColumn);
            }
            catch 
            { 
                throw;
            }
            finally { fund = null; }
        }

        public bool DeleteMasterDetail(object fundID)
        {
            Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF.Fund fund = null;
            try
            {
                fund = new Fund(dataLibrary);
                // The key object goes to the helper as given, and its bool is returned.
                return fund.DeleteMasterDetail(fundID);
            }
            catch 
            {
                throw; 
            }
            finally { fund = null; }
        }

        public DataSet GetLookUpViewData(Bralerio.Shared.DBParameters parameters)
        {
            // Callers receive null here, not an empty DataSet.
            return null;
        }
        #endregion
    }
}

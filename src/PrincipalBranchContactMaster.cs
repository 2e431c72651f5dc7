/*
 * Handles the master-detail operations for principal broker branch contacts by passing each call
 * to a new PrincipalBrokerBranchContact, or to a MasterDetailValidate for validation, built on the
 * shared DataLib. The reference is cleared once the call returns. GetDetailData and GetMasterRow
 * cast their argument to ProcessParameters and keep it in a field that stays between calls.
 * GetMasterKeyData and GetLookUpViewData return null without going to the database. Exceptions are
 * rethrown unchanged.
 */
using System.Data;
using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using Bralerio.Shared.VMGold.MF;

using Bralerio.AppServices.DataAccess.IDAL.VMGold;




namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    public class PrincipalBranchContactMaster : IDEMasterDetailDALExtended, IDEMasterDetailDAL
    {
        #region Privates
        DataLib dataLibrary = null;
        /// <summary>
        /// Holds the ProcessParameters from the latest GetDetailData or GetMasterRow call. Each
        /// such call overwrites it, and nothing else in this class reads it.
        /// </summary>
        ProcessParameters param = null;
        #endregion
        #region Constructor
        public PrincipalBranchContactMaster(DataLib dataLib)
        {
            dataLibrary = dataLib;
        }
        #endregion


        #region Publics
        public bool ValidateMasterDetail(System.Data.DataRow principalBrokerRow)
        {
            MasterDetailValidate masterValidate = null;

            try
            {

                masterValidate = new MasterDetailValidate(dataLibrary);
                // Uniqueness is checked with the rules chosen by
                // MFDEMasterDetail.PrincipalBranchContact, and the validator's result is returned
                // as it is.
                return masterValidate.CheckUniqueValidation(principalBrokerRow, MFDEMasterDetail.PrincipalBranchContact);

            }
            catch
            {
                throw;
            }
            finally
            {
                masterValidate = null;
            }
        }

        /// <summary>
        /// Always returns null; sortColumn is not used.
        /// </summary>
        public DataTable GetMasterKeyData(string sortColumn)
        {
            DataTable dt = null ;
            try
            {
                return dt;
                
            }
            catch
            {
                throw;
            }
            finally
            {
            }
        }

        /// <summary>
        /// branID is passed on unchanged, and the helper's result is returned.
        /// </summary>
        public bool DeleteMasterDetail(object branID)
        {
            PrincipalBrokerBranchContact principalBroker = null;
            try
            {
                principalBroker = new PrincipalBrokerBranchContact(dataLibrary);
                return principalBroker.DeleteMasterDetail(branID);
            }
            catch
            {
                throw;
            }
            finally
            {
               principalBroker  = null;
            }
        }

        public DataSet GetDetailData(object processParameters)
        {
            DataSet data = null;
            PrincipalBrokerBranchContact principalBroker = null;
            try
            {
                // An argument of any other type throws InvalidCastException here, while null
                // passes the cast and is handed on as null.
                param = (ProcessParameters)processParameters;
                principalBroker = new PrincipalBrokerBranchContact(dataLibrary);
                data = principalBroker.GetDetailData(param);
                return data;
            }
            catch
            {
                throw;
            }
            finally
            {
                principalBroker = null;
            }
        }

        public DataRow GetMasterRow(object processParameters)
        {
            PrincipalBrokerBranchContact principalBroker = null;
            DataRow drData = null;
            try
            {
                param = (ProcessParameters)processParameters;
                principalBroker = new PrincipalBrokerBranchContact(dataLibrary);
                drData = principalBroker.GetMasterRow(param);
                
                return drData;
            }
            catch
            {
                throw;
            }
            finally
            {
                
                principalBroker = null;
            }
        }

        /// <summary>
        /// Always returns null; parameters is not used.
        /// </summary>
        public DataSet GetLookUpViewData(DBParameters parameters)
        {

            return null;
        }


        /// <summary>
        /// The row and the detail data set are both passed on unchanged, and the whole save,
        /// including any transaction, is left to the helper.
        /// </summary>
        public bool SaveMasterDetail(DataRow currentRow, DataSet principalDetailData)
        {
            PrincipalBrokerBranchContact principalBroker = null;
            try
            {
                principalBroker = new PrincipalBrokerBranchContact(dataLibrary);
                return principalBroker.SaveMasterDetail(currentRow, principalDetailData);
            }
            catch
            {
                throw;
            }
            finally
            {
                principalBroker = null;
            }
        }

        #endregion


    }
}

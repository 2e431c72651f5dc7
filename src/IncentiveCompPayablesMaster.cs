/*
 * Routes the master-detail data interface calls for incentive compensation payables to
 * IncentiveCompPayables. Each data method builds a fresh IncentiveCompPayables around the DataLib
 * held in the field and returns that object's result as is. The field is set only by the
 * constructor, so the constructor must run before any of these calls. Exceptions propagate to the
 * caller unchanged.
 */
using System;
using System.Data;
using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using Bralerio.AppServices.Exception;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    // Class definition
    public class IncentiveCompPayablesMaster : Bralerio.AppServices.DataAccess.IDAL.VMGold.IDEMasterDetailDALExtended, Bralerio.AppServices.DataAccess.IDAL.VMGold.IDEMasterDetailDAL
    {
        //variable
        private DataLib dataLibrary = null;

        /// Constructor
        public IncentiveCompPayablesMaster(DataLib dataLib)
        {
            // Keeps the DataLib that every helper instance below is built with; the value is not
            // checked for null.
            dataLibrary = dataLib;
        }
        #region Not Implemented
        public bool CheckDuplicate(int inveID, string refeNumb)
        {
            throw new NotImplementedException();
        }
        #endregion
        // This method validates the master detail row before saving
        public bool ValidateMasterDetail(DataRow masterDetail)
        {
            // Returns true for any row, including null, so every row passes this check.
            return true;          

        }

        // This method gets the detail table data
        public DataSet GetDetailData(object incentiveCompPayaID)
        {
            //Var
            IncentiveCompPayables incentiveCompPayables = null;
            DataSet incentiveCompPayablesDetail = null;

            try
            {
                // A new helper is made on each call, so no helper state carries over between
                // calls; only the shared DataLib is reused.
                incentiveCompPayables = new IncentiveCompPayables(this.dataLibrary);
                incentiveCompPayablesDetail = incentiveCompPayables.GetDetailData(incentiveCompPayaID);
                return incentiveCompPayablesDetail;
            }
            catch
            {
                // The bare rethrow keeps the original stack trace, and the finally block still
                // clears the local reference.
                throw;
            }
            finally
            {
                incentiveCompPayables = null;
            }

        }

        // This method gets the master row
        public DataRow GetMasterRow(object incentiveCompPayaID)
        {
            IncentiveCompPayables incentiveCompPayables = null;
            try
            {
                incentiveCompPayables = new IncentiveCompPayables(this.dataLibrary);

                return incentiveCompPayables.GetMasterRow(incentiveCompPayaID);

            }
            catch
            {
                throw;
            }
            finally
            {
                incentiveCompPayables = null;
            }    
            
        }

        // Method to save the incentive payable master and detail
        public bool SaveMasterDetail(DataRow inceCompPayaRow, DataSet inceCompPayaDetailData)
        {
            IncentiveCompPayables incentiveCompPayables = null;
            try
            {
                incentiveCompPayables = new IncentiveCompPayables(this.dataLibrary);
                // The master row and its detail set go to the helper together in one call, and its
                // boolean result is returned unchanged.
                return incentiveCompPayables.SaveMasterDetail(inceCompPayaRow, inceCompPayaDetailData);
           
            }
            catch
            {
                throw;
            }
            finally
            {
                incentiveCompPayables = null;
            }           
        }

        // This method gets the master key data
        public DataTable GetMasterKeyData(string sortColumn)
        {
            IncentiveCompPayables incentiveCompPayables = null;
            try
            {
                incentiveCompPayables = new IncentiveCompPayables(this.dataLibrary);
               
                // sortColumn is passed through without checks, so its handling depends entirely on
                // the helper.
                return incentiveCompPayables.GetMasterKeyData(sortColumn);
                
            }
            catch
            {
                throw;
            }
            finally
            {
                incentiveCompPayables = null;
            }
            
        }

        // This method deletes the selected incentive payable row
        public bool DeleteMasterDetail(object incentiveCompPayaID)
        {
            IncentiveCompPayables incentiveCompPayables = null;
            try
            {
                incentiveCompPayables = new IncentiveCompPayables(this.dataLibrary);
                // Maps the interface's DeleteMasterDetail onto the helper's DeleteMaster, passing
                // only the key.
                return incentiveCompPayables.DeleteMaster(incentiveCompPayaID);
            }
            catch
            {
                throw;
            }
            finally
            {
                incentiveCompPayables = null;
            }
        }


        public System.Data.DataSet GetLookUpViewData(DBParameters parameters)
        {
            // Returns null for any parameters, so callers of the lookup view must handle a null
            // DataSet.
            return null;
        }
    }
}

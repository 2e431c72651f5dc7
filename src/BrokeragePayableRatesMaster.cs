/*
 * Implements IDEMasterDetailDAL and IDEMasterDetailDALExtended for brokerage payable rates. Each
 * call creates a new BrokeragePayableRates over the same DataLib and returns its result, so
 * exceptions reach the caller unchanged. Lookup view data is answered with null, and duplicate
 * checks and validation throw NotSupportedException.
 */
#region Using
using System;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using System.Data;
#endregion

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    public class BrokeragePayableRatesMaster : IDEMasterDetailDAL, IDEMasterDetailDALExtended
    {

        #region Local Declaration
        /// <summary>
        /// Passed to every BrokeragePayableRates this class creates; nothing else is stored.
        /// </summary>
        DataLib dataLibrary = null;
        #endregion

        #region constructor
        public BrokeragePayableRatesMaster(DataLib dataLib)
        {

            dataLibrary = dataLib;

        }
        #endregion

        /// <summary>
        /// Always returns null, so callers of the lookup view must handle a null DataSet.
        /// </summary>
        public System.Data.DataSet GetLookUpViewData(DBParameters parameters)
        {
            return null;
        }

        /// <summary>
        /// Throws NotSupportedException on every call.
        /// </summary>
        public bool CheckDuplicate(int inveID, string refeNumb)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns true on success. The helper throws rather than returning false, and its
        /// transaction is rolled back before the exception arrives here.
        /// </summary>
        public bool DeleteMasterDetail(object BrokRateID)
        {
            BrokeragePayableRates brokeragePayableRates = null;  
            
            try
            {
                brokeragePayableRates = new BrokeragePayableRates(dataLibrary);
                return brokeragePayableRates.DeleteMasterDetail(BrokRateID);
                
              
            }
            catch
            {
                throw;
            }
            finally
            {
                brokeragePayableRates = null;
            }

        }



        /// <summary>
        /// sortColumn must use the "value~kind" form that BrokeragePayableRates.GetMasterKeyData
        /// splits on.
        /// </summary>
        public DataTable GetMasterKeyData(string sortColumn)
        {
            BrokeragePayableRates brokeragePayableRates = null;

            try
            {
                brokeragePayableRates = new BrokeragePayableRates(dataLibrary);
                return brokeragePayableRates.GetMasterKeyData(sortColumn);

            }
            catch
            {
                throw;
            }
            finally
            {
                brokeragePayableRates = null;
            }
        }

        /// <summary>
        /// May return a detached blank row when the ID has no record.
        /// </summary>
        public DataRow GetMasterRow(object BrokRateID)
        {
            BrokeragePayableRates brokeragePayableRates = null;

            try
            {
                brokeragePayableRates = new BrokeragePayableRates(dataLibrary);

                return brokeragePayableRates.GetMasterRow(BrokRateID);
            }
            catch
            {
                throw;
            }
            finally
            {
                brokeragePayableRates = null;
            }
        }

        /// <summary>
        /// True only when the IsValid flag left by the last detail row is 1; an empty first table
        /// also gives true.
        /// </summary>
        public bool SaveMasterDetail(DataRow BrokPayableRow, DataSet BrokPayableData)
        {
            BrokeragePayableRates brokeragePayableRates = null;

            try
            {
                // Declare the variables
                brokeragePayableRates = new BrokeragePayableRates(dataLibrary);

                return brokeragePayableRates.SaveMasterDetail(BrokPayableRow, BrokPayableData);

               
            }
            catch
            {
                throw;
            }
            finally
            {
                // Dropping the reference in finally does not change the value already returned.
                brokeragePayableRates = null;
            }
        }

        public bool ValidateMasterDetail(DataRow masterDetail)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// dbParams must be a DBParameters holding a "Date" item.
        /// </summary>
        public DataSet GetDetailData(object dbParams)
        {
            BrokeragePayableRates brokeragePayableRates = null; 
            try
            {
                brokeragePayableRates = new BrokeragePayableRates(dataLibrary);
                return brokeragePayableRates.GetDetailData(dbParams);
            }
            catch
            {
                throw;
            }
            finally
            {
                brokeragePayableRates = null;
            }
        }
    }
}

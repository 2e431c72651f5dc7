/*
 * Implements the extended master-detail data-access interface for the brokerage payable process.
 * Delete, detail fetch and save each build a new BrokeragePayableProcess over the shared DataLib
 * and return its result unchanged. GetLookUpViewData returns null instead of a data set. Duplicate
 * checks, master key lookups, master rows and validation throw NotSupportedException. Exceptions
 * from the delegate propagate to the caller as they are.
 */
using System;
using Bralerio.Shared;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.Shared.DataAccess;
using System.Data;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    public class BrokeragePayableProcessMaster : IDEMasterDetailDALExtended
    {
        /// <summary>
        /// The data library set once by the constructor and handed to every BrokeragePayableProcess
        /// this class creates.
        /// </summary>
        DataLib dataLibrary = null;

        public BrokeragePayableProcessMaster(DataLib dataLib)
        {
            dataLibrary = dataLib;
        }

        public DataSet GetLookUpViewData(Shared.DBParameters parameters)
        {
            // Callers get null here rather than an exception, so they must check the result before
            // using it.
            return null;
        }

        public bool CheckDuplicate(int inveID, string refeNumb)
        {
            throw new NotSupportedException();
        }
        public bool DeleteMasterDetail(object dbParams)
        {
            BrokeragePayableProcess brokeragePayableProcess = null;

            try
            {
                brokeragePayableProcess = new BrokeragePayableProcess(dataLibrary);
                // The argument is forwarded as is as the delete key, and the boolean outcome comes
                // straight from BrokeragePayableProcess.
                return brokeragePayableProcess.DeleteMasterDetail(dbParams);
            }
            catch
            {
                throw;
            }
            finally
            {
                brokeragePayableProcess = null;
            }
        }

        #region DataFetch Methods
        public System.Data.DataSet GetDetailData(object dbParams)
        {
            BrokeragePayableProcess brokeragePayableProcess = null;

            try
            {
                brokeragePayableProcess = new BrokeragePayableProcess(dataLibrary);
                // dbParams passes through untouched; what it must contain is decided by
                // BrokeragePayableProcess.GetDetailData.
                return brokeragePayableProcess.GetDetailData(dbParams);
            }
            catch
            {
                throw;
            }
            finally
            {
                brokeragePayableProcess = null;
            }
        }

        public DataTable GetMasterKeyData(string sortColumn)
        {
            throw new NotSupportedException();
        }

        public DataRow GetMasterRow(object primaryKey)
        {
            throw new NotSupportedException();
        }

        public bool SaveMasterDetail(DataRow brokPayableRow, DataSet brokPayableData)
        {
            BrokeragePayableProcess brokeragePayableProcess = null;
            try
            {
                brokeragePayableProcess = new BrokeragePayableProcess(dataLibrary);
                // The master row and its detail data set go together in one call, so how they are
                // written and what counts as success is decided by BrokeragePayableProcess.
                return brokeragePayableProcess.SaveMasterDetail(brokPayableRow, brokPayableData);
            }
            catch
            {
                throw;
            }
            finally
            {
                brokeragePayableProcess = null;
            }
        }

        public bool ValidateMasterDetail(DataRow masterDetail)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}

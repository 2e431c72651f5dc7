/*
 * Implements the extended master-detail data-access interface for brokerage outstanding data, but
 * only reading detail data is supported. GetDetailData builds a BrokerageOutstanding over the
 * shared DataLib and returns what it produces. Every other member throws NotSupportedException, so
 * callers may use this class only for detail fetches.
 */
using System;
using Bralerio.Shared;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.Shared.DataAccess;
using System.Data;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    public class BrokerageOutstandingMaster : IDEMasterDetailDALExtended
    {
        /// <summary>
        /// The data library handed in by the constructor; each detail fetch passes this same
        /// instance to a new BrokerageOutstanding.
        /// </summary>
        DataLib dataLibrary = null;


        public BrokerageOutstandingMaster(DataLib dataLib)
        {
            dataLibrary = dataLib;
        }

        #region IDEMasterDetailDAL Members

        public bool CheckDuplicate(int inveID, string refeNumb)
        {
            throw new NotSupportedException();
        }

        public bool DeleteMasterDetail(object primaryKey)
        {
            throw new NotSupportedException();
        }

        public System.Data.DataSet GetDetailData(object dbParams)
        {
            BrokerageOutstanding brokerageOutstanding = null;

            try
            {
                // A new BrokerageOutstanding is created on every call, so no state carries over
                // between fetches, and dbParams reaches it unchanged.
                brokerageOutstanding = new BrokerageOutstanding(dataLibrary);
                return brokerageOutstanding.GetDetailData(dbParams);
            }
            catch
            {
                // The bare throw rethrows the original exception with its stack trace intact.
                throw;
            }
            finally
            {
                brokerageOutstanding = null;
            }
        }

        public System.Data.DataSet GetLookUpViewData(Shared.DBParameters parameters)
        {
            throw new NotSupportedException();
        }

        public DataTable GetMasterKeyData(string sortColumn)
        {
            throw new NotSupportedException();
        }

        public DataRow GetMasterRow(object primaryKey)
        {
            throw new NotSupportedException();
        }

        public bool SaveMasterDetail(DataRow masterRow, DataSet detailData)
        {
            throw new NotSupportedException();
        }

        public bool ValidateMasterDetail(DataRow masterDetail)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}

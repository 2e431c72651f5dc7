/*
 * Serves the detail rows of a brokerage payable statement through the master-detail data access
 * interfaces. GetDetailData hands its parameters to a new BrokeragePayableStatement built on the
 * shared DataLib and returns that helper's DataSet. Every other interface method throws
 * NotSupportedException, so callers can use this class only for detail reads.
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
    public class BrokeragePayableStatementMaster : IDEMasterDetailDAL, IDEMasterDetailDALExtended
    {

        #region Local Declaration
        /// <summary>
        /// Set once by the constructor and then passed to each helper that GetDetailData creates.
        /// </summary>
        DataLib dataLibrary = null;
        #endregion

        #region constructor
        public BrokeragePayableStatementMaster(DataLib dataLib)
        {

            // Stored as given, with no null check.
            dataLibrary = dataLib;

        }
        #endregion

        public System.Data.DataSet GetLookUpViewData(DBParameters parameters)
        {
            throw new NotSupportedException();
        }

        public bool CheckDuplicate(int inveID, string refeNumb)
        {
            throw new NotSupportedException();
        }

        public bool DeleteMasterDetail(object primaryKey)
        {
            throw new NotSupportedException();
        }

        public DataSet GetDetailData(object dbParams)
        {
            BrokeragePayableStatement brokPaby = null; 
            try
            {
                // A fresh helper is built for each call, so nothing from one detail query carries
                // over to the next.
                brokPaby = new BrokeragePayableStatement(dataLibrary);
                return brokPaby.GetDetailData(dbParams);
            }
            catch
            {
                // A bare throw rethrows the helper's exception with its original stack trace
                // intact.
                throw;
            }
            finally
            {
                brokPaby = null;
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

        public bool SaveMasterDetail(DataRow masterRow, DataSet detailData)
        {
            throw new NotSupportedException();
        }

        public bool ValidateMasterDetail(DataRow masterDetail)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * Gives trail receivable records master/detail access through the IDEMasterDetailDALExtended
 * contract by handing each read, save and delete to a new TrailReceivable built on the DataLib
 * passed to the constructor. Apart from that DataLib, nothing is kept between calls, so the
 * methods need no set order. Each of these methods creates its own TrailReceivable, uses it for
 * one call and drops it. Exceptions from the worker reach the caller unchanged.
 */
using System.Data;
using Bralerio.Shared.DataAccess;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.AppServices.Exception;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    public class TrailReceivableMaster : IDEMasterDetailDALExtended
    {
        #region Class Level Variables

        /// <summary>
        /// Shared data access object handed to every TrailReceivable this class creates; it is
        /// stored without a null check.
        /// </summary>
        private DataLib dataLibrary = null;
        #endregion

        #region Constructors
        public TrailReceivableMaster(DataLib dataLib)
        {
            dataLibrary = dataLib;
        }
        #endregion

        #region Public Functions
        public bool CheckDuplicate(int inveID, string refeNumb)
        {
            throw new System.NotImplementedException();
        }
        public bool ValidateMasterDetail(DataRow masterDetail)
        {
            return true;
        }
        /// <summary>
        /// Returns the detail rows for one trail receivable ID as loaded by
        /// TrailReceivable.GetDetailData. The ID is passed through as an object, untouched.
        /// </summary>
        public DataSet GetDetailData(object trailReceivableID)
        {
            TrailReceivable trailReceivable = null;
            DataSet trailReceivableDataSet = null;
            try
            {
                trailReceivable = new TrailReceivable(dataLibrary);
                trailReceivableDataSet = trailReceivable.GetDetailData(trailReceivableID);
                return trailReceivableDataSet;
            }
            catch
            {
                // A bare throw rethrows the original exception with its stack trace intact, so
                // callers see the worker's failure as it was raised.
                throw;
            }
            finally
            {
                // Runs on both success and failure, clearing the reference to the short-lived
                // worker.
                trailReceivable = null;
            }
        }

        /// <summary>
        /// Fetches the single master row for the given ID from a fresh TrailReceivable.
        /// </summary>
        public DataRow GetMasterRow(object trailReceivableID)
        {
            TrailReceivable trailReceivable = null;
            DataRow trailReceivableRow = null;
            try
            {
                trailReceivable = new TrailReceivable(dataLibrary);
                trailReceivableRow = trailReceivable.GetMasterRow(trailReceivableID);
                return trailReceivableRow;
            }
            catch
            {
                throw;
            }
            finally
            {
                trailReceivable = null;
            }
        }

        /// <summary>
        /// Saves the master row and its detail set in one call to TrailReceivable.SaveMaster, and
        /// returns that method's bool as is.
        /// </summary>
        public bool SaveMasterDetail(DataRow trailReceivableRow, DataSet trailReceivableDetailData)
        {
            TrailReceivable trailReceivable = null;
            try
            {
                trailReceivable = new TrailReceivable(dataLibrary);
                //obtain the method Save Master in TrailReivable.cs
                return trailReceivable.SaveMaster(trailReceivableRow, trailReceivableDetailData);
            }
            catch
            {
                throw;
            }
            finally
            {
                trailReceivable = null;
            }
        }

        /// <summary>
        /// The sort column is forwarded unchanged to TrailReceivable.GetMasterKeyData, which builds
        /// the key table.
        /// </summary>
        public DataTable GetMasterKeyData(string sortColumn)
        {
            TrailReceivable trailReceivable = null;
            DataTable dataTable = null;
            try
            {
                trailReceivable = new TrailReceivable(dataLibrary);
                dataTable = trailReceivable.GetMasterKeyData(sortColumn);
                return dataTable;
            }
            catch
            {
                throw;
            }
            finally
            {
                trailReceivable = null;
            }
        }

        /// <summary>
        /// Routes the delete to TrailReceivable.DeleteMaster, using the same kind of ID that the
        /// read methods take.
        /// </summary>
        public bool DeleteMasterDetail(object trailReceivableID)
        {
            TrailReceivable trailReceivable = null;
            try
            {
                trailReceivable = new TrailReceivable(dataLibrary);
                return trailReceivable.DeleteMaster(trailReceivableID);
            }
            catch
            {
                throw;
            }
            finally
            {
                trailReceivable = null;
            }
        }

        public DataSet GetLookUpViewData(Bralerio.Shared.DBParameters parameters)
        {
            return null;
        }

        #endregion
    }
}

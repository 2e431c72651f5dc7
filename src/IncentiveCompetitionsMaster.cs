/*
 * Provides the master-detail data access calls for incentive competitions by handing the five data
 * methods to a new IncentiveCompetitions object, built each time on the data library given to the
 * constructor. Each of those methods returns the helper's result unchanged and rethrows any
 * exception as it came. The only state shared between calls is the data library field, so calls
 * can be made in any order.
 */
using System;
using System.Data;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// Master Detail Incentive Competitions Class
    /// </summary>
    public class IncentiveCompetitionsMaster : IDEMasterDetailDALExtended
    {
        #region Class Level Variable Declaration

        /// <summary>
        /// Passed to every IncentiveCompetitions helper this class creates; it is assigned only in
        /// the constructor.
        /// </summary>
        private Bralerio.Shared.DataAccess.DataLib dataLibrary = null;
        #endregion

        #region Class Level Constructors
        /// <summary>
        /// The data library is stored as given, with no null check here.
        /// </summary>
        public IncentiveCompetitionsMaster(Bralerio.Shared.DataAccess.DataLib dataLib)
        {
            this.dataLibrary = dataLib;
        }
        #endregion

        #region IDEMasterDetailDALExtended Members
        public bool CheckDuplicate(int inveID, string refeNumb)
        {
            throw new NotImplementedException();
        }

        public bool ValidateMasterDetail(DataRow masterDetail)
        {
            return true;
        }
        #endregion

        #region IDEMasterDetailDAL Members

        /// <summary>
        /// Returns the detail rows for one competition key. The key is passed through untyped, so
        /// the type it must have is set by IncentiveCompetitions.
        /// </summary>
        public DataSet GetDetailData(object incentiveCompetitionsID)
        {
            IncentiveCompetitions incentiveCompetitions = null;
            try
            {
                incentiveCompetitions = new IncentiveCompetitions(dataLibrary);
                return incentiveCompetitions.GetDetailData(incentiveCompetitionsID);
            }
            catch
            {
                throw;
            }
            finally
            {
                incentiveCompetitions = null;
            }
        }

        /// <summary>
        /// Fetches the single master row for the given key through a fresh helper.
        /// </summary>
        public DataRow GetMasterRow(object incentiveCompetitionsID)
        {
            IncentiveCompetitions incentiveCompetitions = null;
            try
            {
                incentiveCompetitions = new IncentiveCompetitions(dataLibrary);
                return incentiveCompetitions.GetMasterRow(incentiveCompetitionsID);
            }
            catch
            {
                throw;
            }
            finally
            {
                incentiveCompetitions = null;
            }
        }

        /// <summary>
        /// Saves the master row and its detail set in one helper call and returns that call's
        /// success flag; how the two are written is up to the helper.
        /// </summary>
        public bool SaveMasterDetail(DataRow incentiveCompetitionsRow, DataSet incentiveCompetitionsDetailData)
        {
            IncentiveCompetitions incentiveCompetitions = null;
            try
            {
                incentiveCompetitions = new IncentiveCompetitions(dataLibrary);
                return incentiveCompetitions.SaveMasterDetail(incentiveCompetitionsRow, incentiveCompetitionsDetailData);
            }
            catch
            {
                throw;
            }
            finally
            {
                incentiveCompetitions = null;
            }
        }

        /// <summary>
        /// The sort column goes straight through to the helper to order the list of master keys.
        /// </summary>
        public DataTable GetMasterKeyData(string sortColumn)
        {
            IncentiveCompetitions incentiveCompetitions = null;
            try
            {
                incentiveCompetitions = new IncentiveCompetitions(dataLibrary);
                return incentiveCompetitions.GetMasterKeyData(sortColumn);
            }
            catch
            {
                throw;
            }
            finally
            {
                incentiveCompetitions = null;
            }
        }

        /// <summary>
        /// Maps the interface's master-detail delete onto the helper's DeleteMaster, so what
        /// happens to detail rows depends on that method.
        /// </summary>
        public bool DeleteMasterDetail(object incentiveCompetitionsID)
        {
            IncentiveCompetitions incentiveCompetitions = null;
            try
            {
                incentiveCompetitions = new IncentiveCompetitions(dataLibrary);
                return incentiveCompetitions.DeleteMaster(incentiveCompetitionsID);
            }
            catch
            {
                throw;
            }
            finally
            {
                incentiveCompetitions = null;
            }
        }

        public DataSet GetLookUpViewData(Bralerio.Shared.DBParameters parameters)
        {
            return null;
        }

        #endregion
    }
}

using System.Data;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;

using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// The class TrailPayableMaster which serves the trail commission payable page.
    /// </summary>
    public partial class TrailPayableMaster : IDEMasterDetailDALExtended
    {
          #region Member Variables

        private  Bralerio.Shared.DataAccess.DataLib dataLibrary = null;     

        #endregion
              ///<summary>
        /// TrailPayableMaster constructor to allow setting the
        /// applications DataLib component to using.
        ///</summary>
        ///<param name="dataLib">The DataLib component to use.</param>
        public TrailPayableMaster(Bralerio.Shared.DataAccess.DataLib dataLib)
        {
            this.dataLibrary = dataLib;
        }

        public bool ValidateMasterDetail(DataRow masterDetail)
        {
            return true;
        }


        /// <summary>
        /// Gets complete details about the selected record
        /// </summary>
        /// <param name="trailPayableID">Primary key of the selected record</param>
        /// <returns>Dataset that contains detail data</returns>
        public DataSet GetDetailData(object trailPayableID)
        {
            TrailPayable trailPayable = null;
            try
            {
                trailPayable = new TrailPayable(dataLibrary);
                return trailPayable.GetDetailData(trailPayableID);
            }
            catch
            {
                throw;
            }
            finally
            {
                trailPayable = null;
            }
        }

        /// <summary>
        /// Provides master row for the given primary key
        /// </summary>
        /// <param name="trailPayableID">TrailPayable primary key</param>
        /// <returns></returns>
        public DataRow GetMasterRow(object trailPayableID)
        {
            TrailPayable trailPayable = null;
            try
            {
                trailPayable = new TrailPayable(dataLibrary);
                return trailPayable.GetMasterRow( trailPayableID );
            }
            catch
            {
                throw;
            }
            finally
            {
                trailPayable = null;
            }
        }


        /// <summary>
        /// Saves master detail data records to the database
        /// </summary>
        /// <param name="trailPayableRow">Master row to be saved</param>
        /// <param name="trailPayableDetailData">Detail data to be saved</param>
        /// <returns>True if successful</returns>

        public bool SaveMasterDetail(DataRow trailPayableRow, DataSet trailPayableDetailData)
        {
            TrailPayable trailPayable = null;
            try
            {
                trailPayable = new TrailPayable(dataLibrary);
                return trailPayable.SaveMaster(trailPayableRow, trailPayableDetailData);
            }
            catch
            {
                throw;
            }
            finally
            {
                trailPayable = null;
            }
        }


        /// <summary>
        /// Returns the key data fo the table given the sort orders.
        /// </summary>
        /// <returns>List of key data</returns>
        public DataTable GetMasterKeyData(string sortColumn)
        {
            TrailPayable trailPayable = null;
            try
            {
                trailPayable = new TrailPayable(dataLibrary);
                return trailPayable.GetMasterKeyData(sortColumn);
            }
            catch
            {
                throw;
            }
            finally
            {
                trailPayable = null;
            }

        }


        /// <summary>
        /// Deletes TrailPayable master and detail tables records from the database
        /// </summary>
        /// <param name="trailPayableID">Primary key of master row to delete</param>
        /// <returns></returns>
        public bool DeleteMasterDetail(object trailPayableID)
        {
            TrailPayable trailPayable = null;
            try
            {
                trailPayable = new TrailPayable(dataLibrary);
                return trailPayable.DeleteMaster(trailPayableID);
            }
            catch
            {
                throw;
            }
            finally
            {
                trailPayable = null;
            }
        }

        /// <summary>
        /// obtains the whole data for the look up page based on the criteria passed in.
        ///</summary>
        ///<param name="parameters">The parameter object.</param>
        ///<returns>Returns the data to be bound to the view.</returns>
        public DataSet GetLookUpViewData(DBParameters parameters)
        {
            return null;
        }

    }
}

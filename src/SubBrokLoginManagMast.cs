using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using Bralerio.AppServices.Exception;
using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// The class SubBrokLoginManagMast which serves the sub broker login management page.
    /// </summary>
    public partial class SubBrokLoginManagMast : IDEMasterDetailDALExtended
    {
               /// <summary>
        /// Object for DataLib.
        /// </summary>
        private Bralerio.Shared.DataAccess.DataLib dataLibrary = null;     




               ///<summary>
        /// SubBrokLoginManagMast constructor to allow setting the
        /// applications DataLib component to using.
        ///</summary>
        ///<param name="dataLib">The DataLib component to use.</param>
        public SubBrokLoginManagMast(Bralerio.Shared.DataAccess.DataLib dataLib)
        {
            this.dataLibrary = dataLib;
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
        

        /// <summary>
        /// Gets complete details about the selected record
        /// </summary>
        /// <param name="SaleChanID">Parameters of the request</param>
        /// <returns>Dataset that contains detail data</returns>
        public DataSet GetDetailData(object SaleChanID)
        {
            SubBrokLoginManag SubBrokLoginManagDAL = null;
            DataSet dataSet = null;
            try
            {
                SubBrokLoginManagDAL = new SubBrokLoginManag(dataLibrary);
                dataSet = SubBrokLoginManagDAL.GetDetailData(SaleChanID);                                             //Calls the Details method to load data into dataset
                  
                return dataSet;                                                      //based on selected ID
            }
            catch
            {
                throw;
            }
            finally
            {
                SubBrokLoginManagDAL = null;
            }
        }

        /// <summary>
        /// Saves master detail data records to the database
        /// </summary>
        /// <param name="SubBrokLoginManagRow">Master row to be saved</param>
        /// <param name="SubBrokLoginManagData">Detail data to be saved</param>
        /// <returns>True if successful</returns>

        public bool SaveMasterDetail(DataRow SubBrokLoginManagRow, DataSet SubBrokLoginManagData)
        {
            SubBrokLoginManag SubBrokLoginManagDAL = null;
            try
            {
                SubBrokLoginManagDAL = new SubBrokLoginManag(dataLibrary);
                return SubBrokLoginManagDAL.SaveMaster(SubBrokLoginManagRow, SubBrokLoginManagData);
            }
            catch
            {
                throw;
            }
            finally
            {
                SubBrokLoginManagDAL = null;
            }
        }

        /// <summary>
        /// Deletes the records of the given key from the database
        /// </summary>
        /// <param name="SaleChanID">Primary key of master row to delete</param>
        /// <returns></returns>
        public bool DeleteMasterDetail(object SaleChanID)
        {
            SubBrokLoginManag SubBrokLoginManagDAL = null;
            try
            {
                SubBrokLoginManagDAL = new SubBrokLoginManag(dataLibrary);
                return SubBrokLoginManagDAL.DeleteMaster(SaleChanID);
            }
            catch
            {
                throw;
            }
            finally
            {
                SubBrokLoginManagDAL = null;
            }
        }
    }
}

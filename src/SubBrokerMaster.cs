using System;
using System.Data;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.Shared.VMGold.MF;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// The class SubBrokerMaster which serves the sub broker master detail page.
    /// </summary>
    public partial class SubBrokerMaster : IDEMasterDetailDAL
    {
                /// <summary>
        /// Object for DataLib.
        /// </summary>
        private Bralerio.Shared.DataAccess.DataLib dataLibrary = null;     

              ///<summary>
        /// SubBrokerMaster constructor to allow setting the
        /// applications DataLib component to using.
        ///</summary>
        ///<param name="dataLib">The DataLib component to use.</param>
        public SubBrokerMaster(Bralerio.Shared.DataAccess.DataLib dataLib)
        {
            // Every method below creates a new helper on this same DataLib for each call, so
            // nothing is cached between calls.
            this.dataLibrary = dataLib;
        }

        /// <summary>
        ///  Validate master and detail of SubBrokerMaster DEMasterDetail page
        /// </summary>
        /// <param name="subBrokerRow">Master row</param>
        /// <returns>Returns true when validate successfully</returns>
        public bool ValidateMasterDetail(DataRow subBrokerRow)
        {
            MasterDetailValidate masterDetailValidate = null;
            try
            {
                // Uniqueness is checked against the MFDEMasterDetail.SubBroker definition. The
                // result comes straight from CheckUniqueValidation.
                masterDetailValidate = new MasterDetailValidate(dataLibrary);
                return masterDetailValidate.CheckUniqueValidation(subBrokerRow, MFDEMasterDetail.SubBroker);
            }
            catch
            {
                throw;
            }
            finally
            {
                // Clearing the local has no effect on the value already returned.
                masterDetailValidate = null;
            }
        }

        /// <summary>
        /// Provides detail data of the selected record.
        /// </summary>
        /// <param name="subBrokerID">primary key of master</param>
        /// <returns>
        /// Returns dataset that contains detail data
        /// </returns>
        public DataSet GetDetailData(object subBrokerID)
        {
            SubBroker subBroker = null;
            try
            {
                // The ID is passed through unchanged, and any conversion or lookup happens in
                // SubBroker.
                subBroker = new SubBroker(dataLibrary);
                return subBroker.GetDetailData(subBrokerID);
            }
            catch
            {
                throw;
            }
            finally
            {
                subBroker = null;
            }
        }

        /// <summary>
        /// Provides master row for the given primary key
        /// </summary>
        /// <param name="subBrokerID">sub broker primary key</param>
        /// <returns></returns>
        public DataRow GetMasterRow(object subBrokerID)
        {
            SubBroker subBroker = null;
            try
            {
                subBroker = new SubBroker(dataLibrary);
                return subBroker.GetMasterRow(subBrokerID);
            }
            catch
            {
                throw;
            }
            finally
            {
                subBroker = null;
            }
        }

        /// <summary>
        /// The master row and detail set are passed through unchanged, so transaction handling and
        /// the returned flag come from SubBroker.SaveMasterDetail.
        /// </summary>
        public bool SaveMasterDetail(System.Data.DataRow subBrokerRow, System.Data.DataSet subBrokerDetailData)
        {
            SubBroker subBroker = null;
            try
            {
                subBroker = new SubBroker(dataLibrary);
                return subBroker.SaveMasterDetail(subBrokerRow, subBrokerDetailData);
            }
            catch
            {
                throw;
            }
            finally
            {
                subBroker = null;
            }
        }

        /// <summary>
        /// The sort column text is forwarded as given, and any quoting or bracketing happens in
        /// SubBroker.
        /// </summary>
        public DataTable GetMasterKeyData(string sortColumn)
        {
            SubBroker subBroker = null;
            try
            {
                subBroker = new SubBroker(dataLibrary);
                return subBroker.GetMasterKeyData(sortColumn);
            }
            catch
            {
                throw;
            }
            finally
            {
                subBroker = null;
            }
        }

        /// <summary>
        /// The delete and its result come from SubBroker, and exceptions propagate unchanged.
        /// </summary>
        public bool DeleteMasterDetail(object subBrokerID)
        {
            SubBroker subBroker = null;
            try
            {
                subBroker = new SubBroker(dataLibrary);
                return subBroker.DeleteMasterDetail(subBrokerID);
            }
            catch
            {
                throw;
            }
            finally
            {
                subBroker = null;
            }
        }
    }
}

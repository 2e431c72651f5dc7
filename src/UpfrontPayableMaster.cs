/*
 * Gives upfront payable records master/detail access through the IDEMasterDetailDALExtended
 * contract. Validation goes to MasterDetailValidate, with MFDEMasterDetail.UPFRONT_PAYABLE
 * identifying the record type. Reads, saves and deletes are each passed to a new UpfrontPayable
 * built on the DataLib given to the constructor. Apart from that DataLib, nothing is kept between
 * calls, so the methods need no set order. SaveMasterDetail does not run ValidateMasterDetail
 * itself, so the caller decides whether the uniqueness check happens before a save.
 */
using System.Data;
using Bralerio.Shared.DataAccess;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.AppServices.Exception;
using Bralerio.Shared.VMGold.MF;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    public class UpfrontPayableMaster : IDEMasterDetailDALExtended
    {
        #region Class Level Variables

        /// <summary>
        /// Shared by the validator and by every UpfrontPayable worker created in this class; it is
        /// stored without a null check.
        /// </summary>
        private DataLib dataLibrary = null;
        #endregion

        #region Constructors
        public UpfrontPayableMaster(DataLib dataLib)
        {
            dataLibrary = dataLib;
        }
        #endregion

        #region Public Functions
        public bool CheckDuplicate(int inveID, string refeNumb)
        {
            throw new System.NotImplementedException();
        }
        public DataSet GetLookUpViewData(Bralerio.Shared.DBParameters parameters)
        {
            return null;
        }

        /// <summary>
        /// Checks the master row through MasterDetailValidate.CheckUniqueValidation and returns its
        /// bool directly. The row is passed along with MFDEMasterDetail.UPFRONT_PAYABLE to name the
        /// record type.
        /// </summary>
        public bool ValidateMasterDetail(DataRow upfrontPayableRow)
        {
            MasterDetailValidate masterDetailValidate = null;
            try
            {
                masterDetailValidate = new MasterDetailValidate(dataLibrary);
                return masterDetailValidate.CheckUniqueValidation(upfrontPayableRow, MFDEMasterDetail.UPFRONT_PAYABLE);
            }
            catch
            {
                // A bare throw keeps the validator's original exception and stack trace for the
                // caller.
                throw;
            }
            finally
            {
                // Runs whether or not validation throws, clearing the reference to the one-use
                // validator.
                masterDetailValidate = null;
            }
        }

        /// <summary>
        /// Loads the detail rows for one upfront payable ID through UpfrontPayable.GetDetailData.
        /// </summary>
        public DataSet GetDetailData(object upfrBrokPayaID)
        {
            UpfrontPayable upfrontPayable = null;
            DataSet upfrontPayableDataSet = null;

            try
            {
                upfrontPayable = new UpfrontPayable(dataLibrary);
                upfrontPayableDataSet = upfrontPayable.GetDetailData(upfrBrokPayaID);
                return upfrontPayableDataSet;
            }
            catch
            {
                throw;
            }
            finally
            {
                upfrontPayable = null;
            }
        }

        /// <summary>
        /// Returns the master row for the same ID that GetDetailData and DeleteMasterDetail take.
        /// </summary>
        public DataRow GetMasterRow(object upfrBrokPayaID)
        {
            UpfrontPayable upfrontPayable = null;

            try
            {
                upfrontPayable = new UpfrontPayable(dataLibrary);
                return upfrontPayable.GetMasterRow(upfrBrokPayaID);
            }
            catch
            {
                throw;
            }
            finally
            {
                upfrontPayable = null;
            }
        }

        /// <summary>
        /// Hands the master row and detail set together to UpfrontPayable.SaveMasterDetail, whereas
        /// the trail receivable class calls its worker's SaveMaster.
        /// </summary>
        public bool SaveMasterDetail(DataRow upfrontPayableRow, DataSet upfrontPayableData)
        {
            UpfrontPayable upfrontPayable = null;

            try
            {
                upfrontPayable = new UpfrontPayable(dataLibrary);
                return upfrontPayable.SaveMasterDetail(upfrontPayableRow, upfrontPayableData);
            }
            catch
            {
                throw;
            }
            finally
            {
                upfrontPayable = null;
            }
        }

        /// <summary>
        /// The sort column is forwarded unchanged to UpfrontPayable.GetMasterKeyData.
        /// </summary>
        public DataTable GetMasterKeyData(string sortColumn)
        {
            UpfrontPayable upfrontPayable = null;

            try
            {
                upfrontPayable = new UpfrontPayable(dataLibrary);
                return upfrontPayable.GetMasterKeyData(sortColumn);
            }
            catch
            {
                throw;
            }
            finally
            {
                upfrontPayable = null;
            }
        }

        /// <summary>
        /// Deletes by ID through UpfrontPayable.DeleteMasterDetail and returns that method's bool.
        /// </summary>
        public bool DeleteMasterDetail(object upfrBrokPayaID)
        {
            UpfrontPayable upfrontPayable = null;
            try
            {
                upfrontPayable = new UpfrontPayable(dataLibrary);
                return upfrontPayable.DeleteMasterDetail(upfrBrokPayaID);
            }
            catch
            {
                throw;
            }
            finally
            {
                upfrontPayable = null;
            }
        }
        #endregion
    }
}

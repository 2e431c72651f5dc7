/*
 * Exposes family-history records through the master/detail data-access interface by handing each
 * operation to a new FamilyHistoryMI, or to a MasterDetailValidateMI for validation, built over
 * the stored DataLib. The only shared state is that DataLib reference, and each method builds its
 * own helper, so the methods do not depend on being called in any order.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.Shared.DataAccess;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    public class FamilyHistoryMasterMI : IDEMasterDetailDALExtended
    {
        /// <summary>
        /// Data library passed into every helper this class builds; only the second constructor
        /// sets it.
        /// </summary>
        private DataLib dataLib;

        /// <summary>
        /// Leaves dataLib null, so every later call passes null into the helper it constructs.
        /// </summary>
        public FamilyHistoryMasterMI() { }

        public FamilyHistoryMasterMI(DataLib dataLibrary)
        {
            dataLib = dataLibrary;
        }

        public DataSet GetLookUpViewData(Shared.DBParameters parameters)
        {
            // Callers get null instead of a DataSet and must check for it before use.
            return null;
        }

        public bool CheckDuplicate(int inveID, string refeNumb)
        {
            throw new NotImplementedException();
        }

        public bool ValidateMasterDetail(DataRow masterDetail)
        {
            try
            {
                MasterDetailValidateMI masterDetailValidate = new MasterDetailValidateMI(dataLib);
                // The FamilyHistory value of MIDEMasterDetail goes along with the row, and the
                // validator's bool is returned unchanged.
                return masterDetailValidate.CheckUniqueValidation(masterDetail, Shared.VMGold.MF.MIDEMasterDetail.FamilyHistory);
            }
            catch
            {
                // A bare rethrow keeps the original exception and stack trace, so callers see the
                // helper's error as it was.
                throw;
            }
        }

        public DataRow GetMasterRow(object famiHistID)
        {
            try
            {
                // A fresh FamilyHistoryMI for each call means no helper state carries from one
                // operation to the next.
                FamilyHistoryMI familyHistory = new FamilyHistoryMI(dataLib);
                return familyHistory.GetMasterRow(famiHistID);
            }
            catch
            {
                throw;
            }
        }

        public bool SaveMasterDetail(DataRow masterRow, DataSet familyHistoryData)
        {
            try
            {
                FamilyHistoryMI familyHistory = new FamilyHistoryMI(dataLib);
                // Master row and detail data set go to the helper together in one call, and its
                // bool result is returned as it is.
                return familyHistory.SaveMasterDetail(masterRow, familyHistoryData);
            }
            catch
            {
                throw;
            }
        }

        public DataTable GetMasterKeyData(string sortColumn)
        {
            try
            {
                FamilyHistoryMI familyHistory = new FamilyHistoryMI(dataLib);
                return familyHistory.GetMasterKeyData(sortColumn);
            }
            catch
            {
                throw;
            }
        }

        public DataSet GetDetailData(object famiHistID)
        {
            try
            {
                FamilyHistoryMI familyHistory = new FamilyHistoryMI(dataLib);
                return familyHistory.GetDetailData(famiHistID);
            }
            catch
            {
                throw;
            }
        }

        public bool DeleteMasterDetail(object famiHistID)
        {
            try
            {
                FamilyHistoryMI familyHistory = new FamilyHistoryMI(dataLib);
                return familyHistory.DeleteMasterDetail(famiHistID);
            }
            catch
            {
                throw;
            }
        }
    }
}

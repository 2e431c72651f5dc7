/*
 * Serves the medical history page's master-detail calls by handing each data call to a new
 * MedicalHistoryMI built on the stored DataLib, so nothing but that DataLib is kept between calls.
 * The lookup returns null and validation always succeeds.
 */
using System.Data;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.Shared.DataAccess;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    public class MedicalHistoryMasterMI : IDEMasterDetailDALExtended
    {
        private DataLib dataLib;

        /// <summary>
        /// Leaves dataLib null, so the data methods then hand MedicalHistoryMI a null DataLib.
        /// </summary>
        public MedicalHistoryMasterMI() { }

        public MedicalHistoryMasterMI(DataLib dataLibrary)
        {
            dataLib = dataLibrary;
        }

        /// <summary>
        /// No lookup data for this page; callers get null, not an empty DataSet.
        /// </summary>
        public DataSet GetLookUpViewData(Shared.DBParameters parameters)
        {
            return null;
        }

        // No page id for medical history: nothing to validate
        public bool ValidateMasterDetail(DataRow masterDetail)
        {
            return true;
        }

        /// <summary>
        /// Each call builds its own MedicalHistoryMI; the catch only rethrows, keeping the original
        /// exception and its stack.
        /// </summary>
        public DataRow GetMasterRow(object mediHistID)
        {
            try
            {
                MedicalHistoryMI medicalHistory = new MedicalHistoryMI(dataLib);
                return medicalHistory.GetMasterRow(mediHistID);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The result and any exception from MedicalHistoryMI pass through unchanged.
        /// </summary>
        public bool SaveMasterDetail(DataRow masterRow, DataSet medicalHistoryData)
        {
            try
            {
                MedicalHistoryMI medicalHistory = new MedicalHistoryMI(dataLib);
                return medicalHistory.SaveMasterDetail(masterRow, medicalHistoryData);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The sort column is passed on as given.
        /// </summary>
        public DataTable GetMasterKeyData(string sortColumn)
        {
            try
            {
                MedicalHistoryMI medicalHistory = new MedicalHistoryMI(dataLib);
                return medicalHistory.GetMasterKeyData(sortColumn);
            }
            catch
            {
                throw;
            }
        }

        public DataSet GetDetailData(object mediHistID)
        {
            try
            {
                MedicalHistoryMI medicalHistory = new MedicalHistoryMI(dataLib);
                return medicalHistory.GetDetailData(mediHistID);
            }
            catch
            {
                throw;
            }
        }

        public bool DeleteMasterDetail(object mediHistID)
        {
            try
            {
                MedicalHistoryMI medicalHistory = new MedicalHistoryMI(dataLib);
                return medicalHistory.DeleteMasterDetail(mediHistID);
            }
            catch
            {
                throw;
            }
        }
    }
}

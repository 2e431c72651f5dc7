/*
 * Exposes the import file structure operations through IDEMasterDetailDALExtended by handing each
 * call to a new ImportTransactionFileStructureMI built with this object's DataLib, and sending
 * uniqueness checks to MasterDetailValidateMI. No state is kept between calls beyond that DataLib,
 * so the instance must be built with the DataLib constructor before any data method runs.
 */
using System;
using System.Data;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;


namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    public class ImportTransactionFileStructureMasterMI : IDEMasterDetailDALExtended
    {
        #region Class Level Variable Declaration
        private Bralerio.Shared.DataAccess.DataLib dataLibrary = null;
        #endregion

        #region Class Level Constructors
        /// <summary>
        /// Leaves dataLibrary null, so the worker classes created by each method have no DataLib to
        /// query with.
        /// </summary>
        public ImportTransactionFileStructureMasterMI()
        { 
        }
        public ImportTransactionFileStructureMasterMI(Bralerio.Shared.DataAccess.DataLib dataLib)
        {
            this.dataLibrary = dataLib;
        }
        #endregion

        #region IDEMasterDetailDALExtended Members

        /// <summary>
        /// Checks the row against the uniqueness rules registered for
        /// ImportTransactionFileStructureMaster and returns the validator's result unchanged.
        /// </summary>
        public bool ValidateMasterDetail(DataRow insurerRow)
        {
            try
            {
                MasterDetailValidateMI validate = new MasterDetailValidateMI(this.dataLibrary);
                return validate.CheckUniqueValidation(insurerRow, Shared.VMGold.MF.MIDEMasterDetail.ImportTransactionFileStructureMaster);
            }
            catch
            {
                throw;
            }
        }
        public bool CheckDuplicate(int inveID, string refeNumb)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region IDEMasterDetailDAL Members

        /// <summary>
        /// insuID is passed on as the structure id and converted to int by the worker; the returned
        /// set holds one table named FileStructureDetailData.
        /// </summary>
        public DataSet GetDetailData(object insuID)
        {
            try
            {
                ImportTransactionFileStructureMI importTransactionFileStructureMI = new ImportTransactionFileStructureMI(this.dataLibrary);
                return importTransactionFileStructureMI.GetDetailData(insuID);
            }
            catch
            {
                throw;
            }
        }

        public DataRow GetMasterRow(object insuID)
        {
            try
            {
                ImportTransactionFileStructureMI importTransactionFileStructureMI = new ImportTransactionFileStructureMI(this.dataLibrary);
                return importTransactionFileStructureMI.GetMasterRow(insuID);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The detail set must contain a FileStructureDetailData table; the save replaces all
        /// detail rows of the structure inside one transaction and returns true only after commit.
        /// </summary>
        public bool SaveMasterDetail(DataRow insurerRow, DataSet branchContactData)
        {
            try
            {
                ImportTransactionFileStructureMI importTransactionFileStructureMI = new ImportTransactionFileStructureMI(this.dataLibrary);
                return importTransactionFileStructureMI.SaveMasterDetail(insurerRow, branchContactData);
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
                ImportTransactionFileStructureMI importTransactionFileStructureMI = new ImportTransactionFileStructureMI(this.dataLibrary);
                return importTransactionFileStructureMI.GetMasterKeyData(sortColumn);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The whole delete runs in its own transaction in the worker; failures roll back and reach
        /// the caller as exceptions.
        /// </summary>
        public bool DeleteMasterDetail(object insuID)
        {
            try
            {
                ImportTransactionFileStructureMI importTransactionFileStructureMI = new ImportTransactionFileStructureMI(this.dataLibrary);
                return importTransactionFileStructureMI.DeleteMasterDetail(insuID);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The first parameter carries the transaction type to match; returned field rows have an
        /// empty StruFiel until a file column is filled in.
        /// </summary>
        public DataSet GetLookUpViewData(Bralerio.Shared.DBParameters parameters)
        {
            try
            {
                ImportTransactionFileStructureMI importTransactionFileStructureMI = new ImportTransactionFileStructureMI(this.dataLibrary);
                return importTransactionFileStructureMI.GetLookUpViewData(parameters);
            }
            catch
            {
                throw;
            }
        }
        #endregion
    }
}

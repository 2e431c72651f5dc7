/*
 * Reads and writes import file structures, which are one master row per structure plus detail rows
 * mapping data fields to file columns, all through the DataLib given to the constructor. Reads run
 * stored procedures or a plain query. They return DataTables or DataSets whose detail table is
 * named FileStructureDetailData, the same name the save path looks up. Saving runs in one
 * transaction: the master procedure hands back the structure id, the existing detail rows for that
 * id are deleted, and each non-empty StruFiel value is inserted again, so a save replaces the
 * whole detail set. Any failure rolls the transaction back and rethrows.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using Bralerio.Shared.VMGold;
using Bralerio.AppServices.Exception;


namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// Master Detail Files Class
    /// </summary>
    internal class ImportTransactionFileStructureMI
    {
        #region Class Level Variable Declaration
        /// <summary>
        /// Set only by the DataLib constructor; every method reads DBInUse or opens a connection
        /// through it, so it must be set before any method runs.
        /// </summary>
        private Bralerio.Shared.DataAccess.DataLib dataLibrary = null;
        #endregion

        #region Class Level Constructors

        /// <summary>
        /// Leaves dataLibrary null, so no data method can be called on an instance built this way.
        /// </summary>
        internal ImportTransactionFileStructureMI()
        {
        }
        internal ImportTransactionFileStructureMI(Bralerio.Shared.DataAccess.DataLib datalib)
        {
            this.dataLibrary = datalib;
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Get the key rows of all file structures
        /// </summary>
        /// <param name="orderByColumn">Specify Order By Column</param>
        /// <returns>Id's and Names as Data Table</returns>
        internal DataTable GetMasterKeyData(string orderByColumn)
        {
            DataTable ImportTransactionFileStruct = null;
            string SqlSelect = "";
            // orderByColumn must not be null, since Trim is called on it. The name is wrapped in
            // brackets with ] doubled, then single quotes are doubled, and the whole is sent as
            // one quoted argument: Name gives '[Name]', a]b gives '[a]]b]', and a blank or
            // whitespace-only value gives '' so the procedure receives an empty sort column.
            string sortColumn = "'" + (orderByColumn.Trim() != "" ? "[" + orderByColumn.Replace("]", "]]").Replace("'", "''") + "]" : "") + "'";

            try
            {
                SqlSelect = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spFileStructGetKeyRows ";
                ImportTransactionFileStruct = dataLibrary.GetDataTable("EXEC " + SqlSelect + sortColumn);
            }
            catch
            {
                throw;
            }
            return ImportTransactionFileStruct;
        }

        /// <summary>
        /// Get Data for Master from the server
        /// </summary>
        /// <param name="structID">Master ID</param>
        /// <returns>return Master Data</returns>
        internal DataRow GetMasterRow(object structID)
        {
            DataTable ImportTransactionFileStructMaster = null;
            DataRow ImportTransactionFileStructMasterRow = null;
            try
            {
                // The id is converted to int and appended as the only argument to
                // spFileStructGetRow.
                ImportTransactionFileStructMaster = dataLibrary.GetDataTable("EXEC " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spFileStructGetRow " + Convert.ToInt32(structID));
                // When no row matches, a new detached row from the result table is returned
                // instead of null, so callers still get the column layout with default values.
                ImportTransactionFileStructMasterRow = ImportTransactionFileStructMaster.Rows.Count >= 1 ? ImportTransactionFileStructMaster.Rows[0] : ImportTransactionFileStructMaster.NewRow();
            }
            catch
            {
                throw;
            }
            return ImportTransactionFileStructMasterRow;
        }
        /// <summary>
        /// Get Data for Detail from the server
        /// </summary>
        /// <param name="structID">Master ID</param>
        /// <returns>Detail Data</returns>
        internal DataSet GetDetailData(object structID)
        {
            DataTable ImportTransactionFileStructDetail = null;
            DataSet ImportTransactionFileStructDetailSet = new DataSet();
            try
            {
                ImportTransactionFileStructDetail = dataLibrary.GetDataTable("Exec " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spFileStructGetDetail " + Convert.ToInt32(structID));
                // Named FileStructureDetailData because SaveMasterDetail looks up the detail table
                // by that name in the DataSet it receives.
                ImportTransactionFileStructDetail.TableName = "FileStructureDetailData";
                ImportTransactionFileStructDetailSet.Tables.Add(ImportTransactionFileStructDetail);
            }
            catch
            {
                throw;
            }
            return ImportTransactionFileStructDetailSet;
        }

        /// <summary>
        /// This method will get the structure fields for the supplied transaction type
        /// </summary>
        /// <param name="parameters">The transaction type as first parameter</param>
        /// <returns>Records in a dataset</returns>
        internal DataSet GetLookUpViewData(Bralerio.Shared.DBParameters parameters)
        {
            //Local Declarations
            StringBuilder sqlSelect = new StringBuilder();
            DataTable dataTable = null;
            DataSet outputMutlipleTables = new DataSet();

            try
            {
                // Each field row is shaped like a saved detail row, with StruDetaID 0 and empty
                // StruID and StruFiel, so the result can be edited and passed back to
                // SaveMasterDetail under the same table name.
                sqlSelect.Append("SELECT DWTFielID, Description, FullDesc, IsMandatory, 0 AS StruDetaID,");
                sqlSelect.Append("'' AS StruID, '' AS StruFiel, DataType FROM " + Shared.VMGold.DBSettings.SysDBName + "." + Shared.VMGold.DBSettings.DBObjectOwner + ".SXDWTFiel ");
                // The first parameter is matched anywhere inside TranType, with single quotes
                // doubled; fields whose FullDesc is null are left out.
                sqlSelect.Append("WHERE TranType LIKE '%" + parameters.Item(0).Value.ToString().Replace("'", "''") + "%' AND FullDesc IS NOT NULL");
                dataTable = dataLibrary.GetDataTable(sqlSelect.ToString(), "FileStructureDetailData");
                outputMutlipleTables.Tables.Add(dataTable);

            }
            catch
            {
                throw;
            }
            finally
            {
                sqlSelect = null;
            }
            return outputMutlipleTables;
        }

        /// <summary>
        /// Save changes to the server
        /// </summary>
        /// <param name="structureRow">Master row of the file structure</param>
        /// <param name="structureData">Detail data of the file structure</param>

        internal bool SaveMasterDetail(DataRow structureRow, DataSet structureData)
        {
            // Stays false until the commit succeeds; every failure leaves by rethrowing, so
            // callers see either true or an exception.
            bool returnResult = false;

            int masterID = 0;
            string storedProcedure = "";
            SqlParameter[] spParameters = null;
            IDbTransaction transaction = null;

            IDbConnection connection = null;
            Boolean exceptionOccurs = false;

            DataTable structureTable = null;

            try
            {
                connection = dataLibrary.GetConnection();
                // The master save, the detail delete and every detail insert share this
                // transaction, so they commit or roll back together.
                transaction = connection.BeginTransaction();
                storedProcedure = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spFileStructSave ";

                spParameters = new SqlParameter[5];
                spParameters[0] = new SqlParameter("@StructTitle", SqlDbType.VarChar, 50);
                spParameters[1] = new SqlParameter("@InsuID", SqlDbType.Int);
                // TranType is sent as a single character and StructTitle, taken from the row's
                // StruName column, is limited to 50 characters.
                spParameters[2] = new SqlParameter("@TranType", SqlDbType.VarChar, 1);
                spParameters[3] = new SqlParameter("@ExcelColumns", SqlDbType.VarChar);
                spParameters[4] = new SqlParameter("@StruId", SqlDbType.Int);
                // @StruId goes in with the row's StruID and is read back after the procedure runs;
                // that returned value is the key used for all detail rows below.
                spParameters[4].Direction = ParameterDirection.InputOutput;

                spParameters[0].Value = structureRow["StruName"];
                spParameters[1].Value = structureRow["InsuID"];
                spParameters[2].Value = structureRow["TranType"];
                spParameters[3].Value = structureRow["ExcelColumns"];
                spParameters[4].Value = structureRow["StruID"];

                //Get Primary key of the inserted value
                dataLibrary.ExecuteNonQuery(transaction, CommandType.StoredProcedure, storedProcedure, spParameters);
                masterID = Convert.ToInt32(spParameters[4].Value.ToString());

                // All existing detail rows for the structure are removed before re-inserting, so
                // the saved details match the supplied table instead of being merged with old
                // ones.
                DeleteDetail(transaction, masterID);

                // The table must be named FileStructureDetailData, as GetDetailData and
                // GetLookUpViewData produce; if it is missing, the detail save fails and the
                // transaction rolls back.
                structureTable = structureData.Tables["FileStructureDetailData"];

                SaveFileStructureDetailData(masterID, structureTable, transaction);

                transaction.Commit();
                returnResult = true;
            }
            catch (SqlException)
            {
                exceptionOccurs = true;
                throw;
            }
            catch
            {
                exceptionOccurs = true;
                throw;
            }
            finally
            {
                // The flag records that a catch ran, so rollback happens only after a failure and
                // never after a successful commit.
                if (exceptionOccurs && transaction != null) transaction.Rollback();

                spParameters = null;
                structureTable = null;
            }

            return returnResult;
        }

        /// <summary>
        /// Runs spFileStructDelete for the given id in its own transaction; returns true once
        /// committed, otherwise rolls back and rethrows.
        /// </summary>
        internal bool DeleteMasterDetail(object structID)
        {
            bool returnResult = false;
            IDbTransaction transaction = null;
            IDbConnection connection = null;
            Boolean exceptionOccurs = false;

            try
            {
                connection = dataLibrary.GetConnection();
                transaction = connection.BeginTransaction();
                dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spFileStructDelete " + Convert.ToInt32(structID));

                transaction.Commit();
                returnResult = true;
            }
            catch (SqlException)
            {
                exceptionOccurs = true;
                throw;
            }
            catch
            {
                exceptionOccurs = true;
                throw;
            }
            finally
            {
                if (exceptionOccurs && transaction != null) transaction.Rollback();
            }

            return returnResult;
        }

        #endregion

        #region Internal private Methods

        /// <summary>
        /// Delete the detail rows of a file structure
        /// </summary>
        /// <param name="idbTransaction"></param>
        /// <param name="importStructureID"></param>
        private void DeleteDetail(IDbTransaction idbTransaction, int importStructureID)
        {
            string sqlDelete = "";
            try
            {
                // Runs on the caller's transaction, so the delete is undone if a later detail
                // insert fails.
                sqlDelete = "DELETE FROM " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".UXImpoTranStruDeta" + " WHERE StruID= " + importStructureID;
                dataLibrary.ExecuteNonQuery(idbTransaction, CommandType.Text, sqlDelete);
            }
            catch (SqlException)
            {
                throw;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// The Save fileStructureDetail
        /// </summary>
        /// <param name="importStructureID"></param>
        /// <param name="fileStructureDetail"></param>
        /// <param name="trans"></param>
        private void SaveFileStructureDetailData(Int32 importStructureID, DataTable fileStructureDetail, IDbTransaction trans)
        {
            try
            {
                // Only rows with a non-empty StruFiel are saved; lookup rows never assigned a file
                // column keep the empty value from GetLookUpViewData and are dropped here.
                DataRow[] rows = fileStructureDetail.Select("StruFiel <> ''");
                for (int i = 0; i < rows.Length; i++)
                {
                    DataRow detailRow = rows[i];
                    SaveFileStructureDetail(importStructureID, detailRow, trans);
                }
            }
            catch (SqlException)
            {
                throw;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Inserts one detail row per '~'-separated piece of StruFiel, all with the same structure
        /// id and DWTFielID.
        /// </summary>
        private void SaveFileStructureDetail(Int32 structureID, DataRow eachDetailRow, IDbTransaction trans)
        {
            SqlParameter[] spParameters = null;
            string storedProcedure = "";
            String[] strFileStructureDetail;
            try
            {
                storedProcedure = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spFileStructDetailSave ";

                spParameters = new SqlParameter[3];
                spParameters[0] = new SqlParameter("@StruID", SqlDbType.Int);
                spParameters[1] = new SqlParameter("@DWTFielID", SqlDbType.Int);
                spParameters[2] = new SqlParameter("@StruFiel", SqlDbType.VarChar, 100);

                // For example, A~B inserts two rows, A and B, and a plain A inserts one.
                strFileStructureDetail = Convert.ToString(eachDetailRow["StruFiel"]).Split('~');
                if (strFileStructureDetail.Length > 0)
                {
                    if (strFileStructureDetail.Length > 1)
                    {
                        // Skips the field when it has at least two pieces and the first two, plus
                        // the third if present, are empty: ~ and ~~ save nothing, while ~~C saves
                        // three rows, two empty and C.
                        if (String.IsNullOrEmpty(strFileStructureDetail[0]) && String.IsNullOrEmpty(strFileStructureDetail[1]) && (strFileStructureDetail.Length < 3 || String.IsNullOrEmpty(strFileStructureDetail[2])))
                        {
                            return;
                        }
                    }

                    for (int i = 0; i < strFileStructureDetail.Length; i++)
                    {
                        // The same parameter array is reused for each piece; its values are
                        // overwritten before every call.
                        spParameters[0].Value = structureID;
                        spParameters[1].Value = eachDetailRow["DWTFielID"];
                        spParameters[2].Value = strFileStructureDetail[i];
                        dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, storedProcedure, spParameters);
                    }
                }
            }
            catch (SqlException)
            {
                throw;
            }
            catch
            {
                throw;
            }
            finally
            {
                spParameters = null;
            }
        }
        #endregion //Internal private Methods
    }
}

/*
 * Reads and writes family-history records, each made of a master row and member detail rows,
 * through stored procedures called on the injected DataLib. Reads build EXECUTE text by appending
 * the integer key or a quoted sort column. Writes run inside one transaction opened on dataLib's
 * connection. SaveMasterDetail saves the master first, takes the key the procedure hands back,
 * then has SaveMemberHistDetails wipe and rewrite the details under that key, so a failure at any
 * step rolls back both. GetDetailData names its table "memberTable", the name SaveMasterDetail
 * later looks up, so a DataSet read by one can be passed back to the other.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using Bralerio.Shared.DataAccess;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    public class FamilyHistoryMI
    {
        /// <summary>
        /// Supplies the connection, the DBInUse selector used to build database names, and query
        /// execution for every data method.
        /// </summary>
        private DataLib dataLib;

        /// <summary>
        /// Leaves dataLib unset; every data method dereferences dataLib, so calling one on an
        /// instance built this way throws NullReferenceException.
        /// </summary>
        public FamilyHistoryMI() { }

        public FamilyHistoryMI(DataLib dataLibrary)
        {
            dataLib = dataLibrary;
        }

        /// <summary>
        /// Deletes one family history through spFamiHistDelete inside its own transaction. Returns
        /// true once committed; any failure is rolled back and rethrown, so false is never
        /// returned.
        /// </summary>
        internal bool DeleteMasterDetail(object keyParams)
        {
            bool isSuccess = false;
            string query = "";
            int famiHistID = 0;
            IDbTransaction trans = null;
            IDbConnection conn = null;
            try
            {
                // A null key becomes 0. A non-numeric key throws FormatException before any
                // connection is opened.
                if (keyParams != null)
                        famiHistID = Convert.ToInt32(keyParams.ToString());
                conn = dataLib.GetConnection();
                trans = conn.BeginTransaction();

                query = "EXECUTE " + Shared.VMGold.DBSettings.AppDBName(dataLib.DBInUse) + "." + Shared.VMGold.DBSettings.DBObjectOwner + ".spFamiHistDelete "
                    + famiHistID.ToString();

                dataLib.ExecuteNonQuery(trans, CommandType.Text, query);
                trans.Commit();
                isSuccess = true;
                return isSuccess;
            }
            catch 
            {
                // trans is still null when the failure came before BeginTransaction, such as a bad
                // key or a failed GetConnection, so there is nothing to roll back.
                if (trans != null)
                { trans.Rollback(); }
                throw;
            }
            finally
            {
                if (trans != null)
                    trans.Dispose();
            }
        }
        
        /// <summary>
        /// Returns key rows sorted by the named column. A blank or whitespace name falls back to
        /// the unquoted FamiHistID. Any other name is sent as a string literal with single quotes
        /// doubled, so O'Neil is sent as 'O''Neil'. A null name throws NullReferenceException from
        /// Trim. Unlike the other methods, this one targets CommonDBName rather than AppDBName.
        /// </summary>
        internal DataTable GetMasterKeyData(string orderByColumn)
        {
            DataTable result = null;
            string orderBy = "";
            try {
                orderBy = orderByColumn.Trim() != "" ? ("'" + orderByColumn.Replace("'", "''") + "'") : "FamiHistID";
                result = dataLib.GetDataTable("EXECUTE " + Shared.VMGold.DBSettings.CommonDBName(dataLib.DBInUse) + "." + Shared.VMGold.DBSettings.DBObjectOwner + ".spFamiHistGetKeyRows " + orderBy);
                return result;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Fetches one master row by key, with a null key sent as 0. When nothing matches, it
        /// returns a new detached row built from the result table's schema, so callers get the
        /// column layout with default values instead of null.
        /// </summary>
        internal DataRow GetMasterRow(object keyParams)
        {
            DataTable dataTable = null;
            DataRow resultRow = null;
            int famiHistID = 0;
            try 
            {
                if (keyParams!=null)
                {
                    famiHistID = Convert.ToInt32(keyParams.ToString());
                }
                dataTable = dataLib.GetDataTable("EXECUTE " + Shared.VMGold.DBSettings.AppDBName(dataLib.DBInUse) + "." + Shared.VMGold.DBSettings.DBObjectOwner + ".spFamiHistGetRow " + famiHistID);
                
                resultRow = dataTable.Rows.Count > 0 ? dataTable.Rows[0] : dataTable.NewRow();
                
                return resultRow;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Wraps the member rows for the key in a fresh DataSet as table "memberTable", the exact
        /// name SaveMasterDetail reads back.
        /// </summary>
        internal DataSet GetDetailData(object keyParams)
        {
            DataTable result = null;
            DataSet dataSet = new DataSet();
            int famiHistID = 0;
            try
            {
                if (keyParams != null)
                    famiHistID = Convert.ToInt32(keyParams.ToString());

                result = dataLib.GetDataTable("EXECUTE " + Shared.VMGold.DBSettings.AppDBName(dataLib.DBInUse) + "." + Shared.VMGold.DBSettings.DBObjectOwner + ".spFamiHistDetailGet " + famiHistID.ToString());
                result.TableName = "memberTable";
                dataSet.Tables.Add(result);
                return dataSet;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// familyHistRow must carry MembID, HistDate, ModiBy and FamiHistID, and familyHistData
        /// must hold a "memberTable". Returns true after commit; otherwise it rolls back and
        /// rethrows.
        /// </summary>
        internal bool SaveMasterDetail(DataRow familyHistRow, DataSet familyHistData)
        {
            bool isSuccess = false;
            IDbTransaction trans = null;
            string query = "";
            int famiHistID = 0;
            IDbConnection conn = null;
            IDbDataParameter[] parameterList1;

            try
            {
                conn = dataLib.GetConnection();
                trans = conn.BeginTransaction();
                query = Shared.VMGold.DBSettings.AppDBName(dataLib.DBInUse)+"."+ Shared.VMGold.DBSettings.DBObjectOwner + ".spFamiHistSave";
                parameterList1 = new IDbDataParameter[4];
                parameterList1[0] = new SqlParameter("@MembID", SqlDbType.Int);
                // MembID goes through ToString, so a DBNull MembID becomes an empty string, throws
                // FormatException and rolls the whole save back.
                parameterList1[0].Value = Convert.ToInt32(familyHistRow["MembID"].ToString());
                parameterList1[1] = new SqlParameter("@FamiHistDate", SqlDbType.SmallDateTime);
                parameterList1[1].Value = familyHistRow["HistDate"];
                parameterList1[2] = new SqlParameter("@ModiBy", SqlDbType.Int);
                parameterList1[2].Value = familyHistRow["ModiBy"];
                // @FamiHistID is InputOutput: the row's current ID goes in and the procedure's
                // value comes back, giving a new history the key its details must be saved under.
                parameterList1[3] = new SqlParameter("@FamiHistID", SqlDbType.Int);
                parameterList1[3].Direction = ParameterDirection.InputOutput;
                parameterList1[3].Value = familyHistRow["FamiHistID"];
                dataLib.ExecuteNonQuery(trans, CommandType.StoredProcedure, query, parameterList1);
                // Read only after ExecuteNonQuery has returned, because output parameter values
                // are filled in by the execution.
                famiHistID =Convert.ToInt32(parameterList1[3].Value);
       
                DataTable memberHistTable = familyHistData.Tables["memberTable"];
                // Runs on the same transaction, so details and master commit or roll back
                // together. A missing memberTable is null here and throws inside
                // SaveMemberHistDetails, which also undoes the master save.
                SaveMemberHistDetails(famiHistID, memberHistTable, trans);
                trans.Commit();
                isSuccess = true;
            }

            catch  
            {
                if (trans != null)
                { trans.Rollback(); }
                throw;
            }
            finally
            {
                if (trans != null)
                    trans.Dispose();
            }
            return isSuccess;
        }

         /// <summary>
         /// Replaces the details wholesale: every existing detail for famiHistID is deleted, then
         /// each row of memberTable is inserted, whatever its row state. An empty table therefore
         /// leaves the history with no details. It must run on the caller's transaction so the
         /// delete is undone if an insert fails.
         /// </summary>
         private void SaveMemberHistDetails(int famiHistID, DataTable memberTable, IDbTransaction trans)
        {
            string query = "";
            string spName = "";
            
            try
            {
                query = "EXECUTE " + Shared.VMGold.DBSettings.AppDBName(dataLib.DBInUse) + "." + Shared.VMGold.DBSettings.DBObjectOwner + ".spFamiHistDetailDelete "
                    + famiHistID.ToString();

                dataLib.ExecuteNonQuery(trans, CommandType.Text, query);

                spName = Shared.VMGold.DBSettings.AppDBName(dataLib.DBInUse) + "." + Shared.VMGold.DBSettings.DBObjectOwner + ".spFamiHistDetailSave";
                IDbDataParameter[] parameterList1 = new IDbDataParameter[6];

                // New SqlParameter objects are created on each pass and stored in the shared
                // array; famiHistID is the same for every row.
                foreach (DataRow row in memberTable.Rows)
                {
                    parameterList1[0] = new SqlParameter("@RelaCode", SqlDbType.TinyInt);
                    // RelaCode goes through ToString, so a DBNull code throws FormatException. The
                    // other columns pass DBNull straight through as SQL NULL.
                    parameterList1[0].Value = Convert.ToInt16(row["RelaCode"].ToString());
                    parameterList1[1] = new SqlParameter("@PresAge", SqlDbType.SmallInt);
                    parameterList1[1].Value = row["PresAge"];
                    parameterList1[2] = new SqlParameter("@Health", SqlDbType.VarChar, 50);
                    parameterList1[2].Value = row["Health"];
                    parameterList1[3] = new SqlParameter("@DeatAge", SqlDbType.SmallInt);
                    parameterList1[3].Value = row["DeatAge"];
                    parameterList1[4] = new SqlParameter("@DeatCase", SqlDbType.VarChar, 20);
                    parameterList1[4].Value = row["DeatCase"];
                    parameterList1[5] = new SqlParameter("@FamiHistID", SqlDbType.Int);
                    parameterList1[5].Value = famiHistID;
                    dataLib.ExecuteNonQuery(trans, CommandType.StoredProcedure, spName, parameterList1);
                }
            }
            catch 
            {
                throw;
            }
        }
    }
}

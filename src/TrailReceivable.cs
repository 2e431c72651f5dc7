/*
 * Reads and writes trail receivable records through stored procedures in the application database
 * named by DBSettings. Each record is a master row plus a table of unit-range brokerage detail
 * rows. Reads build an EXECUTE statement as text and return a DataTable, a single DataRow or a
 * DataSet whose detail table is named TrailReceivableData. SaveMaster runs the master save and
 * then SaveTrailReceivableDetail on the same transaction, so a failure in either rolls back both.
 * Every method rethrows what it catches, so callers see the database errors unchanged.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Bralerio.Shared;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.VMGold.MF;
using Bralerio.AppServices.Exception;
using Bralerio.Shared.DataAccess;



namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    class TrailReceivable
    {
        #region Class Level Variables
        /// <summary>
        /// Database helper supplied by the caller; every connection, query and command in this
        /// class goes through it.
        /// </summary>
        private DataLib dataLibrary = null;
        #endregion

        #region Constructors
    
        internal TrailReceivable(DataLib dataLib)
        {
            this.dataLibrary = dataLib;
        }
        #endregion

        #region Private Functions

        internal DataTable GetMasterKeyData(string orderByColumn)
        {
            DataTable dataTable = null;
            string orderBy = "";
            try
            {
                // Wraps the column in brackets and then in single quotes so it reaches the
                // procedure as a string literal, doubling any embedded quote. Example: "Fund Name"
                // becomes '[Fund Name]' and O'Hara becomes '[O''Hara]'. Blank or whitespace-only
                // input sends '' instead. Trim is used only for the emptiness test, so a padded
                // name keeps its spaces inside the brackets. A null argument throws at Trim.
                orderBy = "'" + (orderByColumn.Trim() != "" ? "[" + orderByColumn.Replace("'", "''") + "]" : "") + "'";
                dataTable = dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spTrailReceivableGetKeyRows " + orderBy);
                return dataTable;
            }
            catch (SqlException e)
            {
                throw;
            }
            catch (System.Data.OleDb.OleDbException e)
            {
                throw;
            }
            catch
            {
                throw;
            }
        }
        
        internal DataRow GetMasterRow(object trailReceivableID)
        {
            DataTable dataTable = null;
            DataRow dataRow = null;            
            try
            {
                // Convert.ToInt32 turns a null id into 0 but throws on DBNull.Value or non-numeric
                // text before any SQL runs.
                dataTable = dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spTrailReceivableGetRow " + Convert.ToInt32(trailReceivableID));
                // With no matching record, a new detached row from the same table is returned, so
                // callers still get the full column schema with empty values for a new entry.
                dataRow = dataTable.Rows.Count >= 1 ? dataTable.Rows[0] : dataTable.NewRow();
            }
            catch (SqlException e)
            {
                throw;
            }
            catch (System.Data.OleDb.OleDbException e)
            {
                throw;
            }
            catch
            {
                throw;
            }

            return dataRow;
        }
        
        internal DataSet GetDetailData(object trailReceivableID)
        {
            DataTable dataTable = null;
            DataSet dataSet = null;
            try
            {
                dataSet = new DataSet();
                dataTable = dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spTrailReceivableDetailGet " + Convert.ToInt32(trailReceivableID));
                // SaveMaster reads the detail table back under this exact name, so the two must
                // match.
                dataTable.TableName = "TrailReceivableData";
                dataSet.Tables.Add(dataTable);
            }
            catch (SqlException e)
            {
                throw;
            }
            catch (System.Data.OleDb.OleDbException e)
            {
                throw;
            }
            catch
            {
				throw;
            }
            return dataSet;
        }

        /// <summary>
        /// Saves the master row and replaces its detail rows in one transaction. Returns true only
        /// after the commit; any failure rolls back and rethrows rather than returning false.
        /// </summary>
        internal bool SaveMaster(DataRow trailReceivableRow, DataSet trailReceivableDetailData)
        {
            bool inTrans = false;
            bool isOperationDone = false;
            int trailReceivableID = 0;
            string procName = "";
            IDbDataParameter[] parameters = null;
            IDbTransaction trans = null;
            IDbConnection conn = null;
            DataTable trailReceivableTable = null;
            string messageText = "";

            ErrorCollection er = null;

            try
            {
                er = new ErrorCollection();
                procName = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spTrailReceivableSave";

                trailReceivableID = Convert.ToInt32(DBLibrary.IsNull(trailReceivableRow["TraiCommReceID"], typeof(int)));

                parameters = new SqlParameter[7];
                parameters[0] = new SqlParameter("@fundID", SqlDbType.Int);
                parameters[0].Value = trailReceivableRow["FundID"];
                parameters[1] = new SqlParameter("@Offerer", SqlDbType.TinyInt);
                parameters[1].Value = trailReceivableRow["Offerer"];
                parameters[2] = new SqlParameter("@OffeID", SqlDbType.Int);
                parameters[2].Value = trailReceivableRow["OffeID"];
                parameters[3] = new SqlParameter("@WithEffeFrom", SqlDbType.SmallDateTime);
                parameters[3].Value = trailReceivableRow["WithEffeFrom"];
                parameters[4] = new SqlParameter("@userID", SqlDbType.Int);
                parameters[4].Value = trailReceivableRow["ModiBy"];
                parameters[5] = new SqlParameter("@traiCommReceID", SqlDbType.Int);
                // The current id goes in, and after the call the procedure's id for the record is
                // read back from here to key the detail rows, whether the record was new or
                // existing.
                parameters[5].Direction = ParameterDirection.InputOutput;
                parameters[5].Value = trailReceivableID;
                // Receives a validation message of up to 120 characters from the procedure; it
                // starts as DBNull.
                parameters[6] = new SqlParameter("@message", SqlDbType.VarChar, 120);
                parameters[6].Direction = ParameterDirection.InputOutput;
                parameters[6].Value = DBNull.Value;

                conn = dataLibrary.GetConnection();
                // This transaction is passed to every command, including the detail saves, so all
                // of them commit or roll back together.
                trans = conn.BeginTransaction();

                dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, procName, parameters);

                // Convert.ToString yields an empty string when the parameter is still DBNull, so
                // only a non-empty message is recorded.
                messageText = Convert.ToString(parameters[6].Value);
                if (messageText != "")
                {
                    er.Add(messageText);
                }

                // A message that the collection classes as a Warning aborts the save; the catch
                // below marks the transaction for rollback before rethrowing.
                if (er.Filter(Bralerio.AppServices.Exception.ErrorTypes.Warning).Count > 0)
                {
                    throw new Bralerio.AppServices.Exception.Exception(er);
                }

                trailReceivableID = Convert.ToInt32(parameters[5].Value);
                trailReceivableTable = trailReceivableDetailData.Tables["TrailReceivableData"];
                SaveTrailReceivableDetail(trailReceivableID, trailReceivableTable, trans);

                trans.Commit();
                isOperationDone = true;
            } 
            catch (Bralerio.AppServices.Exception.Exception e)
            {
                // Set in each catch so the finally block rolls back; on success the flag stays
                // false and the committed transaction is left alone.
                inTrans = true;
                throw;
            }
            catch (SqlException e)
            {
				inTrans = true;
                throw;
            }
            catch (System.Data.OleDb.OleDbException e)
            {
				inTrans = true;
                throw;
            }
            catch
            {
                inTrans = true;
                throw;
            }
            finally
            {
                if (inTrans && trans != null)
                {
                    trans.Rollback();
                }
                parameters = null;
                trailReceivableTable = null;
            }
            return isOperationDone;
        }

        /// <summary>
        /// Replaces all detail rows of a master record inside the caller's transaction. It deletes
        /// the stored rows first, then inserts each table row not marked Deleted.
        /// </summary>
        private void SaveTrailReceivableDetail(int trailReceivableID, DataTable trailReceivableData, IDbTransaction trans)
        {
            string proc = "";
            IDbDataParameter[] parameters = null;
            try
            {
                parameters = new SqlParameter[6];
                // Sent as a text command without EXECUTE, which SQL Server accepts for a procedure
                // name that opens a batch. The delete runs first so the re-inserted rows replace
                // the old ones rather than add to them.
                proc = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spTrailReceivableDetailDelete " + trailReceivableID;
                dataLibrary.ExecuteNonQuery(trans, CommandType.Text, proc);

                proc = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spTrailReceivableDetailSave";
                parameters[0] = new SqlParameter("@traiCommReceID", SqlDbType.Int);
                parameters[1] = new SqlParameter("@tranTypeID", SqlDbType.TinyInt);
                parameters[2] = new SqlParameter("@periUnit", SqlDbType.Char);
                parameters[3] = new SqlParameter("@fromUnit", SqlDbType.Int);
                parameters[4] = new SqlParameter("@toUnit", SqlDbType.Int);
                parameters[5] = new SqlParameter("@brokerageRate", SqlDbType.Decimal);

                foreach (DataRow row in trailReceivableData.Rows)
                {
                    // Fields of a Deleted row cannot be read, so such rows are skipped; their
                    // removal is already covered by the delete above.
                    if (row.RowState != DataRowState.Deleted)
                    {
                        parameters[0].Value = trailReceivableID;
                        parameters[1].Value = DBNull.Value;
                        parameters[2].Value = row["PeriUnit"];
                        parameters[3].Value = row["FromUnit"];

                        // An open-ended range has no upper unit, and that DBNull is passed on as
                        // @toUnit.
                        if (row["ToUnit"] == DBNull.Value)
                        {
                            parameters[4].Value = DBNull.Value;
                        }
                        else
                        {
                            parameters[4].Value = row["ToUnit"];
                        }

                        parameters[5].Value = row["BrokRate"];

                        dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, proc, parameters);
                    }
                }
            }
            catch (SqlException e)
            {
                throw;
            }
            catch (System.Data.OleDb.OleDbException e)
            {
                throw;
            }
            finally
            {
                parameters = null;                
            }            
        }
        
        internal bool DeleteMaster(object trailReceivableID)
        {
            IDbTransaction trans = null;
            IDbConnection conn = null;
            string proc = "";
            bool isOperationDone = false;
            bool inTrans = false;
            try
            {
                // The id is converted before the connection opens, so a non-numeric id throws
                // before any transaction starts.
                proc = "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spTrailReceivableDelete " + Convert.ToInt32(trailReceivableID);
                conn = dataLibrary.GetConnection();
                trans = conn.BeginTransaction();
                // The single delete still runs in its own transaction; it is committed on success
                // and rolled back in finally on any exception.
                dataLibrary.ExecuteNonQuery(trans, CommandType.Text, proc);
                trans.Commit();

                isOperationDone = true;
            }
            catch (SqlException e)
            {
                inTrans = true;
                throw;
            }
            catch (System.Data.OleDb.OleDbException e)
            {
                inTrans = true;
                throw;
            }
            catch
            {
                inTrans = true;
                throw;
            }
            finally
            {
                if (inTrans && trans != null)
                {
                    trans.Rollback();
                }
            }
            return isOperationDone;
        }
        #endregion
    }
}

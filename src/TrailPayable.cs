/*
 * Reads and saves trail commission payable records, a master row plus rate rows, through the
 * DataLib given to the constructor and shared by every method. The read methods run stored
 * procedures as EXECUTE text built from the configured database name and owner, with keys
 * converted to Int32 or sort names bracketed and quoted. SaveMaster saves the master with output
 * parameters, then passes the returned key and the "TrailPayableData" table, the name
 * GetDetailData gives its result, to SaveTrailPayableDetail. That method deletes and reinserts the
 * rate rows in the same transaction. DeleteMaster removes a record by key in its own transaction.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.AppServices.Exception;
using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;



namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// The class TrailPayable which used for trail commission payable data.
    /// </summary>
    internal class TrailPayable
    {              

         /// <summary>
        /// Object for DataLib.
        /// </summary>
        private Bralerio.Shared.DataAccess.DataLib dataLibrary = null;     

              ///<summary>
        /// TrailPayable constructor to allow setting the
        /// applications DataLib component to using.
        ///</summary>
        ///<param name="dataLib">The DataLib component to use.</param>
        public TrailPayable(Bralerio.Shared.DataAccess.DataLib dataLib)
        {
            this.dataLibrary = dataLib;
        }

              
        /// <summary>
        /// provides the whole data properties of the selected record
        /// </summary>
        /// <param name="orderByColumn">order by column</param>
        /// <returns>Returns the data</returns>
        internal DataTable GetMasterKeyData(string orderByColumn)
        {
            // Returned as filled by GetDataTable; any failure is rethrown unchanged by the catches
            // below.
            DataTable masterKeyTable = null;
            string sortBy = "";
            try
            {
                // Wraps the column in brackets and single quotes so it reaches the procedure as
                // one string literal, with embedded quotes doubled. "FundName" gives '[FundName]',
                // " X" keeps its space as '[ X]', and a blank or all-space name gives ''. A null
                // orderByColumn throws on Trim.
                sortBy = "'" + (orderByColumn.Trim() != "" ? "["+orderByColumn.Replace("'", "''")+"]" : "") + "'";
                masterKeyTable = dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                    + ".spTrailPayableGetKeyRows "+sortBy);
            }
            catch (SqlException)
            {
                throw;
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }
            return masterKeyTable;
        }

        /// <summary>
        /// Provides master row for the given primary key
        /// </summary>
        /// <param name="trailPayableID">TrailPayable primary key</param>
        /// <returns></returns>
        internal DataRow GetMasterRow(object trailPayableID)
        {

            DataTable dataTable = null;
            DataRow dataRow = null;
            try
            {
               // Convert.ToInt32 makes the key a bare integer in the text, so 17 or "17" both send
               // ...spTrailPayableGetRow 17; a non-numeric string throws FormatException before
               // the query runs, and a null key becomes 0.
               dataTable = dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                    + ".spTrailPayableGetRow " + Convert.ToInt32(trailPayableID));
               // With no matching row it returns a new detached row from the same table, so
               // callers get a row with the result's columns, unfilled, rather than null.
               dataRow = dataTable.Rows.Count >= 1 ? dataTable.Rows[0] : dataTable.NewRow();
            }
            catch (SqlException)
            {
                throw;
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }
            return dataRow;
        }

        /// <summary>
        /// Gets complete details about the selected record
        /// </summary>
        /// <param name="trailPayableID">Primary key of the selected record</param>
        /// <returns>Dataset that contains detail data</returns>
        internal DataSet GetDetailData(object trailPayableID)
        {

            DataTable TrailPayableDetailTable = null;
            DataSet dataSet = null;
            try
            {
                // The dataset is created before the query so the table can be added under a fixed
                // name.
                dataSet = new DataSet();
                TrailPayableDetailTable = dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." 
                    + DBSettings.DBObjectOwner + ".spTrailPayableDetailGet " + Convert.ToInt32 (trailPayableID) );
                // SaveMaster looks the details up by this same name in the dataset it is given, so
                // the two must stay in step.
                TrailPayableDetailTable.TableName = "TrailPayableData";
                dataSet.Tables.Add(TrailPayableDetailTable);
            }
            catch (SqlException)
            {
                throw;
            }
            catch (OleDbException)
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
        /// Saves the master detail data
        /// </summary>
        /// <param name="trailPayableRow">Row to save</param>
        /// <param name="trailPayableDetailSet">Detail data to save</param>
        /// <returns>True if successful save</returns>
        internal bool SaveMaster(DataRow trailPayableRow, DataSet trailPayableDetailSet)
        {
            // success is set only after the commit; every failure throws rather than returning
            // false.
            bool success = false;
            bool result = false;
            int trailPayableID = 0;
            string sqlText = "";
            string message = "";
            int applyOn;
            IDbDataParameter[] parameters = null;
            IDbTransaction transaction = null;
            IDbConnection conn;
            DataTable trailPayableDetailTbl = null;
            ErrorCollection errors = null;
            bool rollback = false;

            try
            {

                errors = new ErrorCollection();

                sqlText = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spTrailPayableSave";
                // The stored key goes to the procedure as the input half of @trailCommPayaID, and
                // the key the procedure writes back is the one the details are saved under.
                trailPayableID = Convert.ToInt32(DBLibrary.IsNull(trailPayableRow["TraiCommPayaID"], typeof(int)));
                // ApplyOn chooses which of fund and fund sub-category is sent: 0 sends FundID
                // only, 1 sends FundSubCateID only, and any other value sends null for both.
                // Convert.ToInt16 throws if the column holds DBNull.
                applyOn = Convert.ToInt16( trailPayableRow["ApplyOn"] );

                parameters = new IDbDataParameter[9];

				parameters[0] = new SqlParameter("@amcID", SqlDbType.Int);
                parameters[0].Value = trailPayableRow["AMCID"];

                parameters[1] = new SqlParameter("@applyOn", SqlDbType.Int);
                parameters[1].Value = applyOn;

                parameters[2] = new SqlParameter("@fundID", SqlDbType.Int);
                parameters[2].Value = applyOn == 0 ? trailPayableRow["FundID"] : DBNull.Value;

                parameters[3] = new SqlParameter("@fundSubCateID", SqlDbType.Int);
                parameters[3].Value = applyOn == 1 ? trailPayableRow["FundSubCateID"] : DBNull.Value;

                parameters[4] = new SqlParameter("@saleChanGrouID", SqlDbType.TinyInt);
                parameters[4].Value = trailPayableRow["SaleChanGrouID"];

                parameters[5] = new SqlParameter("@withEffeFrom", SqlDbType.SmallDateTime);
                parameters[5].Value = trailPayableRow["WithEffeFrom"];

                parameters[6] = new SqlParameter("@userID", SqlDbType.Int);
                parameters[6].Value = trailPayableRow["ModiBy"];


                parameters[7] = new SqlParameter("@trailCommPayaID", SqlDbType.Int);
                parameters[7].Direction = ParameterDirection.InputOutput;
                parameters[7].Value = trailPayableID;

                // @message is input-output, capped at 160 characters and starts as null; the
                // procedure's text comes back in it after the call.
                parameters[8] = new SqlParameter("@message", SqlDbType.VarChar,160);
                parameters[8].Direction = ParameterDirection.InputOutput;
                parameters[8].Value = DBNull.Value;


                // The connection and transaction open only after all parameters are built, and the
                // same transaction is passed to the detail save, so master and details commit or
                // roll back together.
                conn = dataLibrary.GetConnection();
                transaction = conn.BeginTransaction();


                // Convert.ToBoolean maps a numeric result of zero to false, in which case the
                // message is not read and the save reaches the error check with an empty
                // collection.
                result = Convert.ToBoolean(dataLibrary.ExecuteNonQuery(transaction, CommandType.StoredProcedure, sqlText, parameters));

                //collect the message returned by the procedure
                if (result)
                {
                    // Convert.ToString yields an empty string for a null output; the message is
                    // added to errors whatever its text.
                    message =  Convert.ToString( parameters[8].Value );
                    errors.Add(message);
                }

                //If error exist, throw error
                if (errors.Filter(ErrorTypes.Error).Count > 0)
                {
                    // Throwing here lands in the first catch below, which sets rollback so the
                    // finally undoes the master save before the exception reaches the caller.
                    throw new Bralerio.AppServices.Exception.Exception(errors);
                }

                // Save detail records

                trailPayableID = Convert.ToInt32( parameters[7].Value );
                // The master key was just read from the output value of @trailCommPayaID, so new
                // records get their details under the key the procedure assigned. A dataset
                // without a "TrailPayableData" table gives null here, and the detail save then
                // throws, rolling everything back.
                trailPayableDetailTbl = trailPayableDetailSet.Tables["TrailPayableData"];
                SaveTrailPayableDetail(trailPayableID, trailPayableDetailTbl, transaction);


                // Commit runs only after every detail row is written; a throw from any of them
                // skips it and the finally rolls back.
                transaction.Commit();
                success = true;

            }
            catch (Bralerio.AppServices.Exception.Exception)
            {
                rollback = true;
                throw;
            }
            catch (SqlException)                              //Exception are thrown to business services layer.
            {                                                 //BLL will check for specified constraint violations
                rollback = true;                              //and if not, will pass back to the presentation layer
                throw;
            }
            catch (OleDbException)
            {
                rollback = true;
                throw;
            }
            catch
            {
                rollback = true;                              //Exception are thrown to business services layer.
                throw;                                        //BLL will check for specified constraint violations
            }                                                 //and if not, will pass back to the presentation layer     
            finally
            {
                // rollback is set only by the catches, so a committed transaction is never rolled
                // back here.
                if (rollback && transaction != null)
                {
                    transaction.Rollback();
                }
                parameters = null;
                trailPayableDetailTbl = null;
            }
            return success;
        }

        /// <summary>
        /// Saves the TrailPayable detail data
        /// </summary>
        /// <param name="trailPayableID">Master key of the detail rows</param>
        /// <param name="trailPayableTable">Detail data to save</param>
        /// <param name="trans">Transaction to use</param>
        private void SaveTrailPayableDetail(int trailPayableID, DataTable trailPayableTable, IDbTransaction trans)
        {
            string sqlText = "";
            IDbDataParameter[] paras = null;
            try
            {
                paras = new IDbDataParameter[6];
                // All detail rows for the key are deleted first and then reinserted from the
                // table, so the table must hold the full set of rows to keep, not only changed
                // ones. The delete runs as a text command inside the caller's transaction.
                sqlText = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spTrailPayableDetailDelete " + trailPayableID;
                dataLibrary.ExecuteNonQuery(trans, CommandType.Text, sqlText);
                sqlText = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spTrailPayableDetailSave";

                // One parameter array is built once and reused for every row; each row overwrites
                // all six values before its call, so nothing carries over from the row before.
                paras[0] = new SqlParameter("@traiCommPayaID", SqlDbType.Int);
                paras[1] = new SqlParameter("@tranTypeID", SqlDbType.TinyInt);
                paras[2] = new SqlParameter("@periUnit", SqlDbType.Char);
                paras[3] = new SqlParameter("@fromUnit", SqlDbType.Int);
                paras[4] = new SqlParameter("@toUnit", SqlDbType.Int);
                paras[5] = new SqlParameter("@brokerageRate", SqlDbType.Decimal);
                                               
                             
                foreach (System.Data.DataRow rowdetail in trailPayableTable.Rows)
                {
                    // Rows marked Deleted are skipped: the delete above has already removed them,
                    // and reading their fields would throw DeletedRowInaccessibleException.
                    if (rowdetail.RowState != System.Data.DataRowState.Deleted)
                    {
                        paras[0].Value = trailPayableID;
                        paras[1].Value = rowdetail["TranTypeID"];
                        paras[2].Value = rowdetail["PeriUnit"];
                        paras[3].Value = rowdetail["FromUnit"];

                        // A ToUnit of DBNull or zero is sent as null, so 0 and an empty cell are
                        // stored alike, while a value such as 500 is sent as given.
                        // Convert.ToDecimal runs only when the value is not DBNull, because ||
                        // short-circuits.
                        if ( rowdetail["ToUnit"] == DBNull.Value || Convert.ToDecimal(rowdetail["ToUnit"]) == decimal.Zero )
                        {
                            paras[4].Value = DBNull.Value;
                        }
                        else
                        {
                            paras[4].Value = rowdetail["ToUnit"];
                        }

                        paras[5].Value = rowdetail["BrokRate"];
                         
                        // Each insert runs in the caller's transaction, so a failing row throws
                        // out through the rethrowing catches and the caller rolls back the whole
                        // save, master included.
                        dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, sqlText, paras);   
                    }
                }

            }
            catch (SqlException)                              //Exception are thrown to business services layer.
            {                                                 //BLL will check for specified constraint violations
                throw;                                        //and if not, will pass back to the presentation layer
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }
            finally
            {
                paras = null;
            }
        }


        /// <summary>
        /// Deletes TrailPayable master and detail tables records from the database
        /// </summary>
        /// <param name="trailPayableID">Primary key of master row to delete</param>
        /// <returns></returns>
        internal bool DeleteMaster(object trailPayableID)
        {
            IDbTransaction transaction = null;
            IDbConnection conn;
            string sqlText = "";

            bool success = false;
            bool rollback = false;

            try
            {
                // The key is appended with ToString, without conversion or quoting, so 17 gives
                // ...spTrailPayableDelete 17.
                sqlText = "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "."
                    + DBSettings.DBObjectOwner + ".spTrailPayableDelete " + trailPayableID;

                conn = dataLibrary.GetConnection();
                // The delete runs as a single statement in its own transaction; if it or Commit
                // throws, the finally rolls back before the exception propagates.
                transaction = conn.BeginTransaction();
                dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, sqlText);
                transaction.Commit();
                // success becomes true only once Commit returns; failures throw rather than return
                // false.
                success = true;
            }
            catch (SqlException)
            {
                rollback = true;
                throw;
            }
            catch (OleDbException)
            {
                rollback = true;
                throw;
            }
            catch
            {
                rollback = true;
                throw;
            }
            finally
            {
                if (rollback && transaction != null)
                {
                    transaction.Rollback();
                }
            }
            return success;
        }


    }
}

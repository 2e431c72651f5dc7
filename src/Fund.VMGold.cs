/*
 * Loads and saves a fund's maintenance data: a master row plus four detail tables holding
 * protected fields, entry loads, exit loads and available transaction dates, all through stored
 * procedures on the injected DataLib. GetDetailData names the four tables ProtectedFundData,
 * EntryLoadData, ExitLoadData and TransactionDateData, and SaveMasterDetail looks them up by those
 * names, so a DataSet read by one can be passed back to the other. Saving runs every step on one
 * transaction. Entry and exit loads are saved or deleted row by row according to a RowStatus
 * column, while available dates and protected fields are deleted for the fund and rewritten. Any
 * failure rolls the whole save back and rethrows.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    internal class Fund
    {
        /// <summary>
        /// Source of connections, query execution and the DBInUse value used to pick the database
        /// name in every command.
        /// </summary>
        private DataLib dataLibrary=null;
    
        internal Fund(DataLib dataLib)
        {
            dataLibrary = dataLib;
        }

    
        /// <summary>
        /// Returns key rows sorted by the given column. The name is first bracket-quoted with ]
        /// doubled, then wrapped as a string literal with ' doubled. So Fund Name is sent as '[Fund
        /// Name]', and a blank name is sent as ''. A null name throws NullReferenceException from
        /// Trim.
        /// </summary>
        internal DataTable GetMasterKeyData(string orderByColumn)
        {
            DataTable resultDataTable = null;
            string query = "";
            try
            {
                orderByColumn = orderByColumn.Trim() != "" ? "[" + orderByColumn.Replace("]", "]]") + "]" : "";
                query = "'" + orderByColumn.Replace("'", "''") + "'";

                resultDataTable = dataLibrary.GetDataTable("EXECUTE " + Shared.VMGold.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + Shared.VMGold.DBSettings.DBObjectOwner + ".spFundMasterGetKeyRows " + query);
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
            return resultDataTable;
        }

        /// <summary>
        /// Returns the master row for fundID, or a new detached row with the result's columns when
        /// none is found. Convert.ToInt32 turns a null fundID into 0 and throws for values it
        /// cannot convert.
        /// </summary>
        internal DataRow GetMasterRow(object fundID)
        {
            DataTable dataTable = null;
            DataRow resultRow = null;
            try
            {
                dataTable = dataLibrary.GetDataTable("EXECUTE " + Shared.VMGold.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + Shared.VMGold.DBSettings.DBObjectOwner + ".spFundMasterGetRow " + Convert.ToInt32(fundID));
                resultRow = dataTable.Rows.Count >= 1 ? dataTable.Rows[0] : dataTable.NewRow();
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
            return resultRow;
        }

        /// <summary>
        /// Runs four queries for the same fund, in order, and names each table as SaveMasterDetail
        /// expects. If a later query fails, the exception propagates and the partly filled DataSet
        /// is not returned.
        /// </summary>
        internal DataSet GetDetailData(object fundID)
        {
            DataTable protectedTable = null;
            DataTable entryLoadTable = null;
            DataTable exitLoadTable = null;
            DataTable transactionDateTable = null;
            DataSet detailDataSet = null;
            try
            {
                detailDataSet = new DataSet();

                protectedTable = dataLibrary.GetDataTable("EXECUTE " + Shared.VMGold.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + Shared.VMGold.DBSettings.DBObjectOwner + ".spFundProtectedGetRows " + Convert.ToInt32(fundID));
                protectedTable.TableName = "ProtectedFundData";
                detailDataSet.Tables.Add(protectedTable);

                entryLoadTable = dataLibrary.GetDataTable("EXECUTE " + Shared.VMGold.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + Shared.VMGold.DBSettings.DBObjectOwner + ".spEntryLoadGetRows " + Convert.ToInt32(fundID));
                entryLoadTable.TableName = "EntryLoadData";
                detailDataSet.Tables.Add(entryLoadTable);
                
                exitLoadTable = dataLibrary.GetDataTable("EXECUTE " + Shared.VMGold.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + Shared.VMGold.DBSettings.DBObjectOwner + ".spExitLoadGetRows " + Convert.ToInt32(fundID));
                exitLoadTable.TableName = "ExitLoadData";
                detailDataSet.Tables.Add(exitLoadTable);

                transactionDateTable = dataLibrary.GetDataTable("EXECUTE " + Shared.VMGold.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + Shared.VMGold.DBSettings.DBObjectOwner + ".spAvailableDateGetRows " + Convert.ToInt32(fundID));
                transactionDateTable.TableName = "TransactionDateData";
                detailDataSet.Tables.Add(transactionDateTable);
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
            return detailDataSet;
        }

        /// <summary>
        /// fundRow supplies the fund's own fields and FundID; funddetailData must hold the four
        /// tables named by GetDetailData. Returns true after commit; on any failure the transaction
        /// is rolled back and the exception rethrown.
        /// </summary>
        internal bool SaveMasterDetail(DataRow fundRow, DataSet funddetailData)
        {
            bool isSuccess = false;
            int fundID = 0;
            IDbTransaction trans = null;
            IDbConnection conn = null;
            
            DataTable protectedFundData=null;
            DataTable entryLoadData=null;
            DataTable exitLoad=null;
            DataTable dateTransaction = null;

            try 
            {
                // A DBNull FundID is sent as 0 to every child save. spFundDetailSave has no output
                // parameter, so this value is not refreshed at any point during the save.
                if(fundRow["FundID"]==System.DBNull.Value)
                {
                    fundID = 0;
                }
                else
                {
                    fundID = Convert.ToInt32(fundRow["FundID"]);
                }
                
                conn = dataLibrary.GetConnection();
                trans = conn.BeginTransaction();

                // A table missing from the DataSet is null here and makes the matching Save method
                // throw, which rolls back everything done so far.
                protectedFundData = funddetailData.Tables["ProtectedFundData"];
                entryLoadData = funddetailData.Tables["EntryLoadData"];
                exitLoad = funddetailData.Tables["ExitLoadData"];
                dateTransaction = funddetailData.Tables["TransactionDateData"];

                // All five steps share trans, so the fund fields and all its detail tables commit
                // together or not at all; this order fixes which procedure runs first within the
                // transaction.
                SaveFunddetail(fundID, fundRow, trans);
                SaveEntryLoad(fundID, entryLoadData, trans);
                SaveExitLoad(fundID, exitLoad, trans);
                SaveTransactionDate(fundID, dateTransaction, trans);
                SaveProtection(fundID, protectedFundData, trans);

                trans.Commit();
                isSuccess = true;
            }
            catch (SqlException)
            {
                // trans is null if the failure came while reading FundID or opening the
                // connection, so there is nothing to roll back.
                if (trans != null)
                { trans.Rollback(); }
                throw;
            }
            catch (OleDbException)
            {
                if (trans != null)
                { trans.Rollback(); }
                throw;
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
                protectedFundData = null;
                entryLoadData = null;
                exitLoad = null;
                dateTransaction = null;
            }
            return isSuccess;
        }

        private void SaveFunddetail(int fundID, DataRow fundRow, IDbTransaction trans)
        {
            string query = "";
            IDbDataParameter[] parameterList = null;
            try
            {
                query = Shared.VMGold.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + Shared.VMGold.DBSettings.DBObjectOwner + ".spFundDetailSave";

                // Seven parameters in fixed positions. The value assignments below use the same
                // indexes, so adding a column means updating both.
                parameterList = new IDbDataParameter[7];
                parameterList[0] = new SqlParameter("@miniInvestment", SqlDbType.Int);
                parameterList[1] = new SqlParameter("@incrInvestment", SqlDbType.Int);
                parameterList[2] = new SqlParameter("@lockInPeri", SqlDbType.TinyInt);
                parameterList[3] = new SqlParameter("@lockInUnit", SqlDbType.Char,1);
                parameterList[4] = new SqlParameter("@fundManager", SqlDbType.VarChar,50);
                parameterList[5] = new SqlParameter("@objective", SqlDbType.Text);
                parameterList[6] = new SqlParameter("@fundID", SqlDbType.Int);

                // Column values are passed as they are; DBNull becomes SQL NULL.
                parameterList[0].Value = fundRow["MiniInveAmou"];
                parameterList[1].Value = fundRow["IncrInvetAmou"];
                parameterList[2].Value = fundRow["LockInPeri"];
                parameterList[3].Value = fundRow["LockInUnit"];
                parameterList[4].Value = fundRow["FundMana"];
                parameterList[5].Value = fundRow["Objective"];
                parameterList[6].Value = fundID;

                dataLibrary.ExecuteNonQuery(trans, System.Data.CommandType.StoredProcedure, query, parameterList);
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
            finally
            {
                parameterList = null;
            }
        }

        /// <summary>
        /// Applies row-level changes to the fund's entry loads. Only rows whose RowStatus differs
        /// from RowStatus.Original are visited. Rows marked Deleted are removed by ID; all others
        /// go to spEntryLoadSave together with their EntrID. Unchanged rows issue no command.
        /// </summary>
        private void SaveEntryLoad(int fundID, DataTable entryLoadData, IDbTransaction trans)
        {
            string query = "";
            IDbDataParameter[] parameterList = null;
            DataRow[] rows= null;
            try
            {
                query = Shared.VMGold.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + Shared.VMGold.DBSettings.DBObjectOwner + ".spEntryLoadSave";
                parameterList = new IDbDataParameter[7];
                // DataTable.Select with a filter expression. The enum is converted to its numeric
                // value, so the filter compares the RowStatus column against a number.
                rows = entryLoadData.Select("RowStatus <> " + Convert.ToByte(RowStatus.Original));

                // The parameter objects are created once and reused for every row; only their
                // values change per row.
                parameterList[0] = new SqlParameter("@entryID", SqlDbType.Int);
                parameterList[1] = new SqlParameter("@fundID", SqlDbType.Int);
                parameterList[2] = new SqlParameter("@tranTypeID", SqlDbType.Int);
                parameterList[3] = new SqlParameter("@withEffectiveFrom", SqlDbType.SmallDateTime);
                parameterList[4] = new SqlParameter("@amountFrom", SqlDbType.Decimal);
                parameterList[5] = new SqlParameter("@amountTo", SqlDbType.Decimal);
                parameterList[6] = new SqlParameter("@entryLoad", SqlDbType.Decimal);

                foreach (DataRow row in rows)
                {
                    if (Convert.ToSByte(row["RowStatus"]) != Convert.ToByte(RowStatus.Deleted))
                    {
                        parameterList[0].Value = row["EntrID"];
                        parameterList[1].Value = fundID;
                        parameterList[2].Value = row["TranType"];
                        parameterList[3].Value = row["WithEffeFrom"];
                        parameterList[4].Value = row["AmouFrom"];
                        parameterList[5].Value = row["AmouTo"];
                        parameterList[6].Value = row["EntrLoad"];
                        dataLibrary.ExecuteNonQuery(trans, System.Data.CommandType.StoredProcedure, query, parameterList);
                    }
                    else
                    {
                        // A deleted row with no ID, or with ID 0, has no stored counterpart and is
                        // skipped. The DBNull check comes first because Convert.ToInt32 throws on
                        // DBNull.Value.
                        if (row["EntrID"] != DBNull.Value && Convert.ToInt32(row["EntrID"]) != 0)
                        {
                            // Runs as command text without the EXECUTE keyword; SQL Server accepts
                            // a bare procedure name when it is the first statement of the batch.
                            dataLibrary.ExecuteNonQuery(trans, System.Data.CommandType.Text, Shared.VMGold.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + Shared.VMGold.DBSettings.DBObjectOwner + ".spEntryLoadDelete " + Convert.ToInt32(row["EntrID"]));
                        }
                    }
                }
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
            finally
            {
                parameterList = null;
                rows = null;
            }
        }

        /// <summary>
        /// Follows the same pattern as SaveEntryLoad for exit loads, keyed by ExitID, and also
        /// sends a duration range and unit alongside the amount range.
        /// </summary>
        private void SaveExitLoad(int fundID, DataTable exitLoad, IDbTransaction trans)
        {
            string query="";
            IDbDataParameter[] parameterList = null;
            DataRow[] rows= null;

            try
            {
                query = Shared.VMGold.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + Shared.VMGold.DBSettings.DBObjectOwner + ".spExitLoadSave";
                parameterList = new IDbDataParameter[10];
                rows = exitLoad.Select("RowStatus <> " + Convert.ToByte(RowStatus.Original));
                parameterList[0] = new SqlParameter("@exitID", SqlDbType.Int);
                parameterList[1] = new SqlParameter("@fundID", SqlDbType.Int);
                parameterList[2] = new SqlParameter("@tranType", SqlDbType.SmallInt);
                parameterList[3] = new SqlParameter("@withEffectiveFrom", SqlDbType.SmallDateTime);
                parameterList[4] = new SqlParameter("@duraFrom", SqlDbType.SmallInt);
                parameterList[5] = new SqlParameter("@duraTo", SqlDbType.SmallInt);
                parameterList[6] = new SqlParameter("@amountFrom", SqlDbType.Int);
                parameterList[7] = new SqlParameter("@amountTo", SqlDbType.Int);
                parameterList[8] = new SqlParameter("@exitLoad", SqlDbType.Decimal);
                parameterList[9] = new SqlParameter("@duraUnit", SqlDbType.Char, 1);

                foreach (DataRow row in rows)
                {
                    if (Convert.ToSByte(row["RowStatus"]) != Convert.ToByte(RowStatus.Deleted))
                    {
                        parameterList[0].Value = row["ExitID"];
                        parameterList[1].Value = fundID;
                        parameterList[2].Value = row["TranType"];
                        parameterList[3].Value = row["WithEffeFrom"];
                        parameterList[4].Value = row["DuraFrom"];
                        parameterList[5].Value = row["DuraTo"];
                        parameterList[6].Value = row["AmouFrom"];
                        parameterList[7].Value = row["AmouTo"];
                        parameterList[8].Value = row["ExitLoad"];
                        parameterList[9].Value = row["DuraUnit"];

                        dataLibrary.ExecuteNonQuery(trans, System.Data.CommandType.StoredProcedure, query, parameterList);
                    }
                    else
                    {
                        // Deleted rows with no stored ExitID are dropped without a database call.
                        if (row["ExitID"] != DBNull.Value && Convert.ToInt32(row["ExitID"]) != 0)
                        {
                            dataLibrary.ExecuteNonQuery(trans, System.Data.CommandType.Text, Shared.VMGold.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + Shared.VMGold.DBSettings.DBObjectOwner + ".spExitLoadDelete " + Convert.ToInt32(row["ExitID"]));
                        }
                    }
                }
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
            finally
            {
                parameterList = null;
                rows = null;
            }
        }

        /// <summary>
        /// Rewrites the fund's available dates: one delete for fundID, then every row of the table
        /// is saved, regardless of any RowStatus column. An empty table leaves the fund with no
        /// available dates.
        /// </summary>
        private void SaveTransactionDate(int fundID, DataTable TransactionDate, IDbTransaction trans)
        {
            IDbDataParameter[] parameterList = null;
            string query = "";
            try
            {
                query = Shared.VMGold.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + Shared.VMGold.DBSettings.DBObjectOwner + ".spAvailableDateSave";
                parameterList = new IDbDataParameter[6];
                // The delete must come before the loop; run after it, the delete would remove the
                // rows just written.
                dataLibrary.ExecuteNonQuery(trans, System.Data.CommandType.Text, Shared.VMGold.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + Shared.VMGold.DBSettings.DBObjectOwner + ".spAvailableDateDetailDelete " + fundID);
                parameterList[0] = new SqlParameter("@avaiDateId", SqlDbType.Int);
                parameterList[1] = new SqlParameter("@fundID", SqlDbType.Int);
                parameterList[2] = new SqlParameter("@dateOfMont", SqlDbType.Int);
                parameterList[3] = new SqlParameter("@isSIP", SqlDbType.Bit);
                parameterList[4] = new SqlParameter("@isSTP", SqlDbType.Bit);
                parameterList[5] = new SqlParameter("@isSWP", SqlDbType.Bit);
                foreach (DataRow row in TransactionDate.Rows)
                {
                    parameterList[0].Value = row["AvaiDateId"];
                    parameterList[1].Value = fundID;
                    parameterList[2].Value = row["DateOfMont"];
                    parameterList[3].Value = row["IsSIP"];
                    parameterList[4].Value = row["IsSTP"];
                    parameterList[5].Value = row["IsSWP"];
                    dataLibrary.ExecuteNonQuery(trans, System.Data.CommandType.StoredProcedure, query, parameterList);
                }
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
            finally
            {
                parameterList = null;
            }
        }

        /// <summary>
        /// Rewrites the fund's protected fields: it deletes every entry for fundID, then inserts
        /// one row for each selected TablColuID.
        /// </summary>
        private void SaveProtection(int fundID, DataTable protectedFundData, IDbTransaction trans)
        {
            string query = "";
            IDbDataParameter[] parameterList = null;
            DataRow[] rows = null;
            try 
            {
                query = Shared.VMGold.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + Shared.VMGold.DBSettings.DBObjectOwner + ".spUserProtectedDataSave";
                parameterList = new IDbDataParameter[2];
                // The filter becomes Select = True, keeping only rows whose Select column is true.
                // The rows are gathered in memory, so doing this before the delete does not change
                // which rows are sent.
                rows = protectedFundData.Select("Select = " + true.ToString());
                dataLibrary.ExecuteNonQuery(trans, System.Data.CommandType.Text, Shared.VMGold.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + Shared.VMGold.DBSettings.DBObjectOwner + ".spUserProtectedDataDelete " + fundID);
                parameterList[0] = new SqlParameter("@tablColuID", SqlDbType.SmallInt);
                parameterList[1] = new SqlParameter("@uniqRowID", SqlDbType.Int);
                
                foreach (DataRow row in rows)
                {
                    // @uniqRowID receives fundID on every call; only TablColuID varies from row to
                    // row.
                    parameterList[0].Value = row["TablColuID"];
                    parameterList[1].Value = fundID;
                    dataLibrary.ExecuteNonQuery(trans, System.Data.CommandType.StoredProcedure, query, parameterList);
                }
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
            finally
            {
                parameterList = null;
                rows = null;
            }
        }
        
        /// <summary>
        /// Performs no database work and returns false for any fundID.
        /// </summary>
        internal bool DeleteMasterDetail(object fundID)
        { 
            return false;
        }

    }
}

/*
 * Loads and saves rectification data for one member and period through a single DataLib. Every
 * procedure name is built from DBSettings.AppDBName(dataLibrary.DBInUse) and
 * DBSettings.DBObjectOwner. GetDetailData moves the period end to the last day of its month and
 * returns one text query's rows inside a one-table DataSet. SaveMasterDetail runs a chain of
 * stored procedures on one transaction, where each step feeds the next: the header call yields
 * BrokRectID, the cycle call yields cyclID, and those IDs drive the detail, mapping, reversal and
 * status calls. Any exception rolls the whole chain back and is rethrown unchanged.
 */
#region Using Directives

using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;

using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;
using Bralerio.AppServices.Exception;
#endregion // Using Directives
namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// Holds only the DataLib passed to the constructor. Each call builds its own commands, and
    /// SaveMasterDetail opens its own connection and transaction, so no database state is kept
    /// between calls.
    /// </summary>
    class BrokerageRectification
    {
        DataLib dataLibrary = null;

        internal BrokerageRectification(DataLib dataLib)
        {
            dataLibrary = dataLib;
        }
        #region Public Methods

        /// <summary>
        /// Expects dbParams to be a DBParameters carrying MembID, BrokPeriodFrom and BrokPeriodTo.
        /// Any other type fails the cast with InvalidCastException, and a value that does not
        /// convert to a date or int throws, which the catches pass on unchanged.
        /// </summary>
        internal DataSet GetDetailData(Object dbParams)
        {
            DataTable table = null;
            DataSet dsBrokRectification = null;
            string BrokPeriFrom = "";
            string BrokPeriTo = "";
            int MembId = 0;
            try
            {
                DBParameters dbParameters = (DBParameters)dbParams;
                 // Only the month and year of BrokPeriodTo are kept, and the day is replaced by
                 // the month's last day. A February value becomes the 29th in a leap year and the
                 // 28th otherwise, whatever day was passed.
                 int month = Convert.ToDateTime(dbParameters["BrokPeriodTo"].Value).Month;
                 int year = Convert.ToDateTime(dbParameters["BrokPeriodTo"].Value).Year;
                 int day = DateTime.DaysInMonth(year, month);
                 DateTime lastDay = new DateTime(year, month, day);


                // BrokPeriodFrom keeps its own day. Both dates enter the command text as
                // dd/MMM/yyyy, whose month abbreviation follows the current culture.
                BrokPeriFrom = Convert.ToDateTime(dbParameters["BrokPeriodFrom"].Value).ToString("dd/MMM/yyyy");
                BrokPeriTo = lastDay.ToString("dd/MMM/yyyy");

                MembId = Convert.ToInt32(dbParameters["MembID"].Value);

                dsBrokRectification = new DataSet();
                // The command is plain text: MembId unquoted, then the two dates in single quotes,
                // in that order.
                table = dataLibrary.GetDataTable(DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spBrokRectificationDetailGetRow " + MembId + ",'" + BrokPeriFrom + "','" + BrokPeriTo + "'");
                // The fixed table name lets callers find the result inside the returned DataSet by
                // name.
                table.TableName = "BrokerageRectificationData";
                dsBrokRectification.Tables.Add(table);
                return dsBrokRectification;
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
        }


        /// <summary>
        /// brokPayableRow supplies MembID, PeriFrom, PeriTo and four status flags, and
        /// brokPayableData.Tables[0] supplies one detail row per BrokTranID. The method either
        /// returns true after Commit or throws after Rollback.
        /// </summary>
        internal Boolean SaveMasterDetail(DataRow brokPayableRow, DataSet brokPayableData)
        {
            IDbTransaction dbTransaction = null;
            IDbConnection dbConnection = null;
            IDbDataParameter[] dbParameter = null;
            Boolean returnValue = false;
            string storedProcedureName = "";
            int cyclID = 0;
            int AMCID = 0;
            DataTable table = null;
            // Stays 0 when the header procedure returns no ID. It gates every later step.
            int BrokRectID =0;
            
            try
            {
                storedProcedureName = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spSaveBrokRectification";
                
                dbConnection = dataLibrary.GetConnection();
                // Every ExecuteNonQuery and ExecuteDataset below receives this transaction, so all
                // writes commit or roll back together.
                dbTransaction = dbConnection.BeginTransaction();

                dbParameter = new IDbDataParameter[4];

                dbParameter[0] = new SqlParameter("@MembID", SqlDbType.Int);
                dbParameter[0].Value = Convert.ToInt32(brokPayableRow["MembID"]);

                dbParameter[1] = new SqlParameter("@PeriFrom", SqlDbType.DateTime);
                // The date is round-tripped through a string and sent as dd/MMM/yyyy text in a
                // DateTime parameter, so the provider converts it back on execution.
                dbParameter[1].Value = Convert.ToDateTime(Convert.ToString(brokPayableRow["PeriFrom"])).ToString("dd/MMM/yyyy");

                dbParameter[2] = new SqlParameter("@PeriTo", SqlDbType.DateTime);
                dbParameter[2].Value = Convert.ToDateTime(Convert.ToString(brokPayableRow["PeriTo"])).ToString("dd/MMM/yyyy");

                dbParameter[3] = new SqlParameter("@BrokRectID", SqlDbType.Int);
                // No input value is set. The procedure fills this parameter, and it is read right
                // after the call.
                dbParameter[3].Direction = ParameterDirection.InputOutput;

                dataLibrary.ExecuteNonQuery(dbTransaction, CommandType.StoredProcedure, storedProcedureName, dbParameter);

                // A DBNull output leaves BrokRectID at 0.
                if (dbParameter[3].Value != DBNull.Value)
                {
                    BrokRectID = Convert.ToInt32(dbParameter[3].Value);
                }


                // Without a BrokRectID nothing further runs; the transaction still commits with
                // only the header call in it, and the method returns true.
                if (BrokRectID != 0)
                {
                    storedProcedureName = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spSaveBrokRectificationDeta";

                    // Makes one detail call per row, each tied to the new BrokRectID. An empty
                    // table adds no detail rows, but the cycle steps below still run.
                    foreach (DataRow row in brokPayableData.Tables[0].Rows)
                    {
                        dbParameter = new IDbDataParameter[6];

                        dbParameter[0] = new SqlParameter("@BrokRectID", SqlDbType.Int);
                        dbParameter[0].Value = BrokRectID;

                        dbParameter[1] = new SqlParameter("@BrokDataID", SqlDbType.Int);
                        // The row's BrokTranID column is sent as @BrokDataID.
                        dbParameter[1].Value = Convert.ToInt32(row["BrokTranID"]);

                        dbParameter[2] = new SqlParameter("@IsTrail", SqlDbType.Bit);
                        // Booleans are sent as 0 or 1. A DBNull in IsTrail or IsBrokReve makes
                        // Convert.ToBoolean throw InvalidCastException, which rolls everything
                        // back.
                        dbParameter[2].Value = Convert.ToInt32(Convert.ToBoolean(row["IsTrail"]));

                        dbParameter[3] = new SqlParameter("@IsBrokReve", SqlDbType.Bit);
                        dbParameter[3].Value = Convert.ToInt32(Convert.ToBoolean(row["IsBrokReve"]));

                        dbParameter[4] = new SqlParameter("@SaleChanID", SqlDbType.Int);
                        dbParameter[4].Value = Convert.ToInt32(row["SaleChanID"]);

                        dbParameter[5] = new SqlParameter("@OldsaleChanID", SqlDbType.Int);
                        dbParameter[5].Value = Convert.ToInt32(row["OldsaleChanID"]);

                        dataLibrary.ExecuteNonQuery(dbTransaction, CommandType.StoredProcedure, storedProcedureName, dbParameter);
                    }

                    storedProcedureName = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spSaveBrokRectCyclMast";

                    dbParameter = new IDbDataParameter[6];

                    dbParameter[0] = new SqlParameter("@PeriFrom", SqlDbType.DateTime);
                    dbParameter[0].Value = Convert.ToDateTime(Convert.ToString(brokPayableRow["PeriFrom"])).ToString("dd/MMM/yyyy");

                    dbParameter[1] = new SqlParameter("@PeriTo", SqlDbType.DateTime);
                    dbParameter[1].Value = Convert.ToDateTime(Convert.ToString(brokPayableRow["PeriTo"])).ToString("dd/MMM/yyyy");

                    dbParameter[2] = new SqlParameter("@CyclID", SqlDbType.BigInt);
                    // The procedure returns @CyclID. DistID and AMCID are sent as 0.
                    dbParameter[2].Direction = ParameterDirection.InputOutput;

                    dbParameter[3] = new SqlParameter("@DistID", SqlDbType.BigInt);
                    dbParameter[3].Value = 0;

                    dbParameter[4] = new SqlParameter("@AMCID", SqlDbType.BigInt);
                    dbParameter[4].Value = 0;
                    
                    dbParameter[5] = new SqlParameter("@BrokRectID", SqlDbType.Int);
                    dbParameter[5].Value = BrokRectID;

                    dataLibrary.ExecuteNonQuery(dbTransaction, CommandType.StoredProcedure, storedProcedureName, dbParameter);
                    
                    if (dbParameter[2].Value != DBNull.Value)
                    {
                        // Convert.ToInt32 on this BigInt output throws OverflowException above
                        // Int32.MaxValue, and the general catch then rolls the transaction back.
                        cyclID = Convert.ToInt32(dbParameter[2].Value);
                    }

                    // Without a cycle ID the mapping, reversal and status steps are skipped, yet
                    // the header and detail rows written above are still committed.
                    if (cyclID != 0)
                    {
                        // This mapping call is made with AMCID 0 and the new cycle and BrokRectID.
                        storedProcedureName = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spSaveBrokRectCyclAMCMapp";

                        dbParameter = new IDbDataParameter[4];

                        dbParameter[0] = new SqlParameter("@AMCID", SqlDbType.Int);
                        dbParameter[0].Value = 0;

                        dbParameter[1] = new SqlParameter("@CyclID", SqlDbType.BigInt);
                        dbParameter[1].Value = cyclID;

                        dbParameter[2] = new SqlParameter("@CyclAMCMappID", SqlDbType.BigInt);
                        dbParameter[2].Direction = ParameterDirection.InputOutput;

                        dbParameter[3] = new SqlParameter("@BrokRectID", SqlDbType.Int);
                        dbParameter[3].Value = BrokRectID;

                        dataLibrary.ExecuteNonQuery(dbTransaction, CommandType.StoredProcedure, storedProcedureName, dbParameter);


                        if (BrokRectID != 0)
                        {

                            // The four status flags from brokPayableRow go both to this query and
                            // to every mapping call below.
                            storedProcedureName = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetBrokRectSubBrokDetails";

                            dbParameter = new IDbDataParameter[5];
                            dbParameter[0] = new SqlParameter("@IsUpfrStatDone", SqlDbType.Bit);
                            dbParameter[0].Value = Convert.ToBoolean(brokPayableRow["IsUpfrStatDone"]);                            
                            dbParameter[1] = new SqlParameter("@IsTraiStatDone", SqlDbType.Bit);
                            dbParameter[1].Value = Convert.ToBoolean(brokPayableRow["IsTraiStatDone"]);                            
                            dbParameter[2] = new SqlParameter("@IsInceStatDone", SqlDbType.Bit);
                            dbParameter[2].Value = Convert.ToBoolean(brokPayableRow["IsInceStatDone"]);                            
                            dbParameter[3] = new SqlParameter("@IsClawBackStatDone", SqlDbType.Bit);
                            dbParameter[3].Value = Convert.ToBoolean(brokPayableRow["IsClawBackStatDone"]);

                            dbParameter[4] = new SqlParameter("@BrokRectID", SqlDbType.Int);
                            dbParameter[4].Value = BrokRectID;

                            // Running on the same transaction lets the query read rows this
                            // transaction has written but not yet committed. If the procedure
                            // returns no result set, Tables[0] throws and the chain rolls back.
                            table = dataLibrary.ExecuteDataset(dbTransaction, CommandType.StoredProcedure, storedProcedureName, dbParameter).Tables[0];

                            if (table != null)
                            {
                                DataTable dtAMC = null;

                                storedProcedureName = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetBrokRectAMCList";


                                dbParameter = new IDbDataParameter[1];
                                dbParameter[0] = new SqlParameter("@CyclID", SqlDbType.Int);
                                dbParameter[0].Value = cyclID;

                                
                                dtAMC = dataLibrary.ExecuteDataset(dbTransaction, CommandType.StoredProcedure, storedProcedureName, dbParameter).Tables[0];
                                if (dtAMC != null)
                                {
                                    // Every AMC row is paired with every row of table, so 3 AMC
                                    // rows and 4 sub-detail rows give 12
                                    // spSaveBrokRectCyclSubBrokMapp calls. An empty list on either
                                    // side makes no calls.
                                    foreach (DataRow rowAMC in dtAMC.Rows)
                                    {
                                        AMCID = Convert.ToInt32(rowAMC["AMCID"]);

                                        storedProcedureName = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spSaveBrokRectCyclSubBrokMapp";

                                        
                                        foreach (DataRow row in table.Rows)
                                        {
                                            
                                            dbParameter = new IDbDataParameter[12];

                                            // Period and flags are re-read from brokPayableRow on
                                            // each pass. The only per-row input is SaleChanID from
                                            // table.
                                            dbParameter[0] = new SqlParameter("@PeriFrom", SqlDbType.DateTime);
                                            dbParameter[0].Value = Convert.ToDateTime(Convert.ToString(brokPayableRow["PeriFrom"])).ToString("dd/MMM/yyyy");

                                            dbParameter[1] = new SqlParameter("@PeriTo", SqlDbType.DateTime);
                                            dbParameter[1].Value = Convert.ToDateTime(Convert.ToString(brokPayableRow["PeriTo"])).ToString("dd/MMM/yyyy");

                                            dbParameter[2] = new SqlParameter("@AMCID", SqlDbType.Int);
                                            dbParameter[2].Value = AMCID;
                                            
                                            dbParameter[3] = new SqlParameter("@CyclID", SqlDbType.BigInt);
                                            dbParameter[3].Value = cyclID;

                                            dbParameter[4] = new SqlParameter("@SaleChanID", SqlDbType.Int);
                                            dbParameter[4].Value = Convert.ToInt32(row["SaleChanID"]);

                                            dbParameter[5] = new SqlParameter("@IsRateModi", SqlDbType.Bit);
                                            // IsRateModi and DistID are fixed at 0 for every
                                            // mapping row.
                                            dbParameter[5].Value = 0;

                                            dbParameter[6] = new SqlParameter("@IsUpfrStatDone", SqlDbType.Bit);
                                            dbParameter[6].Value = Convert.ToBoolean(brokPayableRow["IsUpfrStatDone"]);

                                            dbParameter[7] = new SqlParameter("@IsTraiStatDone", SqlDbType.Bit);
                                            dbParameter[7].Value = Convert.ToBoolean(brokPayableRow["IsTraiStatDone"]);

                                            dbParameter[8] = new SqlParameter("@IsInceStatDone", SqlDbType.Bit);
                                            dbParameter[8].Value = Convert.ToBoolean(brokPayableRow["IsInceStatDone"]);

                                            dbParameter[9] = new SqlParameter("@IsClawBackStatDone", SqlDbType.Bit);
                                            dbParameter[9].Value = Convert.ToBoolean(brokPayableRow["IsClawBackStatDone"]);

                                            dbParameter[10] = new SqlParameter("@DistID", SqlDbType.Int);
                                            dbParameter[10].Value = 0;
                                            dbParameter[11] = new SqlParameter("@BrokRectID", SqlDbType.Int);
                                            dbParameter[11].Value = BrokRectID;

                                            dataLibrary.ExecuteNonQuery(dbTransaction, CommandType.StoredProcedure, storedProcedureName, dbParameter);
                                        }
                                    }
                                }
                            }
                        }

                        // These two calls and the status update run whenever a cycle ID exists,
                        // even when the sub-detail table or AMC list is empty.
                        storedProcedureName = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spSaveUpfrBrokRectReveData";
                        dbParameter = new IDbDataParameter[1];
                        dbParameter[0] = new SqlParameter("@BrokRectID", SqlDbType.Int);
                        dbParameter[0].Value = BrokRectID;
                        dataLibrary.ExecuteNonQuery(dbTransaction, CommandType.StoredProcedure, storedProcedureName, dbParameter);


                        storedProcedureName = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spSaveTraiBrokRectReveData";
                        dbParameter = new IDbDataParameter[1];
                        dbParameter[0] = new SqlParameter("@BrokRectID", SqlDbType.Int);
                        dbParameter[0].Value = BrokRectID;
                        dataLibrary.ExecuteNonQuery(dbTransaction, CommandType.StoredProcedure, storedProcedureName, dbParameter);

                        

                        storedProcedureName = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spUpdateBrokPayaprocStat";
                        dbParameter = new IDbDataParameter[2];

                        dbParameter[0] = new SqlParameter("@CyclID", SqlDbType.Int);
                        dbParameter[0].Value = cyclID;

                        dbParameter[1] = new SqlParameter("@Status", SqlDbType.VarChar,15);
                        // Setting status C is the last call in the chain, so it is committed only
                        // if every earlier call succeeded.
                        dbParameter[1].Value = "C";

                        dataLibrary.ExecuteNonQuery(dbTransaction, CommandType.StoredProcedure, storedProcedureName, dbParameter);
                    }                    
                }

                
                dbTransaction.Commit();
                returnValue = true;
            }
            catch (SqlException)
            {
                // Each catch rolls back before rethrowing with the original exception, so no
                // partial chain is committed.
                if (dbTransaction != null)
                {
                    dbTransaction.Rollback();
                }
                throw;
            }
            catch (OleDbException)
            {
                if (dbTransaction != null)
                {
                    dbTransaction.Rollback();
                }
                throw;
            }
            catch
            {
                if (dbTransaction != null)
                {
                    dbTransaction.Rollback();
                }
                throw;
            }
            finally
            {
                if (dbTransaction != null)
                {
                    // Disposal runs after success and failure alike.
                    dbTransaction.Dispose();
                }
                dbParameter = null;
            }
            return returnValue;
        }


                

        #endregion
    }
}

/*
 * Reads and writes sub broker login data through the DataLib held in dataLibrary, which the
 * constructor sets once and every method shares. GetDetailData picks one of three stored
 * procedures by the request's "Value" item. It runs that procedure as a text command, doubling
 * every single quote in its string arguments. SaveMaster walks the rows of the first table and
 * calls a create or suspend procedure once per row, each in its own transaction on a connection
 * from GetConnection, stopping at the first row that reports no result. DeleteMaster runs one
 * delete procedure in a single transaction that is rolled back if anything throws.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.VMGold.MF;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// Data access for sub broker login management.
    /// </summary>
    public class SubBrokLoginManag
    {
         #region Member Variables

        /// <summary>Error message codes.</summary>
        private const int ERROR_MESSAGE = 7;

        /// <summary>
        /// Set only by the constructor; every query and transaction in this class goes through it,
        /// so a null DataLib fails any call that reaches the database.
        /// </summary>
        private  Bralerio.Shared.DataAccess.DataLib dataLibrary = null;     

        #endregion

        #region Constructors
              ///<summary>
        /// SubBrokLoginManag constructor to allow setting the
        /// applications DataLib component to using.
        ///</summary>
        ///<param name="dataLib">The DataLib component to use.</param>
        internal SubBrokLoginManag(Bralerio.Shared.DataAccess.DataLib dataLib)
        {
            this.dataLibrary = dataLib;
        }
        #endregion
        /// <summary>
        /// Provides detail data of the selected record.
        /// </summary>
        /// <param name="dbParams">parameters of the request</param>
        /// <returns>
        /// Returns dataset that contains detail data
        /// </returns>
        internal DataSet GetDetailData(object dbParams)
        {
            // Stays null, and is returned as null, when the "Value" item matches none of the three
            // request names below.
            DataSet dataSet = null;
            try
            {
                // The cast throws InvalidCastException if dbParams is not a DBParameters; the
                // catch-all below rethrows it unchanged.
                DBParameters dbParameters = (DBParameters)dbParams;

                // Each branch reads only the items it needs: a SubBrokLogiMana request reads
                // currentPage, pageSize, whereCondition and OrderBy, while the other two read only
                // SaleChanIDs.
                if (dbParameters.Item("Value").Value.ToString() == "SubBrokLogiMana")
                {
                    // Convert.ToInt16 limits both paging values to -32768..32767, so a page number
                    // such as 40000 throws OverflowException instead of reaching the procedure.
                    int pageNumber = Convert.ToInt16(dbParameters.Item("currentPage").Value);
                    int pageSize = Convert.ToInt16(dbParameters.Item("pageSize").Value);
                    string whereCondition = "";
                    string orderBy = "";
                    // A null whereCondition or OrderBy leaves the empty string, which reaches the
                    // procedure as the empty quoted argument ''.
                    if (dbParameters.Item("whereCondition").Value != null)
                        whereCondition = Convert.ToString(dbParameters.Item("whereCondition").Value);

                    if (dbParameters.Item("OrderBy").Value != null)
                        orderBy = Convert.ToString(dbParameters.Item("OrderBy").Value);


                    // Arguments are spliced into the command text: page number and size as bare
                    // integers, order and filter as quoted strings with every ' doubled so each
                    // stays one literal. Example: page 2, size 20, no order and filter Name = 'A'
                    // give EXECUTE ...spGetSubBrokLogiDeta 2,20,'','Name = ''A'''.
                    dataSet = dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetSubBrokLogiDeta " + pageNumber + "," + pageSize + ",'" + (orderBy ?? "").Replace("'", "''") + "','" + (whereCondition ?? "").Replace("'", "''") + "'");
                }
                else if (dbParameters.Item("Value").Value.ToString() == "GetSBLoginInfo")
                {
                    // SaleChanIDs goes to the procedure as one quoted string; Convert.ToString
                    // turns a null item value into an empty string, giving ''.
                    string saleChanIDs = Convert.ToString(dbParameters.Item("SaleChanIDs").Value);
                    dataSet = dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetSBLoginInfo'" + (saleChanIDs ?? "").Replace("'", "''") + "'");
                }

                else if (dbParameters.Item("Value").Value.ToString() == "ValidateData")
                {

                    string saleChanIDs = Convert.ToString(dbParameters.Item("SaleChanIDs").Value);
                    // Same single quoted SaleChanIDs argument as the GetSBLoginInfo branch, sent
                    // to the validation procedure instead.
                    dataSet = dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spValidateSBLogin'" + (saleChanIDs ?? "").Replace("'", "''") + "'");
                }
            }
            catch (SqlException)
            {
                // Each typed catch rethrows with the original stack, so provider and other
                // exceptions reach the caller unchanged.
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
        /// Saves the master data
        /// </summary>
        /// <param name="RowType">Row that holds the type of the action</param>
        /// <param name="dsSubBrokLogiManag">Logins to save</param>
        /// <returns>True if successful save</returns>
        internal bool SaveMaster(DataRow RowType,DataSet dsSubBrokLogiManag)
        {
            // success is the return value and is set only when the final result is true. result
            // holds the outcome of the last procedure call and stays false when no row is
            // processed, so an empty table or an UpdatePasswd request returns false.
            bool success = false;
            bool result = false;
            string sqlText = "";
            string errorCode = "";
            IDbDataParameter[] parameters = null;
            IDbTransaction transaction = null;
            IDbConnection conn=null;
            Bralerio.AppServices.Exception.ErrorCollection errors = null;
            // Set only in the catch blocks, so the finally rolls back only when an exception
            // escapes; a false result is rolled back separately below.
            bool rollback = false;

            try
            {
                // Type is compared exactly and case-sensitively; any other value runs nothing and
                // falls through to the false-result path.
                if (RowType["Type"].ToString() == "CreateLogin")
                {
                    if (dsSubBrokLogiManag.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < dsSubBrokLogiManag.Tables[0].Rows.Count; i++)
                        {
                            // The procedure name and the nine-parameter array are rebuilt for
                            // every row, so no value carries over from the previous row.
                            sqlText = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spSaveSBLoginDeta";
                            parameters = new IDbDataParameter[9];
                            parameters[0] = new SqlParameter("@IFAID", SqlDbType.Int);
                            parameters[1] = new SqlParameter("@UserName", SqlDbType.VarChar);
                            parameters[2] = new SqlParameter("@Password", SqlDbType.VarChar);
                            parameters[3] = new SqlParameter("@IsActive", SqlDbType.Int);
                            parameters[4] = new SqlParameter("@FullName", SqlDbType.VarChar);
                            parameters[5] = new SqlParameter("@MobiNumb", SqlDbType.VarChar);
                            parameters[6] = new SqlParameter("@SaleChanID", SqlDbType.VarChar);
                            parameters[7] = new SqlParameter("@SBUserID", SqlDbType.VarChar);
                            parameters[8] = new SqlParameter("@Type", SqlDbType.VarChar);

                                // IFAID and Type come from the column DefaultValue, not the row,
                                // so every row in one call saves with the same IFAID and Type, and
                                // an unset default is DBNull. @IsActive is fixed at 1, the login
                                // name comes from EmaiID and the full name from ChanName.
                                parameters[0].Value = dsSubBrokLogiManag.Tables[0].Columns["IFAID"].DefaultValue;
                                parameters[1].Value = dsSubBrokLogiManag.Tables[0].Rows[i]["EmaiID"];
                                parameters[2].Value = dsSubBrokLogiManag.Tables[0].Rows[i]["SetPassword"];
                                parameters[3].Value = 1;
                                parameters[4].Value = dsSubBrokLogiManag.Tables[0].Rows[i]["ChanName"];
                                parameters[5].Value = dsSubBrokLogiManag.Tables[0].Rows[i]["SubBrokMobNo"];
                                parameters[6].Value = dsSubBrokLogiManag.Tables[0].Rows[i]["SaleChanID"];
                                parameters[7].Value = dsSubBrokLogiManag.Tables[0].Rows[i]["SBUserID"];
                                parameters[8].Value = dsSubBrokLogiManag.Tables[0].Columns["Type"].DefaultValue;

                                // Each row gets its own connection from GetConnection and its own
                                // transaction, committed before the next row starts, so rows
                                // already committed stay saved if a later row fails.
                                conn = dataLibrary.GetConnection();
                                transaction = conn.BeginTransaction();
                                // Convert.ToBoolean turns a numeric result of zero into false; the
                                // loop then stops with that row's transaction uncommitted, and it
                                // is rolled back after the branches.
                                result = Convert.ToBoolean(dataLibrary.ExecuteNonQuery(transaction, CommandType.StoredProcedure, sqlText, parameters));
                                if (!result)
                                    break;
                                transaction.Commit();
                        }
                   }
                }
                else if (RowType["Type"].ToString() == "SuspendLogin")
                {
                    if (dsSubBrokLogiManag.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < dsSubBrokLogiManag.Tables[0].Rows.Count; i++)
                        {
                            // Suspension needs only SaleChanID per row; otherwise the loop follows
                            // the create branch: one connection and transaction per row, stopping
                            // on the first false result.
                            sqlText = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spSuspendSBLogin";
                            parameters = new IDbDataParameter[1];
                            parameters[0] = new SqlParameter("@SaleChanID", SqlDbType.VarChar);

                                parameters[0].Value = dsSubBrokLogiManag.Tables[0].Rows[i]["SaleChanID"];

                                conn = dataLibrary.GetConnection();
                                transaction = conn.BeginTransaction();
                                result = Convert.ToBoolean(dataLibrary.ExecuteNonQuery(transaction, CommandType.StoredProcedure, sqlText, parameters));
                                if (!result)
                                    break;
                                transaction.Commit();
                        }
                    }
                }
                else if (RowType["Type"].ToString() == "UpdatePasswd")
                {
                }
              

                //if reult is false, collect error number and roll back to skip save
                if (!result)
                {
                    // ERROR_MESSAGE is used as an index into the last parameter array. With the
                    // nine create parameters it reads index 7, @SBUserID. With the single suspend
                    // parameter, or with no array at all, errorCode is empty.
                    errorCode = parameters != null && parameters.Length > ERROR_MESSAGE ? Convert.ToString(parameters[ERROR_MESSAGE].Value) : "";

                    errors = new Bralerio.AppServices.Exception.ErrorCollection();

                    errors.Add(errorCode);
                    // transaction is the one begun for the row that returned false; it is null
                    // when no row ran, as for an empty table or UpdatePasswd.
                    if (transaction != null)
                        transaction.Rollback();
                }
                else
                {
                    success = true;
                }

            }
            catch (Bralerio.AppServices.Exception.Exception)
            {
                // Every catch marks the rollback and rethrows, so the finally undoes the most
                // recent transaction and the exception still reaches the caller.
                rollback = true;
                throw;
            }
            catch (SqlException)                           //Exceptions are thrown to business services layer.
            {                                              //BLL will check for specified constraint violations
                rollback = true;                           //and if not, will pass back to the presentation layer
                throw;
            }
            catch (OleDbException)
            {
                rollback = true;
                throw;
            }
            catch
            {
                rollback = true;                           //Exceptions are thrown to business services layer.
                throw;                                     //BLL will check for specified constraint violations
            }                                              //and if not, will pass back to the presentation layer                    
            finally
            {
                // Only the latest transaction is referenced here, so rows already committed in the
                // loop are not undone.
                if (rollback && transaction != null)
                    transaction.Rollback();
                parameters = null;
            }



            return success;
        }

        /// <summary>
        /// Deletes the brokerage plan details of the given plan from database
        /// </summary>
        /// <param name="PlanID">Plan to delete</param>
        /// <returns>True if successfully deleted</returns>
        internal bool DeleteMaster(object PlanID)
        {
            IDbTransaction transaction = null;
            IDbConnection conn = null;
            string sqlText = "";
            bool success = false;
            bool rollback = false;

            try
            {
                // PlanID is appended with ToString and no quoting, so 42 gives
                // ...spDeleteBrokeragePlanDetails 42, and a null PlanID leaves the argument empty.
                sqlText = "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spDeleteBrokeragePlanDetails " + PlanID;
                conn = dataLibrary.GetConnection();
                // One transaction covers the single delete; if ExecuteNonQuery or Commit throws,
                // the finally rolls it back before the exception propagates.
                transaction = conn.BeginTransaction();
                dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, sqlText);
                transaction.Commit();
                // success becomes true only after Commit returns; a failure never returns false,
                // it throws instead.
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

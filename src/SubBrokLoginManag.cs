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
            DataSet dataSet = null;
            try
            {
                DBParameters dbParameters = (DBParameters)dbParams;

                if (dbParameters.Item("Value").Value.ToString() == "SubBrokLogiMana")
                {
                    int pageNumber = Convert.ToInt16(dbParameters.Item("currentPage").Value);
                    int pageSize = Convert.ToInt16(dbParameters.Item("pageSize").Value);
                    string whereCondition = "";
                    string orderBy = "";
                    if (dbParameters.Item("whereCondition").Value != null)
                        whereCondition = Convert.ToString(dbParameters.Item("whereCondition").Value);

                    if (dbParameters.Item("OrderBy").Value != null)
                        orderBy = Convert.ToString(dbParameters.Item("OrderBy").Value);


                    dataSet = (DataSet)dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetSubBrokLogiDeta " + pageNumber + "," + pageSize + ",'" + (orderBy ?? "").Replace("'", "''") + "','" + (whereCondition ?? "").Replace("'", "''") + "'");
                }
                else if (dbParameters.Item("Value").Value.ToString() == "GetSBLoginInfo")
                {
                    string saleChanIDs = Convert.ToString(dbParameters.Item("SaleChanIDs").Value);
                    dataSet = (DataSet)dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetSBLoginInfo" + "'" + (saleChanIDs ?? "").Replace("'", "''") + "'");
                }

                else if (dbParameters.Item("Value").Value.ToString() == "ValidateData")
                {

                    string saleChanIDs = Convert.ToString(dbParameters.Item("SaleChanIDs").Value);
                    dataSet = (DataSet)dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spValidateSBLogin" + "'" + (saleChanIDs ?? "").Replace("'", "''") + "'");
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
            return dataSet;
        }


        /// <summary>
        /// Saves the master data
        /// </summary>
        /// <param name="RowType">Row that holds the type of the action</param>
        /// <param name="dsSubBrokLogiManang">Logins to save</param>
        /// <returns>True if successful save</returns>
        internal bool SaveMaster(DataRow RowType,DataSet dsSubBrokLogiManang)
        {
            bool success = false;
            bool result = false;
            string sqlText = "";
            string errorCode = "";
            IDbDataParameter[] results = null;
            IDbTransaction transaction = null;
            IDbConnection conn=null;
            Bralerio.AppServices.Exception.ErrorCollection errors = null;
            bool trans = false;

            try
            {
                if (RowType["Type"].ToString() == "CreateLogin")
                {
                    if (dsSubBrokLogiManang.Tables[0].Rows.Count > 0)
                    {
                        for (int v = 0; v < dsSubBrokLogiManang.Tables[0].Rows.Count; v++)
                        {
                            sqlText = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spSaveSBLoginDeta";
                            results = new IDbDataParameter[9];
                            results[0] = new SqlParameter("@IFAID", SqlDbType.Int);
                            results[1] = new SqlParameter("@UserName", SqlDbType.VarChar);
                            results[2] = new SqlParameter("@Password", SqlDbType.VarChar);
                            results[3] = new SqlParameter("@IsActive", SqlDbType.Int);
                            results[4] = new SqlParameter("@FullName", SqlDbType.VarChar);
                            results[5] = new SqlParameter("@MobiNumb", SqlDbType.VarChar);
                            results[6] = new SqlParameter("@SaleChanID", SqlDbType.VarChar);
                            results[7] = new SqlParameter("@SBUserID", SqlDbType.VarChar);
                            results[8] = new SqlParameter("@Type", SqlDbType.VarChar);

                                results[0].Value = dsSubBrokLogiManang.Tables[0].Columns["IFAID"].DefaultValue;
                                results[1].Value = dsSubBrokLogiManang.Tables[0].Rows[v]["EmaiID"];
                                results[2].Value = dsSubBrokLogiManang.Tables[0].Rows[v]["SetPassword"];
                                results[3].Value = 1;
                                results[4].Value = dsSubBrokLogiManang.Tables[0].Rows[v]["ChanName"];
                                results[5].Value = dsSubBrokLogiManang.Tables[0].Rows[v]["SubBrokMobNo"];
                                results[6].Value = dsSubBrokLogiManang.Tables[0].Rows[v]["SaleChanID"];
                                results[7].Value = dsSubBrokLogiManang.Tables[0].Rows[v]["SBUserID"];
                                results[8].Value = dsSubBrokLogiManang.Tables[0].Columns["Type"].DefaultValue;

                                conn = dataLibrary.GetConnection();
                                transaction = conn.BeginTransaction();
                                result = Convert.ToBoolean(dataLibrary.ExecuteNonQuery(transaction, CommandType.StoredProcedure, sqlText, results));
                                if (!result)
                                    break;
                                transaction.Commit();
                        }
                   }
                }
                else if (RowType["Type"].ToString() == "SuspendLogin")
                {
                    if (dsSubBrokLogiManang.Tables[0].Rows.Count > 0)
                    {
                        for (int b = 0; b < dsSubBrokLogiManang.Tables[0].Rows.Count; b++)
                        {
                            sqlText = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spSuspendSBLogin";
                            results = new IDbDataParameter[1];
                            results[0] = new SqlParameter("@SaleChanID", SqlDbType.VarChar);

                                results[0].Value = dsSubBrokLogiManang.Tables[0].Rows[b]["SaleChanID"];

                                conn = dataLibrary.GetConnection();
                                transaction = conn.BeginTransaction();
                                result = Convert.ToBoolean(dataLibrary.ExecuteNonQuery(transaction, CommandType.StoredProcedure, sqlText, results));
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
                    errorCode = results != null && results.Length > ERROR_MESSAGE ? Convert.ToString(results[ERROR_MESSAGE].Value) : "";

                    errors = new Bralerio.AppServices.Exception.ErrorCollection();

                    errors.Add(errorCode);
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
                trans = true;
                throw;
            }
            catch (SqlException)                           //Exceptions are thrown to business services layer.
            {                                              //BLL will check for specified constraint violations
                trans = true;                              //and if not, will pass back to the presentation layer
                throw;
            }
            catch (OleDbException)
            {
                trans = true;
                throw;
            }
            catch
            {
                trans = true;                              //Exceptions are thrown to business services layer.
                throw;                                     //BLL will check for specified constraint violations
            }                                              //and if not, will pass back to the presentation layer                    
            finally
            {
                if (trans && transaction != null)
                    transaction.Rollback();
                results = null;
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
            bool trans = false;

            try
            {
                sqlText = "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spDeleteBrokeragePlanDetails " + PlanID;
                conn = dataLibrary.GetConnection();
                transaction = conn.BeginTransaction();
                dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, sqlText);
                transaction.Commit();
                success = true;
            }
            catch (SqlException)
            {
                trans = true;
                throw;
            }
            catch (OleDbException)
            {
                trans = true;
                throw;
            }
            catch
            {
                trans = true;
                throw;
            }
            finally
            {
                if (trans && transaction != null)
                {
                    transaction.Rollback();
                }
            }
            return success;
        }


    }
}

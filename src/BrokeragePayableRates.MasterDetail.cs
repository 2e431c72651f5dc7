/*
 * Reads and writes brokerage payable rate records by running stored procedures in the application
 * database. Each procedure name is built from DBSettings.AppDBName for the DataLib's DBInUse plus
 * DBSettings.DBObjectOwner. The reads return a single master row, a DataSet of standard rates, or
 * a lookup table chosen by a "~"-separated key. Saving sends every row of the caller's first
 * DataTable to a save procedure one call at a time and carries an IsValid flag from call to call;
 * deleting runs inside a transaction that is rolled back on any exception. The only shared state
 * is the DataLib given to the constructor, and every failure is rethrown to the caller unchanged.
 */
#region Using
using System;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using System.Data;
using Bralerio.Shared;
using Bralerio.Shared.VMGold;
using System.Data.SqlClient;
using System.Data.OleDb;
using Bralerio.Shared.DataAccess;
#endregion



namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// Internal worker that BrokeragePayableRatesMaster creates anew for each call; it keeps no
    /// state beyond the DataLib, so an instance can be dropped after one call.
    /// </summary>
    internal class BrokeragePayableRates
    {
        #region Local Declaration
        /// <summary>
        /// Every method reads this to build procedure names, so constructing with a null DataLib
        /// makes each call throw a NullReferenceException.
        /// </summary>
        DataLib dataLibrary = null;
        #endregion

        #region constructor
        internal BrokeragePayableRates(DataLib dataLib)
        {

            dataLibrary = dataLib;

        }
        #endregion



        /// <summary>
        /// Converts BrokRateID with Convert.ToInt32 and appends it to the EXECUTE text, so a
        /// non-numeric value throws before any query runs; an ID of 15, for example, ends the text
        /// with "spGetBrokerageRatesData 15". It returns the first row found, or a blank row with
        /// the result's columns when nothing matches.
        /// </summary>
        internal System.Data.DataRow GetMasterRow(object BrokRateID)
        {
            DataTable tbl = null; DataRow dr = null;

            try
            {

                // Declare variables
                tbl = dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetBrokerageRatesData " + Convert.ToInt32(BrokRateID) + "");

                // When several rows come back, only the first is used.
                if (tbl.Rows.Count >= 1)
                {
                    dr = tbl.Rows[0];
                }
                else
                {
                    // NewRow gives a row with the table's columns but does not add it to the
                    // table, so the caller receives a detached blank record of the same shape.
                    dr = tbl.NewRow();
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

            return dr;

        }



        /// <summary>
        /// Sends each row of BrokPayableData.Tables[0] to spBrokeragePayableDetailSave in table
        /// order and reuses one set of 20 parameters, overwriting their values for each row.
        /// IsValid starts at 1 and is sent in and read back on every call, so each call receives
        /// the previous call's result. The method returns true only when the value after the last
        /// call is 1. Example: with rows A and B, if A returns 0, B is sent 0, and if B returns 0
        /// the result is false. An empty table makes no calls and returns true.
        /// </summary>
        internal bool SaveMasterDetail(DataRow BrokPayableRow, DataSet BrokPayableData)
        {
            // Local variables
            IDbDataParameter[] dbParams = null;string strSQLCommand = "";DataTable detailTable = new DataTable();int isValid = 1;
            try
            {
                detailTable = BrokPayableData.Tables[0];

                //Setting up the parameters.
                dbParams = new IDbDataParameter[20];
                dbParams[0] = new SqlParameter("@BrokRateID", SqlDbType.Int);
                dbParams[1] = new SqlParameter("@PeriFrom", SqlDbType.DateTime);
                dbParams[2] = new SqlParameter("@PeriTo", SqlDbType.DateTime);
                dbParams[3] = new SqlParameter("@CateID", SqlDbType.Int);
                dbParams[4] = new SqlParameter("@SaleChanID", SqlDbType.Int);
                dbParams[5] = new SqlParameter("@AMCID", SqlDbType.Int);
                dbParams[6] = new SqlParameter("@UpfrRate", SqlDbType.Decimal);
                dbParams[7] = new SqlParameter("@TraiYear1", SqlDbType.Decimal);
                dbParams[8] = new SqlParameter("@TraiYear2", SqlDbType.Decimal);
                dbParams[9] = new SqlParameter("@TraiYear3", SqlDbType.Decimal);
                dbParams[10] = new SqlParameter("@TraiYear4", SqlDbType.Decimal);
                dbParams[11] = new SqlParameter("@B15Ince", SqlDbType.Decimal);
                dbParams[12] = new SqlParameter("@OtheInce", SqlDbType.Decimal);
                dbParams[13] = new SqlParameter("@UserID", SqlDbType.Int);
                dbParams[14] = new SqlParameter("@IsValid", SqlDbType.Int);
                // InputOutput means the value set before the call is sent, and the value the
                // procedure writes is read back after ExecuteNonQuery.
                dbParams[14].Direction = ParameterDirection.InputOutput;
                dbParams[15] = new SqlParameter("@FundID", SqlDbType.Int);
                dbParams[16] = new SqlParameter("@FundCateID", SqlDbType.Int);
                dbParams[17] = new SqlParameter("@FundClassID", SqlDbType.Int);
                dbParams[18] = new SqlParameter("@Type", SqlDbType.Int);
                dbParams[19] = new SqlParameter("@Basis", SqlDbType.Char);

                // With CommandType.StoredProcedure the text is only the qualified procedure name;
                // the values travel in dbParams.
                strSQLCommand = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spBrokeragePayableDetailSave ";
                foreach (DataRow row in detailTable.Rows)
                {
                    dbParams[0].Value = row["BrokRateID"];
                    dbParams[1].Value = row["PeriFrom"];
                    dbParams[2].Value = row["PeriTo"];
                    // A CateID whose text is "0" is sent as NULL rather than 0. Any other value,
                    // including DBNull (whose text is empty), is passed through as it is.
                    if (row["CateID"].ToString() != "0")
                    {
                        dbParams[3].Value = row["CateID"];
                    }
                    else
                    {
                        dbParams[3].Value = DBNull.Value;
                    }
                    // The same zero-to-NULL rule as CateID, applied to SaleChanID.
                    if (row["SaleChanID"].ToString() != "0")
                    {
                        dbParams[4].Value = row["SaleChanID"];
                    }
                    else
                    {
                        dbParams[4].Value = DBNull.Value;
                    }

                    dbParams[5].Value = row["AMCID"];
                    dbParams[6].Value = row["UpfrRate"];
                    dbParams[7].Value = row["TraiYear1"];
                    dbParams[8].Value = row["TraiYear2"];
                    dbParams[9].Value = row["TraiYear3"];
                    dbParams[10].Value = row["TraiYear4"];
                    dbParams[11].Value = row["B15Ince"];
                    dbParams[12].Value = row["OtheInce"];
                    dbParams[13].Value = row["UserID"];
                    // The procedure receives the flag left by the previous row, or the starting 1
                    // for the first row.
                    dbParams[14].Value = isValid;
                    dbParams[15].Value = row["FundID"];
                    dbParams[16].Value = row["FundCateID"];
                    dbParams[17].Value = row["FundClassID"];
                    dbParams[18].Value = row["Type"];
                    dbParams[19].Value = row["Basis"];

                    dataLibrary.ExecuteNonQuery(CommandType.StoredProcedure, strSQLCommand, dbParams);

                    // The value read back becomes the input for the next row and, after the last
                    // row, decides the method's result.
                    isValid = Convert.ToInt32(dbParams[14].Value);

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
                // Clearing the local array does not affect the result computed below.
                dbParams = null;
            }

            // Only the value left by the final row decides the result.
            if (isValid == 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Builds an EXECUTE text with the integer ID (42 gives "spBrokeragePayRatesDelete 42"),
        /// runs it through DataLib on a transaction begun on the connection from GetConnection, and
        /// commits. It never returns false: success returns true, and every failure sets rollback
        /// and rethrows.
        /// </summary>
        public bool DeleteMasterDetail(object BrokRateID)
        {
            IDbConnection objConnection = null;
            IDbTransaction transaction = null;
            string strProcedure = "";
            bool rollback = false;
            try
            {


                // The ID is converted before any connection or transaction is obtained, so a bad
                // ID throws with nothing to roll back.
                strProcedure = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spBrokeragePayRatesDelete " + Convert.ToInt32(BrokRateID) + "";

                objConnection = dataLibrary.GetConnection();
                // The transaction has to exist before the delete so that the ExecuteNonQuery
                // overload can run the command inside it.
                transaction = objConnection.BeginTransaction();

                dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, "Execute " + strProcedure);
                transaction.Commit();

                return true;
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
                // The transaction is null when GetConnection or BeginTransaction itself failed,
                // and then no rollback is tried.
                if (rollback == true)
                {
                    if (transaction != null)
                        transaction.Rollback();
                }
            }

        }


        internal DataSet GetDetailData(object dbParams)
        {
            // Local variables
            DataSet detailData = null;
            string Date;
            try
            {
                DBParameters objParams = (DBParameters)dbParams;
                Date = objParams.Item("Date").Value.ToString();

                detailData = dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetBrokStanRate @Date", new IDbDataParameter[] { CreateTextParameter("@Date", Date) });

                return detailData;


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


        public DataTable GetMasterKeyData(string sortColumn)
        {
            DataSet dsrt = null;
            try
            {

                dsrt = new DataSet();
                if (sortColumn.Split('~')[1] == "Category")
                {
                    dsrt = dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetSubBrokCategoryForImport @Value", new IDbDataParameter[] { CreateTextParameter("@Value", sortColumn.Split('~')[0]) });
                }
                else  if (sortColumn.Split('~')[1] == "SB")
                {
                    dsrt = dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetSubBrokIDForImport @Value", new IDbDataParameter[] { CreateTextParameter("@Value", sortColumn.Split('~')[0]) });
                }
                else if (sortColumn.Split('~')[1] == "AMC")
                {
                    dsrt = dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetAMCIDForImport @Value", new IDbDataParameter[] { CreateTextParameter("@Value", sortColumn.Split('~')[0]) });
                }

                else if (sortColumn.Split('~')[1] == "Fund")
                {
                    // Only the Fund lookup reads a third segment; without one, the [2] index
                    // throws.
                    dsrt = dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetFundIDForImport @Value, @Extra", new IDbDataParameter[] { CreateTextParameter("@Value", sortColumn.Split('~')[0]), CreateTextParameter("@Extra", sortColumn.Split('~')[2]) });
                }
                else if (sortColumn.Split('~')[1] == "FundClass")
                {
                    dsrt = dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetFundClassIDForImport @Value", new IDbDataParameter[] { CreateTextParameter("@Value", sortColumn.Split('~')[0]) });
                }
                // Only the first result table is returned.
                return dsrt.Tables[0];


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
        /// Every text parameter in this file is built here as a VarChar SqlParameter holding the
        /// given string.
        /// </summary>
        private static IDbDataParameter CreateTextParameter(string name, string value)
        {
            IDbDataParameter param = new SqlParameter(name, SqlDbType.VarChar);
            param.Value = value;
            return param;
        }
    }
}

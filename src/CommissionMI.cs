/*
 * Stores commission rate records: a master row with a validity period and band limits, and
 * per-policy-year detail rates. Each method reaches SQL Server through the shared DataLib handle.
 * SaveMasterDetail and DeleteMasterDetail each run one transaction. Save places the new rate's
 * wefDate and end date among the product's existing rates, stores the master, then replaces its
 * details. Delete reads the row first, removes it, then re-chains the end dates of the rates that
 * remain. Both then reprice the unreconciled commission receivables of the policies the rate
 * covers, and any failure rolls back the whole transaction before rethrowing.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text;
using System.Data.SqlClient;
using Bralerio.Shared.DataAccess;
using Dt = Bralerio.Shared.DataAccess;
using DC = Bralerio.Shared.VMGold;
using Err = Bralerio.AppServices.Exception;


namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// Only the DataLib constructor leaves this class usable, because every data method
    /// dereferences dataLibrary.
    /// </summary>
    internal class CommissionMI
    {
        /// <summary>
        /// Supplies connections, transactions and query execution, and its DBInUse picks the
        /// database name. It stays null after the parameterless constructor, so any data method
        /// called then throws NullReferenceException.
        /// </summary>
        private Dt.DataLib dataLibrary = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public CommissionMI()
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="datalib"></param>
        internal CommissionMI(Dt.DataLib datalib)
        {
            //store data library handle
            this.dataLibrary = datalib;
        }

        /// <summary>
        /// Method to get the table of Commission IDs and the key column values
        /// </summary>
        /// <param name="orderByColumn">Name of the field that is to be used for building an alphabetical index</param>
        /// <returns>DataTable</returns>
        internal DataTable GetMasterKeyData(string orderByColumn)
        {
            DataTable dt = null;
            // Sends the column as a bracketed identifier inside a string literal: ']' is doubled
            // for the brackets and "'" is doubled for the literal. For example, Rate]X becomes
            // '[Rate]]X]'. Trim is only used to test for blank input, which sends ''; otherwise
            // the untrimmed text is bracketed. A null orderByColumn throws at Trim.
            string paramFieldList = "'" +
                (orderByColumn.Trim() != "" ?
                "[" + orderByColumn.Replace("]", "]]").Replace("'", "''") + "]" : "") +
                "'";

            //Get the key rows in the data table
            try
            {
                // The fully qualified procedure name is built from the database in use and the
                // object owner. The same prefix is used for every table and procedure in this
                // class.
                dt = dataLibrary.GetDataTable("EXEC " +
                                            DC.DBSettings.AppDBName(dataLibrary.DBInUse) +
                                            "." + DC.DBSettings.DBObjectOwner + ".spCommissionGetKeyRows " + paramFieldList);
            }
            catch
            {
                // Rethrows the original exception with its stack trace intact; the catch blocks
                // below do the same.
                throw;
            }

            return dt;
        }

        /// <summary>
        /// Method to get matching row for the key sent
        /// </summary>
        /// <param name="commissionID">Commission ID</param>
        /// <returns>The corresponding Commission row</returns>
        internal DataRow GetMasterRow(object commissionID)
        {
            DataTable dt = null;
            DataRow rowresult = null;

            try
            {
                // Convert.ToInt32 runs before the query, so a non-numeric ID throws here without
                // touching the database.
                dt = dataLibrary.GetDataTable("EXEC " + DC.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DC.DBSettings.DBObjectOwner + ".spCommissionGetRow " +
                        System.Convert.ToInt32(commissionID));
                // When there is no match, a new detached row from the result schema is returned
                // instead of null, holding the table's default column values. Callers get the
                // column layout either way.
                if (dt.Rows.Count >= 1)
                    rowresult = dt.Rows[0];
                else
                    rowresult = dt.NewRow();

            }
            catch
            {
                throw;
            }

            return rowresult;
        }

        /// <summary>
        /// Method to get detail data for the specified commission ID
        /// </summary>
        /// <param name="commissionID">Commission ID</param>
        /// <returns>DataSet</returns>
        internal DataSet GetDetailData(object commissionID)
        {
            DataTable dt = null;
            DataSet dsDetailData = new DataSet();
            try
            {
                dt = dataLibrary.GetDataTable("Exec " + DC.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DC.DBSettings.DBObjectOwner + ".spCommissionGetDetailRows " +
                    System.Convert.ToInt32(commissionID));
                // Named so that SaveMasterDetail can find the table in the DataSet. Its
                // "commissionTable" lookup still matches because a DataTableCollection name lookup
                // falls back to a case-insensitive match when only one table fits.
                dt.TableName = "CommissionTable";
                dsDetailData.Tables.Add(dt);
            }
            catch
            {
                throw;
            }

            return dsDetailData;
        }

        /// <summary>
        /// Method to save the commission master and detail to the database
        /// </summary>
        /// <param name="CommissionRow">DataRow of Commission master</param>
        /// <param name="CommissionData">DataSet of Commission detail</param>
        /// <returns></returns>
        internal bool SaveMasterDetail(DataRow CommissionRow,
            DataSet CommissionData)
        {
            // The method returns true or throws. The catch always rethrows, so false is never
            // returned.
            bool success = false;
            int CommissionID = 0;
            IDbTransaction trans = null;
            IDbConnection conn = null;

            try
            {
                conn = dataLibrary.GetConnection();

                // Master, detail and receivable writes share this one transaction, so a failure in
                // any step undoes all of them.
                trans = conn.BeginTransaction();

                //Save the Commission master
                CommissionID = SaveCommissionMaster(CommissionRow, trans);

                //Save Commission detail
                DataTable CommissionDT = CommissionData.Tables["commissionTable"];
                // Runs after the master save because it needs the ID that SaveCommissionMaster
                // returns, which may be newly generated for a new rate.
                SaveCommissionDetail(CommissionID, CommissionDT, trans);

                //Verify whether to update Commission receivable
                VerifyCommissionReceivable(CommissionRow, CommissionDT, "A", trans);

                // Commit is reached only after the receivable update, so saved rates and repriced
                // receivables become visible together.
                trans.Commit();
                success = true;
            }
            catch
            {
                // trans is null only if GetConnection or BeginTransaction failed, and then there
                // is nothing to roll back.
                if (trans != null)
                    trans.Rollback();
                throw;
            }
            finally
            {
                if (trans != null)
                    trans.Dispose();
            }

            return success;
        }

        /// <summary>
        /// Method to save commission master
        /// </summary>
        /// <param name="CommissionRow">DataRow of Commission master</param>
        /// <param name="trans">IDbTransaction for DB transaction support</param>
        /// <returns>CommissionID</returns>
        private int SaveCommissionMaster(DataRow CommissionRow, IDbTransaction trans)
        {
            // A fixed far-future date marks a rate as open-ended, meaning the newest rate for a
            // product. Either day/month reading of the literal gives the same date, so the current
            // culture does not change it.
            DateTime EndDate = Convert.ToDateTime("06/06/2079");
            DateTime firstWefDate = DateTime.Today;
            DateTime lastWefDate = DateTime.Today;
            string storedProc = "";
            int commissionId = 0;
            int getCommCount = 0;

            // Works out the new rate's end date against the product's other rates. When CommID is
            // set, that rate is excluded so an edit does not collide with its own stored row.
            try
            {
                //Calculate validity dates
                if (CommissionRow["CommID"] == DBNull.Value)
                    getCommCount = (int)dataLibrary.ExecuteScalar(trans, CommandType.Text, "Select Count(CommId) from " +
                    DC.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DC.DBSettings.DBObjectOwner + ".UXCommRateMast Where ProdID =" +
                    SqlNumeric(CommissionRow["ProdID"]));
                else
                    getCommCount = (int)dataLibrary.ExecuteScalar(trans, CommandType.Text, "Select Count(CommId) " +
                        " from " + DC.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DC.DBSettings.DBObjectOwner + ".UXCommRateMast Where ProdID =" +
                         SqlNumeric(CommissionRow["ProdID"]) + " and CommID <> " + SqlNumeric(CommissionRow["CommID"]));

                // No other rate exists for the product, so this one is open-ended.
                if (getCommCount == 0)
                {
                    EndDate = Convert.ToDateTime("06/06/2079");
                }
                else
                {
                    // Only reached when the count is above zero, so MIN returns a date to cast.
                    firstWefDate = (DateTime)dataLibrary.ExecuteScalar(trans, CommandType.Text, "Select (Min(wefDate)) from " +
                        DC.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DC.DBSettings.DBObjectOwner + ".UXCommRateMast Where ProdID =" +
                        SqlNumeric(CommissionRow["ProdID"]) + (CommissionRow["CommID"] == DBNull.Value ? "" : " and CommID <> " + SqlNumeric(CommissionRow["CommID"])));
                    // Worked case with the other rates starting on days 10 and 50. A new wefDate
                    // of day 5 falls before the earliest one, so it gets EndDate day 9 and leaves
                    // the others unchanged.
                    if (DateTime.Compare(Convert.ToDateTime(CommissionRow["wefDate"]), firstWefDate) == -1)
                    {
                        EndDate = firstWefDate.AddDays(-1);
                    }
                    else
                    {
                        // The wefDate is not before the earliest rate, so it is compared with the
                        // latest start date.
                        lastWefDate = (DateTime)dataLibrary.ExecuteScalar(trans, CommandType.Text, "Select (Max(wefDate)) from " +
                            DC.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DC.DBSettings.DBObjectOwner + ".UXCommRateMast Where ProdID =" +
                            SqlNumeric(CommissionRow["ProdID"]) + (CommissionRow["CommID"] == DBNull.Value ? "" : " and CommID <> " + SqlNumeric(CommissionRow["CommID"])));
                        // A wefDate of day 60 is after the latest (day 50). The current open-ended
                        // rows for the product are closed on day 59, and the new rate becomes
                        // open-ended.
                        if (DateTime.Compare(lastWefDate, Convert.ToDateTime(CommissionRow["wefDate"])) == -1)
                        {
                            EndDate = Convert.ToDateTime("06/06/2079");
                            // Only rows whose endDate equals the far-future marker are changed, so
                            // earlier closed periods keep their end dates.
                            dataLibrary.ExecuteNonQuery(trans, CommandType.Text, "Update " +
                                DC.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DC.DBSettings.DBObjectOwner + ".UXCommRateMast Set endDate ='" +
                                Convert.ToDateTime(CommissionRow["wefDate"]).AddDays(-1).ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "'  Where ProdID =" +
                                SqlNumeric(CommissionRow["ProdID"]) + " and endDate ='" + EndDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "'");

                        }
                        else
                        {
                            // Any wefDate from the earliest to the latest existing start
                            // inclusive, such as day 10, day 30 or day 50 above, is rejected. The
                            // error passes through SaveMasterDetail and rolls the transaction
                            // back.
                            Err.ErrorCollection errorcoll = new Err.ErrorCollection();
                            errorcoll.Add(new Err.Error(Err.ErrorTypes.SystemError, Err.SeverityTypes.Error,
                                             0, "Rate", "Rate already exist for this product and wefDate.\n To add new rates,delete old rate."));
                            throw new Err.Exception(errorcoll);
                        }
                    }
                }

                storedProc = DC.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DC.DBSettings.DBObjectOwner + ".spCommissionSave";

                // The 19 parameters map the master row's columns to spCommissionSave. Array
                // positions matter because index 18 is read back afterwards.
                IDbDataParameter[] paramSave = new IDbDataParameter[19];
                paramSave[0] = new SqlParameter("@ProdID", SqlDbType.Int);
                paramSave[1] = new SqlParameter("@InsuID", SqlDbType.Int);
                paramSave[2] = new SqlParameter("@wefDate", SqlDbType.SmallDateTime);
                paramSave[3] = new SqlParameter("@endDate", SqlDbType.SmallDateTime);
                paramSave[4] = new SqlParameter("@TermFrom", SqlDbType.SmallInt);
                paramSave[5] = new SqlParameter("@TermTo", SqlDbType.SmallInt);
                paramSave[6] = new SqlParameter("@PPTFrom", SqlDbType.SmallInt);
                paramSave[7] = new SqlParameter("@PPTTo", SqlDbType.SmallInt);
                paramSave[8] = new SqlParameter("@SumFrom", SqlDbType.BigInt);
                paramSave[9] = new SqlParameter("@SumTo", SqlDbType.BigInt);
                paramSave[10] = new SqlParameter("@AnnPremFrom", SqlDbType.BigInt);
                paramSave[11] = new SqlParameter("@AnnPremTo", SqlDbType.BigInt);
                paramSave[12] = new SqlParameter("@AgeFrom", SqlDbType.SmallInt);
                paramSave[13] = new SqlParameter("@AgeTo", SqlDbType.SmallInt);
                paramSave[14] = new SqlParameter("@PaymMode", SqlDbType.Char, 15);
                paramSave[15] = new SqlParameter("@BonuCommRate", SqlDbType.Decimal);
                paramSave[16] = new SqlParameter("@TopUpRate", SqlDbType.Decimal);
                paramSave[17] = new SqlParameter("@ModiBy", SqlDbType.SmallInt);
                paramSave[18] = new SqlParameter("@CommID", SqlDbType.Int);
                // InputOutput lets the procedure send back the commission ID. The row's CommID,
                // possibly DBNull for a new rate, goes in, and the value read after the call is
                // the ID used for details.
                paramSave[18].Direction = ParameterDirection.InputOutput;

                paramSave[0].Value = CommissionRow["ProdID"];
                paramSave[1].Value = CommissionRow["InsuID"];
                paramSave[2].Value = Convert.ToDateTime(CommissionRow["wefDate"]).ToString("dd/MMM/yyyy");
                paramSave[3].Value = EndDate.ToString("dd/MMM/yyyy");
                // Writes the computed end date back into the caller's row.
                // GetRateApplicablePolicies later uses it as the upper bound of the
                // commencement-date range.
                CommissionRow["EndDate"] = EndDate;
                paramSave[4].Value = CommissionRow["TermFrom"];
                paramSave[5].Value = CommissionRow["TermTo"];
                paramSave[6].Value = CommissionRow["PPTFrom"];
                paramSave[7].Value = CommissionRow["PPTTo"];
                paramSave[8].Value = CommissionRow["SumFrom"];
                paramSave[9].Value = CommissionRow["SumTo"];
                paramSave[10].Value = CommissionRow["AnnuPremFrom"];
                paramSave[11].Value = CommissionRow["AnnuPremTo"];
                paramSave[12].Value = CommissionRow["AgeFrom"];
                paramSave[13].Value = CommissionRow["AgeTo"];
                paramSave[14].Value = CommissionRow["PaymMode"];
                paramSave[15].Value = CommissionRow["BonuCommRate"];
                paramSave[16].Value = CommissionRow["TopUpRate"];
                paramSave[17].Value = CommissionRow["ModiBy"];
                paramSave[18].Value = CommissionRow["CommID"];

                dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, storedProc, paramSave);

                // Reads the procedure's output after ExecuteNonQuery has run, when the parameter
                // holds the returned ID.
                commissionId = Convert.ToInt32(paramSave[18].Value);
            }
            catch
            {
                throw;
            }

            return commissionId;
        }

        /// <summary>
        /// Method to save commission detail
        /// </summary>
        /// <param name="commissionID">CommissionID</param>
        /// <param name="commissionData">DataTable of commission detail</param>
        /// <param name="trans">IDbTransaction for DB transaction support</param>
        private void SaveCommissionDetail(int commissionID, DataTable commissionData, IDbTransaction trans)
        {
            string storedProc = "";
            IDbDataParameter[] paramSaveDetail = null;
            try
            {
                // All existing details for the commission are deleted first and the table's rows
                // are then inserted, so a save replaces the whole set. An empty table leaves the
                // commission with no details.
                storedProc = "EXECUTE " + DC.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DC.DBSettings.DBObjectOwner +
                    ".spCommissionDetaDelete " + commissionID;
                dataLibrary.ExecuteNonQuery(trans, CommandType.Text, storedProc);

                storedProc = DC.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DC.DBSettings.DBObjectOwner + ".spCommissionSaveDeta";

                // One parameter array is reused for every row, and only the values change on each
                // pass.
                paramSaveDetail = new IDbDataParameter[4];
                paramSaveDetail[0] = new SqlParameter("@PoliYearFrom", SqlDbType.TinyInt);
                paramSaveDetail[1] = new SqlParameter("@PoliYearTo", SqlDbType.TinyInt);
                paramSaveDetail[2] = new SqlParameter("@CommRate", SqlDbType.Decimal);
                paramSaveDetail[3] = new SqlParameter("@CommID", SqlDbType.Int);

                foreach (DataRow row in commissionData.Rows)
                {
                    // A missing lower or upper policy-year bound is stored as 1 or 100, giving an
                    // open band. VerifyCommissionReceivable applies the same defaults to the rows
                    // themselves.
                    paramSaveDetail[0].Value = row["PoliYearFrom"] == DBNull.Value ? 1 : row["PoliYearFrom"];
                    paramSaveDetail[1].Value = row["PoliYearTo"] == DBNull.Value ? 100 : row["PoliYearTo"];
                    paramSaveDetail[2].Value = row["CommRate"];
                    paramSaveDetail[3].Value = commissionID;

                    dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, storedProc, paramSaveDetail);
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                paramSaveDetail = null;
            }
        }

        /// <summary>
        /// Method to delete the Commission and detail data matching the key
        /// </summary>
        /// <param name="commissionID">Commission ID</param>
        /// <returns></returns>
        internal bool DeleteMasterDetail(object commissionID)
        {
            IDbTransaction trans = null;
            IDbConnection conn = null;
            bool isDelete = false;
            DataRow commissionRow = null;
            try
            {
                // The master row is read before the transaction starts and before the delete. Its
                // values are needed afterwards to find sibling rates and affected policies once
                // the stored row is gone.
                conn = dataLibrary.GetConnection();

                commissionRow = GetMasterRow(commissionID);

                trans = conn.BeginTransaction();

                // After this delete, ResetEndDate and VerifyCommissionReceivable run in the same
                // transaction, so they see the rate as removed.
                dataLibrary.ExecuteNonQuery(trans, CommandType.Text, "EXECUTE " + DC.DBSettings.AppDBName(dataLibrary.DBInUse) +
                    "." + DC.DBSettings.DBObjectOwner + ".spCommissionDelete" +
                    " " + Convert.ToInt32(commissionID));

                //Reset the Enddate for the appropriate commission
                ResetEndDate(trans, commissionRow);

                //Verify whether to update Commission receivable
                VerifyCommissionReceivable(commissionRow, null, "D", trans);

                trans.Commit();
                isDelete = true;
            }
            catch
            {
                if (trans != null)
                    trans.Rollback();
                throw;
            }
            finally
            {
                if (trans != null)
                    trans.Dispose();
            }
            return isDelete;
        }

        /// <summary>
        /// Method to reset the enddate of commission
        /// </summary>
        /// <param name="trans"></param>
        /// <param name="CommissionRow"></param>
        private void ResetEndDate(IDbTransaction trans, DataRow CommissionRow)
        {
            // Finds the rates that remain for the same product with exactly the same band limits,
            // and rebuilds their end dates as one continuous chain.
            DataTable dt = null;
            StringBuilder sqlQuery = new StringBuilder();
            StringBuilder sqlWhere = new StringBuilder();

            // Each band column must match exactly, with SQL equality, or be NULL when the row's
            // value is DBNull. "= NULL" never matches in SQL, so a separate IS NULL test is needed
            // for each column.
            if (CommissionRow["TermFrom"] != DBNull.Value)
            {
                sqlWhere.Append(" And TermFrom = " + SqlNumeric(CommissionRow["TermFrom"]));
            }
            else
            {
                sqlWhere.Append(" And TermFrom Is Null");
            }


            if (CommissionRow["TermTo"] != DBNull.Value)
            {
                sqlWhere.Append(" And TermTo = " + SqlNumeric(CommissionRow["TermTo"]));
            }
            else
            {
                sqlWhere.Append(" And TermTo Is Null");
            }


            if (CommissionRow["PPTFrom"] != DBNull.Value)
            {
                sqlWhere.Append(" And PPTFrom = " + SqlNumeric(CommissionRow["PPTFrom"]));
            }
            else
            {
                sqlWhere.Append(" And PPTFrom Is Null");
            }

            if (CommissionRow["PPTTo"] != DBNull.Value)
            {
                sqlWhere.Append(" And PPTTo = " + SqlNumeric(CommissionRow["PPTTo"]));
            }
            else
            {
                sqlWhere.Append(" And PPTTo Is Null");
            }



            if (CommissionRow["SumFrom"] != DBNull.Value)
            {
                sqlWhere.Append(" And SumFrom = " + SqlNumeric(CommissionRow["SumFrom"]));
            }
            else
            {
                sqlWhere.Append(" And SumFrom Is Null");
            }


            if (CommissionRow["SumTo"] != DBNull.Value)
            {
                sqlWhere.Append(" And SumTo = " + SqlNumeric(CommissionRow["SumTo"]));
            }
            else
            {
                sqlWhere.Append(" And SumTo Is Null");
            }


            if (CommissionRow["AnnuPremFrom"] != DBNull.Value)
            {
                sqlWhere.Append(" And AnnuPremFrom = " + SqlNumeric(CommissionRow["AnnuPremFrom"]));
            }
            else
            {
                sqlWhere.Append(" And AnnuPremFrom Is Null");
            }


            if (CommissionRow["AnnuPremTo"] != DBNull.Value)
            {
                sqlWhere.Append(" And AnnuPremTo = " + SqlNumeric(CommissionRow["AnnuPremTo"]));
            }
            else
            {
                sqlWhere.Append(" And AnnuPremTo Is Null");
            }

            if (CommissionRow["AgeFrom"] != DBNull.Value)
            {
                sqlWhere.Append(" And AgeFrom = " + SqlNumeric(CommissionRow["AgeFrom"]));
            }
            else
            {
                sqlWhere.Append(" And AgeFrom Is Null");
            }
            if (CommissionRow["AgeTo"] != DBNull.Value)
            {
                sqlWhere.Append(" And AgeTo = " + SqlNumeric(CommissionRow["AgeTo"]));
            }
            else
            {
                sqlWhere.Append(" And AgeTo Is Null");
            }

            sqlQuery.Append("Select CommID,ProdId,wefDate,EndDate From " + DC.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DC.DBSettings.DBObjectOwner +
                ".UXcommRateMast Where ProdID =" + SqlNumeric(CommissionRow["ProdID"]));
            sqlQuery.Append(sqlWhere.ToString());
            // Newest first, so the first row becomes the open-ended rate and each later row can
            // end relative to the one before it.
            sqlQuery.Append(" order by wefDate Desc");

            dt = dataLibrary.GetDataTable(trans, sqlQuery.ToString());
            if (dt.Rows.Count > 0)
            {
                DateTime startDate = DateTime.Today;
                DateTime endDate = DateTime.Today;
                int DbCommID = 0;
                // Worked case with remaining wefDates of days 30, 20 and 10. Day 30 gets the
                // far-future end, day 20 ends on day 29 and day 10 ends on day 19. startDate
                // carries the previous (newer) row's start into the next pass.
                for (int intCount = 0; intCount < dt.Rows.Count; intCount++)
                {
                    DbCommID = Convert.ToInt32(dt.Rows[intCount]["CommID"]);
                    if (intCount == 0)
                    {
                        endDate = Convert.ToDateTime("06/06/2079");
                        startDate = Convert.ToDateTime(dt.Rows[intCount]["wefDate"]);
                    }
                    else
                    {
                        endDate = startDate.AddDays(-1);
                        startDate = Convert.ToDateTime(dt.Rows[intCount]["wefDate"]);
                    }
                    // Each row is updated by its own CommID, so only the rates selected above
                    // change.
                    dataLibrary.ExecuteNonQuery(trans, CommandType.Text, "Update " + DC.DBSettings.AppDBName(dataLibrary.DBInUse) +
                        "." + DC.DBSettings.DBObjectOwner + ".UXCommRateMast Set endDate='" + endDate.ToString("dd/MMM/yyyy") + "' Where CommID= " + DbCommID);
                }
            }
        }

        /// <summary>
        /// Method to verify whether to update Commission receivable
        /// </summary>
        /// <param name="masterRow">Master rows</param>
        /// <param name="detailsTable">Details table</param>
        /// <param name="actionType">Action Type - Add or Delete</param>
        /// <param name="trans">Transaction Object</param>
        private void VerifyCommissionReceivable(DataRow masterRow, DataTable detailsTable, string actionType, IDbTransaction trans)
        {
            StringBuilder sbRecords = new StringBuilder();
            DataRow[] drDetails;
            DataTable dtPolicies;
            double commissionAmount = 0, newCommRate = 0;
            bool isTolerable;
            CalculatorMI calMI=null;

            try
            {
                // The affected policies are fetched once. On save the master row already has its
                // new EndDate, and on delete it is the row read before deletion.
                dtPolicies = GetRateApplicablePolicies(masterRow, trans);

                //Validate on Save or Modify
                if (actionType != "D")
                {
                    // Fills missing year bounds in the caller's detail rows, using the values
                    // SaveCommissionDetail stored. This lets the Select filter below compare
                    // numbers instead of nulls.
                    foreach (DataRow drRow in detailsTable.Rows)
                    {
                        if (drRow["PoliYearFrom"] == DBNull.Value)
                            drRow["PoliYearFrom"] = 1;
                        if (drRow["PoliYearTo"] == DBNull.Value)
                            drRow["PoliYearTo"] = 100;
                    }

                    foreach (DataRow drRow in dtPolicies.Rows)
                    {
                        // Top-up transactions use the master TopUpRate as a percentage. For
                        // example, a premium of 2000 at rate 5 gives 100.
                        if (drRow["TranType"].ToString() == "T") //Top Up Premium
                        {
                            commissionAmount = Convert.ToDouble(drRow["Premium"]) * (Convert.ToDouble(masterRow["TopUpRate"]) / 100);
                        }
                        else //Regular Premium
                        {
                            // Finds the detail band holding the policy year. For year 3 the filter
                            // is "PoliYearFrom<=3 AND PoliYearTo>=3", and with overlapping bands
                            // the first match wins.
                            drDetails = detailsTable.Select("PoliYearFrom<=" + drRow["PoliYear"] + " AND PoliYearTo>=" + drRow["PoliYear"]);
                            // No band covers this policy year, so the receivable is left
                            // unchanged.
                            if (drDetails.Length == 0)
                            { continue; }
                            commissionAmount = Convert.ToDouble(drRow["Premium"]) * (Convert.ToDouble(drDetails[0]["CommRate"]) / 100);
                        }

                        isTolerable = IsCommissionTolerable(commissionAmount, Convert.ToDouble(drRow["CommReceived"]), Convert.ToDouble(drRow["CommToleAmou"]), Convert.ToBoolean(drRow["IsPlusTole"]), Convert.ToBoolean(drRow["IsMinuTole"]));

                        // Both branches write the new receivable amount. When the amount received
                        // is outside tolerance, IsReco is also set to 0.
                        if (isTolerable)
                        {
                            sbRecords.Append("UPDATE " + DC.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DC.DBSettings.DBObjectOwner + ".UXCommReceivable SET CommReceivable=" + SqlNumeric(commissionAmount));
                            sbRecords.Append(" WHERE PremDepoKey=" + drRow["PremDepoKey"] + " AND PoliYear = " + drRow["PoliYear"]);
                        }
                        else
                        {
                            sbRecords.Append("UPDATE " + DC.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DC.DBSettings.DBObjectOwner + ".UXCommReceivable SET CommReceivable=" + SqlNumeric(commissionAmount) + ",IsReco=0");
                            sbRecords.Append(" WHERE PremDepoKey=" + drRow["PremDepoKey"] + " AND PoliYear = " + drRow["PoliYear"]);
                        }

                        dataLibrary.ExecuteNonQuery(trans, CommandType.Text, sbRecords.ToString());
                        // Clears the builder so each policy row runs exactly one UPDATE.
                        sbRecords.Length = 0;
                    }
                }
                else //Validate on delete
                {
                    // The deleted rate no longer applies, so each policy's rate comes from
                    // CalculatorMI.GetCommissionRate, read inside the same transaction after the
                    // delete and end-date reset.
                    foreach (DataRow drRow in dtPolicies.Rows)
                    {
                        calMI = new CalculatorMI(dataLibrary);
                        newCommRate = calMI.GetCommissionRate(drRow, drRow["TranType"].ToString(), trans);
                        // The returned rate is treated as a percentage, as on the save path.
                        commissionAmount = Convert.ToDouble(drRow["Premium"]) * (newCommRate / 100);
                        isTolerable = IsCommissionTolerable(commissionAmount, Convert.ToDouble(drRow["CommReceived"]), Convert.ToDouble(drRow["CommToleAmou"]), Convert.ToBoolean(drRow["IsPlusTole"]), Convert.ToBoolean(drRow["IsMinuTole"]));

                        if (isTolerable)
                        {
                            sbRecords.Append("UPDATE " + DC.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DC.DBSettings.DBObjectOwner + ".UXCommReceivable SET CommReceivable=" + SqlNumeric(commissionAmount));
                            sbRecords.Append(" WHERE PremDepoKey=" + drRow["PremDepoKey"] + " AND PoliYear = " + drRow["PoliYear"]);
                        }
                        else
                        {
                            sbRecords.Append("UPDATE " + DC.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DC.DBSettings.DBObjectOwner + ".UXCommReceivable SET CommReceivable=" + SqlNumeric(commissionAmount) + ",IsReco=0");
                            sbRecords.Append(" WHERE PremDepoKey=" + drRow["PremDepoKey"] + " AND PoliYear = " + drRow["PoliYear"]);
                        }

                        dataLibrary.ExecuteNonQuery(trans, CommandType.Text, sbRecords.ToString());
                        sbRecords.Length = 0;
                    }
                }


            }
            catch
            {
                throw;
            }
            finally
            {
                sbRecords = null;
                calMI = null;
            }
        }

        /// <summary>
        /// Method to get the policies for which commission is applicable
        /// </summary>
        /// <param name="masterRow">Commission master row</param>
        /// <param name="trans">Transaction Object</param>
        /// <returns>Datatable</returns>
        private DataTable GetRateApplicablePolicies(DataRow masterRow, IDbTransaction trans)
        {
            // Selects premium-deposit receivables that are not yet reconciled (IsReco other than
            // 1), for policies whose product, commencement date and bands fall within the master
            // rate's limits.
            StringBuilder sqlQuery = new StringBuilder();
            string paymentMode = "";
            try
            {
                // PaymMode is a pipe-separated list turned into an IN list of quoted values. A|B
                // becomes 'A','B' after embedded quotes are doubled.
                if (masterRow["PaymMode"].ToString() != "")
                {
                    paymentMode = "'" + masterRow["PaymMode"].ToString().Replace("'", "''") + "'";
                    paymentMode = paymentMode.Replace("|", "','");
                }

                // A missing EndDate is treated as open-ended so the BETWEEN range below always has
                // an upper bound. The value is written into the caller's row.
                if (masterRow["EndDate"] == DBNull.Value)
                {
                    masterRow["EndDate"] = Convert.ToDateTime("06/06/2079");
                }


                sqlQuery.Append("SELECT P.PoliKey,D.PremDepoKey,P.ProdId,P.InsuId,P.CommDate,P.Term,P.PremTerm,P.SumAssu,S.AnnuPrem,P.PaymMode,");
                sqlQuery.Append("M.BirtDate AS MembBirtDate,D.TranType,R.Premium,R.PoliYear,R.CommReceivable,");
                // The LEFT JOINs plus IsNull defaults mean a receivable with nothing received
                // counts as 0 received. With no tolerance row for the insurer, tolerance is 0 with
                // both directions allowed, so only an exact match is tolerable.
                sqlQuery.Append("IsNull(CR.CommReceived,0) AS CommReceived,");
                sqlQuery.Append("IsNull(T.CommToleAmou,0) AS CommToleAmou,");
                sqlQuery.Append("IsNull(T.IsPlusTole,1) AS IsPlusTole,");
                sqlQuery.Append("IsNull(T.IsMinuTole,1) AS IsMinuTole");

                sqlQuery.Append(" FROM (((((" + DC.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DC.DBSettings.DBObjectOwner + ".UXPolicy P ");
                sqlQuery.Append(" INNER JOIN " + DC.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DC.DBSettings.DBObjectOwner + ".UXPoliPremSche S ON (P.PoliKey=S.PoliKey AND P.DueDate=S.DueDate))");
                sqlQuery.Append(" INNER JOIN " + DC.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DC.DBSettings.DBObjectOwner + ".UCGrouDeta M ON M.MembId=P.MembId)");
                sqlQuery.Append(" INNER JOIN " + DC.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DC.DBSettings.DBObjectOwner + ".UXPremDepo D ON P.PoliKey=D.PoliKey)");
                sqlQuery.Append(" INNER JOIN " + DC.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DC.DBSettings.DBObjectOwner + ".UXCommReceivable R ON R.PremDepoKey=D.PremDepoKey)");
                sqlQuery.Append(" LEFT JOIN " + DC.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DC.DBSettings.DBObjectOwner + ".UXCommReceived CR ON CR.ReceivableID=R.ReceivableID)");
                sqlQuery.Append(" LEFT JOIN " + DC.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DC.DBSettings.DBObjectOwner + ".UXCommTolerance T ON P.InsuId=T.InsuId");

                sqlQuery.Append(" WHERE P.ProdId=" + SqlNumeric(masterRow["ProdId"]) + " AND R.IsReco <> 1"); //R.IsReco <> 1-For new reconciliation

                sqlQuery.Append(" AND P.CommDate BETWEEN '" + Convert.ToDateTime(masterRow["wefDate"]).ToString("dd/MMM/yyyy") + "'" +
                                " AND '" + Convert.ToDateTime(masterRow["EndDate"]).ToString("dd/MMM/yyyy") + "'");

                // A lower limit applies whenever it is set. An upper limit applies only when above
                // zero, so 0 means no upper bound.
                if (masterRow["TermFrom"] != DBNull.Value)
                {
                    sqlQuery.Append(" AND P.Term >= " + SqlNumeric(masterRow["TermFrom"]));
                }
                if (masterRow["TermTo"] != null && masterRow["TermTo"] != DBNull.Value && Convert.ToInt16(masterRow["TermTo"]) > 0)
                {
                    sqlQuery.Append(" AND P.Term <= " + SqlNumeric(masterRow["TermTo"]));
                }
                if (masterRow["PPTFrom"] != DBNull.Value)
                {
                    sqlQuery.Append(" AND P.PremTerm >= " + SqlNumeric(masterRow["PPTFrom"]));
                }
                if (masterRow["PPTTo"] != null && masterRow["PPTTo"] != DBNull.Value && Convert.ToInt16(masterRow["PPTTo"]) > 0)
                {
                    sqlQuery.Append(" AND P.PremTerm <= " + SqlNumeric(masterRow["PPTTo"]));
                }
                if (masterRow["SumFrom"] != DBNull.Value)
                {
                    sqlQuery.Append(" AND P.SumAssu >= " + SqlNumeric(masterRow["SumFrom"]));
                }
                if (masterRow["SumTo"] != null && masterRow["SumTo"] != DBNull.Value && Convert.ToDouble(masterRow["SumTo"]) > 0)
                {
                    sqlQuery.Append(" AND P.SumAssu <= " + SqlNumeric(masterRow["SumTo"]));
                }
                if (masterRow["AnnuPremFrom"] != DBNull.Value)
                {
                    sqlQuery.Append(" AND S.AnnuPrem >= " + SqlNumeric(masterRow["AnnuPremFrom"]));
                }
                if (masterRow["AnnuPremTo"] != null && masterRow["AnnuPremTo"] != DBNull.Value && Convert.ToDouble(masterRow["AnnuPremTo"]) > 0)
                {
                    sqlQuery.Append(" AND S.AnnuPrem <= " + SqlNumeric(masterRow["AnnuPremTo"]));
                }
                if (masterRow["AgeFrom"] != DBNull.Value)
                {
                    // DateDiff(Year, ...) counts calendar-year boundaries between birth date and
                    // commencement date, not completed years of age.
                    sqlQuery.Append(" AND DateDiff(Year,M.BirtDate,P.CommDate) >= " + SqlNumeric(masterRow["AgeFrom"]));
                }
                if (masterRow["AgeTo"] != null && masterRow["AgeTo"] != DBNull.Value && Convert.ToInt16(masterRow["AgeTo"]) > 0)
                {
                    sqlQuery.Append(" AND DateDiff(Year,M.BirtDate,P.CommDate) <= " + SqlNumeric(masterRow["AgeTo"]));
                }
                if (paymentMode != "")
                    sqlQuery.Append(" AND P.PaymMode IN (" + paymentMode + ")");

                // Runs inside the caller's transaction, so rows changed earlier in that
                // transaction are visible.
                return dataLibrary.GetDataTable(trans, sqlQuery.ToString());
            }
            catch
            {
                throw;
            }
            finally
            {
                sqlQuery = null;
            }
        }

        /// <summary>
        /// Method to check whether the calculated commission is tolerable
        /// </summary>
        /// <param name="commReceivable">Commission Receivable</param>
        /// <param name="commReceived">Commission Received</param>
        /// <param name="tolerance">Tolerance Amount</param>
        /// <param name="isPlusTole">Is tolerance amount applicable on plus difference</param>
        /// <param name="isMinuTole">Is tolerance amount applicable on minus difference</param>
        /// <returns>True if tolerable; False otherwise</returns>
        private bool IsCommissionTolerable(double commReceivable, double commReceived, double tolerance, bool isPlusTole, bool isMinuTole)
        {
            // difference is received minus receivable. For example, receivable 100, received 103,
            // tolerance 5 and isPlusTole true gives a difference of 3, which is tolerable. A
            // difference of exactly 0 is always tolerable.
            bool result = true;
            double difference = commReceived - commReceivable;

            if (difference > 0)
            {
                if (isPlusTole && Math.Abs(difference) <= tolerance)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            else if (difference < 0)
            {
                // Received 97 against 100 is a shortfall of 3, and it is tolerable only when
                // isMinuTole is set and 3 is within the tolerance.
                if (isMinuTole && Math.Abs(difference) <= tolerance)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Formats a numeric column value as a SQL numeric literal
        /// </summary>
        /// <param name="value">Numeric value</param>
        /// <returns>Invariant numeric text</returns>
        private static string SqlNumeric(object value)
        {
            // Invariant culture always gives '.' as the decimal point, so 12.5 prints as 12.5
            // under any locale. DBNull cannot convert to decimal and throws InvalidCastException,
            // which is why optional columns are checked before this call.
            return Convert.ToDecimal(value).ToString(CultureInfo.InvariantCulture);
        }

    }
}

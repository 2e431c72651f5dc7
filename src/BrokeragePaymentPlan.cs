/*
 * Reads and writes brokerage payment plans through SQL Server stored procedures, using one shared
 * DataLib for connections and execution. Each procedure name is prefixed with the application
 * database name for DataLib.DBInUse and the object owner from DBSettings. Reads build EXECUTE
 * text, and GetDetailData picks the procedure from the "Value" parameter and renames the result
 * tables for its callers. SaveMaster writes a plan header, then the detail, deduction,
 * cycle-mapping and transaction-type records for each row, then the optional DeleteData and
 * DeleteSB tables, all on one transaction. It commits or rolls back that transaction depending on
 * the last recorded save result. DeleteMaster runs one delete procedure in its own transaction.
 */
#region Namespace

using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using Bralerio.Shared;
using Bralerio.Shared.VMGold;
using Bralerio.AppServices.Exception;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.Shared.DataAccess;

#endregion

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// Holds no state besides the DataLib given to the constructor, so every method depends on that
    /// object's connection and database selection.
    /// </summary>
    internal class BrokeragePaymentPlan
    {
        private const int UPFRONT_RECEIVABLE_ID = 0;
        private const int FUND_ID = 1;
        private const int OFFERER = 2;
        private const int OFFERER_ID = 3;
        private const int WITH_EFFECT_FROM = 4;
        private const int CALCULATED_ON = 5;
        private const int MODIFY_BY = 6;
        /// <summary>
        /// Zero-based position read from the final parameter array when SaveMaster finds that a
        /// save reported failure.
        /// </summary>
        private const int ERROR_MESSAGE = 7;

        /// <summary>
        /// Supplies connections, the DBInUse key used to pick the database name, and the
        /// GetDataTable, ExecuteDataset and ExecuteNonQuery calls. It is set only by the
        /// constructor and is not checked for null.
        /// </summary>
        DataLib dataLibrary = null;

        internal BrokeragePaymentPlan(DataLib dataLib)
        {
            dataLibrary = dataLib;
        }

        /// <summary>
        /// Wraps the column name in square brackets, doubles any single quotes, and quotes the
        /// result as one text argument. For example "Fund" becomes '[Fund]', O'Neil becomes
        /// '[O''Neil]', and an empty or all-blank name becomes ''. A null orderByColumn throws at
        /// Trim before any query runs.
        /// </summary>
        internal DataTable GetMasterKeyData(String orderByColumn)
        {
            DataTable dt = null;
            string strOrderBy = "";

            try
            {
                strOrderBy = "'" + (orderByColumn.Trim() != "" ? "[" + orderByColumn.Replace("'", "''") + "]" : "") + "'";

                // The table is whatever spUpfrontReceivableGetKeyRows returns for that ordering
                // argument; no rows are filtered or reshaped here.
                dt = dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spUpfrontReceivableGetKeyRows " + strOrderBy);
            }
            catch (SqlException) { throw; }
            catch (OleDbException) { throw; }
            catch { throw; }

            return dt;
        }

        /// <summary>
        /// dbParams must be a DBParameters holding SalesChanID, TranPeriodFrom and TranPeriodTo.
        /// These are converted before the try block, so a missing key or an unconvertible value
        /// throws before the query is built.
        /// </summary>
        internal DataRow GetMasterRow(Object dbParams)
        {
            DataTable dt = null;
            DataRow dr = null;
            DBParameters dbParameters = (DBParameters)dbParams;
            int intSalesChanID = 0;

            intSalesChanID = Convert.ToInt32(dbParameters["SalesChanID"].Value);

            // The dd/MMM/yyyy format uses the current culture's month abbreviations, so 5 March
            // 2024 becomes "05/Mar/2024" under an English culture. The dates are then placed in
            // quotes in the command text.
            string fpTranPeriodFrom = Convert.ToDateTime(dbParameters["TranPeriodFrom"].Value).ToString("dd/MMM/yyyy");
            string fptranPeriodTo = Convert.ToDateTime(dbParameters["TranPeriodTo"].Value).ToString("dd/MMM/yyyy");

            try
            {
                dt = dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetSalesBrokRate " + intSalesChanID + ",'" + fpTranPeriodFrom + "','" + fptranPeriodTo + "'");
                // If no rows come back, the method returns a detached new row that has the
                // result's columns and has not been added to the table. Callers therefore get a
                // row rather than null.
                dr = (dt.Rows.Count >= 1 ? dt.Rows[0] : dt.NewRow());
            }
            catch (SqlException) { throw; }
            catch (OleDbException) { throw; }
            catch { throw; }

            return dr;
        }

        /// <summary>
        /// Selects a procedure by matching dbParameters["Value"] against fixed strings and returns
        /// its DataSet. If no string matches, the method returns null. Each branch reads its own
        /// set of parameter keys, so a caller must supply the keys that its chosen branch needs.
        /// </summary>
        internal DataSet GetDetailData(Object dbParams)
        {
            #region Variable Declaration

            DataSet dsBrokPlan = null;
            bool IsExcel = false;

            #endregion Variable Declaration

            try
            {
                DBParameters dbParameters = (DBParameters)dbParams;
                // A missing or unconvertible IsExcel entry is swallowed here and leaves IsExcel
                // false. Execution then continues with the non-Excel table layout.
                try
                {
                    IsExcel = Convert.ToBoolean(dbParameters["IsExcel"].Value);
                }
                catch { }

                if (dbParameters["Value"].Value.ToString() == "CreatePlan")
                {
                    string strType = dbParameters["Type"].Value.ToString();
                    // "Modify" reloads an existing plan by PlanID. Any other Type builds plan rows
                    // from the transaction period instead.
                    if (strType == "Modify")
                    {
                        #region Modify
                        int intPlanID = Convert.ToInt32(dbParameters["PlanID"].Value);
                        // currentPage and pageSize go through Int16, so a value above 32767 throws
                        // an OverflowException before the query is sent.
                        int currentPage = Convert.ToInt16(dbParameters["currentPage"].Value);
                        int pageSize = Convert.ToInt16(dbParameters["pageSize"].Value);
                        string strWhere = "";
                        // strWhere stays empty when the whereCondition entry is null. It is then
                        // sent as a bound @whereCondition parameter, not spliced into the text.
                        if (dbParameters["whereCondition"] != null)
                        {
                            if (dbParameters["whereCondition"].Value != "")
                            {
                                strWhere = Convert.ToString(dbParameters["whereCondition"].Value);
                            }
                        }

                        // The argument order is plan id, page, page size, @whereCondition, then
                        // IsExcel, which is appended as the text True or False.
                        dsBrokPlan = dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetBrokPaymPlanforUpdate " + intPlanID + "," + currentPage + "," + pageSize + ",@whereCondition," + IsExcel + "", new SqlParameter("@whereCondition", strWhere));

                        // The renaming assumes three result sets outside Excel mode. Fewer tables
                        // make the Tables[n] indexer throw, and callers look the tables up by
                        // these names.
                        if (IsExcel == false)
                        {
                            dsBrokPlan.Tables[0].TableName = "dtGridData";
                            dsBrokPlan.Tables[1].TableName = "dtGetData";
                            dsBrokPlan.Tables[2].TableName = "dtRecordCount";
                        }
                        else
                        {
                            dsBrokPlan.Tables[0].TableName = "dtGridData";
                        }

                        #endregion
                    }
                    else
                    {
                        // The period dates are formatted the same way as in GetMasterRow and are
                        // quoted inline. OrderBy and whereCondition are passed as bound
                        // parameters.
                        string fpTranPeriodFrom = Convert.ToDateTime(dbParameters["TranPeriodFrom"].Value).ToString("dd/MMM/yyyy");
                        string fptranPeriodTo = Convert.ToDateTime(dbParameters["TranPeriodTo"].Value).ToString("dd/MMM/yyyy");
                        int currentPage = Convert.ToInt16(dbParameters["currentPage"].Value);
                        int pageSize = Convert.ToInt16(dbParameters["pageSize"].Value);
                        // isPaging is converted through Int16, so a boolean true becomes 1 and
                        // false becomes 0.
                        int isPaging = Convert.ToInt16(dbParameters["isPaging"].Value);
                        string whereOrderBy = Convert.ToString(dbParameters["OrderBy"].Value);
                        string strWhere = "";
                        if (dbParameters["whereCondition"] != null)
                        {
                            if (dbParameters["whereCondition"].Value != "")
                            {
                                strWhere = Convert.ToString(dbParameters["whereCondition"].Value);
                            }
                        }

                        dsBrokPlan = dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetBrokPaymentPlan_new " + currentPage + "," + pageSize + "," + isPaging + ",@OrderBy,@whereCondition, '" + fpTranPeriodFrom + "','" + fptranPeriodTo + "'," + IsExcel + "", new SqlParameter("@OrderBy", whereOrderBy), new SqlParameter("@whereCondition", strWhere));

                        // The non-Excel layout expects four tables, including dtCalcTDS. In Excel
                        // mode only the first table is renamed, and it becomes dtRecordCount.
                        if (IsExcel == false)
                        {
                            dsBrokPlan.Tables[0].TableName = "dtGridData";
                            dsBrokPlan.Tables[1].TableName = "dtGetData";
                            dsBrokPlan.Tables[2].TableName = "dtCalcTDS";
                            dsBrokPlan.Tables[3].TableName = "dtRecordCount";
                        }
                        else
                        {
                            dsBrokPlan.Tables[0].TableName = "dtRecordCount";
                        }
                    }
                }
                else if (dbParameters["Value"].Value.ToString() == "CreatePlanSummary")
                {
                    #region CreatePlanSummary
                    // The summary needs only paging values and keeps the table names that
                    // ExecuteDataset produces.
                    int currentPage = Convert.ToInt16(dbParameters["currentPage"].Value);
                    int pageSize = Convert.ToInt16(dbParameters["pageSize"].Value);

                    dsBrokPlan = dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spSummaryPaymPlan " + currentPage + "," + pageSize);

                    #endregion
                }
                else if (dbParameters["Value"].Value.ToString() == "CreateBankExcel")
                {
                    #region CreatePlanbankexcel
                    // Only PlanID is read, and it is converted through Int32, so a non-numeric
                    // value throws before execution.
                    int intPlanID = Convert.ToInt32(dbParameters["PlanID"].Value);

                    dsBrokPlan = dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGenerateBankFile " + intPlanID + "");

                    #endregion
                }
                else if (dbParameters["Value"].Value.ToString() == "UpdaPaymDeta")
                {
                    #region UpdaPaymDeta
                    // This branch runs through ExecuteDataset like the read branches, so the
                    // caller receives whatever result sets spUpdaPaymDeta returns.
                    int intPlanID = Convert.ToInt32(dbParameters["PlanID"].Value);

                    dsBrokPlan = dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spUpdaPaymDeta " + intPlanID + "");

                    #endregion
                }
                else if (dbParameters["Value"].Value.ToString() == "BrokerageVoucher")
                {
                    #region Brokerage Voucher
                    // Uses the same whereCondition handling as the Modify branch, but passes no
                    // IsExcel flag to spGetBrokVoucDeta.
                    int intPlanID = Convert.ToInt32(dbParameters["PlanID"].Value);
                   
                    int currentPage = Convert.ToInt16(dbParameters["currentPage"].Value);
                    int pageSize = Convert.ToInt16(dbParameters["pageSize"].Value);
                    string strWhere = "";
                    if (dbParameters["whereCondition"] != null)
                    {
                        if (dbParameters["whereCondition"].Value != "")
                        {
                            strWhere = Convert.ToString(dbParameters["whereCondition"].Value);
                        }
                    }

                    dsBrokPlan = dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetBrokVoucDeta " + intPlanID + "," + currentPage + "," + pageSize + ",@whereCondition", new SqlParameter("@whereCondition", strWhere));
                    #endregion
                }
                else if (dbParameters["Value"].Value.ToString() == "Report")
                {
                    #region  Brokerage Payment Voucher

                    // Single quotes are doubled before each value is wrapped in quotes, so A'1 is
                    // sent as 'A''1'.
                    string VoucherNo = Convert.ToString(dbParameters["VoucherNo"].Value).Replace("'", "''");
                    string IFAID = Convert.ToString(dbParameters["IFAID"].Value).Replace("'", "''");

                    dsBrokPlan = dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetVoucData " + "'" + VoucherNo + "'" + "," +
                    "'" + IFAID + "'");
                   

                    #endregion
                }
                else if (dbParameters["Value"].Value.ToString() == "GeneSubBrokTaxInvoice")
                {
                    #region Sub Broker Tax Invoice

                    // This branch reads the keys PeriFrom, PeriTo and SaleChanID rather than the
                    // TranPeriod and SalesChanID keys that the other branches use.
                    string strPeriFrom = Convert.ToDateTime(dbParameters["PeriFrom"].Value).ToString("dd/MMM/yyyy");
                    string strPeriTo = Convert.ToDateTime(dbParameters["PeriTo"].Value).ToString("dd/MMM/yyyy");
                    int intSaleChanID = Convert.ToInt32(dbParameters["SaleChanID"].Value);

                    dsBrokPlan = dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spSubBrokTaxInvoice " + intSaleChanID + ",'" + strPeriFrom + "','" + strPeriTo + "'");

                    #endregion
                }
                else if (dbParameters["Value"].Value.ToString() == "PaymPlanRates")
                {
                    #region PaymPlanRates

                    int intPlanID = Convert.ToInt32(dbParameters["PlanID"].Value);
                    int intBrokPaymPlanDetaID = Convert.ToInt32(dbParameters["BrokPaymPlanDetaID"].Value);
                    int intSaleChanID = Convert.ToInt32(dbParameters["SaleChanID"].Value);
                    string strTranFromDate = Convert.ToDateTime(dbParameters["TranPeriodFrom"].Value).ToString("dd/MMM/yyyy");
                    string strTranToDate = Convert.ToDateTime(dbParameters["TranPeriodTo"].Value).ToString("dd/MMM/yyyy");
                    // IsAddMode is converted through Int16, so true is sent as 1 and false as 0.
                    int intIsAdd = Convert.ToInt16(dbParameters["IsAddMode"].Value);

                    dsBrokPlan = dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetBrokPayPlanRates " + intPlanID + "," + intBrokPaymPlanDetaID + "," + intSaleChanID + ",'" + strTranFromDate + "','" + strTranToDate + "'," + intIsAdd + "");
                    #endregion
                }
            }
            catch (SqlException) { throw; }
            catch (OleDbException) { throw; }
            catch { throw; }

            // The result is null when Value matched none of the branches.
            return dsBrokPlan;

        }

        /// <summary>
        /// SaveMaster reads the header from the first row of dsBrokPaymPlan.Tables[0] and treats
        /// every row of that table as one detail line. The tables DeleteData and DeleteSB are
        /// processed only when present. It returns true only after a commit; a failed final save
        /// rolls back and returns false, and any exception rolls back and is rethrown.
        /// </summary>
        internal Boolean SaveMaster(DataRow brokPlanRow, DataSet dsBrokPaymPlan)
        {
            Boolean blnSaved = false;
            Boolean blRetVal = false;
            String strStoreProc = "";
            string strReturnMessageText = "";
            IDbDataParameter[] dbParameters = null;
            IDbTransaction trans = null;
            IDbConnection oCon = null;
            // Set only in the catch handlers, so the finally block rolls back only when an
            // exception leaves the try. The normal path commits or rolls back on its own.
            bool isTransInProgress = false;

            int intPlanID;
            int intbrokPaymPlanDetaID;
            
            ErrorCollection col;
            try
            {
                #region MasterSave

                oCon = dataLibrary.GetConnection();
                // Every later ExecuteNonQuery call passes this transaction, so either all header,
                // detail and delete work commits together or none of it does.
                trans = oCon.BeginTransaction();
                // When Tables[0] has no rows, no header or detail save runs. If no delete tables
                // are present either, blnSaved stays false and the empty transaction is rolled
                // back with a false result.
                if (dsBrokPaymPlan.Tables[0].Rows.Count > 0)
                {
                    strStoreProc = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spBrokPlanMastSave";
                    dbParameters = new IDbDataParameter[4];
                    dbParameters[0] = new SqlParameter("@BrokPaymPlanID", SqlDbType.Int);
                    // BrokPaymPlanID is sent from the first row and read back at the next step.
                    // The value read back becomes the parent id for every detail, deduction and
                    // cycle record in this call.
                    dbParameters[0].Direction = ParameterDirection.InputOutput;
                    dbParameters[1] = new SqlParameter("@PeriFrom", SqlDbType.DateTime);
                    dbParameters[2] = new SqlParameter("@PeriTo", SqlDbType.DateTime);
                    dbParameters[3] = new SqlParameter("@PayMode", SqlDbType.Decimal);

                    dbParameters[0].Value = dsBrokPaymPlan.Tables[0].Rows[0]["BrokPaymPlanID"];
                    dbParameters[1].Value = dsBrokPaymPlan.Tables[0].Rows[0]["PeriFrom"];
                    dbParameters[2].Value = dsBrokPaymPlan.Tables[0].Rows[0]["PeriTo"];
                    dbParameters[3].Value = dsBrokPaymPlan.Tables[0].Rows[0]["PayMode"];


                    // Convert.ToBoolean treats any non-zero return from ExecuteNonQuery as success
                    // and zero as failure. blnSaved is overwritten by each later save.
                    blnSaved = Convert.ToBoolean(dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, strStoreProc, dbParameters));
                    intPlanID = Convert.ToInt32(dbParameters[0].Value);

                    for (int i = 0; i < dsBrokPaymPlan.Tables[0].Rows.Count; i++)
                    {
                        #region Details Save

                        strStoreProc = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spBrokPlanDetaSave";
                        dbParameters = new IDbDataParameter[8];
                        dbParameters[0] = new SqlParameter("@BrokPaymPlanDetaID", SqlDbType.Int);
                        // The detail id is also InputOutput. The value read back into
                        // intbrokPaymPlanDetaID links this row's deduction, cycle and
                        // transaction-type records.
                        dbParameters[0].Direction = ParameterDirection.InputOutput;
                        dbParameters[1] = new SqlParameter("@BrokPaymPlanID", SqlDbType.Int);
                        dbParameters[2] = new SqlParameter("@SaleChanID", SqlDbType.Int);
                        dbParameters[3] = new SqlParameter("@BrokAmou", SqlDbType.Decimal);
                        dbParameters[4] = new SqlParameter("@ServiceTax", SqlDbType.Decimal);
                        dbParameters[5] = new SqlParameter("@Deductions", SqlDbType.Decimal);
                        dbParameters[6] = new SqlParameter("@TDS", SqlDbType.Decimal);
                        dbParameters[7] = new SqlParameter("@NetAmou", SqlDbType.Decimal);

                        dbParameters[0].Value = dsBrokPaymPlan.Tables[0].Rows[i]["BrokPaymPlanDetaID"];
                        dbParameters[1].Value = intPlanID;
                        dbParameters[2].Value = dsBrokPaymPlan.Tables[0].Rows[i]["SaleChanID"];
                        // Source column names such as brokAmoun must exist in Tables[0] exactly as
                        // written. A missing column throws and is handled by the rollback path in
                        // the catch blocks.
                        dbParameters[3].Value = dsBrokPaymPlan.Tables[0].Rows[i]["brokAmoun"];
                        dbParameters[4].Value = dsBrokPaymPlan.Tables[0].Rows[i]["ServiceTax"];
                        dbParameters[5].Value = dsBrokPaymPlan.Tables[0].Rows[i]["Deductions"];
                        dbParameters[6].Value = dsBrokPaymPlan.Tables[0].Rows[i]["TDS"];
                        dbParameters[7].Value = dsBrokPaymPlan.Tables[0].Rows[i]["NetAmou"];
                        oCon = dataLibrary.GetConnection();
                        blnSaved = Convert.ToBoolean(dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, strStoreProc, dbParameters));
                        intbrokPaymPlanDetaID = Convert.ToInt32(dbParameters[0].Value);


                        strStoreProc = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spBrokDeductionSave";
                        // The deduction record carries five fixed description and amount pairs
                        // together with the ids of the plan and the detail row. PaymDeduID is
                        // input only, so no id is read back.
                        dbParameters = new IDbDataParameter[13];
                        dbParameters[0] = new SqlParameter("@PaymDeduID", SqlDbType.Int);
                        dbParameters[1] = new SqlParameter("@BrokPaymPlanID", SqlDbType.Int);
                        dbParameters[2] = new SqlParameter("@DeductionDesc1", SqlDbType.VarChar);
                        dbParameters[3] = new SqlParameter("@DeductionAmou1", SqlDbType.Decimal);
                        dbParameters[4] = new SqlParameter("@DeductionDesc2", SqlDbType.VarChar);
                        dbParameters[5] = new SqlParameter("@DeductionAmou2", SqlDbType.Decimal);
                        dbParameters[6] = new SqlParameter("@DeductionDesc3", SqlDbType.VarChar);
                        dbParameters[7] = new SqlParameter("@DeductionAmou3", SqlDbType.Decimal);
                        dbParameters[8] = new SqlParameter("@DeductionDesc4", SqlDbType.VarChar);
                        dbParameters[9] = new SqlParameter("@DeductionAmou4", SqlDbType.Decimal);
                        dbParameters[10] = new SqlParameter("@DeductionDesc5", SqlDbType.VarChar);
                        dbParameters[11] = new SqlParameter("@DeductionAmou5", SqlDbType.Decimal);

                        dbParameters[12] = new SqlParameter("@BrokPaymPlanDetaID", SqlDbType.Int);

                        dbParameters[0].Value = dsBrokPaymPlan.Tables[0].Rows[i]["PaymDeduID"];
                        dbParameters[1].Value = intPlanID;

                        dbParameters[2].Value = dsBrokPaymPlan.Tables[0].Rows[i]["DeductionDesc1"];
                        dbParameters[3].Value = dsBrokPaymPlan.Tables[0].Rows[i]["DeductionAmou1"];
                        dbParameters[4].Value = dsBrokPaymPlan.Tables[0].Rows[i]["DeductionDesc2"];
                        dbParameters[5].Value = dsBrokPaymPlan.Tables[0].Rows[i]["DeductionAmou2"];
                        dbParameters[6].Value = dsBrokPaymPlan.Tables[0].Rows[i]["DeductionDesc3"];
                        dbParameters[7].Value = dsBrokPaymPlan.Tables[0].Rows[i]["DeductionAmou3"];
                        dbParameters[8].Value = dsBrokPaymPlan.Tables[0].Rows[i]["DeductionDesc4"];
                        dbParameters[9].Value = dsBrokPaymPlan.Tables[0].Rows[i]["DeductionAmou4"];
                        dbParameters[10].Value = dsBrokPaymPlan.Tables[0].Rows[i]["DeductionDesc5"];
                        dbParameters[11].Value = dsBrokPaymPlan.Tables[0].Rows[i]["DeductionAmou5"];
                    
                        dbParameters[12].Value = intbrokPaymPlanDetaID;
                        oCon = dataLibrary.GetConnection();

                        blnSaved = Convert.ToBoolean(dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, strStoreProc, dbParameters));

                        #endregion Details Save

                        #region Cycle Update

                        strStoreProc = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spBrokPlanCyclMappSave";

                        // CyclID is a comma-separated list, and one mapping save with IsSave 1
                        // runs per entry. For example "3,7,9" makes three calls with 3, 7 and 9.
                        // An empty CyclID still yields one entry, the empty string. Entries are
                        // not trimmed.
                        for (int j = 0; j < dsBrokPaymPlan.Tables[0].Rows[i]["CyclID"].ToString().Split(',').Length; j++)
                        {
                            dbParameters = new IDbDataParameter[4];
                            dbParameters[0] = new SqlParameter("@BrokPaymPlanID", SqlDbType.Int);
                            dbParameters[1] = new SqlParameter("@CyclID", SqlDbType.Int);
                            dbParameters[2] = new SqlParameter("@IsSave", SqlDbType.Int);
                            dbParameters[3] = new SqlParameter("@BrokPaymPlanDetaID", SqlDbType.Int);

                            dbParameters[0].Value = intPlanID;
                            dbParameters[1].Value = dsBrokPaymPlan.Tables[0].Rows[i]["CyclID"].ToString().Split(',')[j];
                            dbParameters[2].Value = 1;
                            dbParameters[3].Value = intbrokPaymPlanDetaID;

                            oCon = dataLibrary.GetConnection();
                            blnSaved = Convert.ToBoolean(dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, strStoreProc, dbParameters));
                        }
                        #endregion Cycle Update

                        #region TranType Update
                        // Sends BrokPayaTransID 0 with IsSave 1. The return value is not assigned
                        // to blnSaved, so this step does not affect whether the transaction
                        // commits.
                        strStoreProc = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spBrokPaymTranDetaSave";
                            dbParameters = new IDbDataParameter[3];  
                            dbParameters[0] = new SqlParameter("@BrokPaymPlanDetaID", SqlDbType.Int);
                            dbParameters[1] = new SqlParameter("@BrokPayaTransID", SqlDbType.Int);
                            dbParameters[2] = new SqlParameter("@IsSave", SqlDbType.Int);
                           
                            dbParameters[0].Value = intbrokPaymPlanDetaID;
                            dbParameters[1].Value = 0;
                            dbParameters[2].Value = 1;
                           

                            oCon = dataLibrary.GetConnection();
                            dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, strStoreProc, dbParameters);

                        #endregion TranType Update
                    }
                }

                #region Cycle Delete

                // DeleteData reuses spBrokPlanCyclMappSave with IsSave 0. The plan and detail ids
                // come from that table's own columns, not from the ids saved above, and values are
                // passed as strings.
                if (dsBrokPaymPlan.Tables.Contains("DeleteData"))
                {
                    strStoreProc = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spBrokPlanCyclMappSave";

                    for (int i = 0; i < dsBrokPaymPlan.Tables["DeleteData"].Rows.Count; i++)
                    {
                        for (int j = 0; j < dsBrokPaymPlan.Tables["DeleteData"].Rows[i]["CyclID"].ToString().Split(',').Length; j++)
                        {
                            dbParameters = new IDbDataParameter[4];
                            dbParameters[0] = new SqlParameter("@BrokPaymPlanID", SqlDbType.Int);
                            dbParameters[1] = new SqlParameter("@CyclID", SqlDbType.Int);
                            dbParameters[2] = new SqlParameter("@IsSave", SqlDbType.Int);
                            dbParameters[3] = new SqlParameter("@BrokPaymPlanDetaID", SqlDbType.Int);

                            dbParameters[0].Value = dsBrokPaymPlan.Tables["DeleteData"].Rows[i]["BrokPaymPlanID"].ToString();
                            dbParameters[1].Value = dsBrokPaymPlan.Tables["DeleteData"].Rows[i]["CyclID"].ToString().Split(',')[j];
                            dbParameters[2].Value = 0;
                            dbParameters[3].Value = dsBrokPaymPlan.Tables["DeleteData"].Rows[i]["BrokPaymPlanDetaID"].ToString();

                            oCon = dataLibrary.GetConnection();
                            blnSaved = Convert.ToBoolean(dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, strStoreProc, dbParameters));
                        }
                    }
                }
                #endregion Cycle Delete

                #region SubBrok Delete

                // Calls spDeleteSubBrok once for each row of DeleteSB, keyed by plan id and sales
                // channel id.
                if (dsBrokPaymPlan.Tables.Contains("DeleteSB"))
                {
                    strStoreProc = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spDeleteSubBrok";
                    for (int i = 0; i < dsBrokPaymPlan.Tables["DeleteSB"].Rows.Count; i++)
                    {
                        dbParameters = new IDbDataParameter[2];
                        dbParameters[0] = new SqlParameter("@BrokPaymPlanID", SqlDbType.Int);
                        dbParameters[1] = new SqlParameter("@SaleChanID", SqlDbType.Int);

                        dbParameters[0].Value = dsBrokPaymPlan.Tables["DeleteSB"].Rows[i]["BrokPaymPlanID"].ToString();
                        dbParameters[1].Value = dsBrokPaymPlan.Tables["DeleteSB"].Rows[i]["SaleChanID"].ToString();

                        oCon = dataLibrary.GetConnection();
                        blnSaved = Convert.ToBoolean(dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, strStoreProc, dbParameters));
                    }
                }
                #endregion SubBrok Delete

                // Only the last value assigned to blnSaved decides the outcome. For example, if a
                // detail save returns 0 but a later cycle save returns 1, the whole transaction is
                // committed.
                if (!blnSaved)
                {
                    // Message text is taken from position ERROR_MESSAGE only when the last
                    // parameter array has more than seven entries; otherwise it is empty. The text
                    // is added to a new ErrorCollection, then the method rolls back and returns
                    // false.
                    strReturnMessageText = dbParameters != null && dbParameters.Length > ERROR_MESSAGE ? Convert.ToString(dbParameters[ERROR_MESSAGE].Value) : "";
                    col = new ErrorCollection();
                    col.Add(strReturnMessageText);

                    trans.Rollback();
                }
                else
                {
                    trans.Commit();
                    blRetVal = true;
                }
                #endregion
            }

            catch (Bralerio.AppServices.Exception.Exception)
            {
                // Marks the transaction for rollback in the finally block, then rethrows the
                // original exception unchanged.
                isTransInProgress = true;
                throw;
            }
            catch (SqlException) { 
                isTransInProgress = true;
                throw; }
            catch (OleDbException) {
                isTransInProgress = true;
                throw; }
            catch {
                isTransInProgress = true;
                throw; 
            }
            finally
            {
                // trans is null when GetConnection or BeginTransaction itself threw, so no
                // rollback is attempted in that case.
                if ((isTransInProgress) && (trans != null))
                    trans.Rollback();

                dbParameters = null;
            }

            return blRetVal;
        }

        /// <summary>
        /// Writes the upfront receivable rate bands for one plan inside a transaction that the
        /// caller owns. This method neither commits nor rolls back that transaction, so exceptions
        /// reach the caller with it still open.
        /// </summary>
        private void SaveUpfrontReceivableDetail(int paymentPlanID, bool isAddMode, DataTable upfrontReceivableDetail, IDbTransaction trans)
        {
            string strStoreProc = "";
            IDbDataParameter[] dbParameters = null;

            try
            {
                #region Upfront Receivable Detail

                dbParameters = new IDbDataParameter[5];

                // When not in add mode, the existing detail rows for the plan are deleted first,
                // so the rows saved next replace the old set rather than adding to it. The delete
                // runs as a text batch that starts with the procedure name and the plan id.
                if (!isAddMode)
                {
                    strStoreProc = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spUpfrontReceivableDetailDelete " + paymentPlanID;
                    dataLibrary.ExecuteNonQuery(trans, CommandType.Text, strStoreProc);
                }

                strStoreProc = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spUpfrontReceivableDetailSave";

                // One parameter array is built once and reused. Its values are overwritten for
                // each row before every call.
                dbParameters[0] = new SqlParameter("@UpfrBrokReceID", SqlDbType.Int);
                dbParameters[1] = new SqlParameter("@TranTypeID", SqlDbType.TinyInt);
                dbParameters[2] = new SqlParameter("@StarApplAmou", SqlDbType.Decimal);
                dbParameters[3] = new SqlParameter("@EndApplAmou", SqlDbType.Decimal);
                dbParameters[4] = new SqlParameter("@BrokRate", SqlDbType.Decimal);

                // An empty table inserts nothing. In edit mode that leaves the plan with no detail
                // rows after the delete.
                foreach (DataRow upfrontReceivableDetailRow in upfrontReceivableDetail.Rows)
                {
                    dbParameters[0].Value = paymentPlanID;
                    dbParameters[1].Value = upfrontReceivableDetailRow["TranTypeID"];
                    dbParameters[2].Value = upfrontReceivableDetailRow["StarApplAmou"];
                    dbParameters[3].Value = upfrontReceivableDetailRow["EndApplAmou"];
                    dbParameters[4].Value = upfrontReceivableDetailRow["BrokRate"];

                    dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, strStoreProc, dbParameters);
                }

                #endregion
            }
            catch (SqlException) { throw; }
            catch (OleDbException) { throw; }
            catch { throw; }
            finally
            {
                dbParameters = null;
            }
        }
        
        /// <summary>
        /// PlanID is appended to the command text through its string form, so a null PlanID adds
        /// nothing after the procedure name.
        /// </summary>
        internal Boolean DeleteMaster(Object PlanID)
        {
            String strStoreProc = "";
            Boolean blnIsDeleted = false;
            IDbConnection oCon = null;
            IDbTransaction trans = null;
            bool bRaiseException = false;

            try
            {
                strStoreProc = "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spDeleteBrokeragePlanDetails " + PlanID;
                oCon = dataLibrary.GetConnection();
                trans = oCon.BeginTransaction();

                // Runs a single statement in its own transaction, and blnIsDeleted becomes true
                // only after Commit returns.
                dataLibrary.ExecuteNonQuery(trans, CommandType.Text, strStoreProc);
                trans.Commit();

                blnIsDeleted = true;
            }
            catch (SqlException) { bRaiseException = true; throw; }
            catch (OleDbException) { bRaiseException = true; throw; }
            catch { bRaiseException = true; throw; }
            finally
            {
                // Rolls back only after an exception, including one thrown by Commit. Otherwise
                // the transaction has already been committed.
                if ((bRaiseException) && (trans != null))
                    trans.Rollback();
            }

            return blnIsDeleted;
        }

    }
}

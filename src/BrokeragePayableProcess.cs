/*
 * Reads and writes brokerage payable processing data through the DataLib passed to the
 * constructor. GetDetailData picks one stored procedure from a report type string and two optional
 * flags, then wraps the result in a DataSet, naming the table in most branches. SaveMasterDetail
 * first clears modified rate IDs. It then either opens a payable cycle per distributor and logs it
 * and maps it to the AMC, or, for an automatic run on an existing cycle, fetches the sub-brokers
 * to calculate, stores them against the cycle and triggers the RM process. DeleteMasterDetail
 * removes a processed period and reports, through an output flag, whether records were deleted.
 */
using System;
using Bralerio.Shared.DataAccess;
using System.Data.SqlClient;
using System.Data;
using Bralerio.Shared;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.Shared.VMGold;
using System.Data.OleDb;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    internal class BrokeragePayableProcess
    {

        /// <summary>
        /// Shared by all three methods. Every call goes through this one DataLib, and its DBInUse
        /// picks the database name that most procedure names are prefixed with.
        /// </summary>
        DataLib dataLibrary = null;

        internal BrokeragePayableProcess(DataLib dataLib)
        {
            dataLibrary = dataLib;
        }

        internal DataSet GetDetailData(object dbParams)
        {
            // Holds the single table a branch fetches before it is added to brokPayableSet. The
            // pending-process branch does not use it.
            DataTable custDetailTable = null;
            DataSet brokPayableSet = null;
            string FromDate, ToDate;
            int SBSalechanId = 0;
            int RMSalechanid = 0;
            bool IsBrokPayAMC = false;
            int distID = 0;
            int AMCID = 0;
            bool IsPayaProcPending = false;
            string RepoType = "";
            bool IsBrokCateEligible = false;

            try
            {

                DBParameters dbpParams = (DBParameters)dbParams;

                // These three inputs are optional. Any lookup or conversion that throws is
                // swallowed, leaving false or an empty string, which steers the call toward the
                // later branches.
                try
                {
                    IsBrokCateEligible = Convert.ToBoolean(dbpParams.Item("IsBrokCateEligible").Value);
                }
                catch { }
                //pending payable process
                try
                {
                    IsPayaProcPending = Convert.ToBoolean(dbpParams.Item("IsPayaProcPending").Value);
                }
                catch { }


                try
                {
                    RepoType = dbpParams.Item("RepoType").Value.ToString();
                }
                catch { }

                // Branch order sets precedence. The three RepoType values are tested first, then
                // IsBrokCateEligible ahead of IsPayaProcPending. Only when none apply does the
                // IsBrokPayAMC path run, so a caller that sets both flags gets the
                // category-eligibility data alone.
                if (RepoType == "RMRevenueCreditSummary")
                {
                    FromDate = Convert.ToDateTime(dbpParams.Item("TranPeriodFrom").Value).ToString("dd/MMM/yyyy");
                    ToDate = Convert.ToDateTime(dbpParams.Item("TranPeriodTo").Value).ToString("dd/MMM/yyyy");

                    brokPayableSet = new DataSet();
                    // GetDataTable receives the procedure name and its arguments as one string.
                    // RMID is read as Int64 and appended unquoted after the two quoted dates.
                    custDetailTable = dataLibrary.GetDataTable(DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                                            + ".spGetRMRevenueCreditSummary '" + FromDate + "','" + ToDate
                                            + "'," + Convert.ToInt64(dbpParams.Item("RMID").Value));
                    custDetailTable.TableName = "RMRevenueCreditSummary";
                    brokPayableSet.Tables.Add(custDetailTable);
                }

                else if (RepoType == "RMInDirectRevenueCredit")
                {
                    FromDate = Convert.ToDateTime(dbpParams.Item("TranPeriodFrom").Value).ToString("dd/MMM/yyyy");
                    ToDate = Convert.ToDateTime(dbpParams.Item("TranPeriodTo").Value).ToString("dd/MMM/yyyy");
                    brokPayableSet = new DataSet();
                    custDetailTable = dataLibrary.GetDataTable(DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                                     + ".spGetRMInDirectRevenueCreditSummary '" + FromDate + "','" + ToDate
                                     + "'," + Convert.ToInt64(dbpParams.Item("SalechanID").Value));
                    // This table gets the same name as in the RMRevenueCreditSummary branch, so a
                    // caller that reads the table by name handles both report types alike.
                    custDetailTable.TableName = "RMRevenueCreditSummary";
                    brokPayableSet.Tables.Add(custDetailTable);
                }
                else if (RepoType == "RMTransactionSummary")
                {
                    RMSalechanid = Convert.ToInt32(dbpParams.Item("RMSalechanid").Value);
                    FromDate = Convert.ToDateTime(dbpParams.Item("TranPeriodFrom").Value).ToString("dd/MMM/yyyy");
                    ToDate = Convert.ToDateTime(dbpParams.Item("TranPeriodTo").Value).ToString("dd/MMM/yyyy");
                    SBSalechanId = Convert.ToInt32(dbpParams.Item("SBSalechanId").Value);

                    brokPayableSet = new DataSet();
                    // RMSalechanid goes in as a quoted literal, while SBSalechanId follows the
                    // dates unquoted. The argument order is RMSalechanid, FromDate, ToDate,
                    // SBSalechanId.
                    custDetailTable = dataLibrary.GetDataTable(DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                                         + ".spGetRevenueTransactionSummary '" + RMSalechanid + "','" + FromDate + "','" + ToDate
                                         + "'," + SBSalechanId);
                    // No TableName is assigned in this branch, so the table keeps whatever name
                    // GetDataTable gave it.
                    brokPayableSet.Tables.Add(custDetailTable);
                }
                else if (IsBrokCateEligible)
                {
                    FromDate = Convert.ToDateTime(dbpParams.Item("TranPeriodFrom").Value).ToString("dd/MMM/yyyy");
                    ToDate = Convert.ToDateTime(dbpParams.Item("TranPeriodTo").Value).ToString("dd/MMM/yyyy");

                    brokPayableSet = new DataSet();
                    custDetailTable = dataLibrary.GetDataTable(DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                                            + ".spGetSubBrokCateEligData '" + FromDate + "','" + ToDate + "'");
                    custDetailTable.TableName = "BrokerageCategoryEligible";
                    brokPayableSet.Tables.Add(custDetailTable);
                }
                else if (IsPayaProcPending)
                {
                    FromDate = Convert.ToDateTime(dbpParams.Item("TranPeriodFrom").Value).ToString("dd/MMM/yyyy");
                    ToDate = Convert.ToDateTime(dbpParams.Item("TranPeriodTo").Value).ToString("dd/MMM/yyyy");
                    distID = Convert.ToInt32(dbpParams.Item("DistID").Value);
                    AMCID = Convert.ToInt32(dbpParams.Item("AMCID").Value);

                    // Unlike the other branches, the procedure's own DataSet is returned as
                    // produced, with the table names and table count the procedure gives it.
                    brokPayableSet = dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                                            + ".spGetPendBrokPayaProcDetails '" + FromDate + "','" + ToDate + "'," + AMCID + "," + distID);
                   

                }
                else
                {
                    FromDate = Convert.ToDateTime(dbpParams.Item("TranPeriodFrom").Value).ToString("dd/MMM/yyyy");
                    ToDate = Convert.ToDateTime(dbpParams.Item("TranPeriodTo").Value).ToString("dd/MMM/yyyy");
                    // IsBrokPayAMC and DistID are read outside any inner try, so a failure reading
                    // them propagates to the caller.
                    IsBrokPayAMC = Convert.ToBoolean(dbpParams.Item("IsBrokPayAMC").Value);
                    distID = Convert.ToInt32(dbpParams.Item("DistID").Value);

                    brokPayableSet = new DataSet();
                    if (IsBrokPayAMC)
                    {
                        // With IsBrokPayAMC set, a DistID of 0 fetches detail for the whole
                        // period. Any other value, for example 42, is appended as the extra
                        // argument to the ARNWise procedure. Both results are named
                        // BrokeragePayableDetail.
                        if (distID == 0)
                        {
                            custDetailTable = dataLibrary.GetDataTable(DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                                            + ".spBrokPayableProcDetailGetRow '" + FromDate + "','" + ToDate + "'");
                            custDetailTable.TableName = "BrokeragePayableDetail";
                            brokPayableSet.Tables.Add(custDetailTable);
                        }
                        else
                        {
                            custDetailTable = dataLibrary.GetDataTable(DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                                               + ".spBrokPayableProcDetailGetRowARNWise '" + FromDate + "','" + ToDate + "'," + distID);
                            custDetailTable.TableName = "BrokeragePayableDetail";
                            brokPayableSet.Tables.Add(custDetailTable);
                        }
                    }
                    else
                    {
                        // AMCID is read only when IsBrokPayAMC is false, and the rate-wise result
                        // comes back as the SubBrokersDetail table.
                        AMCID = Convert.ToInt32(dbpParams.Item("AMCID").Value);

                        custDetailTable = dataLibrary.GetDataTable(DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                                             + ".spGetBrokPayaSubBrokDetailRateWise '" + FromDate + "','" + ToDate + "'," + AMCID);
                        custDetailTable.TableName = "SubBrokersDetail";
                        brokPayableSet.Tables.Add(custDetailTable);

                    }
                }
                // Every branch assigns brokPayableSet, so the value returned is whatever the
                // chosen branch built.
                return brokPayableSet;

            }
            catch (SqlException sqlExp)
            {
                // The catch blocks rethrow with a bare throw, keeping the original stack trace for
                // SQL Server, OLE DB and other errors alike.
                throw;
            }
            catch (OleDbException dbExp)
            {
                throw;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Takes all its inputs from brokPayableRow, whose IsAutoBPP column chooses between opening
        /// new cycles per distributor and filling an existing cycle given by CyclID. Returns true
        /// whenever it completes. Apart from the failures swallowed below, any failure reaches the
        /// caller as an exception rather than as a false result.
        /// </summary>
        internal bool SaveMasterDetail(DataRow brokPayableRow, DataSet brokPayableData)
        {
            IDbDataParameter[] parameters = null;

            bool res = false;

            bool IsRateDefined = false;
            bool IsAutoBPP = false;
            string commandText = "";
            int CyclID = 0;
            int AMCID = 0;
            int DistID = 0;
            string DistIDs = string.Empty;
            string[] DistIDArray = null;

            try
            {
                // spDeleteBrokModiRateID runs first on every call, with no parameters, ahead of
                // both paths and so ahead of the spSaveModiRateID call in the automatic path.
                commandText = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spDeleteBrokModiRateID";
                dataLibrary.ExecuteNonQuery(CommandType.StoredProcedure, commandText);

                //Save data for Auto Processing

                IsAutoBPP = Convert.ToBoolean(brokPayableRow["IsAutoBPP"]);

                // When IsAutoBPP is false, a cycle is opened for each distributor listed in the
                // row. When it is true, the code works on the cycle whose ID the row already
                // carries.
                if (!IsAutoBPP)
                {
                    #region "Save data for outside Auto Processing"

                    // A DistID of 0 means the row's comma-separated DistIDs is used instead; for
                    // example "12,,15" gives three entries, and the empty one is skipped below.
                    // Any other DistID becomes a one-entry list. Failures while reading are
                    // swallowed, leaving DistIDArray as it was.
                    try
                    {
                        DistID = Convert.ToInt32(brokPayableRow["DistID"]);
                        if (DistID == 0)
                        {
                            DistIDs = Convert.ToString(brokPayableRow["DistIDs"]);
                            DistIDArray = DistIDs.Split(',');
                        }
                        else
                        {
                            DistIDArray = new string[] { Convert.ToString(DistID) };
                        }
                    }
                    catch { }

                    // Split always returns at least one element, so an empty DistIDs string yields
                    // a single empty entry that the loop skips, and nothing is saved.
                    if (DistIDArray.Length > 0)
                    {
                        foreach (string id in DistIDArray)
                        {
                            //skip if distid is empty
                            if (string.IsNullOrWhiteSpace(id))
                                continue;

                            //save payable cycle data
                            commandText = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spSaveBrokPayaCyclMast";

                            // Each distributor gets its own spSaveBrokPayaCyclMast call. @CyclID
                            // is InputOutput with no value set, and the value the procedure sends
                            // back is read as the cycle's ID.
                            parameters = new IDbDataParameter[5];

                            parameters[0] = new SqlParameter("@PeriFrom", SqlDbType.DateTime);
                            // The row value is turned into text, parsed as a DateTime and
                            // reformatted, so the DateTime parameter receives a dd/MMM/yyyy string
                            // that the provider converts when the command runs.
                            parameters[0].Value = Convert.ToDateTime(Convert.ToString(brokPayableRow["TranPeriodFrom"])).ToString("dd/MMM/yyyy");

                            parameters[1] = new SqlParameter("@PeriTo", SqlDbType.DateTime);
                            parameters[1].Value = Convert.ToDateTime(Convert.ToString(brokPayableRow["TranPeriodTo"])).ToString("dd/MMM/yyyy");

                            parameters[2] = new SqlParameter("@CyclID", SqlDbType.BigInt);
                            parameters[2].Direction = ParameterDirection.InputOutput;

                            //marking the brokpaya cycl with distid
                            parameters[3] = new SqlParameter("@DistID", SqlDbType.BigInt);
                            // Each list entry must parse as an Int32. A non-numeric entry throws
                            // FormatException, which propagates and stops the remaining
                            // distributors.
                            parameters[3].Value = Convert.ToInt32(id);

                            //record the payable cycle AMC wise
                            parameters[4] = new SqlParameter("@AMCID", SqlDbType.BigInt);
                            parameters[4].Value = Convert.ToInt32(brokPayableRow["AMCID"]);

                            dataLibrary.ExecuteNonQuery(CommandType.StoredProcedure, commandText, parameters);

                            // Reset for each distributor, so a DBNull output counts as 0 instead
                            // of reusing the previous iteration's cycle ID. A value of 0 skips the
                            // log and the AMC mapping for this distributor.
                            CyclID = 0;
                            if (parameters[2].Value != System.DBNull.Value)
                            {
                                CyclID = Convert.ToInt32(parameters[2].Value);
                            }

                            if (CyclID != 0)
                            {
                                int ifaid = Convert.ToInt32(brokPayableRow["IFAID"]);
                                // The log procedure is reached through the fixed WMAdmin database
                                // rather than AppDBName. Its arguments are IFAID, the cycle ID,
                                // the two dates, AMCID, the five status flags and the current
                                // distributor ID. Each flag passes through Convert.ToInt32 of a
                                // bool, so true gives 1 and false gives 0.
                                commandText = "EXECUTE  WMAdmin." + DBSettings.DBObjectOwner + ".spSaveAutoBrokPayaProcLog " + ifaid + "," + CyclID
                                        + ",'" + Convert.ToDateTime(Convert.ToString(brokPayableRow["TranPeriodFrom"])).ToString("dd/MMM/yyyy") + "','"
                                        + Convert.ToDateTime(Convert.ToString(brokPayableRow["TranPeriodTo"])).ToString("dd/MMM/yyyy") + "',"
                                        + Convert.ToInt32(brokPayableRow["AMCID"]) + "," + Convert.ToInt32(Convert.ToBoolean(brokPayableRow["IsRateDefined"])) + "," + Convert.ToInt32(Convert.ToBoolean(brokPayableRow["IsUpfrStatDone"]))
                                        + "," + Convert.ToInt32(Convert.ToBoolean(brokPayableRow["IsTraiStatDone"])) + "," + Convert.ToInt32(Convert.ToBoolean(brokPayableRow["IsInceStatDone"])) + "," +
                                        Convert.ToInt32(Convert.ToBoolean(brokPayableRow["IsClawBackStatDone"])) + "," + Convert.ToInt32(id);

                                dataLibrary.ExecuteNonQuery(CommandType.Text, commandText);

                                // AMCID is read again from the row for the cycle-to-AMC mapping
                                // below.
                                AMCID = Convert.ToInt32(brokPayableRow["AMCID"]);
                                IsRateDefined = Convert.ToBoolean(brokPayableRow["IsRateDefined"]);


                                // Links the new cycle to the row's AMCID through
                                // spSaveBrokPayaCyclAMCMapp, once for each distributor whose cycle
                                // ID came back non-zero.
                                commandText = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spSaveBrokPayaCyclAMCMapp";
                                parameters = new IDbDataParameter[3];

                                parameters[0] = new SqlParameter("@AMCID", SqlDbType.Int);
                                parameters[0].Value = AMCID;

                                parameters[1] = new SqlParameter("@CyclID", SqlDbType.BigInt);
                                parameters[1].Value = CyclID;

                                parameters[2] = new SqlParameter("@CyclAMCMappID", SqlDbType.BigInt);
                                parameters[2].Direction = ParameterDirection.InputOutput;

                                dataLibrary.ExecuteNonQuery(CommandType.StoredProcedure, commandText, parameters);
                            }
                        }
                    }
                    #endregion
                }
                else
                {

                    #region "Save data for auto processing"

                    // On the automatic path the cycle must already exist, since CyclID comes from
                    // the row. DistID is optional: it stays 0 when it cannot be read, and the
                    // procedures below receive it as it stands.
                    CyclID = Convert.ToInt32(brokPayableRow["CyclID"]);
                    try
                    {
                        DistID = Convert.ToInt32(brokPayableRow["DistID"]);
                    }
                    catch { }

                    // A CyclID of 0 skips every step below, yet the method still returns true.
                    if (CyclID != 0)
                    {
                        AMCID = Convert.ToInt32(brokPayableRow["AMCID"]);
                        IsRateDefined = Convert.ToBoolean(brokPayableRow["IsRateDefined"]);

                        //call sp which identifies which sub brokers needs calculation
                        commandText = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetBrokPabySubBrokDetails";

                        // spGetBrokPabySubBrokDetails receives the period, AMCID, the four status
                        // flags and DistID, and returns the sub-brokers to process. Only its first
                        // table is used.
                        parameters = new IDbDataParameter[8];

                        parameters[0] = new SqlParameter("@PeriFrom", SqlDbType.DateTime);
                        parameters[0].Value = Convert.ToDateTime(Convert.ToString(brokPayableRow["TranPeriodFrom"])).ToString("dd/MMM/yyyy");

                        parameters[1] = new SqlParameter("@PeriTo", SqlDbType.DateTime);
                        parameters[1].Value = Convert.ToDateTime(Convert.ToString(brokPayableRow["TranPeriodTo"])).ToString("dd/MMM/yyyy");

                        parameters[2] = new SqlParameter("@AMCID", SqlDbType.Int);
                        parameters[2].Value = AMCID;

                        parameters[3] = new SqlParameter("@IsUpfrStatDone", SqlDbType.Bit);
                        parameters[3].Value = Convert.ToBoolean(brokPayableRow["IsUpfrStatDone"]);

                        parameters[4] = new SqlParameter("@IsTraiStatDone", SqlDbType.Bit);
                        parameters[4].Value = Convert.ToBoolean(brokPayableRow["IsTraiStatDone"]);

                        parameters[5] = new SqlParameter("@IsInceStatDone", SqlDbType.Bit);
                        parameters[5].Value = Convert.ToBoolean(brokPayableRow["IsInceStatDone"]);

                        parameters[6] = new SqlParameter("@IsClawBackStatDone", SqlDbType.Bit);
                        parameters[6].Value = Convert.ToBoolean(brokPayableRow["IsClawBackStatDone"]);

                        parameters[7] = new SqlParameter("@DistID", SqlDbType.Int);
                        parameters[7].Value = DistID;

                        DataTable dtSubBrokers = dataLibrary.ExecuteDataset(CommandType.StoredProcedure, commandText, parameters).Tables[0];

                        // When IsRateDefined is set, modified rate IDs for the period and AMC are
                        // saved through spSaveModiRateID. This happens after the sub-brokers are
                        // fetched and before they are stored.
                        if (IsRateDefined)
                        {
                            commandText = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spSaveModiRateID";

                            parameters = new IDbDataParameter[3];

                            parameters[0] = new SqlParameter("@PeriFrom", SqlDbType.DateTime);
                            parameters[0].Value = Convert.ToDateTime(Convert.ToString(brokPayableRow["TranPeriodFrom"])).ToString("dd/MMM/yyyy");

                            parameters[1] = new SqlParameter("@PeriTo", SqlDbType.DateTime);
                            parameters[1].Value = Convert.ToDateTime(Convert.ToString(brokPayableRow["TranPeriodTo"])).ToString("dd/MMM/yyyy");

                            parameters[2] = new SqlParameter("@AMCID", SqlDbType.Int);
                            parameters[2].Value = AMCID;

                            dataLibrary.ExecuteNonQuery(CommandType.StoredProcedure, commandText, parameters);
                        }

                        // Each returned row produces one spSaveBrokPayaCyclSubBrokMapp call that
                        // ties its SaleChanID to the cycle. The call carries the same period, AMC,
                        // status flags and DistID, plus IsRateDefined as @IsRateModi. An empty
                        // table stores nothing.
                        if (dtSubBrokers != null)
                        {
                            //call sp which stores the sub brokers for calculation
                            commandText = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spSaveBrokPayaCyclSubBrokMapp";

                            foreach (DataRow dr in dtSubBrokers.Rows)
                            {
                                parameters = new IDbDataParameter[11];

                                parameters[0] = new SqlParameter("@PeriFrom", SqlDbType.DateTime);
                                parameters[0].Value = Convert.ToDateTime(Convert.ToString(brokPayableRow["TranPeriodFrom"])).ToString("dd/MMM/yyyy");

                                parameters[1] = new SqlParameter("@PeriTo", SqlDbType.DateTime);
                                parameters[1].Value = Convert.ToDateTime(Convert.ToString(brokPayableRow["TranPeriodTo"])).ToString("dd/MMM/yyyy");

                                parameters[2] = new SqlParameter("@AMCID", SqlDbType.Int);
                                parameters[2].Value = AMCID;

                                parameters[3] = new SqlParameter("@CyclID", SqlDbType.BigInt);
                                parameters[3].Value = CyclID;

                                parameters[4] = new SqlParameter("@SaleChanID", SqlDbType.Int);
                                // SaleChanID must be present and convertible in every row of the
                                // sub-broker result, because it is the only value that changes
                                // between calls.
                                parameters[4].Value = Convert.ToInt32(dr["SaleChanID"]);

                                parameters[5] = new SqlParameter("@IsRateModi", SqlDbType.Bit);
                                parameters[5].Value = IsRateDefined;

                                parameters[6] = new SqlParameter("@IsUpfrStatDone", SqlDbType.Bit);
                                parameters[6].Value = Convert.ToBoolean(brokPayableRow["IsUpfrStatDone"]);

                                parameters[7] = new SqlParameter("@IsTraiStatDone", SqlDbType.Bit);
                                parameters[7].Value = Convert.ToBoolean(brokPayableRow["IsTraiStatDone"]);

                                parameters[8] = new SqlParameter("@IsInceStatDone", SqlDbType.Bit);
                                parameters[8].Value = Convert.ToBoolean(brokPayableRow["IsInceStatDone"]);

                                parameters[9] = new SqlParameter("@IsClawBackStatDone", SqlDbType.Bit);
                                parameters[9].Value = Convert.ToBoolean(brokPayableRow["IsClawBackStatDone"]);

                                parameters[10] = new SqlParameter("@DistID", SqlDbType.Int);
                                parameters[10].Value = DistID;

                                dataLibrary.ExecuteNonQuery(CommandType.StoredProcedure, commandText, parameters);

                            }
                        }

                        #region call sp to update RM achivements based on transactions

                        // The RM procedure runs for the whole period with SaleChanID and DistID
                        // both 0. Any failure in it is swallowed, so it never keeps the save from
                        // returning true.
                        try
                        {
                            commandText = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spCallRMBrokPayaProcessRM";

                            parameters = new IDbDataParameter[4];

                            parameters[0] = new SqlParameter("@PeriFrom", SqlDbType.DateTime);
                            parameters[0].Value = Convert.ToDateTime(Convert.ToString(brokPayableRow["TranPeriodFrom"])).ToString("dd/MMM/yyyy");

                            parameters[1] = new SqlParameter("@PeriTo", SqlDbType.DateTime);
                            parameters[1].Value = Convert.ToDateTime(Convert.ToString(brokPayableRow["TranPeriodTo"])).ToString("dd/MMM/yyyy");

                            parameters[2] = new SqlParameter("@SaleChanID", SqlDbType.Int);
                            parameters[2].Value = 0;
                            parameters[3] = new SqlParameter("@DistID", SqlDbType.Int);
                            parameters[3].Value = 0;

                            dataLibrary.ExecuteNonQuery(CommandType.StoredProcedure, commandText, parameters);

                        }
                        catch { }

                        #endregion
                    }
                    #endregion
                }
                // Reached only when no exception has escaped, which makes this the only place res
                // becomes true.
                res = true;
            }
            catch (SqlException sqlExp)
            {
                throw;
            }
            catch (OleDbException dbExp)
            {
                throw;
            }
            catch
            {
                throw;
            }
            finally
            {
                // Drops the reference to the last parameter array whether or not an exception
                // occurred.
                parameters = null;

            }
            return res;

        }

        internal bool DeleteMasterDetail(object dbParams)
        {
            bool IsRecoDeleted = false;

            string PeriodFrom = string.Empty;
            string PeriodTo = string.Empty;
            string AMCIDList = string.Empty;
            IDbDataParameter[] parameters = null;
            string commandText = string.Empty;
            int DistID = 0;

            try
            {

                DBParameters dbpParams = (DBParameters)dbParams;
                // These item names differ from the TranPeriodFrom and TranPeriodTo items that
                // GetDetailData reads, so callers must supply PeriodFrom and PeriodTo here.
                PeriodFrom = Convert.ToDateTime(dbpParams.Item("PeriodFrom").Value).ToString("dd/MMM/yyyy");
                PeriodTo = Convert.ToDateTime(dbpParams.Item("PeriodTo").Value).ToString("dd/MMM/yyyy");
                // AMCIDList is passed through unchanged as one VarChar value of size 200, so the
                // procedure receives the whole list as text, for example "3,7,9".
                AMCIDList = Convert.ToString(dbpParams.Item("AMCIDList").Value);
                DistID = Convert.ToInt32(dbpParams.Item("DistID").Value);

                commandText = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spDeleBrokPayaProcess";

                parameters = new IDbDataParameter[5];

                parameters[0] = new SqlParameter("@PeriFrom", SqlDbType.DateTime);
                parameters[0].Value = PeriodFrom;

                parameters[1] = new SqlParameter("@PeriTo", SqlDbType.DateTime);
                parameters[1].Value = PeriodTo;

                parameters[2] = new SqlParameter("@AMCIDs", SqlDbType.VarChar, 200);
                parameters[2].Value = AMCIDList;

                parameters[3] = new SqlParameter("@IsRecoDeleted", SqlDbType.Bit);
                // @IsRecoDeleted is InputOutput with no input value. The value the procedure sends
                // back is read after execution.
                parameters[3].Direction = ParameterDirection.InputOutput;

                parameters[4] = new SqlParameter("@DistiD", SqlDbType.Int);
                parameters[4].Value = DistID;

                dataLibrary.ExecuteNonQuery(CommandType.StoredProcedure, commandText, parameters);

                // A DBNull output leaves the result false. Otherwise the value is converted
                // through Int32, so 1 gives true and 0 gives false.
                if (parameters[3].Value != System.DBNull.Value)
                {
                    IsRecoDeleted = Convert.ToBoolean(Convert.ToInt32(parameters[3].Value));
                }

            }
            catch (SqlException sqlExp)
            {
                // Exceptions are rethrown unchanged, so the method returns false only when the
                // procedure reports 0 or sends back no value.
                throw;
            }
            catch (OleDbException dbExp)
            {
                throw;
            }
            catch
            {
                throw;
            }

            return IsRecoDeleted;
        }
    }
}

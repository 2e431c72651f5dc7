using System;
using System.Data;
using System.Linq;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF;
using Bralerio.Shared;
using Xunit;

namespace SQLServerDAL.Tests
{
    public class BrokerageTests
    {
        /// <summary>
        /// One January period that most tests share; it appears in expected command text as
        /// '01/Jan/2026' and '31/Jan/2026'.
        /// </summary>
        private static readonly DateTime From = new DateTime(2026, 1, 1), To = new DateTime(2026, 1, 31);

        /// <summary>
        /// Requires the final recorded call to be COMMIT and every call, the COMMIT included, to be
        /// flagged as run under a transaction; a save that runs any procedure outside its
        /// transaction fails here, naming that call.
        /// </summary>
        private static void AssertAllInTransactionThenCommit(StandInDb db)
        {
            var calls = db.Connection.Calls;
            Assert.Equal("COMMIT", calls[calls.Count - 1].Name);
            Assert.All(calls, call => Assert.True(call.InTransaction, call.Name));
        }

        /// <summary>
        /// Builds a PlanDetail table with the 23 columns a payment-plan save reads. The cells fill
        /// rows in column order, so 23 cells make one row and no cells make an empty table.
        /// </summary>
        private static DataTable PlanDetail(params object[] cells)
        {
            return StandInDb.Table("BrokPaymPlanID,PeriFrom,PeriTo,PayMode,BrokPaymPlanDetaID,SaleChanID,brokAmoun,ServiceTax,Deductions,TDS,NetAmou,PaymDeduID,DeductionDesc1,DeductionAmou1,DeductionDesc2,DeductionAmou2,DeductionDesc3,DeductionAmou3,DeductionDesc4,DeductionAmou4,DeductionDesc5,DeductionAmou5,CyclID", cells);
        }

        [Fact]
        public void PaymentPlanSaveWritesPlanDetailDeductionsAndCyclesInOneTransaction()
        {
            StandInDb db = new StandInDb();
            // The plan header's procedure hands back plan 9 and the detail's procedure hands back
            // detail 12. The later asserts check that these ids, not the zeros in the row, reach
            // the deduction, cycle and transaction-detail calls.
            db.Connection.Output("spBrokPlanMastSave", "@BrokPaymPlanID", 9);
            db.Connection.Output("spBrokPlanDetaSave", "@BrokPaymPlanDetaID", 12);
            // One detail row for sales channel 3 whose amounts agree: 1000 brokerage plus 180 tax,
            // less 50 deductions and 100 TDS, gives the 1030 net. Only the first deduction slot is
            // filled, and CyclID "5,6" lists two cycles, which is why two cycle-mapping calls are
            // expected.
            DataSet data = StandInDb.Set(("PlanDetail", PlanDetail(0, From, To, 1m, 0, 3, 1000m, 180m, 50m, 100m, 1030m, 0, "Stamp", 50m, "", 0m, "", 0m, "", 0m, "", 0m, "5,6")));

            Assert.True(new BrokeragePaymentPlanMaster(db.DataLib).SaveMasterDetail(null, data));

            // The full write order for one detail row: header, detail, deductions, one cycle
            // mapping per listed cycle, then the transaction detail.
            string[] save = { "spBrokPlanMastSave", "spBrokPlanDetaSave", "spBrokDeductionSave", "spBrokPlanCyclMappSave", "spBrokPlanCyclMappSave", "spBrokPaymTranDetaSave" };
            Assert.Equal(save.Append("COMMIT"), db.CallNames());
            AssertAllInTransactionThenCommit(db);
            var calls = db.Connection.Calls;
            Assert.Equal(From, calls[0]["@PeriFrom"]);
            Assert.Equal(new object[] { 9, 3, 1000m, 1030m }, new[] { calls[1]["@BrokPaymPlanID"], calls[1]["@SaleChanID"], calls[1]["@BrokAmou"], calls[1]["@NetAmou"] });
            Assert.Equal(new object[] { 9, 12, "Stamp", 50m }, new[] { calls[2]["@BrokPaymPlanID"], calls[2]["@BrokPaymPlanDetaID"], calls[2]["@DeductionDesc1"], calls[2]["@DeductionAmou1"] });
            // Cycle ids are split from the comma list and passed as strings. IsSave 1 marks a
            // mapping being added, and the detail id 12 comes from the earlier output.
            Assert.Equal(new object[] { "5", 1, 12 }, new[] { calls[3]["@CyclID"], calls[3]["@IsSave"], calls[3]["@BrokPaymPlanDetaID"] });
            Assert.Equal("6", calls[4]["@CyclID"]);
            Assert.Equal(12, calls[5]["@BrokPaymPlanDetaID"]);

            // A procedure that saves no row, or a plan with nothing to save, fails the save and commits nothing.
            db = new StandInDb();
            // A single count of 0 makes every cycle-mapping call report no row affected, because
            // the last count covers all later calls. The save is still expected to run all six
            // procedures and then end in ROLLBACK instead of COMMIT.
            db.Connection.Affected("spBrokPlanCyclMappSave", 0);
            Assert.False(new BrokeragePaymentPlanMaster(db.DataLib).SaveMasterDetail(null, data));
            Assert.Equal(save.Append("ROLLBACK"), db.CallNames());
            db = new StandInDb();
            // An empty PlanDetail table makes no procedure call at all, only the ROLLBACK.
            Assert.False(new BrokeragePaymentPlanMaster(db.DataLib).SaveMasterDetail(null, StandInDb.Set(("PlanDetail", PlanDetail()))));
            Assert.Equal(new[] { "ROLLBACK" }, db.CallNames());
        }

        [Fact]
        public void PaymentPlanSaveThatOnlyRemovesCyclesAndSubBrokersRunsInTheTransaction()
        {
            StandInDb db = new StandInDb();
            // There are no detail rows, only removals: DeleteData names plan 9, detail 12 and
            // cycles "5,6", and DeleteSB names sub-broker 3 of plan 9.
            DataSet data = StandInDb.Set(("PlanDetail", PlanDetail()),
                ("DeleteData", StandInDb.Table("BrokPaymPlanID,CyclID,BrokPaymPlanDetaID", 9, "5,6", 12)),
                ("DeleteSB", StandInDb.Table("BrokPaymPlanID,SaleChanID", 9, 3)));

            Assert.True(new BrokeragePaymentPlanMaster(db.DataLib).SaveMasterDetail(null, data));

            Assert.Equal(new[] { "spBrokPlanCyclMappSave", "spBrokPlanCyclMappSave", "spDeleteSubBrok", "COMMIT" }, db.CallNames());
            AssertAllInTransactionThenCommit(db);
            var calls = db.Connection.Calls;
            // Ids read from the delete tables reach the procedure as strings, unlike the saved
            // row's ids, and IsSave 0 turns the same mapping procedure into a removal.
            Assert.Equal(new object[] { "9", "5", 0, "12" }, new[] { calls[0]["@BrokPaymPlanID"], calls[0]["@CyclID"], calls[0]["@IsSave"], calls[0]["@BrokPaymPlanDetaID"] });
            Assert.Equal("6", calls[1]["@CyclID"]);
            Assert.Equal(new object[] { "9", "3" }, new[] { calls[2]["@BrokPaymPlanID"], calls[2]["@SaleChanID"] });
        }

        [Fact]
        public void PaymentPlanNewPlanReadNamesItsTablesAndDeleteCommits()
        {
            StandInDb db = new StandInDb();
            // Four result sets, returned in this order, which the read is expected to rename
            // dtGridData, dtGetData, dtCalcTDS and dtRecordCount.
            db.Connection.Answer("spGetBrokPaymentPlan_new", StandInDb.Table("SaleChanID", 3), StandInDb.Table("A", 1), StandInDb.Table("TDS", 10m), StandInDb.Table("Count", 1));
            BrokeragePaymentPlanMaster master = new BrokeragePaymentPlanMaster(db.DataLib);

            // Value CreatePlan with Type New selects the new-plan listing procedure.
            DataSet set = master.GetDetailData(StandInDb.Params("Value", "CreatePlan", "Type", "New", "TranPeriodFrom", From, "TranPeriodTo", To, "currentPage", 1, "pageSize", 20, "isPaging", 1, "OrderBy", "ChanName", "whereCondition", "ChanName = 'A'"));
            Assert.True(master.DeleteMasterDetail(9));

            Assert.Equal(new[] { "dtGridData", "dtGetData", "dtCalcTDS", "dtRecordCount" }, new[] { set.Tables[0].TableName, set.Tables[1].TableName, set.Tables[2].TableName, set.Tables[3].TableName });
            Assert.Equal(3, set.Tables["dtGridData"].Rows[0]["SaleChanID"]);
            // Current page, page size and paging flag are written into the text, the order and
            // filter travel as named parameters, and the dates become quoted dd/MMM/yyyy literals.
            Assert.EndsWith("spGetBrokPaymentPlan_new 1,20,1,@OrderBy,@whereCondition, '01/Jan/2026','31/Jan/2026',False", db.Connection.Calls[0].Text);
            Assert.Equal(new object[] { "ChanName", "ChanName = 'A'" }, db.Connection.Calls[0].Parameters.Values);
            Assert.Equal(new[] { "spGetBrokPaymentPlan_new", "spDeleteBrokeragePlanDetails", "COMMIT" }, db.CallNames());
            // The delete writes the plan id straight into the text and runs under its own
            // transaction, which is committed after that single call.
            Assert.EndsWith("spDeleteBrokeragePlanDetails 9", db.Connection.Calls[1].Text);
            Assert.True(db.Connection.Calls[1].InTransaction);
        }

        /// <summary>
        /// Each Value selects one procedure and argument list from the same parameter bag. The
        /// Report case shows that the quote in VoucherNo V'1 is doubled to 'V''1' in the text.
        /// </summary>
        [Theory]
        [InlineData("CreatePlanSummary", "spSummaryPaymPlan 1,20")]
        [InlineData("CreateBankExcel", "spGenerateBankFile 9")]
        [InlineData("UpdaPaymDeta", "spUpdaPaymDeta 9")]
        [InlineData("BrokerageVoucher", "spGetBrokVoucDeta 9,1,20,@whereCondition")]
        [InlineData("Report", "spGetVoucData 'V''1','IFA7'")]
        [InlineData("GeneSubBrokTaxInvoice", "spSubBrokTaxInvoice 3,'01/Jan/2026','31/Jan/2026'")]
        [InlineData("PaymPlanRates", "spGetBrokPayPlanRates 9,12,3,'01/Jan/2026','31/Jan/2026',1")]
        public void PaymentPlanDetailReadCallsTheProcedureOfItsValue(string value, string call)
        {
            StandInDb db = new StandInDb();
            db.Connection.Answer(call.Split(' ')[0], StandInDb.Table("A", 1));

            DataSet set = new BrokeragePaymentPlanMaster(db.DataLib).GetDetailData(StandInDb.Params("Value", value, "PlanID", 9, "currentPage", 1, "pageSize", 20,
                "VoucherNo", "V'1", "IFAID", "IFA7", "PeriFrom", From, "PeriTo", To, "SaleChanID", 3, "BrokPaymPlanDetaID", 12, "TranPeriodFrom", From, "TranPeriodTo", To, "IsAddMode", 1, "whereCondition", "ChanName = 'A'"));

            // A read is expected to run exactly one command, with no COMMIT or ROLLBACK recorded.
            Assert.EndsWith(call, Assert.Single(db.Connection.Calls).Text);
            Assert.Equal(1, set.Tables[0].Rows[0]["A"]);
        }

        /// <summary>
        /// A payable-process row for cycle 77 and AMC 21 over January; its five status flags are
        /// true, true, false, true, false in column order.
        /// </summary>
        private static DataRow ProcessRow(bool isAuto, int distID, string distIDs)
        {
            return StandInDb.Table("IsAutoBPP,DistID,DistIDs,CyclID,TranPeriodFrom,TranPeriodTo,AMCID,IFAID,IsRateDefined,IsUpfrStatDone,IsTraiStatDone,IsInceStatDone,IsClawBackStatDone",
                isAuto, distID, distIDs, 77, From, To, 21, 1, true, true, false, true, false).Rows[0];
        }

        [Fact]
        public void PayableProcessManualSaveOpensACycleForEachDistributorGiven()
        {
            StandInDb db = new StandInDb();
            // Only one output value is loaded, so every cycle that is opened gets id 77.
            db.Connection.Output("spSaveBrokPayaCyclMast", "@CyclID", 77);
            BrokeragePayableProcessMaster master = new BrokeragePayableProcessMaster(db.DataLib);

            // A manual save with DistID 0 takes its distributors from the list. The empty entry
            // between the commas opens no cycle, so only 4 and 5 get one each. With DistID 8 and
            // an empty list, only distributor 8 gets a cycle.
            Assert.True(master.SaveMasterDetail(ProcessRow(false, 0, "4,,5"), null));
            Assert.True(master.SaveMasterDetail(ProcessRow(false, 8, ""), null));

            string[] cycle = { "spSaveBrokPayaCyclMast", "spSaveAutoBrokPayaProcLog", "spSaveBrokPayaCyclAMCMapp" };
            // Each save starts by deleting modified rate ids, then runs the three cycle calls per
            // distributor. Positions 1–3 belong to distributor 4 and 4–6 to distributor 5; after
            // the second delete at position 7, positions 8–10 belong to distributor 8.
            Assert.Equal(new[] { "spDeleteBrokModiRateID" }.Concat(cycle).Concat(cycle).Concat(new[] { "spDeleteBrokModiRateID" }).Concat(cycle), db.CallNames());
            var calls = db.Connection.Calls;
            Assert.Equal(new object[] { "01/Jan/2026", "31/Jan/2026", 4, 21 }, new[] { calls[1]["@PeriFrom"], calls[1]["@PeriTo"], calls[1]["@DistID"], calls[1]["@AMCID"] });
            // The log call is plain text. The flags appear as 1,1,0,1,0 in the row's column order,
            // and the trailing 4 is the distributor.
            Assert.Equal("EXECUTE  WMAdmin.dbo.spSaveAutoBrokPayaProcLog 1,77,'01/Jan/2026','31/Jan/2026',21,1,1,0,1,0,4", calls[2].Text);
            Assert.Equal(new object[] { 21, 77 }, new[] { calls[3]["@AMCID"], calls[3]["@CyclID"] });
            Assert.Equal(5, calls[4]["@DistID"]);
            Assert.Equal(8, calls[8]["@DistID"]);
            // Unlike the plan saves, payable-process saves run without a transaction, so no COMMIT
            // is recorded.
            Assert.DoesNotContain(calls, call => call.InTransaction);

            // A distributor whose cycle is not opened logs nothing under the cycle of the one before.
            db = new StandInDb();
            // The second cycle opened comes back as DBNull, so distributor 5 gets the cycle call
            // but no log and no AMC mapping.
            db.Connection.Output("spSaveBrokPayaCyclMast", "@CyclID", 77, DBNull.Value);
            Assert.True(new BrokeragePayableProcessMaster(db.DataLib).SaveMasterDetail(ProcessRow(false, 0, "4,5"), null));
            Assert.Equal(new[] { "spDeleteBrokModiRateID" }.Concat(cycle).Append("spSaveBrokPayaCyclMast"), db.CallNames());
        }

        [Fact]
        public void PayableProcessAutoSaveMapsEachSubBrokerOfTheCycleAndUpdatesRMs()
        {
            StandInDb db = new StandInDb();
            // One column with two cells gives two rows: the cycle's sub-brokers are 3 and 4.
            db.Connection.Answer("spGetBrokPabySubBrokDetails", StandInDb.Table("SaleChanID", 3, 4));

            Assert.True(new BrokeragePayableProcessMaster(db.DataLib).SaveMasterDetail(ProcessRow(true, 8, ""), null));

            // An auto save with DistID 8 reads the cycle's sub-brokers, saves modified rate ids,
            // maps each sub-broker once and ends with one RM update call.
            Assert.Equal(new[] { "spDeleteBrokModiRateID", "spGetBrokPabySubBrokDetails", "spSaveModiRateID", "spSaveBrokPayaCyclSubBrokMapp", "spSaveBrokPayaCyclSubBrokMapp", "spCallRMBrokPayaProcessRM" }, db.CallNames());
            var calls = db.Connection.Calls;
            Assert.Equal(new object[] { 21, true, false, 8 }, new[] { calls[1]["@AMCID"], calls[1]["@IsUpfrStatDone"], calls[1]["@IsTraiStatDone"], calls[1]["@DistID"] });
            // Each sub-broker mapping carries the cycle 77 from the row, its own sales channel,
            // and the rate-modified flag as true.
            Assert.Equal(new object[] { 77, 3, true, 8 }, new[] { calls[3]["@CyclID"], calls[3]["@SaleChanID"], calls[3]["@IsRateModi"], calls[3]["@DistID"] });
            Assert.Equal(4, calls[4]["@SaleChanID"]);
            // The RM update is passed sales channel 0.
            Assert.Equal(0, calls[5]["@SaleChanID"]);
        }

        /// <summary>
        /// A non-empty RepoType decides the procedure and the result table's name. With no
        /// RepoType, IsBrokCateEligible is checked first, then IsPayaProcPending, then
        /// IsBrokPayAMC, whose path splits again on whether DistID is 0. Rows five and seven differ
        /// only in the pending flag, and rows six and seven differ only in DistID. 'Table' is the
        /// default name, so those paths are expected to leave the set unrenamed.
        /// </summary>
        [Theory]
        [InlineData("RMRevenueCreditSummary", false, false, true, 0, "spGetRMRevenueCreditSummary '01/Jan/2026','31/Jan/2026',6", "RMRevenueCreditSummary")]
        [InlineData("RMInDirectRevenueCredit", false, false, true, 0, "spGetRMInDirectRevenueCreditSummary '01/Jan/2026','31/Jan/2026',3", "RMRevenueCreditSummary")]
        [InlineData("RMTransactionSummary", false, false, true, 0, "spGetRevenueTransactionSummary '6','01/Jan/2026','31/Jan/2026',3", "Table")]
        [InlineData("", true, false, true, 0, "spGetSubBrokCateEligData '01/Jan/2026','31/Jan/2026'", "BrokerageCategoryEligible")]
        [InlineData("", false, true, true, 8, "spGetPendBrokPayaProcDetails '01/Jan/2026','31/Jan/2026',21,8", "Table")]
        [InlineData("", false, false, true, 0, "spBrokPayableProcDetailGetRow '01/Jan/2026','31/Jan/2026'", "BrokeragePayableDetail")]
        [InlineData("", false, false, true, 8, "spBrokPayableProcDetailGetRowARNWise '01/Jan/2026','31/Jan/2026',8", "BrokeragePayableDetail")]
        [InlineData("", false, false, false, 8, "spGetBrokPayaSubBrokDetailRateWise '01/Jan/2026','31/Jan/2026',21", "SubBrokersDetail")]
        public void PayableProcessDetailReadFollowsReportTypeThenFlags(string repoType, bool cateElig, bool pending, bool amc, int distID, string call, string table)
        {
            StandInDb db = new StandInDb();
            db.Connection.Answer(call.Split(' ')[0], StandInDb.Table("A", 1));

            DataSet set = new BrokeragePayableProcessMaster(db.DataLib).GetDetailData(StandInDb.Params("RepoType", repoType, "IsBrokCateEligible", cateElig, "IsPayaProcPending", pending, "IsBrokPayAMC", amc,
                "DistID", distID, "AMCID", 21, "TranPeriodFrom", From, "TranPeriodTo", To, "RMID", 6, "RMSalechanid", 6, "SalechanID", 3, "SBSalechanId", 3));

            Assert.EndsWith(call, Assert.Single(db.Connection.Calls).Text);
            Assert.Equal(table, set.Tables[0].TableName);
            Assert.Equal(1, set.Tables[0].Rows[0]["A"]);
        }

        [Fact]
        public void PayableProcessDeleteReturnsWhatTheProcedureReports()
        {
            StandInDb db = new StandInDb();
            // The procedure reports the deletion through its @IsRecoDeleted output, and the delete
            // is expected to return that value.
            db.Connection.Output("spDeleBrokPayaProcess", "@IsRecoDeleted", true);

            Assert.True(new BrokeragePayableProcessMaster(db.DataLib).DeleteMasterDetail(StandInDb.Params("PeriodFrom", From, "PeriodTo", To, "AMCIDList", "21,22", "DistID", 8)));
            // With DistID 0 and no output loaded on this separate connection, the delete is
            // expected to return false; its calls are not checked.
            Assert.False(new BrokeragePayableProcessMaster(new StandInDb().DataLib).DeleteMasterDetail(StandInDb.Params("PeriodFrom", From, "PeriodTo", To, "AMCIDList", "21", "DistID", 0)));

            var call = Assert.Single(db.Connection.Calls);
            // The AMC list is passed as the given comma string, and the dates are passed as
            // dd/MMM/yyyy strings.
            Assert.Equal(new object[] { "01/Jan/2026", "31/Jan/2026", "21,22", 8 }, new[] { call["@PeriFrom"], call["@PeriTo"], call["@AMCIDs"], call["@DistiD"] });
        }

        /// <summary>
        /// Two rate rows: one for category 2 with sales channel 0, and one for sales channel 3 with
        /// category 0.
        /// </summary>
        private static DataSet Rates()
        {
            string columns = "BrokRateID,PeriFrom,PeriTo,CateID,SaleChanID,AMCID,UpfrRate,TraiYear1,TraiYear2,TraiYear3,TraiYear4,B15Ince,OtheInce,UserID,FundID,FundCateID,FundClassID,Type,Basis";
            return StandInDb.Set(("Rates", StandInDb.Table(columns,
                0, From, To, 2, 0, 21, 1.5m, 0.5m, 0.4m, 0.3m, 0.2m, 0.1m, 0m, 99, 31, 4, 5, 1, "U",
                0, From, To, 0, 3, 21, 1.25m, 0.5m, 0.4m, 0.3m, 0.2m, 0.1m, 0m, 99, 31, 4, 5, 1, "U")));
        }

        [Fact]
        public void PayableRatesSaveWritesEachRateAndIsRefusedWhenTheProcedureFindsOneInvalid()
        {
            StandInDb db = new StandInDb();
            Assert.True(new BrokeragePayableRatesMaster(db.DataLib).SaveMasterDetail(null, Rates()));

            Assert.Equal(new[] { "spBrokeragePayableDetailSave", "spBrokeragePayableDetailSave" }, db.CallNames());
            var calls = db.Connection.Calls;
            // A 0 in CateID or SaleChanID is expected to be sent as DBNull, and @IsValid reads 1
            // when no output is loaded for it.
            Assert.Equal(new object[] { 2, DBNull.Value, 1.5m, 1, "U" }, new[] { calls[0]["@CateID"], calls[0]["@SaleChanID"], calls[0]["@UpfrRate"], calls[0]["@IsValid"], calls[0]["@Basis"] });
            Assert.Equal(new object[] { DBNull.Value, 3, 1.25m }, new[] { calls[1]["@CateID"], calls[1]["@SaleChanID"], calls[1]["@UpfrRate"] });

            StandInDb refusing = new StandInDb();
            // When the procedure reports 0 in @IsValid, the whole save returns false.
            refusing.Connection.Output("spBrokeragePayableDetailSave", "@IsValid", 0);
            Assert.False(new BrokeragePayableRatesMaster(refusing.DataLib).SaveMasterDetail(null, Rates()));
        }

        [Theory]
        [InlineData("Gold~Category", "spGetSubBrokCategoryForImport @Value")]
        [InlineData("S-1~SB", "spGetSubBrokIDForImport @Value")]
        [InlineData("HDFC~AMC", "spGetAMCIDForImport @Value")]
        [InlineData("Equity~Fund~21", "spGetFundIDForImport @Value, @Extra")]
        [InlineData("Direct~FundClass", "spGetFundClassIDForImport @Value")]
        public void PayableRatesKeyDataLooksUpTheKindAfterTheTilde(string sortColumn, string call)
        {
            StandInDb db = new StandInDb();
            db.Connection.Answer(call.Split(' ')[0], StandInDb.Table("ID", 7));

            DataTable keys = new BrokeragePayableRatesMaster(db.DataLib).GetMasterKeyData(sortColumn);

            Assert.Equal(7, keys.Rows[0]["ID"]);
            var made = Assert.Single(db.Connection.Calls);
            Assert.EndsWith(call, made.Text);
            Assert.Equal(sortColumn.Split('~')[0], made["@Value"]);
            if (sortColumn.Split('~').Length > 2)
                Assert.Equal("21", made["@Extra"]);
        }

        [Fact]
        public void PayableStatementSummariesTakeTheCycleAndOtherCallsTheStatementDetail()
        {
            StandInDb db = new StandInDb();
            // The statement summary returns two result sets, and both are expected back.
            db.Connection.Answer("spGetUpfrBrokStat", StandInDb.Table("Amount", 10m), StandInDb.Table("Total", 10m));
            db.Connection.Answer("spGetBrokPabyStatementDeta", StandInDb.Table("SaleChanID", 3));
            BrokeragePayableStatementMaster master = new BrokeragePayableStatementMaster(db.DataLib);

            // CallFrom UpfrStat selects the upfront statement summary. It runs as a stored
            // procedure, and its string arguments pass through unchanged.
            DataSet summary = master.GetDetailData(StandInDb.Params("CallFrom", "UpfrStat", "CyclDate", "31/01/2026", "PeriFrom", "01/01/2026", "PeriTo", "31/01/2026", "Where", "AMCID=21"));
            // With no CallFrom, the read goes to the statement-detail procedure, and its DateTime
            // periods are formatted as dd/MMM/yyyy.
            DataSet detail = master.GetDetailData(StandInDb.Params("TranPeriodFrom", From, "TranPeriodTo", To, "BrokTypeID", 2, "FilterCondi", "SaleChanID=3"));

            Assert.Equal(2, summary.Tables.Count);
            var calls = db.Connection.Calls;
            Assert.Equal(CommandType.StoredProcedure, calls[0].Type);
            Assert.Equal(new object[] { "31/01/2026", "01/01/2026", "31/01/2026", "AMCID=21" }, new[] { calls[0]["@CyclDate"], calls[0]["@PeriFrom"], calls[0]["@PeriTo"], calls[0]["@Where"] });
            Assert.Equal("BrokeragePayableDetail", Assert.Single(detail.Tables.Cast<DataTable>()).TableName);
            Assert.Equal(3, detail.Tables[0].Rows[0]["SaleChanID"]);
            Assert.Equal(new object[] { "01/Jan/2026", "31/Jan/2026", 2, "SaleChanID=3" }, new[] { calls[1]["@TranPeriodFrom"], calls[1]["@TranPeriodTo"], calls[1]["@BrokTypeID"], calls[1]["@FilterCondi"] });
        }

        [Fact]
        public void OutstandingReadPassesPagePeriodAndFilters()
        {
            StandInDb db = new StandInDb();
            db.Connection.Answer("spGetBrokOutstandingData", StandInDb.Table("Outstanding", 500m));

            DataSet set = new BrokerageOutstandingMaster(db.DataLib).GetDetailData(StandInDb.Params("TranPeriodFrom", From, "TranPeriodTo", To, "DistID", 8, "AMCID", 21, "RegiID", 2, "pageSize", 20, "currentPage", 1, "IsExcel", 0));

            Assert.Equal(500m, set.Tables[0].Rows[0]["Outstanding"]);
            // The whole text is compared: page size comes before current page, then the filters
            // with RegiID 2, AMCID 21 and DistID 8, then the formatted period and the Excel flag.
            Assert.Equal("EXECUTE VMGoldApp.dbo.spGetBrokOutstandingData 20,1,'',2,21,8,'01/Jan/2026','31/Jan/2026',0", Assert.Single(db.Connection.Calls).Text);
        }

        [Fact]
        public void RectificationSaveMovesTransactionsBuildsTheCycleAndClosesItInOneTransaction()
        {
            StandInDb db = new StandInDb();
            // The procedures hand back rectification 5 and cycle 88. The AMC list of 21 and 22
            // combined with the single sub-broker 3 yields one sub-broker mapping per AMC.
            db.Connection.Output("spSaveBrokRectification", "@BrokRectID", 5);
            db.Connection.Output("spSaveBrokRectCyclMast", "@CyclID", 88);
            db.Connection.Answer("spGetBrokRectSubBrokDetails", StandInDb.Table("SaleChanID", 3));
            db.Connection.Answer("spGetBrokRectAMCList", StandInDb.Table("AMCID", 21, 22));
            DataRow row = StandInDb.Table("MembID,PeriFrom,PeriTo,IsUpfrStatDone,IsTraiStatDone,IsInceStatDone,IsClawBackStatDone", 11, From, To, true, true, false, false).Rows[0];
            // One transaction to move: a trail transaction from sales channel 4 to 3.
            DataSet moves = StandInDb.Set(("Moves", StandInDb.Table("BrokTranID,IsTrail,IsBrokReve,SaleChanID,OldsaleChanID", 101, true, false, 3, 4)));

            Assert.True(new BrokerageRectificationMaster(db.DataLib).SaveMasterDetail(row, moves));

            // The order inside the single transaction is: header, one detail per move, cycle
            // header and AMC mapping, the two reads, the per-AMC mappings, the upfront and trail
            // revenue writes, then the cycle status update.
            Assert.Equal(new[] { "spSaveBrokRectification", "spSaveBrokRectificationDeta", "spSaveBrokRectCyclMast", "spSaveBrokRectCyclAMCMapp", "spGetBrokRectSubBrokDetails", "spGetBrokRectAMCList",
                "spSaveBrokRectCyclSubBrokMapp", "spSaveBrokRectCyclSubBrokMapp", "spSaveUpfrBrokRectReveData", "spSaveTraiBrokRectReveData", "spUpdateBrokPayaprocStat", "COMMIT" }, db.CallNames());
            AssertAllInTransactionThenCommit(db);
            var calls = db.Connection.Calls;
            Assert.Equal(new object[] { 11, "01/Jan/2026", "31/Jan/2026" }, new[] { calls[0]["@MembID"], calls[0]["@PeriFrom"], calls[0]["@PeriTo"] });
            // The move's BrokTranID goes in as @BrokDataID, and its booleans go in as 1 and 0.
            Assert.Equal(new object[] { 5, 101, 1, 0, 3, 4 }, new[] { calls[1]["@BrokRectID"], calls[1]["@BrokDataID"], calls[1]["@IsTrail"], calls[1]["@IsBrokReve"], calls[1]["@SaleChanID"], calls[1]["@OldsaleChanID"] });
            Assert.Equal(5, calls[2]["@BrokRectID"]);
            Assert.Equal(88, calls[3]["@CyclID"]);
            Assert.Equal(new object[] { 21, 88, 3, 5 }, new[] { calls[6]["@AMCID"], calls[6]["@CyclID"], calls[6]["@SaleChanID"], calls[6]["@BrokRectID"] });
            Assert.Equal(22, calls[7]["@AMCID"]);
            Assert.Equal(5, calls[9]["@BrokRectID"]);
            // The cycle is closed with status C.
            Assert.Equal(new object[] { 88, "C" }, new[] { calls[10]["@CyclID"], calls[10]["@Status"] });
        }

        [Fact]
        public void RectificationDetailReadsTheMemberUpToTheEndOfTheLastMonth()
        {
            StandInDb db = new StandInDb();
            db.Connection.Answer("spBrokRectificationDetailGetRow", StandInDb.Table("BrokTranID", 101));

            // BrokPeriodTo 10 Feb 2026 becomes 28/Feb/2026, the last day of that month, while
            // BrokPeriodFrom is passed as given.
            DataSet set = new BrokerageRectificationMaster(db.DataLib).GetDetailData(StandInDb.Params("BrokPeriodFrom", From, "BrokPeriodTo", new DateTime(2026, 2, 10), "MembID", 11));

            Assert.Equal("BrokerageRectificationData", set.Tables[0].TableName);
            Assert.Equal(101, set.Tables[0].Rows[0]["BrokTranID"]);
            // This text has no EXECUTE keyword, and the whole text, schema included, is compared.
            Assert.Equal("VMGoldApp.dbo.spBrokRectificationDetailGetRow 11,'01/Jan/2026','28/Feb/2026'", Assert.Single(db.Connection.Calls).Text);
        }

        [Fact]
        public void PaymentDetailsSaveWritesSavedAndImportedRowsInATransactionAndDeleteCommits()
        {
            StandInDb db = new StandInDb();
            BrokerageUpdaPaymDetaMaster master = new BrokerageUpdaPaymDetaMaster(db.DataLib);
            // Two payments of plan 9, to sales channels 3 and 4.
            DataTable saved = StandInDb.Table("BrokPaymPlanID,SaleChanID,PaymRefNo", 9, 3, "NEFT-1", 9, 4, "NEFT-2");
            saved.Columns.Add("DateOfPaym", typeof(DateTime)).DefaultValue = new DateTime(2026, 2, 5);
            // An imported bank-file row; PlanID is added as a column whose default value is 9.
            DataTable imported = StandInDb.Table("BeneficiaryName,AccountNumber,TotalAmount,UTRNo", "R Shah", "0012", 1030m, "UTR9");
            imported.Columns.Add("PlanID", typeof(int)).DefaultValue = 9;

            Assert.True(master.SaveMasterDetail(null, StandInDb.Set(("dtSave", saved))));
            Assert.True(master.SaveMasterDetail(null, StandInDb.Set(("dtImport", imported))));
            Assert.True(master.DeleteMasterDetail("9"));

            // Each save and the delete commit separately: two saved rows then COMMIT, one imported
            // row then COMMIT, and the delete then COMMIT.
            Assert.Equal(new[] { "spUpdaPaymDetaSave", "spUpdaPaymDetaSave", "COMMIT", "spUpdaPaymDetaInsert", "COMMIT", "spDeleteBrokeragePlanDetails", "COMMIT" }, db.CallNames());
            AssertAllInTransactionThenCommit(db);
            var calls = db.Connection.Calls;
            Assert.Equal(new object[] { 9, 3, "NEFT-1", new DateTime(2026, 2, 5) }, new[] { calls[0]["@PlanID"], calls[0]["@SaleChanID"], calls[0]["@PaymRefNo"], calls[0]["@DateOfPaym"] });
            Assert.Equal("NEFT-2", calls[1]["@PaymRefNo"]);
            Assert.Equal(new object[] { 9, "R Shah", "0012", 1030m, "UTR9" }, new[] { calls[3]["@PlanID"], calls[3]["@BeneficiaryName"], calls[3]["@AccountNumber"], calls[3]["@TotalAmount"], calls[3]["@UTRNo"] });
            Assert.EndsWith("spDeleteBrokeragePlanDetails 9", calls[5].Text);

            // A row that is not saved fails the whole batch, and a batch with no rows saves nothing.
            db = new StandInDb();
            // The first save call reports 0 rows affected, so the batch stops after that row and
            // rolls back. The count of 1 meant for later calls is never reached.
            db.Connection.Affected("spUpdaPaymDetaSave", 0, 1);
            Assert.False(new BrokerageUpdaPaymDetaMaster(db.DataLib).SaveMasterDetail(null, saved.DataSet));
            Assert.Equal(new[] { "spUpdaPaymDetaSave", "ROLLBACK" }, db.CallNames());
            // A cloned table has the columns but no rows. The save returns false without running
            // any command, so only the two earlier calls stay recorded.
            Assert.False(new BrokerageUpdaPaymDetaMaster(db.DataLib).SaveMasterDetail(null, StandInDb.Set(("dtSave", saved.Clone()))));
            Assert.Equal(2, db.Connection.Calls.Count);
        }
    }
}

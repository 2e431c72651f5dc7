/*
 * Exercises the mutual-fund and stock master classes (SIP plans, funds with entry and exit loads,
 * stock import structures, sub-brokers, principal branch contacts, category eligibility and
 * sub-broker logins) against a db that records each command. Each test registers answers, output
 * parameters or affected counts per procedure, runs the method under test, and checks the recorded
 * procedure names, parameters and SQL text, usually also that every command ran inside a
 * transaction. Detail tables carry a RowStatus column whose Original, New and Deleted values
 * decide whether a row is resent, skipped, saved or deleted. SIPTests.PlanRow and SIPTests.Cheques
 * supply the SIP inputs.
 */
using System;
using System.Data;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF;
using Bralerio.Shared;
using Bralerio.Shared.Report;
using Bralerio.Shared.VMGold;
using Xunit;

namespace SQLServerDAL.Tests
{
    public class MutualFundMasterTests
    {
        /// <summary>
        /// The RowStatus values are kept as bytes, which is how the RowStatus columns are filled.
        /// </summary>
        private const byte Original = (byte)RowStatus.Original, New = (byte)RowStatus.New, Deleted = (byte)RowStatus.Deleted;

        /// <summary>
        /// Builds a load table from id/status pairs, one row per pair, with every other value the
        /// same.
        /// </summary>
        private static DataTable Loads(string idColumn, string loadColumn, params object[] idStatus)
        {
            // Each load row has ten columns: id, transaction type, wef date, duration band, amount
            // band, the load named by loadColumn, duration unit and RowStatus.
            string columns = idColumn + ",TranType,WithEffeFrom,DuraFrom,DuraTo,AmouFrom,AmouTo," + loadColumn + ",DuraUnit,RowStatus";
            // Each pair needs ten cells, so the length is idStatus.Length * 5. For example, four
            // pairs give 8 values and 40 cells, which make four rows.
            object[] cells = new object[idStatus.Length * 5];
            // i steps over the pairs, so the offset i * 5 equals the pair index times ten.
            for (int i = 0; i < idStatus.Length; i += 2)
                Array.Copy(new object[] { idStatus[i], 1, new DateTime(2026, 1, 1), 0, 12, 0, 50000, 1.25m, "M", idStatus[i + 1] }, 0, cells, i * 5, 10);
            return StandInDb.Table(columns, cells);
        }

        private static void AssertAllInTransaction(StandInDb db)
        {
            // Every recorded call, COMMIT included, must have run inside a transaction. The call's
            // name serves as the failure message.
            Assert.All(db.Connection.Calls, call => Assert.True(call.InTransaction, call.Name));
        }

        [Fact]
        public void SipPlanDateBeforeFreshPurchaseRefusesSaveAndNullTranDatePasses()
        {
            StandInDb db = new StandInDb();
            // The validation reports a count of 1 together with the date of a fresh purchase, and
            // the save must refuse.
            db.Connection.Output("spValidateSIPPlanDate", "@count", 1);
            db.Connection.Output("spValidateSIPPlanDate", "@tranDate", new DateTime(2025, 12, 1));

            var error = Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => new SIPMaster(db.DataLib).SaveMasterDetail(SIPTests.PlanRow(7), SIPTests.Cheques()));

            Assert.Equal("PlanDate", error.Errors[0].Field);
            // The fresh purchase date is put into the message as dd/MMM/yyyy.
            Assert.EndsWith("Fresh Purchase Date :01/Dec/2025", error.Errors[0].Message);
            // The refusal comes before any write, so no other command or transaction is recorded.
            Assert.Equal(new[] { "spValidateSIPPlanDate" }, db.CallNames());

            // A fresh db has no registered outputs, so the validation passes.
            db = new StandInDb();
            Assert.True(new SIPMaster(db.DataLib).SaveMasterDetail(SIPTests.PlanRow(7), SIPTests.Cheques()));
            // With no output registered, @tranDate comes back DBNull, and the save still goes
            // through.
            Assert.Equal(DBNull.Value, db.Connection.Calls[0]["@tranDate"]);
            Assert.Equal(7, db.Connection.CallsTo("spSIPSave")[0]["@SIPID"]);
            Assert.Equal("COMMIT", db.CallNames()[^1]);
        }

        [Fact]
        public void SipDeleteIsRefusedWhileDependentTransactionsExist()
        {
            StandInDb db = new StandInDb();
            // A count of 2 dependent transactions must block the delete.
            db.Connection.Output("spValidateSIPDelete", "@count", 2);
            DBParameters plan = StandInDb.Params("SIPID", 7, "FundID", 21, "FolioNo", "F-9", "MembID", 11);

            var error = Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => new SIPMaster(db.DataLib).DeleteMasterDetail(plan));

            Assert.Equal("SIPID", error.Errors[0].Field);
            Assert.Equal(new[] { "spValidateSIPDelete" }, db.CallNames());
            var check = db.Connection.Calls[0];
            // The dependency check runs by fund, folio and member, not by SIPID.
            Assert.Equal(new object[] { 21, "F-9", 11 }, new[] { check["@fundID"], check["@folioNo"], check["@memberID"] });

            db = new StandInDb();
            // With no count registered, the check passes and the plan is deleted by SIPID in EXEC
            // text, without a COMMIT.
            Assert.True(new SIPMaster(db.DataLib).DeleteMasterDetail(plan));
            Assert.Equal(new[] { "spValidateSIPDelete", "spSIPDelete" }, db.CallNames());
            Assert.EndsWith(".spSIPDelete 7", db.Connection.Calls[1].Text);
        }

        [Fact]
        public void SipLookUpPassesItsParametersAndNamesFiveTables()
        {
            StandInDb db = new StandInDb();
            // Five one-row tables, all returned by a single look-up call.
            DataTable[] sets = Array.ConvertAll(new[] { "M", "F", "O", "D", "A" }, name => StandInDb.Table(name, 1));
            db.Connection.Answer("spSIPGetLookUp", sets);

            DataSet lookUp = new SIPMaster(db.DataLib).GetLookUpViewData(StandInDb.Params("Member", "O'Neil", "From", new DateTime(2026, 4, 1), "FundID", 21));

            // The returned tables are renamed by position.
            Assert.Equal(new[] { "MemberData", "FundData", "FolioData", "DateData", "AMCData" }, Array.ConvertAll(new[] { 0, 1, 2, 3, 4 }, i => lookUp.Tables[i].TableName));
            // Parameters go into the EXEC text in order. Strings are quoted with inner quotes
            // doubled, and dates are written as dd/MMM/yyyy.
            Assert.EndsWith("spSIPGetLookUp 'O''Neil','01/Apr/2026',21", db.Connection.Calls[0].Text);
        }

        [Fact]
        public void FundSaveStoresFundFieldsAndTheDetailItReadInOneTransaction()
        {
            StandInDb db = new StandInDb();
            // The stored fund, its protected columns (4 selected, 6 not), one original entry load,
            // one original exit load and one available date.
            db.Connection.Answer("spFundMasterGetRow", StandInDb.Table("FundID,FundName,MiniInveAmou,IncrInvetAmou,LockInPeri,LockInUnit,FundMana,Objective", 21, "Growth", 5000, 1000, (byte)3, "Y", "R. Rao", "Long-term growth"));
            db.Connection.Answer("spFundProtectedGetRows", StandInDb.Table("TablColuID,Select", (short)4, true, (short)6, false));
            db.Connection.Answer("spEntryLoadGetRows", Loads("EntrID", "EntrLoad", 3, Original));
            db.Connection.Answer("spExitLoadGetRows", Loads("ExitID", "ExitLoad", 8, Original));
            db.Connection.Answer("spAvailableDateGetRows", StandInDb.Table("AvaiDateId,DateOfMont,IsSIP,IsSTP,IsSWP", 2, 10, true, false, false));
            FundMaster master = new FundMaster(db.DataLib);
            DataRow fund = master.GetMasterRow(21);
            DataSet detail = master.GetDetailData(21);
            // Changes a master field, adds a New entry load with id 0, and marks the stored exit
            // load 8 as Deleted.
            fund["Objective"] = "Income";
            detail.Tables["EntryLoadData"].Rows.Add(0, 2, new DateTime(2026, 4, 1), 0, 0, 0, 100000, 2.5m, "", New);
            detail.Tables["ExitLoadData"].Rows[0]["RowStatus"] = Deleted;
            // Clearing drops the read calls, so the checks below see only the save.
            db.Connection.Calls.Clear();

            Assert.True(master.SaveMasterDetail(fund, detail));

            // Original entry load 3 is not resent. Available dates are replaced by a delete for
            // the fund and then a save per row. Protected columns are replaced, but only the
            // selected column 4 is saved.
            Assert.Equal(new[] { "spFundDetailSave", "spEntryLoadSave", "spExitLoadDelete", "spAvailableDateDetailDelete", "spAvailableDateSave",
                "spUserProtectedDataDelete", "spUserProtectedDataSave", "COMMIT" }, db.CallNames());
            AssertAllInTransaction(db);
            var calls = db.Connection.Calls;
            // MiniInveAmou is sent as @miniInvestment, and the changed Objective is sent as well.
            Assert.Equal(new object[] { 21, 5000, "Income" }, new[] { calls[0]["@fundID"], calls[0]["@miniInvestment"], calls[0]["@objective"] });
            // The new load goes out with entryID 0 under fund 21.
            Assert.Equal(new object[] { 0, 21, 2.5m }, new[] { calls[1]["@entryID"], calls[1]["@fundID"], calls[1]["@entryLoad"] });
            Assert.EndsWith(".spExitLoadDelete 8", calls[2].Text);
            Assert.EndsWith(".spAvailableDateDetailDelete 21", calls[3].Text);
            Assert.Equal(new object[] { 2, 21, 10 }, new[] { calls[4]["@avaiDateId"], calls[4]["@fundID"], calls[4]["@dateOfMont"] });
            // The protected column is saved with the fund id as @uniqRowID.
            Assert.Equal(new object[] { (short)4, 21 }, new[] { calls[6]["@tablColuID"], calls[6]["@uniqRowID"] });
        }

        [Fact]
        public void FundSaveSkipsOriginalLoadsSavesNewOnesAndDeletesOnlyStoredDeletedOnes()
        {
            StandInDb db = new StandInDb();
            DataRow fund = StandInDb.Table("FundID,MiniInveAmou,IncrInvetAmou,LockInPeri,LockInUnit,FundMana,Objective", 21, 5000, 1000, (byte)0, "", "", "").Rows[0];
            // Each load table holds an Original row, a New row, a stored Deleted row (3 or 13) and
            // a Deleted row with id 0 that was never stored.
            DataSet detail = StandInDb.Set(("ProtectedFundData", StandInDb.Table("TablColuID,Select", (short)4, false)),
                ("EntryLoadData", Loads("EntrID", "EntrLoad", 1, Original, 0, New, 3, Deleted, 0, Deleted)),
                ("ExitLoadData", Loads("ExitID", "ExitLoad", 11, Original, 0, New, 13, Deleted, 0, Deleted)),
                ("TransactionDateData", StandInDb.Table("AvaiDateId,DateOfMont,IsSIP,IsSTP,IsSWP")));

            Assert.True(new FundMaster(db.DataLib).SaveMasterDetail(fund, detail));

            // Only the New row is saved, so the Original row is not resent.
            Assert.Equal(new object[] { 0 }, db.Connection.CallsTo("spEntryLoadSave").ConvertAll(call => call["@entryID"]).ToArray());
            Assert.Equal(new object[] { 0 }, db.Connection.CallsTo("spExitLoadSave").ConvertAll(call => call["@exitID"]).ToArray());
            // The Deleted row with id 0 issues no delete; only the stored id is deleted.
            Assert.Single(db.Connection.CallsTo("spEntryLoadDelete"));
            Assert.EndsWith(".spEntryLoadDelete 3", db.Connection.CallsTo("spEntryLoadDelete")[0].Text);
            Assert.Single(db.Connection.CallsTo("spExitLoadDelete"));
            Assert.EndsWith(".spExitLoadDelete 13", db.Connection.CallsTo("spExitLoadDelete")[0].Text);
            // The only protected column is unselected, so no protected save is made.
            Assert.Empty(db.Connection.CallsTo("spUserProtectedDataSave"));
            Assert.Equal("COMMIT", db.CallNames()[^1]);
        }

        private static DataSet StructureFields()
        {
            // Field 2 has an empty name, which the save skips.
            return StandInDb.Set(("StockImportStructureDetailTable", StandInDb.Table("DWTFielID,StruFiel", 1, "Scrip", 2, "", 3, "Qty")));
        }

        [Fact]
        public void StockImportStructureSaveClearsOldMappingsThenSavesStockFieldsAndDeletes()
        {
            StandInDb db = new StandInDb();
            // An existing structure 9 with StructID 1, which the tests expect to route to the
            // stock detail procedure.
            DataRow structure = StandInDb.Table("ImpoStruID,StruName,ExchType,StructID", 9, "NSE daily", "NSE", 1).Rows[0];
            StockImportStructureMaster master = new StockImportStructureMaster(db.DataLib);

            Assert.True(master.SaveMasterDetail(structure, StructureFields()));

            // An existing structure first has its mappings cleared, then the master is saved, then
            // one detail save is made per named field.
            Assert.Equal(new[] { "spStockImportStructureMappingsDelete", "spStockImportStructureMasterSave", "spStockImportStructureDetailSave", "spStockImportStructureDetailSave", "COMMIT" }, db.CallNames());
            AssertAllInTransaction(db);
            var calls = db.Connection.Calls;
            Assert.EndsWith(".spStockImportStructureMappingsDelete 9", calls[0].Text);
            Assert.Equal(new object[] { "NSE daily", 9, "NSE" }, new[] { calls[1]["@structureTitle"], calls[1]["@impoStruID"], calls[1]["@ExchType"] });
            // Fields are saved in reverse row order, Qty (3) before Scrip (1), and the empty field
            // 2 is skipped.
            Assert.Equal(new object[] { 9, 3, "Qty" }, new[] { calls[2]["@impoStruID"], calls[2]["@dwtFielID"], calls[2]["@struFiel"] });
            Assert.Equal(new object[] { 1, "Scrip" }, new[] { calls[3]["@dwtFielID"], calls[3]["@struFiel"] });

            db.Connection.Calls.Clear();
            Assert.True(master.DeleteMasterDetail(9));
            // The delete is a single procedure call followed by a commit.
            Assert.Equal(new[] { "spStockImportStructureDetailDelete", "COMMIT" }, db.CallNames());
            Assert.EndsWith(".spStockImportStructureDetailDelete 9", db.Connection.Calls[0].Text);
            AssertAllInTransaction(db);
        }

        [Fact]
        public void StockImportStructureOfStructTwoSavesNewFieldsAsFDRDUnderTheNewID()
        {
            StandInDb db = new StandInDb();
            // The master save returns the new id 12.
            db.Connection.Output("spStockImportStructureMasterSave", "@impoStruID", 12);
            // A new structure (null id) with StructID 2.
            DataRow structure = StandInDb.Table("ImpoStruID,StruName,ExchType,StructID", null, "FD book", "", 2).Rows[0];

            Assert.True(new StockImportStructureMaster(db.DataLib).SaveMasterDetail(structure, StructureFields()));

            // A new structure has no mappings to clear, and StructID 2 sends the fields to the
            // FDRD detail procedure.
            Assert.Equal(new[] { "spStockImportStructureMasterSave", "spFDRDImportStructureDetailSave", "spFDRDImportStructureDetailSave", "COMMIT" }, db.CallNames());
            // Detail rows use the id returned by the master save.
            Assert.Equal(12, db.Connection.Calls[1]["@impoStruID"]);
        }

        [Fact]
        public void SubBrokerSaveWritesMasterThenDetailUnderItsKeyAndDeletesRemovedRows()
        {
            StandInDb db = new StandInDb();
            db.Connection.Answer("spSubBrokerGetRow", StandInDb.Table("SaleChanID,ChanName,PAN", 5, "Asha", "ABCDE1234F"));
            db.Connection.Answer("spSubBrokerDetailGetRows", StandInDb.Table("SubBrokDetaID,SaleChanID,AMCID,ARNNo,RowStatus", 31, 5, 2, "ARN-1", Original, 32, 5, 3, "ARN-2", Original));
            SubBrokerMaster master = new SubBrokerMaster(db.DataLib);
            DataRow subBroker = master.GetMasterRow(5);
            DataSet detail = master.GetDetailData(5);
            // Marks stored row 32 as Deleted and adds a New row for AMC 4.
            detail.Tables["SubBrokerDetail"].Rows[1]["RowStatus"] = Deleted;
            detail.Tables["SubBrokerDetail"].Rows.Add(0, 5, 4, "ARN-3", New);
            db.Connection.Calls.Clear();

            Assert.True(master.SaveMasterDetail(subBroker, detail));

            // Rows are handled in table order: Original row 31 is resent, row 32 is deleted, and
            // the new row is saved.
            Assert.Equal(new[] { "spSubBrokerSave", "spSubBrokerDetailSave", "spSubBrokerDetailDelete", "spSubBrokerDetailSave", "COMMIT" }, db.CallNames());
            AssertAllInTransaction(db);
            var calls = db.Connection.Calls;
            Assert.Equal(new object[] { "Asha", "ABCDE1234F", 5 }, new[] { calls[0]["@ChanName"], calls[0]["@PAN"], calls[0]["@SaleChanID"] });
            // Detail rows are saved under the master's SaleChanID 5.
            Assert.Equal(new object[] { 31, 2, 5 }, new[] { calls[1]["@SubBrokDetaID"], calls[1]["@AMCID"], calls[1]["@SaleChanID"] });
            Assert.EndsWith(".spSubBrokerDetailDelete 32", calls[2].Text);
            Assert.Equal(new object[] { 0, "ARN-3" }, new[] { calls[3]["@SubBrokDetaID"], calls[3]["@ARNNo"] });

            db.Connection.Calls.Clear();
            Assert.True(master.DeleteMasterDetail(5));
            // The delete is an EXEC of the delete procedure with the sub-broker key.
            Assert.EndsWith(".spSubBrokerDelete 5", db.Connection.Calls[0].Text);
        }

        [Fact]
        public void PrincipalBranchContactReadsByProcessParametersAndSavesBranchWithContacts()
        {
            StandInDb db = new StandInDb();
            db.Connection.Answer("spPrincipalBrokerBranchContactGetRow", StandInDb.Table("BranID,BranName", 3, "Pune"));
            db.Connection.Answer("spPrincipalBrokerBranchContactDetailGetRows", StandInDb.Table("ContID,ContName,RowStatus", 41, "Ravi", Original));
            // Both reads take the branch key from a ProcessParameters bag and send it as @BranID.
            ProcessParameters branch = new ProcessParameters();
            branch.Add("BranID", 3);
            PrincipalBranchContactMaster master = new PrincipalBranchContactMaster(db.DataLib);
            DataRow row = master.GetMasterRow(branch);
            DataSet contacts = master.GetDetailData(branch);
            Assert.Equal(new object[] { 3, 3 }, new[] { db.Connection.Calls[0]["@BranID"], db.Connection.Calls[1]["@BranID"] });
            row["BranName"] = "Pune West";
            // Adds a New contact with id 0 beside the stored one.
            contacts.Tables["branchContactTable"].Rows.Add(0, "Meera", New);
            db.Connection.Calls.Clear();

            Assert.True(master.SaveMasterDetail(row, contacts));

            // Both contacts, the original and the new one, are saved under the branch.
            Assert.Equal(new[] { "spPrincipalBrokerBranchContactSave", "spPrincipalBrokerBranchContactDetailSave", "spPrincipalBrokerBranchContactDetailSave", "COMMIT" }, db.CallNames());
            AssertAllInTransaction(db);
            var calls = db.Connection.Calls;
            // The edited branch name is sent with the branch's key 3.
            Assert.Equal(new object[] { "Pune West", 3 }, new[] { calls[0]["@BranName"], calls[0]["@BranID"] });
            Assert.Equal(new object[] { 41, "Ravi", 3 }, new[] { calls[1]["@ContID"], calls[1]["@ContName"], calls[1]["@BranID"] });
            // The new contact goes out with ContID 0.
            Assert.Equal(new object[] { 0, "Meera" }, new[] { calls[2]["@ContID"], calls[2]["@ContName"] });

            db.Connection.Calls.Clear();
            Assert.True(master.DeleteMasterDetail(3));
            // The branch is deleted by its key in EXEC text.
            Assert.EndsWith(".spPrincipalBrokerBranchContactDelete 3", db.Connection.Calls[0].Text);
        }

        [Fact]
        public void SubBrokerEligibilityReadsTheMonthOfADateThePreviousProcessDateOrAPreviousRecord()
        {
            StandInDb db = new StandInDb();
            db.Connection.Answer("spSubBrokCateEligGetRow", StandInDb.Table("SaleChanID,CateID", 5, 2));
            db.Connection.Answer("spGetSubBrokPrevProcDate", StandInDb.Table("ProcDate", new DateTime(2026, 1, 31)));
            SubBrokCateEligMatser master = new SubBrokCateEligMatser(db.DataLib);

            // A DateTime reads from that date to the last day of its month, with both dates
            // written as dd-MMM-yyyy.
            DataSet month = master.GetDetailData(new DateTime(2026, 2, 10));
            // A string ending in '~PrevDate' selects the previous-process-date read.
            DataSet previous = master.GetDetailData("x~PrevDate");
            // A string ending in '~Reco' passes the part before '~' to the previous-process
            // reconciliation procedure.
            master.GetDetailData("31-Jan-2026~Reco");

            Assert.Equal("SubBrokCateEligTable", month.Tables[0].TableName);
            Assert.Equal(2, month.Tables[0].Rows[0]["CateID"]);
            Assert.Equal(new DateTime(2026, 1, 31), previous.Tables[0].Rows[0]["ProcDate"]);
            var calls = db.Connection.Calls;
            Assert.EndsWith(".spSubBrokCateEligGetRow '10-Feb-2026' , '28-Feb-2026'", calls[0].Text);
            Assert.Equal("spGetSubBrokPrevProcDate", calls[1].Name);
            Assert.EndsWith(".spSubBrokCateEligPrevProcReco '31-Jan-2026'", calls[2].Text);
        }

        [Fact]
        public void SubBrokerLoginLookUpsFollowTheValueParameter()
        {
            StandInDb db = new StandInDb();
            db.Connection.Answer("spGetSubBrokLogiDeta", StandInDb.Table("SaleChanID,UserName", 5, "asha@x.in"));
            SubBrokLoginManagMast master = new SubBrokLoginManagMast(db.DataLib);

            // The Value entry chooses the procedure; this one pages with a page number, page size,
            // where condition and order-by.
            DataSet page = master.GetDetailData(StandInDb.Params("Value", "SubBrokLogiMana", "currentPage", 2, "pageSize", 20, "whereCondition", "ChanName = 'A'", "OrderBy", "ChanName"));
            master.GetDetailData(StandInDb.Params("Value", "GetSBLoginInfo", "SaleChanIDs", "5,6"));
            master.GetDetailData(StandInDb.Params("Value", "ValidateData", "SaleChanIDs", "5"));

            Assert.Equal("asha@x.in", page.Tables[0].Rows[0]["UserName"]);
            Assert.Equal(new[] { "spGetSubBrokLogiDeta", "spGetSBLoginInfo", "spValidateSBLogin" }, db.CallNames());
            // Page and size come first, then order-by, then the where condition, with the
            // condition's quotes doubled.
            Assert.EndsWith(".spGetSubBrokLogiDeta 2,20,'ChanName','ChanName = ''A'''", db.Connection.Calls[0].Text);
            // The other two values pass SaleChanIDs quoted, directly after the procedure name.
            Assert.EndsWith(".spGetSBLoginInfo'5,6'", db.Connection.Calls[1].Text);
            Assert.EndsWith(".spValidateSBLogin'5'", db.Connection.Calls[2].Text);
        }

        [Fact]
        public void SubBrokerLoginSaveCreatesOrSuspendsEachLoginInItsOwnTransactionAndDeletes()
        {
            StandInDb db = new StandInDb();
            DataTable logins = StandInDb.Table("IFAID,EmaiID,SetPassword,ChanName,SubBrokMobNo,SaleChanID,SBUserID,Type",
                77, "asha@x.in", "pw1", "Asha", "98200", "5", "SB5", "N",
                77, "ravi@x.in", "pw2", "Ravi", "98201", "6", "SB6", "N");
            // These column defaults fill IFAID and Type for any row added to the table later.
            logins.Columns["IFAID"].DefaultValue = 77;
            logins.Columns["Type"].DefaultValue = "N";
            DataSet loginSet = StandInDb.Set(("Logins", logins));
            SubBrokLoginManagMast master = new SubBrokLoginManagMast(db.DataLib);

            // The master row's Type column picks the action to run on every login row.
            Assert.True(master.SaveMasterDetail(StandInDb.Table("Type", "CreateLogin").Rows[0], loginSet));

            // Each login gets its own save and commit, so one failed login does not undo the
            // others.
            Assert.Equal(new[] { "spSaveSBLoginDeta", "COMMIT", "spSaveSBLoginDeta", "COMMIT" }, db.CallNames());
            AssertAllInTransaction(db);
            var create = db.Connection.Calls[0];
            // Created logins are sent with IsActive 1. EmaiID goes to @UserName, SetPassword to
            // @Password and ChanName to @FullName.
            Assert.Equal(new object[] { 77, "asha@x.in", "pw1", 1, "Asha", "98200", "5", "SB5", "N" },
                new[] { create["@IFAID"], create["@UserName"], create["@Password"], create["@IsActive"], create["@FullName"], create["@MobiNumb"], create["@SaleChanID"], create["@SBUserID"], create["@Type"] });
            Assert.Equal("SB6", db.Connection.Calls[2]["@SBUserID"]);

            db.Connection.Calls.Clear();
            Assert.True(master.SaveMasterDetail(StandInDb.Table("Type", "SuspendLogin").Rows[0], loginSet));
            Assert.Equal(new[] { "spSuspendSBLogin", "COMMIT", "spSuspendSBLogin", "COMMIT" }, db.CallNames());
            // Suspending a login is keyed by SaleChanID alone.
            Assert.Equal(new object[] { "5", "6" }, db.Connection.CallsTo("spSuspendSBLogin").ConvertAll(call => call["@SaleChanID"]).ToArray());

            // A login that is not saved stops the run and is undone; a type with nothing to do saves nothing.
            db.Connection.Calls.Clear();
            // The two suspend calls report 1 row and then 0 rows.
            db.Connection.Affected("spSuspendSBLogin", 1, 0);
            Assert.False(master.SaveMasterDetail(StandInDb.Table("Type", "SuspendLogin").Rows[0], loginSet));
            // Only the first login's commit stands, and the save reports false.
            Assert.Equal(new[] { "spSuspendSBLogin", "COMMIT", "spSuspendSBLogin", "ROLLBACK" }, db.CallNames());
            Assert.False(master.SaveMasterDetail(StandInDb.Table("Type", "UpdatePasswd").Rows[0], loginSet));
            // The count stays at the four calls of the previous run.
            Assert.Equal(4, db.Connection.Calls.Count);

            db.Connection.Calls.Clear();
            // The delete by sale channel 5 runs the brokerage plan delete in its own transaction.
            Assert.True(master.DeleteMasterDetail(5));
            Assert.Equal(new[] { "spDeleteBrokeragePlanDetails", "COMMIT" }, db.CallNames());
            Assert.EndsWith(".spDeleteBrokeragePlanDetails 5", db.Connection.Calls[0].Text);
        }
    }
}

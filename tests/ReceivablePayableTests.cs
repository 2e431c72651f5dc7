using System;
using System.Data;
using System.Linq;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF;
using Bralerio.Shared;
using Xunit;

namespace SQLServerDAL.Tests
{
    public class ReceivablePayableTests
    {
        /// <summary>
        /// Shared period used both in the rows that are saved and in the expected procedure text,
        /// where these dates appear as '01/Apr/2026' and '30/Sep/2026'.
        /// </summary>
        private static readonly DateTime From = new DateTime(2026, 4, 1), To = new DateTime(2026, 9, 30);

        /// <summary>The calls made, by name, each in the transaction (COMMIT and ROLLBACK included).</summary>
        private static void AssertCallsInTransaction(StandInDb db, params string[] names)
        {
            Assert.Equal(names, db.CallNames());
            // Every recorded call, including the closing COMMIT or ROLLBACK, must be inside the
            // transaction; the call name is the failure message.
            Assert.All(db.Connection.Calls, call => Assert.True(call.InTransaction, call.Name));
        }

        /// <summary>The text of each call after the database and owner, e.g. "spX 1,'a'".</summary>
        private static string[] Texts(StandInDb db)
        {
            // Drops everything up to and including ".dbo." (five characters), so expectations do
            // not depend on the database name: "db.dbo.spX 1" becomes "spX 1". Each text is
            // expected to contain ".dbo."; if it does not, IndexOf gives -1 and only the first
            // four characters are dropped.
            return db.Connection.Calls.ConvertAll(call => call.Text.Substring(call.Text.IndexOf(".dbo.") + 5)).ToArray();
        }

        /// <summary>
        /// A refusal must surface as the application exception whose Errors messages match in
        /// order, and only the master save procedure may have run before ROLLBACK, so no detail
        /// procedure is reached.
        /// </summary>
        private static void AssertRefused(StandInDb db, string procedure, Action save, params string[] messages)
        {
            var error = Assert.Throws<Bralerio.AppServices.Exception.Exception>(save);
            Assert.Equal(messages, error.Errors.ConvertAll(e => e.Message).ToArray());
            Assert.Equal(new[] { procedure, "ROLLBACK" }, db.CallNames());
        }

        // 1. Upfront receivable and brokerage structures

        [Fact]
        public void UpfrontReceivableReadsRunTheProcedureChosenByValueAndNameTheirTables()
        {
            StandInDb db = new StandInDb();
            DataTable one = StandInDb.Table("A", 1);
            // One master row with BrokStrucID 3 and AMCID 2, so GetMasterRow(3) can be checked by
            // its AMCID.
            db.Connection.Answer("spUpfrontReceivableGetRow", StandInDb.Table("BrokStrucID,AMCID", 3, 2));
            // Five one-column tables, so GetStructData can be checked by the five names it gives
            // them.
            db.Connection.Answer("spGetBrokerageStrucDetails", one, one, one, one, one);
            db.Connection.Answer("spGetBrokUpfrontRecoReport", one, one);
            db.Connection.Answer("spGetBrokTrailRecoReport", one, one);
            UpfrontReceivableMaster master = new UpfrontReceivableMaster(db.DataLib);
            // Paging arguments shared by the list and report reads. OrderBy holds a quote to show
            // it is escaped as 'Fund''s' in the text. WhereCondition is sent as the
            // @WhereCondition parameter rather than written into the text.
            object[] page = { "currentPage", 2, "pageSize", 20, "isPaging", 1, "OrderBy", "Fund's", "WhereCondition", "FundName = 'Equity'" };

            // The key column name reaches the procedure in brackets, as '[Name]'.
            master.GetMasterKeyData("Name");
            Assert.Equal(2, master.GetMasterRow(3)["AMCID"]);
            // The "Value" entry selects the procedure: GetStructData runs
            // spGetBrokerageStrucDetails with the structID.
            DataSet structure = master.GetDetailData(StandInDb.Params("Value", "GetStructData", "structID", 3));
            Assert.Equal(new[] { "UMBrokStruMast", "UMBrokStruRateMast", "UMBrokRateScheMapp", "UMBrokStruTranTypeMapp", "UMBrokStruARNMapp" },
                new[] { structure.Tables[0].TableName, structure.Tables[1].TableName, structure.Tables[2].TableName, structure.Tables[3].TableName, structure.Tables[4].TableName });
            // GetBrokStructListView runs spGetBrokStrucListView, whose name differs from the
            // value.
            master.GetDetailData(StandInDb.Params(new object[] { "Value", "GetBrokStructListView" }.Concat(page).ToArray()));
            master.GetDetailData(StandInDb.Params(new object[] { "Value", "GetSubBrokToSendStruct" }.Concat(page).ToArray()));
            // An empty WhereCondition is still sent as @WhereCondition, with the value "".
            master.GetDetailData(StandInDb.Params("Value", "GetSubBrokDeta", "PeriFrom", From, "WhereCondition", ""));
            master.GetDetailData(StandInDb.Params("Value", "GetStrucDetaForRateCard", "structID", 3));
            master.GetDetailData(StandInDb.Params("Value", "GetPayaRate", "PeriFrom", From, "PeriTo", To, "AMCID", 2, "Category", 1, "FundCate", 4, "SaleChanID", 5, "RateFor", "U", "FundOrClassID", 21));
            // ValidateData runs spValidateBrokerageStruc. The expected text carries eight values,
            // and the amount range and TranType given here do not appear in it.
            master.GetDetailData(StandInDb.Params("Value", "ValidateData", "TransFrom", From, "TransTo", To, "AMCID", 2, "DistID", "7", "FundID", "21,22", "IsFundID", 1, "StruBy", 1, "IsAdditional", 0,
                "TranAmouFrom", 0m, "TranAmouTo", 500000m, "TranType", "1"));
            // The report reads put the period first and then page, size and OrderBy without
            // isPaging; their two tables are named for outstanding data and the record count.
            DataSet upfront = master.GetDetailData(StandInDb.Params(new object[] { "Value", "GetBrokUpfrontRecoReport", "TransFrom", From, "TransTo", To }.Concat(page).ToArray()));
            // The trail report takes the same arguments plus OnBasis as the last value.
            DataSet trail = master.GetDetailData(StandInDb.Params(new object[] { "Value", "GetBrokTrailRecoReport", "TransFrom", From, "TransTo", To, "OnBasis", 1 }.Concat(page).ToArray()));
            Assert.Equal(new[] { "dtUpfrontOutstandingData", "dtRecordCount", "dtTrailOutstandingData", "dtRecordCount" },
                new[] { upfront.Tables[0].TableName, upfront.Tables[1].TableName, trail.Tables[0].TableName, trail.Tables[1].TableName });
            // Neither period read takes parameters. The upfront one ends in a bare space, while
            // the trail one sends 0.
            master.GetDetailData(StandInDb.Params("Value", "GetBrokUpfrOutstandingPeriod"));
            master.GetDetailData(StandInDb.Params("Value", "GetBrokTraiOutstandingPeriod"));

            // Compared as exact strings, so the extra spaces after the two report procedure names
            // and the trailing space are part of the expectation.
            Assert.Equal(new[]
            {
                "spUpfrontReceivableGetKeyRows '[Name]'",
                "spUpfrontReceivableGetRow 3",
                "spGetBrokerageStrucDetails 3",
                "spGetBrokStrucListView 2,20,1,'Fund''s',@WhereCondition",
                "spGetSubBrokToSendStruct 2,20,1,'Fund''s',@WhereCondition",
                "spGetSubBrokDeta @WhereCondition,'01/Apr/2026'",
                "spGetStrucDetaForRateCard 3",
                "spGetPayaRate '01/Apr/2026','30/Sep/2026',2,1,4,5,'U',21",
                "spValidateBrokerageStruc '01/Apr/2026','30/Sep/2026',2,'7','21,22',1,1,0",
                "spGetBrokUpfrontRecoReport  '01/Apr/2026','30/Sep/2026',2,20,'Fund''s',@WhereCondition",
                "spGetBrokTrailRecoReport   '01/Apr/2026','30/Sep/2026',2,20,'Fund''s',@WhereCondition,1",
                "spBrokUpfrOutstandingPeriod ",
                "spBrokTraiOutstandingPeriod 0",
            }, Texts(db));
            // Five calls carry @WhereCondition, in the order list view, send-struct, sub-broker
            // details (empty), upfront report and trail report.
            Assert.Equal(new object[] { "FundName = 'Equity'", "FundName = 'Equity'", "", "FundName = 'Equity'", "FundName = 'Equity'" },
                db.Connection.Calls.Where(call => call.Parameters.ContainsKey("@WhereCondition")).Select(call => call["@WhereCondition"]));
        }

        [Fact]
        public void UpfrontReceivableSaveReplacesStructureThenSavesRatesMappingsAndRemovals()
        {
            StandInDb db = new StandInDb();
            db.Connection.Output("spBrokerageStructSave", "@BrokStrucID", 40);
            db.Connection.Output("spBrokerageRateSave", "@BrokRateID", 70);
            // Rate row 5 has two scheme mappings, (5, 21, 0) and (6, 22, 0), but only the one
            // whose BrokRateID matches a rate row is saved. The Removed rows, one "Scheme" and one
            // "Class", each become a delete call.
            DataSet structure = StandInDb.Set(
                ("UMBrokStruMast", StandInDb.Table("BrokStrucID,DistID,StruBy,AMCID,PeriFrom,PeriTo,TranAmouFrom,TranAmouTo,IsAdditional,ShortRemark,Notes",
                    12, 7, 1, 2, From, To, 0m, 500000m, 0, "NFO", "")),
                ("UMBrokStruRateMast", StandInDb.Table("BrokRateID,RateApplTo,Clawback,UpfrRate,TraiYear1,TraiYear2,TraiYear3,TraiYear4,B15Ince",
                    5, "S", 1, 1.5m, 0.5m, 0.5m, 0.4m, 0.4m, 0.25m)),
                ("UMBrokRateScheMapp", StandInDb.Table("BrokRateID,FundID,FundClasID", 5, 21, 0, 6, 22, 0)),
                ("UMBrokStruTranTypeMapp", StandInDb.Table("TranTypeID", 1, 2)),
                ("UMBrokStruARNMapp", StandInDb.Table("ARN", 7)),
                ("Removed", StandInDb.Table("StructID,AppliesTo,fundId,BrokRateID", 12, "Scheme", 23, 5, 12, "Class", 3, 5)));

            // The master row passed is the first row of the structure's own master table.
            Assert.True(new UpfrontReceivableMaster(db.DataLib).SaveMasterDetail(structure.Tables[0].Rows[0], structure));

            // The old details are deleted first, under the row's ID 12. Then come the structure,
            // rate, mapping and two transaction-type saves, and the removals go last.
            string[] save = { "spDeleteBrokerageStrucDetails", "spBrokerageStructSave", "spBrokerageRateSave", "spBrokerageFundSchemeSave",
                "spBrokerageTranTypeSave", "spBrokerageTranTypeSave", "spDeleteBrokerageFundScheme", "spDeleteBrokerageFundScheme" };
            AssertCallsInTransaction(db, save.Append("COMMIT").ToArray());
            var calls = db.Connection.Calls;
            // The delete uses the incoming ID 12, while the later saves use 40 from the output
            // parameter.
            Assert.Equal(12, calls[0]["@BrokStrucID"]);
            Assert.Equal(new object[] { 7, 1, 2, From, 500000m, 40 }, new[] { calls[1]["@ARN"], calls[1]["@StruBy"], calls[1]["@AMCID"], calls[1]["@PeriFrom"], calls[1]["@TranAmouTo"], calls[1]["@BrokStrucID"] });
            Assert.Equal(new object[] { 40, "S", 1.5m, 0.25m }, new[] { calls[2]["@BrokStrucID"], calls[2]["@RateApplTo"], calls[2]["@UpfrRate"], calls[2]["@B15Ince"] });
            // The mapping row with rate 5 is saved under the new rate ID 70. The row with rate 6
            // has no matching rate row and produces no call.
            Assert.Equal(new object[] { 70, 21, 0 }, new[] { calls[3]["@BrokRateID"], calls[3]["@FundID"], calls[3]["@FundClasID"] });
            Assert.Equal(new object[] { 40, 1, 40, 2 }, new[] { calls[4]["@BrokStrucID"], calls[4]["@TranType"], calls[5]["@BrokStrucID"], calls[5]["@TranType"] });
            // The removals keep the old structure ID 12 and the removed row's BrokRateID 5, not
            // the new IDs. A "Scheme" row sends its fundId as @FundID with @FundClasID 0.
            Assert.Equal(new object[] { 12, 23, 0, 5 }, new[] { calls[6]["@BrokStrucID"], calls[6]["@FundID"], calls[6]["@FundClasID"], calls[6]["@BrokRateID"] });
            // A "Class" row sends the same value as @FundClasID instead, with @FundID 0.
            Assert.Equal(new object[] { 0, 3 }, new[] { calls[7]["@FundID"], calls[7]["@FundClasID"] });

            // Clears the recorded calls so the delete below is checked on its own.
            db.Connection.Calls.Clear();
            Assert.True(new UpfrontReceivableMaster(db.DataLib).DeleteMasterDetail(12));
            AssertCallsInTransaction(db, "spDeleteBrokerageStrucDetails", "COMMIT");

            // A save that a procedure reports as failed keeps the old structure: nothing is committed.
            db = new StandInDb();
            // Here the last procedure in the save answers 0. All eight procedures still run, and
            // the save then returns false instead of throwing.
            db.Connection.Affected("spDeleteBrokerageFundScheme", 0);
            Assert.False(new UpfrontReceivableMaster(db.DataLib).SaveMasterDetail(structure.Tables[0].Rows[0], structure));
            AssertCallsInTransaction(db, save.Append("ROLLBACK").ToArray());
        }

        // 2. Upfront payable

        private static DataRow UpfrontPayableRow(object id, int applyOn)
        {
            // The row holds both FUNDID 21 and FUNDSUBCATEID 8, so the tests can show that applyOn
            // picks one: 0 sends the fund and 1 sends the sub-category, with the other as DBNull.
            return StandInDb.Table("UpfrBrokPayaID,AMCID,APPLYON,FUNDID,FUNDSUBCATEID,SaleChanGrouID,WithEffeFrom,CalcOn,ModiBy,BrokType,BrokOn,UseCrit",
                id, 2, applyOn, 21, 8, 1, From, 1, 99, 1, 2, 0).Rows[0];
        }

        private static DataSet UpfrontPayableDetail()
        {
            // Two rate slabs: type 1 from 0 to 50000 at 1.25, and type 2 from 50000 with end 0 at
            // 1.
            return StandInDb.Set(("UpfrontPayableDetail", StandInDb.Table("TranTypeID,StarApplAmou,EndApplAmou,BrokRate", 1, 0m, 50000m, 1.25m, 2, 50000m, 0m, 1m)));
        }

        [Fact]
        public void UpfrontPayableNewOnFundSavesMasterThenRateSlabs()
        {
            StandInDb db = new StandInDb();
            // The new payable ID 15 comes back as output and keys both slab saves.
            db.Connection.Output("spUpfrontPayableSave", "@upfrBrokPayaID", 15);

            Assert.True(new UpfrontPayableMaster(db.DataLib).SaveMasterDetail(UpfrontPayableRow(DBNull.Value, 0), UpfrontPayableDetail()));

            AssertCallsInTransaction(db, "spUpfrontPayableSave", "spUpfrontPayableDetailSave", "spUpfrontPayableDetailSave", "COMMIT");
            var calls = db.Connection.Calls;
            Assert.Equal(new object[] { 2, 0, 21, DBNull.Value, 1, From, 99, 2 },
                new[] { calls[0]["@amcID"], calls[0]["@applyOn"], calls[0]["@fundID"], calls[0]["@fundSubCateID"], calls[0]["@saleChanGrouID"], calls[0]["@effFrom"], calls[0]["@modiBy"], calls[0]["@brokOn"] });
            Assert.Equal(new object[] { 15, 1, 1.25m }, new[] { calls[1]["@UpfrBrokPayaID"], calls[1]["@TranTypeID"], calls[1]["@BrokRate"] });
            Assert.Equal(new object[] { 15, 2, 50000m }, new[] { calls[2]["@UpfrBrokPayaID"], calls[2]["@TranTypeID"], calls[2]["@StarApplAmou"] });

            // A save procedure that reports no rows and no message still saves the slabs, as the trail payable does.
            db = new StandInDb();
            // Unlike the brokerage structure, where an answer of 0 makes the save return false,
            // this answer of 0 still commits.
            db.Connection.Affected("spUpfrontPayableSave", 0);
            Assert.True(new UpfrontPayableMaster(db.DataLib).SaveMasterDetail(UpfrontPayableRow(DBNull.Value, 0), UpfrontPayableDetail()));
            AssertCallsInTransaction(db, "spUpfrontPayableSave", "spUpfrontPayableDetailSave", "spUpfrontPayableDetailSave", "COMMIT");
        }

        [Fact]
        public void UpfrontPayableOnSubCategorySendsSubCategoryAndReplacesSlabsOfExistingPayable()
        {
            StandInDb db = new StandInDb();

            // No output is scripted, so the ID that keys the delete and the saves is the row's own
            // 15.
            Assert.True(new UpfrontPayableMaster(db.DataLib).SaveMasterDetail(UpfrontPayableRow(15, 1), UpfrontPayableDetail()));

            AssertCallsInTransaction(db, "spUpfrontPayableSave", "spUpfrontPayableDetailDelete", "spUpfrontPayableDetailSave", "spUpfrontPayableDetailSave", "COMMIT");
            Assert.Equal(new object[] { 15, DBNull.Value, 8 }, new[] { db.Connection.Calls[0]["@upfrBrokPayaID"], db.Connection.Calls[0]["@fundID"], db.Connection.Calls[0]["@fundSubCateID"] });
            Assert.EndsWith("spUpfrontPayableDetailDelete 15", db.Connection.Calls[1].Text);
        }

        [Fact]
        public void UpfrontPayableMessageRefusesSave()
        {
            StandInDb db = new StandInDb();
            // A non-empty @message from the save procedure refuses the save before any slab is
            // touched.
            db.Connection.Output("spUpfrontPayableSave", "@message", "Payable already exists.");

            AssertRefused(db, "spUpfrontPayableSave", () => new UpfrontPayableMaster(db.DataLib).SaveMasterDetail(UpfrontPayableRow(DBNull.Value, 0), UpfrontPayableDetail()), "Payable already exists.");
        }

        // 3. Trail payable

        private static DataRow TrailPayableRow(object id, int applyOn)
        {
            return StandInDb.Table("TraiCommPayaID,AMCID,ApplyOn,FundID,FundSubCateID,SaleChanGrouID,WithEffeFrom,ModiBy", id, 2, applyOn, 21, 8, 1, From, 99).Rows[0];
        }

        private static DataSet TrailDetail(string table)
        {
            // Three slabs; the second has ToUnit 0. AcceptChanges comes first so that Delete marks
            // the third row as Deleted instead of removing an Added row outright, which tests that
            // deleted rows are skipped.
            DataTable slabs = StandInDb.Table("TranTypeID,PeriUnit,FromUnit,ToUnit,BrokRate", 1, "Y", 0, 12, 0.5m, 1, "Y", 12, 0, 0.4m, 2, "Y", 0, 0, 0.1m);
            slabs.AcceptChanges();
            slabs.Rows[2].Delete();
            return StandInDb.Set((table, slabs));
        }

        [Fact]
        public void TrailPayableOnFundSavesMasterThenReplacesLiveSlabsWithZeroToUnitAsOpen()
        {
            StandInDb db = new StandInDb();
            // New trail payable ID 16, used for the detail delete and the slab saves.
            db.Connection.Output("spTrailPayableSave", "@trailCommPayaID", 16);

            // Unlike the upfront payable, the trail payable deletes old slabs even when the
            // payable is new.
            Assert.True(new TrailPayableMaster(db.DataLib).SaveMasterDetail(TrailPayableRow(DBNull.Value, 0), TrailDetail("TrailPayableData")));

            AssertCallsInTransaction(db, "spTrailPayableSave", "spTrailPayableDetailDelete", "spTrailPayableDetailSave", "spTrailPayableDetailSave", "COMMIT");
            var calls = db.Connection.Calls;
            Assert.Equal(new object[] { 2, 0, 21, DBNull.Value, From, 99 },
                new[] { calls[0]["@amcID"], calls[0]["@applyOn"], calls[0]["@fundID"], calls[0]["@fundSubCateID"], calls[0]["@withEffeFrom"], calls[0]["@userID"] });
            Assert.EndsWith("spTrailPayableDetailDelete 16", calls[1].Text);
            Assert.Equal(new object[] { 16, 1, "Y", 0, 12, 0.5m }, new[] { calls[2]["@traiCommPayaID"], calls[2]["@tranTypeID"], calls[2]["@periUnit"], calls[2]["@fromUnit"], calls[2]["@toUnit"], calls[2]["@brokerageRate"] });
            // A ToUnit of 0 is sent as DBNull, so the slab running from 12 with no end is
            // open-ended; the first slab's ToUnit 12 is sent as it is.
            Assert.Equal(new object[] { 12, DBNull.Value }, new[] { calls[3]["@fromUnit"], calls[3]["@toUnit"] });
        }

        [Fact]
        public void TrailPayableOnSubCategorySendsSubCategoryAndMessageRefusesSave()
        {
            StandInDb db = new StandInDb();
            // The row has ID 16 and applyOn 1 with no output scripted, so the sub-category 8 is
            // sent and the fund goes as DBNull.
            Assert.True(new TrailPayableMaster(db.DataLib).SaveMasterDetail(TrailPayableRow(16, 1), TrailDetail("TrailPayableData")));
            Assert.Equal(new object[] { 16, DBNull.Value, 8 }, new[] { db.Connection.Calls[0]["@trailCommPayaID"], db.Connection.Calls[0]["@fundID"], db.Connection.Calls[0]["@fundSubCateID"] });

            db = new StandInDb();
            db.Connection.Output("spTrailPayableSave", "@message", "Trail payable already exists.");
            AssertRefused(db, "spTrailPayableSave", () => new TrailPayableMaster(db.DataLib).SaveMasterDetail(TrailPayableRow(DBNull.Value, 0), TrailDetail("TrailPayableData")), "Trail payable already exists.");
        }

        // 4. Trail receivable

        private static DataRow TrailReceivableRow()
        {
            // Has no applyOn column; the fund, Offerer and OffeID are sent directly.
            return StandInDb.Table("TraiCommReceID,FundID,Offerer,OffeID,WithEffeFrom,ModiBy", DBNull.Value, 21, 1, 2, From, 99).Rows[0];
        }

        [Fact]
        public void TrailReceivableSavesMasterThenReplacesLiveSlabs()
        {
            StandInDb db = new StandInDb();
            // New trail receivable ID 17 keys the detail delete and the slab saves.
            db.Connection.Output("spTrailReceivableSave", "@traiCommReceID", 17);

            Assert.True(new TrailReceivableMaster(db.DataLib).SaveMasterDetail(TrailReceivableRow(), TrailDetail("TrailReceivableData")));

            AssertCallsInTransaction(db, "spTrailReceivableSave", "spTrailReceivableDetailDelete", "spTrailReceivableDetailSave", "spTrailReceivableDetailSave", "COMMIT");
            var calls = db.Connection.Calls;
            Assert.Equal(new object[] { 21, 1, 2, From, 99 }, new[] { calls[0]["@fundID"], calls[0]["@Offerer"], calls[0]["@OffeID"], calls[0]["@WithEffeFrom"], calls[0]["@userID"] });
            Assert.EndsWith("spTrailReceivableDetailDelete 17", calls[1].Text);
            // The receivable sends @tranTypeID as DBNull even though the slab has TranTypeID 1.
            Assert.Equal(new object[] { 17, DBNull.Value, "Y", 0, 12, 0.5m }, new[] { calls[2]["@traiCommReceID"], calls[2]["@tranTypeID"], calls[2]["@periUnit"], calls[2]["@fromUnit"], calls[2]["@toUnit"], calls[2]["@brokerageRate"] });
            // Unlike the trail payable, the receivable sends a ToUnit of 0 as 0.
            Assert.Equal(new object[] { 12, 0, 0.4m }, new[] { calls[3]["@fromUnit"], calls[3]["@toUnit"], calls[3]["@brokerageRate"] });
        }

        [Fact]
        public void TrailReceivableMessageRefusesSave()
        {
            StandInDb db = new StandInDb();
            db.Connection.Output("spTrailReceivableSave", "@message", "Trail receivable already exists.");

            AssertRefused(db, "spTrailReceivableSave", () => new TrailReceivableMaster(db.DataLib).SaveMasterDetail(TrailReceivableRow(), TrailDetail("TrailReceivableData")), "Trail receivable already exists.");
        }

        // 5. Incentive competitions and 6. their payables

        private static DataTable Rewards()
        {
            // Three reward bands. AcceptChanges lets the Delete on the third row leave it marked
            // Deleted, so only the Watch and Trip bands are saved.
            DataTable rewards = StandInDb.Table("InceFrom,InceTo,Incentive,RewaDesc", 10, 19, 2000m, "Watch", 20, 0, 5000m, "Trip", 1, 9, 500m, "Pen");
            rewards.AcceptChanges();
            rewards.Rows[2].Delete();
            return rewards;
        }

        private static DataRow CompetitionRow(string extraColumns, params object[] extraValues)
        {
            // The columns common to competitions and their payables, with the master-specific
            // columns and values appended after ModiBy.
            return StandInDb.Table("ScheTitl,ShorName,StarDate,EndDate,Basis,RewaInceType,RewaInceUnit,MiniApplSize,MiniMobiAmou,CalcOn,ModiBy," + extraColumns,
                new object[] { "Monsoon Drive", "MD", From, To, 1, 1, 2, 5, 10000, 1, 99 }.Concat(extraValues).ToArray()).Rows[0];
        }

        [Fact]
        public void IncentiveCompetitionSavesMasterThenCheckedFundsAndLiveRewards()
        {
            StandInDb db = new StandInDb();
            db.Connection.Output("spIncentiveCompetitionsSave", "@InceID", 18);
            // Fund 21 is checked and fund 22 is not, so only 21 should produce a save.
            DataSet detail = StandInDb.Set(("participateFundTable", StandInDb.Table("FundID,IsCheck", 21, 1, 22, 0)), ("rewardTable", Rewards()));

            // A DBNull InceID is a new competition, with AvaiFrom 1 and AvaiFromID 4.
            Assert.True(new IncentiveCompetitionsMaster(db.DataLib).SaveMasterDetail(CompetitionRow("InceID,AvaiFrom,AvaiFromID", DBNull.Value, 1, 4), detail));

            // Each detail table is cleared with a delete under the new ID 18 before its live rows
            // are saved: funds first, then rewards.
            AssertCallsInTransaction(db, "spIncentiveCompetitionsSave", "spIncentiveCompetitionsDetail1Delete", "spIncentiveCompetitionsDetail1Save",
                "spIncentiveCompetitionsDetail2Delete", "spIncentiveCompetitionsDetail2Save", "spIncentiveCompetitionsDetail2Save", "COMMIT");
            var calls = db.Connection.Calls;
            Assert.Equal(new object[] { "Monsoon Drive", From, To, 1, 4, 99 }, new[] { calls[0]["@ScheTitl"], calls[0]["@StarDate"], calls[0]["@EndDate"], calls[0]["@AvaiFrom"], calls[0]["@AvaiFromID"], calls[0]["@ModiBy"] });
            Assert.EndsWith("spIncentiveCompetitionsDetail1Delete 18", calls[1].Text);
            Assert.Equal(new object[] { 18, 21 }, new[] { calls[2]["@InceID"], calls[2]["@FundID"] });
            Assert.EndsWith("spIncentiveCompetitionsDetail2Delete 18", calls[3].Text);
            Assert.Equal(new object[] { 18, 10, 19, 2000m, "Watch" }, new[] { calls[4]["@InceID"], calls[4]["@InceFrom"], calls[4]["@InceTo"], calls[4]["@Incentive"], calls[4]["@RewaDesc"] });
            Assert.Equal("Trip", calls[5]["@RewaDesc"]);
        }

        [Fact]
        public void IncentiveCompetitionMessagesRefuseSave()
        {
            StandInDb db = new StandInDb();
            // Both message outputs are set; the expected messages keep the order @message, then
            // @messageScheTitle.
            db.Connection.Output("spIncentiveCompetitionsSave", "@message", "Period overlaps.");
            db.Connection.Output("spIncentiveCompetitionsSave", "@messageScheTitle", "Title already exists.");

            // An empty DataSet is enough because the refusal stops the save before any detail
            // table is read.
            AssertRefused(db, "spIncentiveCompetitionsSave", () => new IncentiveCompetitionsMaster(db.DataLib).SaveMasterDetail(CompetitionRow("InceID,AvaiFrom,AvaiFromID", DBNull.Value, 1, 4), new DataSet()),
                "Period overlaps.", "Title already exists.");
        }

        private static DataSet PayablesDetail()
        {
            // Adds the sub-category table (8 checked, 9 not) and the sales channel table (3
            // selected, 4 not) to the funds and rewards.
            return StandInDb.Set(
                ("participateFundTable", StandInDb.Table("FundID,IsCheck", 21, 1, 22, 0)),
                ("rewardTable", Rewards()),
                ("SubCategoryTable", StandInDb.Table("FundSubCateID,IsCheck", 8, 1, 9, 0)),
                ("SalesChannelTable", StandInDb.Table("LookUpID,Select", 3, 1, 4, 0)));
        }

        [Fact]
        public void IncentivePayableOnFundsSavesCheckedFundsRewardsAndSalesChannelGroupsWhenAvailableToGroups()
        {
            StandInDb db = new StandInDb();
            db.Connection.Output("spIncentiveCompPayablesSave", "@IncePayaID", 19);

            // PartLeve 0 saves the checked funds, and AvaiTo 1 adds the sales channel groups.
            Assert.True(new IncentiveCompPayablesMaster(db.DataLib).SaveMasterDetail(CompetitionRow("IncePayaID,PartLeve,AvaiTo", DBNull.Value, 0, 1), PayablesDetail()));

            AssertCallsInTransaction(db, "spIncentiveCompPayablesSave", "spIncentiveCompPayablesDetail1Delete", "spIncentiveCompPayablesDetail1Save", "spIncentiveCompPayablesDetail2Delete",
                "spIncentiveCompPayablesDetail2Save", "spIncentiveCompPayablesDetail2Save", "spIncentiveCompPayablesDetail3Delete", "spIncentiveCompPayablesDetail3Save", "COMMIT");
            var calls = db.Connection.Calls;
            Assert.Equal(new object[] { "Monsoon Drive", 0, 1, 99 }, new[] { calls[0]["@ScheTitl"], calls[0]["@PartLeve"], calls[0]["@AvaiTo"], calls[0]["@ModiBy"] });
            Assert.EndsWith("spIncentiveCompPayablesDetail1Delete 19", calls[1].Text);
            // At fund level @FundSubCateID is DBNull.
            Assert.Equal(new object[] { 19, 21, DBNull.Value }, new[] { calls[2]["@IncePayaID"], calls[2]["@FundID"], calls[2]["@FundSubCateID"] });
            // Checks the first reward save and the description of the second one together.
            Assert.Equal(new object[] { 19, 10, 2000m, "Trip" }, new[] { calls[4]["@IncePayaID"], calls[4]["@InceFrom"], calls[4]["@Incentive"], calls[5]["@RewaDesc"] });
            Assert.EndsWith("spIncentiveCompPayablesDetail3Delete 19", calls[6].Text);
            Assert.Equal(new object[] { 19, 3 }, new[] { calls[7]["@IncePayaID"], calls[7]["@SaleChanGrouID"] });
        }

        [Fact]
        public void IncentivePayableOnSubCategoriesSavesCheckedSubCategoriesAndNoGroupsUnlessAvailableToGroups()
        {
            StandInDb db = new StandInDb();

            // An existing payable 19 with PartLeve 1 and AvaiTo 0.
            Assert.True(new IncentiveCompPayablesMaster(db.DataLib).SaveMasterDetail(CompetitionRow("IncePayaID,PartLeve,AvaiTo", 19, 1, 0), PayablesDetail()));

            // Detail3Delete still runs, but with AvaiTo 0 no group is saved.
            AssertCallsInTransaction(db, "spIncentiveCompPayablesSave", "spIncentiveCompPayablesDetail1Delete", "spIncentiveCompPayablesDetail1Save", "spIncentiveCompPayablesDetail2Delete",
                "spIncentiveCompPayablesDetail2Save", "spIncentiveCompPayablesDetail2Save", "spIncentiveCompPayablesDetail3Delete", "COMMIT");
            // At sub-category level the checked sub-category 8 is sent and @FundID is DBNull.
            Assert.Equal(new object[] { 19, DBNull.Value, 8 }, new[] { db.Connection.Calls[2]["@IncePayaID"], db.Connection.Calls[2]["@FundID"], db.Connection.Calls[2]["@FundSubCateID"] });
        }

        [Fact]
        public void IncentivePayableMessagesRefuseSave()
        {
            StandInDb db = new StandInDb();
            // Only the title message is set, so exactly one message is expected.
            db.Connection.Output("spIncentiveCompPayablesSave", "@messageScheTitle", "Title already exists.");

            AssertRefused(db, "spIncentiveCompPayablesSave", () => new IncentiveCompPayablesMaster(db.DataLib).SaveMasterDetail(CompetitionRow("IncePayaID,PartLeve,AvaiTo", DBNull.Value, 0, 0), PayablesDetail()),
                "Title already exists.");
        }
    }
}

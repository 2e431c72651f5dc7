/*
 * Exercises the insurance-side master classes (commission rates, products, cash-flow rules, family
 * and medical history, insurer branches and import file structures) against a db whose connection
 * records every command and answers with results registered beforehand. Each test registers
 * answers and output parameters, drives the get methods and then SaveMasterDetail or
 * DeleteMasterDetail, and checks the recorded call sequence, its parameters and its SQL text.
 * Calls() checks the order of the recorded calls, InTransaction() checks that a range of them ran
 * inside the transaction, and Row() and RateRow() build input rows. Tests clear the recorded calls
 * between phases, so the indexes they check count from the start of the phase under test.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF;
using Bralerio.Shared.VMGold;
using SqlServerStandIn;
using Xunit;

namespace SQLServerDAL.Tests
{
    public class InsuranceMasterTests
    {
        /// <summary>
        /// Wef is the wefDate of the rate under test. NoEnd is the open-ended end date, which the
        /// tests expect in SQL text and parameters formatted as dd/MMM/yyyy.
        /// </summary>
        private static readonly DateTime Wef = new DateTime(2026, 4, 1), NoEnd = new DateTime(2079, 6, 6);

        /// <summary>One row of the columns; the values fill the first columns, the rest are DBNull.</summary>
        private static DataRow Row(string columns, params object[] values)
        {
            // Sizing the array by the number of columns leaves every cell not covered by values
            // null, and the summary says those cells end up DBNull. Passing more values than there
            // are columns makes CopyTo throw.
            object[] cells = new object[columns.Split(',').Length];
            values.CopyTo(cells, 0);
            // The returned row stays attached to its table, so a caller can pass RateRow(9).Table
            // on as an answer.
            return StandInDb.Table(columns, cells).Rows[0];
        }

        /// <summary>Asserts the calls in order, each by its procedure name or a plain statement by the start of its text.</summary>
        private static Call[] Calls(StandInDb db, params string[] expected)
        {
            // Takes a snapshot of every call recorded since the last Clear, in the order the calls
            // were issued.
            Call[] calls = db.Connection.Calls.ToArray();
            // Each actual call maps to the expected string when its text starts with that string,
            // and otherwise to its own name. A mismatch therefore shows the real call in the
            // failure, and an extra or missing call fails on length. For example, 'Select
            // Count(CommId)' matches a plain statement by prefix, while 'spCommissionSave' matches
            // by name.
            Assert.Equal(expected, calls.Select((call, i) => i < expected.Length && call.Text.StartsWith(expected[i]) ? expected[i] : call.Name));
            return calls;
        }

        /// <summary>
        /// from and to are both inclusive indexes into calls.
        /// </summary>
        private static void InTransaction(Call[] calls, int from, int to)
        {
            // The text of each call serves as the failure message, so the offending command is
            // visible.
            for (int i = from; i <= to; i++)
                Assert.True(calls[i].InTransaction, calls[i].ToString());
        }

        private static DataRow RateRow(object commID)
        {
            // Builds a rate for product 5 with payment modes 'Y|H', a top-up rate of 2 and ModiBy
            // 99. All term, sum, premium and age band columns are left DBNull. A DBNull commID
            // makes the save an insert, and a number makes it a modify.
            return Row("CommID,ProdID,InsuID,wefDate,PaymMode,BonuCommRate,TopUpRate,ModiBy,EndDate,TermFrom,TermTo,PPTFrom,PPTTo,SumFrom,SumTo,AnnuPremFrom,AnnuPremTo,AgeFrom,AgeTo",
                commID, 5, 2, Wef, "Y|H", 0m, 2m, 99);
        }

        /// <summary>
        /// Registers answers for the three checks a commission save runs first: an existing-rate
        /// count, then the product's earliest and latest wefDate. max decides whether the new Wef
        /// comes after the latest rate.
        /// </summary>
        private static void AnswerRateDates(StandInDb db, DateTime max)
        {
            // Answers are keyed by a fragment of the statement text, so 'Count', 'Min' and 'Max'
            // pick out the three checks.
            db.Connection.Answer("Count", StandInDb.Table("C", 1));
            db.Connection.Answer("Min", StandInDb.Table("D", new DateTime(2025, 1, 1)));
            db.Connection.Answer("Max", StandInDb.Table("D", max));
        }

        [Fact]
        public void CommissionSaveClosesPreviousRateSavesSlabsAndFlagsOnlyUntolerableReceivablesForReco()
        {
            StandInDb db = new StandInDb();
            db.Connection.Answer("spCommissionGetKeyRows", StandInDb.Table("CommID,ProdName", 9, "Jeevan"));
            db.Connection.Answer("spCommissionGetRow", RateRow(9).Table);
            db.Connection.Answer("spCommissionGetDetailRows", StandInDb.Table("PoliYearFrom,PoliYearTo,CommRate", 1, 1, 5m));
            CommissionMasterMI master = new CommissionMasterMI(db.DataLib);
            Assert.Equal("Jeevan", master.GetMasterKeyData("ProdName").Rows[0]["ProdName"]);
            Assert.Equal(Wef, master.GetMasterRow(9)["wefDate"]);
            Assert.Single(master.GetDetailData(9).Tables["CommissionTable"].Rows);
            // The key-row read puts the sort column into the EXEC text, bracketed and quoted,
            // rather than passing it as a parameter.
            Assert.EndsWith("spCommissionGetKeyRows '[ProdName]'", db.Connection.Calls[0].Text);
            // Clearing here makes the indexes checked after the save start at zero.
            db.Connection.Calls.Clear();

            // The latest existing wefDate is earlier than Wef, so the new rate is accepted and the
            // current open rate gets closed.
            AnswerRateDates(db, new DateTime(2025, 1, 1));
            // The save procedure returns the new CommID 9 through its output parameter. The slab
            // and receivable steps must use this key.
            db.Connection.Output("spCommissionSave", "@CommID", 9);
            // Two receivables fall in the new rate's window. Row 71 has 52 received against 50
            // computed (5% of 1000 for policy year 1), inside tolerance 5. Row 72 has 10 received
            // against 30 computed (3% for year 2), which is 20 off and outside tolerance.
            db.Connection.Answer("UXPolicy", StandInDb.Table("PremDepoKey,TranType,Premium,PoliYear,CommReceived,CommToleAmou,IsPlusTole,IsMinuTole",
                71, "R", 1000m, 1, 52m, 5m, true, true,
                72, "R", 1000m, 2, 10m, 5m, true, true));
            // The second slab has no PoliYearTo; calls[7] shows it sent as 100.
            DataSet slabs = StandInDb.Set(("commissionTable", StandInDb.Table("PoliYearFrom,PoliYearTo,CommRate", 1, 1, 5m, 2, null, 3m)));

            Assert.True(master.SaveMasterDetail(RateRow(DBNull.Value), slabs));

            // Everything from the date checks through the receivable updates to COMMIT runs in one
            // transaction, so a failed step leaves neither the rate nor the receivables changed.
            Call[] calls = Calls(db, "Select Count(CommId)", "Select (Min(wefDate))", "Select (Max(wefDate))", "Update VMGoldApp.dbo.UXCommRateMast Set endDate",
                "spCommissionSave", "spCommissionDetaDelete", "spCommissionSaveDeta", "spCommissionSaveDeta", "SELECT P.PoliKey", "UPDATE", "UPDATE", "COMMIT");
            InTransaction(calls, 0, 11);
            // The open rate of product 5 (endDate NoEnd) is closed on the day before the new
            // wefDate. Dates inside the statement text use dd/MMM/yyyy.
            Assert.EndsWith("endDate ='31/Mar/2026'  Where ProdID =5 and endDate ='06/Jun/2079'", calls[3].Text);
            // No later rate exists, so the new rate becomes the open one and ends at NoEnd.
            Assert.Equal(NoEnd.ToString("dd/MMM/yyyy"), calls[4]["@endDate"]);
            Assert.Equal(9, calls[4]["@CommID"]);
            // The old slabs are deleted by CommID before the new ones are saved, so saving the
            // same rate again does not duplicate them.
            Assert.EndsWith("spCommissionDetaDelete 9", calls[5].Text);
            // The slab parameters go in this order: year from, year to, rate, CommID.
            Assert.Equal(new object[] { 1, 1, 5m, 9 }, calls[6].Parameters.Values);
            Assert.Equal(new object[] { 2, 100, 3m, 9 }, calls[7].Parameters.Values);
            // A missing tolerance row is read as amount 0 with both the plus and minus tolerance
            // switched on.
            Assert.Contains("IsNull(T.CommToleAmou,0) AS CommToleAmou,IsNull(T.IsPlusTole,1) AS IsPlusTole,IsNull(T.IsMinuTole,1) AS IsMinuTole", calls[8].Text);
            // Receivables are chosen by product, an IsReco not yet 1, a CommDate between the
            // rate's wefDate and end date, and a PaymMode in the rate's '|'-separated list.
            Assert.Contains("P.ProdId=5 AND R.IsReco <> 1 AND P.CommDate BETWEEN '01/Apr/2026' AND '06/Jun/2079' AND P.PaymMode IN ('Y','H')", calls[8].Text);
            // 52 received against 50 computed is within the tolerance of 5, so only the receivable
            // amount is rewritten.
            Assert.EndsWith("UXCommReceivable SET CommReceivable=50 WHERE PremDepoKey=71 AND PoliYear = 1", calls[9].Text);
            // 10 received against 30 computed is 20 apart, more than the tolerance, so the row is
            // also flagged IsReco=0 for reconciliation.
            Assert.EndsWith("UXCommReceivable SET CommReceivable=30,IsReco=0 WHERE PremDepoKey=72 AND PoliYear = 2", calls[10].Text);
        }

        [Fact]
        public void CommissionSaveOfARateBeforeTheFirstRecomputesOnlyItsOwnPeriod()
        {
            StandInDb db = new StandInDb();
            // The count is 2 and the earliest existing wefDate comes after the new rate. The rate
            // therefore slots in before every existing one, with no Max query and no closing
            // update.
            db.Connection.Answer("Count", StandInDb.Table("C", 2));
            db.Connection.Answer("Min", StandInDb.Table("D", new DateTime(2019, 4, 1)));
            db.Connection.Output("spCommissionSave", "@CommID", 10);
            DataRow rate = RateRow(DBNull.Value);
            // The new rate starts one year before the earliest existing rate.
            rate["wefDate"] = new DateTime(2018, 4, 1);

            new CommissionMasterMI(db.DataLib).SaveMasterDetail(rate, StandInDb.Set(("commissionTable", StandInDb.Table("PoliYearFrom,PoliYearTo,CommRate", 1, 100, 5m))));

            Call[] calls = Calls(db, "Select Count(CommId)", "Select (Min(wefDate))", "spCommissionSave", "spCommissionDetaDelete", "spCommissionSaveDeta", "SELECT P.PoliKey", "COMMIT");
            // Its end date is the day before the earliest existing wefDate instead of NoEnd, so
            // the rates do not overlap.
            Assert.Equal("31/Mar/2019", calls[2]["@endDate"]);
            // Only receivables inside that bounded period are recomputed.
            Assert.Contains("P.CommDate BETWEEN '01/Apr/2018' AND '31/Mar/2019'", calls[5].Text);
        }

        [Fact]
        public void CommissionModifyChecksItsDatesAgainstTheProductsOtherRates()
        {
            StandInDb db = new StandInDb();
            // A numeric CommID of 9 makes this a modify, which runs the same three date checks.
            AnswerRateDates(db, new DateTime(2025, 1, 1));

            Assert.True(new CommissionMasterMI(db.DataLib).SaveMasterDetail(RateRow(9), StandInDb.Set(("commissionTable", StandInDb.Table("PoliYearFrom,PoliYearTo,CommRate", 1, 100, 5m)))));

            // All three checks exclude the rate being modified, so its own stored wefDate cannot
            // count as a clash.
            Assert.All(db.Connection.Calls.Take(3), call => Assert.EndsWith("Where ProdID =5 and CommID <> 9", call.Text));
            Assert.StartsWith("Select (Max(wefDate))", db.Connection.Calls[2].Text);
        }

        [Fact]
        public void CommissionSaveRefusesARateNotAfterTheLatestWefDate()
        {
            StandInDb db = new StandInDb();
            // The latest existing wefDate equals the new rate's date, which is not after it, so
            // the save must refuse.
            AnswerRateDates(db, Wef);

            var error = Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => new CommissionMasterMI(db.DataLib).SaveMasterDetail(RateRow(DBNull.Value),
                StandInDb.Set(("commissionTable", StandInDb.Table("PoliYearFrom,PoliYearTo,CommRate", 1, 100, 5m)))));

            // The refusal surfaces as the application exception with this message as its first
            // error.
            Assert.StartsWith("Rate already exist for this product and wefDate.", error.Errors[0].Message);
            // Nothing is written after the failing check, and the open transaction is rolled back.
            Calls(db, "Select Count(CommId)", "Select (Min(wefDate))", "Select (Max(wefDate))", "ROLLBACK");
        }

        [Fact]
        public void CommissionDeleteRechainsRemainingEndDatesAndRecalculatesThroughCalculator()
        {
            StandInDb db = new StandInDb();
            // The rate is read first and outside the transaction (calls[0]). This read supplies
            // product 5 for the rechain that follows.
            db.Connection.Answer("spCommissionGetRow", RateRow(9).Table);
            // Detail rows read for the recalculation: the remaining rate 8 of product 5, with a 4%
            // slab for policy years 1 to 100.
            db.Connection.Answer("UXCommRateDeta", StandInDb.Table("CommID,ProdID,wefDate,EndDate,PaymMode,TopUpRate,PoliYearFrom,PoliYearTo,CommRate,TermFrom,TermTo,PPTFrom,PPTTo,SumFrom,SumTo,AnnuPremFrom,AnnuPremTo,AgeFrom,AgeTo",
                8, 5, new DateTime(2025, 1, 1), NoEnd, "", 0m, 1, 100, 4m, null, null, null, null, null, null, null, null, null, null));
            // The remaining rates of product 5, newest first: rate 8, currently ending the day
            // before Wef, and the older rate 7.
            db.Connection.Answer("UXcommRateMast", StandInDb.Table("CommID,ProdId,wefDate,EndDate", 8, 5, new DateTime(2025, 1, 1), Wef.AddDays(-1), 7, 5, new DateTime(2024, 1, 1), new DateTime(2024, 12, 31)));
            // One unreconciled receivable dated after Wef. Rate 8 covers it only once rate 8 is
            // reopened.
            db.Connection.Answer("UXPolicy", StandInDb.Table("PremDepoKey,ProdId,CommDate,Term,PremTerm,SumAssu,AnnuPrem,PaymMode,MembBirtDate,TranType,Premium,PoliYear,CommReceived,CommToleAmou,IsPlusTole,IsMinuTole",
                71, 5, new DateTime(2026, 5, 1), 15, 15, 100000m, 1000m, "Y", new DateTime(1990, 1, 1), "R", 1000m, 1, 40m, 0m, true, true));

            Assert.True(new CommissionMasterMI(db.DataLib).DeleteMasterDetail(9));

            Call[] calls = Calls(db, "spCommissionGetRow", "spCommissionDelete", "Select CommID,ProdId,wefDate,EndDate", "Update", "Update", "SELECT P.PoliKey", "SELECT M.CommID", "UPDATE", "COMMIT");
            Assert.False(calls[0].InTransaction);
            InTransaction(calls, 1, 8);
            Assert.EndsWith("spCommissionDelete 9", calls[1].Text);
            // The rechain looks only at product rates whose band columns are all null, newest
            // first.
            Assert.EndsWith("Where ProdID =5 And TermFrom Is Null And TermTo Is Null And PPTFrom Is Null And PPTTo Is Null And SumFrom Is Null And SumTo Is Null And AnnuPremFrom Is Null And AnnuPremTo Is Null And AgeFrom Is Null And AgeTo Is Null order by wefDate Desc", calls[2].Text);
            // The newest remaining rate is reopened to NoEnd, taking over the deleted rate's
            // period.
            Assert.EndsWith("Set endDate='06/Jun/2079' Where CommID= 8", calls[3].Text);
            // Each older rate ends the day before the next newer rate starts. Rate 7 therefore
            // ends the day before rate 8's wefDate.
            Assert.EndsWith("Set endDate='31/Dec/2024' Where CommID= 7", calls[4].Text);
            // 4% of a premium of 1000 for policy year 1 is 40, which equals the 40 received. Only
            // the amount is written, with no IsReco flag.
            Assert.EndsWith("UXCommReceivable SET CommReceivable=40 WHERE PremDepoKey=71 AND PoliYear = 1", calls[7].Text);
        }

        [Fact]
        public void ProductSavesMasterAllDetailsAdditionalInfoAndBrochureAndDeletesByText()
        {
            StandInDb db = new StandInDb();
            // One temp folder serves as both the application folder and the server folder, so the
            // brochure move can be checked on disk.
            string folder = Directory.CreateTempSubdirectory().FullName, upload = Path.Combine(folder, "upload.tmp");
            File.WriteAllText(upload, "brochure");
            ConfigurationManager.AppSettings.Set("ApplicationFolder", folder);
            ConfigurationManager.AppSettings.Set("ServerFolder", folder + Path.DirectorySeparatorChar);
            // With an empty brochure path, the tests expect the stored brochure directly inside
            // folder.
            ConfigurationManager.AppSettings.Set("ProductBrouchrePath", "");
            db.Connection.Answer("spProductGetRow", StandInDb.Table("ProdID,ProdName", 4, "Jeevan"));
            db.Connection.Answer("spProductAdditionalInfoGet", StandInDb.Table("AddiInfoID,ColuName", 6, "Colour"));
            db.Connection.Output("spProductSave", "@ProdID", 4);
            ProductMasterMI master = new ProductMasterMI(db.DataLib);
            master.GetMasterKeyData("ProdName");
            Assert.Equal("Jeevan", master.GetMasterRow(4)["ProdName"]);
            Assert.Equal("Colour", master.GetDetailData(4).Tables["AdditionalInfo"].Rows[0]["ColuName"]);
            // GetDetailData reads six detail sets in this order; only AdditionalInfo is answered
            // here.
            Calls(db, "EXECUTE VMGoldApp.dbo.spProductGetKeyRows 'ProdName'", "spProductGetRow", "spProductPremLimiGet", "spProductRideMappGet", "spProductFundMappGet",
                "spProductBroucherGet", "spProductAdditionalInfoGet", "spProductGroupNameMappGet");
            db.Connection.Calls.Clear();

            // A new product with a null ProdID. Only the first six columns are set, and every
            // other column stays DBNull.
            DataRow product = Row("ProdID,InsuID,ProdCode,ProdName,USP,DeatBene,ProdShorName,ProdGrouName,ProdTypeCode,MiniSum,MaxiSum,MiniTerm,MaxiTerm,MiniAge,MaxiAge,PremCeasAge,MiniMatuAge,MaxiMatuAge,ModeAllo,ALB,JoinLifeAvai,UnitLink,TermPTSame,InForce,EffeDate,PlanDesc,UndeNote,BrocFileName,InceDate,ModiBy,Edited,MatuBene,BonusGA,Surrender,PartWith,TaxBene,Loan,LapsRule,GracPeri,Exclusion,Others,PartWithAfte,PartWithFree,PPT,TopUpPrem,ChanSumAssu,ChanPrem,PortFoliName,PortFoliDeta,SwitFree,SwitDeta",
                null, 2, "JA", "Jeevan", "Low cost", "Sum assured");
            // Detail sets are matched by table name. The AdditionalInfo rows carry a RowStatus:
            // two New, one Deleted with id 6, and one unchanged with id 7.
            DataSet detail = StandInDb.Set(
                ("ModePremium", StandInDb.Table("Mode,MiniPrem,MaxiPrem", "Y", 1000f, 9000f, "H", 500f, 4500f)),
                ("Riders", StandInDb.Table("RideID,StartDate,EndDate,InBuilt", 1, Wef, NoEnd, true, 2, Wef, NoEnd, false)),
                ("Funds", StandInDb.Table("FundID,StartDate,EndDate", 11, Wef, NoEnd, 12, Wef, NoEnd)),
                ("ProductGroup", StandInDb.Table("ProdGrouID", 31, 32)),
                ("AdditionalInfo", StandInDb.Table("RowStatus,ColuName,DataType,MaxValu,AddiInfoID",
                    (byte)RowStatus.New, "Colour", (byte)1, "10", 0, (byte)RowStatus.New, "Smoker", (byte)3, "1", 0,
                    (byte)RowStatus.Deleted, "Old", (byte)1, "5", 6, (byte)RowStatus.None, "Same", (byte)1, "5", 7)),
                ("Broucher", StandInDb.Table("BrocName,BrocDate,FilePath", "Plan.pdf", Wef, upload)));

            Assert.True(master.SaveMasterDetail(product, detail));

            // Each mapping set is replaced by a delete for the product followed by one save per
            // row. Additional info follows RowStatus instead: a save for each New row, a delete
            // for the Deleted row, and nothing for the unchanged one.
            Call[] calls = Calls(db, "spProductSave", "spProductFeatureSave", "spProductExtraParameterSave", "spProductPremLimiDelete", "spProductPremLimiSave", "spProductPremLimiSave",
                "spProductRiderMappDelete", "spProductRideMappSave", "spProductRideMappSave", "spProductFundMappDelete", "spProductFundMappSave", "spProductFundMappSave",
                "spProductGroupNameMappDelete", "spProductGroupNameMappSave", "spProductGroupNameMappSave", "spProductAdditionalInfoSave", "spProductAdditionalInfoSave",
                "spProductAdditionalInfoDelete", "spProductBroucherSave", "COMMIT");
            InTransaction(calls, 0, 19);
            // Every detail call uses the ProdID 4 returned by spProductSave, and rows are sent in
            // table order, so calls[5] carries the second mode row.
            Assert.Equal("Jeevan", calls[0]["@ProdName"]);
            Assert.Equal(new object[] { "Low cost", 4 }, new[] { calls[2]["@USP"], calls[2]["@ProdID"] });
            Assert.Equal(new object[] { 4, "H" }, new[] { calls[5]["@ProdID"], calls[5]["@Mode"] });
            Assert.Equal(new object[] { 2, 12, 32 }, new[] { calls[8]["@RideID"], calls[11]["@FundID"], calls[14]["@ProdGrouID"] });
            // The parameters go in this order: ProdID, column name, data type, max value,
            // AddiInfoID.
            Assert.Equal(new object[] { 4, "Colour", (byte)1, "10", 0 }, calls[15].Parameters.Values);
            // With data type 3 the max value is sent as DBNull, while type 1 keeps its '10'.
            Assert.Equal(new object[] { 4, "Smoker", (byte)3, DBNull.Value, 0 }, calls[16].Parameters.Values);
            Assert.EndsWith("spProductAdditionalInfoDelete 6", calls[17].Text);
            Assert.Equal("Plan.pdf", calls[18]["@BrocName"]);
            // The upload is moved rather than copied: it is gone from its path, and the folder
            // holds one file named after BrocName with the same content.
            Assert.False(File.Exists(upload));
            Assert.Equal("brochure", File.ReadAllText(Assert.Single(Directory.GetFiles(folder))));
            Assert.EndsWith("Plan.pdf", Directory.GetFiles(folder)[0]);
            Directory.Delete(folder, true);
            db.Connection.Calls.Clear();

            Assert.True(master.DeleteMasterDetail(4));

            // The delete removes the limits, mappings and features before the product row itself.
            calls = Calls(db, "spProductPremLimiDelete", "spProductRiderMappDelete", "spProductFundMappDelete", "spProductFeatDelete", "spProductExtraParameterDelete", "spProductDelete", "COMMIT");
            InTransaction(calls, 0, 6);
            // Every delete is a plain text EXEC that ends in the product key, not a parameterised
            // stored-procedure call.
            Assert.All(calls.Take(6), call => { Assert.Equal(CommandType.Text, call.Type); Assert.EndsWith(" 4", call.Text); });
        }

        [Fact]
        public void ProductCashFlowSaveOfAllNewDefaultRulesRemovesUserRulesFirst()
        {
            StandInDb db = new StandInDb();
            db.Connection.Answer("spCashFlowRuleUserGetRow", StandInDb.Table("PKCol,ProdName", 12, "Jeevan"));
            db.Connection.Answer("spCashFlowRulesRows", StandInDb.Table("CashFlowKey,Source", 1, "D"));
            ProductCashFlowMasterMI master = new ProductCashFlowMasterMI(db.DataLib);
            // Validation accepts null, and the look-up returns null.
            Assert.True(master.ValidateMasterDetail(null));
            Assert.Null(master.GetLookUpViewData(null));
            master.GetMasterKeyData("ProdName");
            // Keys have the form 'id|source'. Source 'U' sends the master read to the user-rule
            // procedure, passing only the id part.
            Assert.Equal(12, master.GetMasterRow("12|U")["PKCol"]);
            Assert.Single(master.GetDetailData("12|D").Tables["productCashFlowTable"].Rows);
            Calls(db, "EXECUTE VMGoldApp.dbo.spCashFlowRuleGetKeyRows 'ProdName'", "EXECUTE VMGoldApp.dbo.spCashFlowRuleUserGetRow '12'", "EXECUTE VMGoldApp.dbo.spCashFlowRulesRows '12'");
            db.Connection.Calls.Clear();
            // Two new default ('D') rules for a term of 10 to 20 years. The survival rule covers
            // years 5 to 10 at 10%, and the maturity rule pays 100% at year 20.
            DataTable rules = StandInDb.Table("RowStatus,Source,ProdId,CashFlowFreq,AmouReceFromYear,AmouReceFromYearOf,AmouReceUptoYear,AmouReceUptoYearOf,Intervals,AmtExpePer,AmtExpePerof,IsComp,CashFlowType,FromTerm,ToTerm,CashFlowDesc,Remarks,ModiBy,IsDefa,CashFlowKey",
                (byte)RowStatus.New, "D", 4, 1, 5, 1, 10, 1, 5, 10.0, 1, false, "S", 10, 20, "Survival", "", 99, true, 0,
                (byte)RowStatus.New, "D", 4, 1, 20, 1, 20, 1, 0, 100.0, 1, true, "M", 10, 20, "Maturity", "", 99, true, 0);

            Assert.True(master.SaveMasterDetail(Row("PKCol", 12), StandInDb.Set(("productCashFlowTable", rules))));
            // The delete of '12|D' runs outside any transaction, as calls[4] shows.
            Assert.True(master.DeleteMasterDetail("12|D"));

            // Every rule being saved is a new default, so the product's user rules are removed
            // first, inside the same transaction.
            Call[] calls = Calls(db, "spCashFlowRulesUserDelete", "spCashFlowRuleSave", "spCashFlowRuleSave", "COMMIT", "spCashFlowRulesDelete");
            InTransaction(calls, 0, 3);
            Assert.False(calls[4].InTransaction);
            Assert.EndsWith("spCashFlowRulesUserDelete 12", calls[0].Text);
            // AmouReceUptoYear is sent as a byte. The rule key comes from the master row's PKCol
            // 12, not from the rule's ProdId 4.
            Assert.Equal(new object[] { "Survival", (byte)10, 12 }, new[] { calls[1]["@CashFlowDesc"], calls[1]["@AmouReceUptoYear"], calls[1]["@CashFlowRuleId"] });
            Assert.Equal("Maturity", calls[2]["@CashFlowDesc"]);
            Assert.EndsWith("spCashFlowRulesDelete 12", calls[4].Text);
        }

        [Fact]
        public void FamilyHistorySavesMembersAndDeleteReportsSuccess()
        {
            StandInDb db = new StandInDb();
            db.Connection.Answer("spFamiHistGetRow", StandInDb.Table("FamiHistID,MembID", 3, 11));
            db.Connection.Answer("spFamiHistDetailGet", StandInDb.Table("RelaCode,Health", 1, "Good"));
            db.Connection.Output("spFamiHistSave", "@FamiHistID", 3);
            FamilyHistoryMasterMI master = new FamilyHistoryMasterMI(db.DataLib);
            master.GetMasterKeyData("MembName");
            Assert.Equal(11, master.GetMasterRow(3)["MembID"]);
            Assert.Equal("Good", master.GetDetailData(3).Tables["memberTable"].Rows[0]["Health"]);
            // Two members: one living, with a present age, and one deceased, with a death age and
            // cause. RelaCode is given as text.
            DataSet members = StandInDb.Set(("memberTable", StandInDb.Table("RelaCode,PresAge,Health,DeatAge,DeatCase", "1", 62, "Good", null, null, "2", null, "", 70, "Heart")));

            // FamiHistID is left DBNull, and the save's output parameter supplies 3 for the detail
            // rows.
            Assert.True(master.SaveMasterDetail(Row("MembID,HistDate,ModiBy,FamiHistID", 11, Wef, 99), members));
            Assert.True(master.DeleteMasterDetail(3));

            // The reads run outside a transaction. The save replaces the detail (delete by id,
            // then one save per member) and commits, and the delete then commits on its own.
            Call[] calls = Calls(db, "EXECUTE VMGoldApp.dbo.spFamiHistGetKeyRows 'MembName'", "EXECUTE VMGoldApp.dbo.spFamiHistGetRow 3", "EXECUTE VMGoldApp.dbo.spFamiHistDetailGet 3",
                "spFamiHistSave", "EXECUTE VMGoldApp.dbo.spFamiHistDetailDelete 3", "spFamiHistDetailSave", "spFamiHistDetailSave", "COMMIT", "EXECUTE VMGoldApp.dbo.spFamiHistDelete 3", "COMMIT");
            InTransaction(calls, 3, 9);
            Assert.Equal(new object[] { 11, 3 }, new[] { calls[3]["@MembID"], calls[3]["@FamiHistID"] });
            // RelaCode is converted to short, and the living member's missing death fields are
            // sent as DBNull.
            Assert.Equal(new object[] { (short)1, 62, "Good", DBNull.Value, DBNull.Value, 3 }, calls[5].Parameters.Values);
            Assert.Equal(new object[] { (short)2, 70, "Heart", 3 }, new[] { calls[6]["@RelaCode"], calls[6]["@DeatAge"], calls[6]["@DeatCase"], calls[6]["@FamiHistID"] });
        }

        [Fact]
        public void MedicalHistoryResaveReplacesTheOldRecordInOneTransaction()
        {
            StandInDb db = new StandInDb();
            db.Connection.Answer("spMediHistGetRow", StandInDb.Table("MediHistID,MembID", 5, 11));
            MedicalHistoryMasterMI master = new MedicalHistoryMasterMI(db.DataLib);
            master.GetMasterKeyData("MembName");
            Assert.Equal(11, master.GetMasterRow(5)["MembID"]);
            // Medical history has no detail set: GetDetailData returns null, and the save accepts
            // a null set.
            Assert.Null(master.GetDetailData(5));
            // An existing id 5, so the save deletes the stored record and writes it again.
            DataRow history = Row("MediHistID,MembId,HistDate,ModiBy,BlooGrou,Height,IdenMark,MajoIlln,Operation,SpecRepo,Spectacles,Dental,Weight,Chest,Abdomen,Pulse,BlooPres,MensDate,DeliDate,Doctor,ExamDate",
                5, 11, Wef, 99, "O+", "170");

            Assert.True(master.SaveMasterDetail(history, null));
            Assert.True(master.DeleteMasterDetail(5));

            // Delete and save share one transaction, so a failed save keeps the old record. The
            // later delete runs without a transaction (calls[5]).
            Call[] calls = Calls(db, "EXECUTE VMGoldApp.dbo.spMediHistGetKeyRows 'MembName'", "EXECUTE VMGoldApp.dbo.spMediHistGetRow 5",
                "EXECUTE VMGoldApp.dbo.spMediHistDelete 5", "spMediHistSave", "COMMIT", "EXECUTE VMGoldApp.dbo.spMediHistDelete 5");
            InTransaction(calls, 2, 4);
            Assert.False(calls[5].InTransaction);
            // HistDate is sent as @MediHistDate.
            Assert.Equal(new object[] { 11, "O+", "170", Wef }, new[] { calls[3]["@MembID"], calls[3]["@BlooGrou"], calls[3]["@Height"], calls[3]["@MediHistDate"] });
        }

        [Fact]
        public void InsurerBranchSavesANewDefaultBranchWithItsContacts()
        {
            StandInDb db = new StandInDb();
            db.Connection.Answer("spInsuBranchGet", StandInDb.Table("BranID,BranName", 6, "Fort"));
            db.Connection.Answer("spInsuBranchContactGet", StandInDb.Table("contID,ContName", 1, "Rao"));
            // The default-branch check answers 0, and the save goes ahead.
            db.Connection.Answer("spInsuBranCheckIsDefault", StandInDb.Table("IsDefault", 0));
            db.Connection.Output("spInsuBranSave", "@BranID", 6);
            InsurerBranchMasterMI master = new InsurerBranchMasterMI(db.DataLib);
            Assert.Equal("Fort", master.GetMasterRow(6)["BranName"]);
            Assert.Equal("Rao", master.GetDetailData(6).Tables["branchContactTable"].Rows[0]["ContName"]);
            // A new branch (null BranID) flagged as the insurer's default.
            DataRow branch = Row("BranID,InsuID,IsDefault,BranName,City,modiBy,BranFullName,Address1,Address2,Address3,Address4,PinCode,TeleNums,EMailID", null, 2, true, "Fort", "Mumbai", 99);
            DataSet contacts = StandInDb.Set(("branchContactTable", StandInDb.Table("contID,ContName,Designation,TeleNums,EmaiID,IsDefault", 0, "Rao", "Manager", "022-1", "rao@x.in", true, 0, "Das", "Clerk", "022-2", "das@x.in", false)));

            Assert.True(master.SaveMasterDetail(branch, contacts));
            Assert.True(master.DeleteMasterDetail(6));

            // The default check, the save, the contact replacement and the commit share a
            // transaction; the delete after them does not use one.
            Call[] calls = Calls(db, "EXECUTE VMGoldApp.dbo.spInsuBranchGet 6", "EXECUTE VMGoldApp.dbo.spInsuBranchContactGet 6", "spInsuBranCheckIsDefault", "spInsuBranSave",
                "EXECUTE VMGoldApp.dbo.spInsuBranContDelete 6", "spInsuBranContSave", "spInsuBranContSave", "COMMIT", "EXECUTE VMGoldApp.dbo.spInsuBranDelete 6");
            InTransaction(calls, 2, 7);
            Assert.False(calls[8].InTransaction);
            // The default check is scoped to the insurer and receives BranID 0 for a branch that
            // is not stored yet.
            Assert.Equal(new object[] { 2, 0 }, new[] { calls[2]["@InsuID"], calls[2]["@BranID"] });
            Assert.Equal(new object[] { "Fort", 6 }, new[] { calls[3]["@BranName"], calls[3]["@BranID"] });
            // Contacts are saved under the new BranID 6, and the EmaiID column goes to @EMailID.
            Assert.Equal(new object[] { 6, "Rao", "rao@x.in" }, new[] { calls[5]["@BranID"], calls[5]["@ContName"], calls[5]["@EMailID"] });
            Assert.Equal("Das", calls[6]["@ContName"]);
        }

        [Fact]
        public void ImportFileStructureSavesOneDetailCallPerTildePartAndSkipsEmptyFields()
        {
            StandInDb db = new StandInDb();
            db.Connection.Answer("spFileStructGetRow", StandInDb.Table("StruID,StruName", 8, "LIC premiums"));
            db.Connection.Answer("spFileStructGetDetail", StandInDb.Table("DWTFielID,StruFiel", 1, "POLNO"));
            db.Connection.Output("spFileStructSave", "@StruId", 8);
            ImportTransactionFileStructureMasterMI master = new ImportTransactionFileStructureMasterMI(db.DataLib);
            master.GetMasterKeyData("StruName");
            Assert.Equal("LIC premiums", master.GetMasterRow(8)["StruName"]);
            Assert.Equal("POLNO", master.GetDetailData(8).Tables["FileStructureDetailData"].Rows[0]["StruFiel"]);
            // The field entries are: one holding two '~'-separated names, one plain name, one
            // empty string and one bare '~'.
            DataSet fields = StandInDb.Set(("FileStructureDetailData", StandInDb.Table("DWTFielID,StruFiel", 1, "POLNO~POLICY NO", 2, "PREM", 3, "", 4, "~")));

            Assert.True(master.SaveMasterDetail(Row("StruID,StruName,InsuID,TranType,ExcelColumns", null, "LIC premiums", 2, "P", "A,B"), fields));
            Assert.True(master.DeleteMasterDetail(8));

            // The old detail goes through a plain DELETE on StruID before the detail saves.
            Call[] calls = Calls(db, "EXEC VMGoldApp.dbo.spFileStructGetKeyRows '[StruName]'", "EXEC VMGoldApp.dbo.spFileStructGetRow 8", "Exec VMGoldApp.dbo.spFileStructGetDetail 8",
                "spFileStructSave", "DELETE FROM VMGoldApp.dbo.UXImpoTranStruDeta WHERE StruID= 8", "spFileStructDetailSave", "spFileStructDetailSave", "spFileStructDetailSave", "COMMIT",
                "EXECUTE VMGoldApp.dbo.spFileStructDelete 8", "COMMIT");
            InTransaction(calls, 3, 10);
            Assert.Equal(new object[] { "LIC premiums", 2, "P", 8 }, new[] { calls[3]["@StructTitle"], calls[3]["@InsuID"], calls[3]["@TranType"], calls[3]["@StruId"] });
            // One save is made per non-empty '~' part: the first entry yields two, 'PREM' yields
            // one, and the empty and bare '~' entries yield none.
            Assert.Equal(new[] { "POLNO", "POLICY NO", "PREM" }, calls.Skip(5).Take(3).Select(call => call["@StruFiel"]));
            // Both parts of the first entry keep its field id 1.
            Assert.Equal(new object[] { 8, 1, 2 }, new[] { calls[5]["@StruID"], calls[6]["@DWTFielID"], calls[7]["@DWTFielID"] });
        }
    }
}

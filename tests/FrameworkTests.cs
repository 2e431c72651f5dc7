using System;
using System.Data;
using System.Data.SqlClient;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF;
using Bralerio.AppServices.Exception;
using Bralerio.Shared;
using Xunit;

namespace SQLServerDAL.Tests
{
    public class FrameworkTests
    {
        [Fact]
        public void DataLibHandsBackOutputValuesAndFreesItsParameters()
        {
            StandInDb db = new StandInDb();
            db.Connection.Output("spCount", "@count", 3);
            db.Connection.Answer("spTwoSets", StandInDb.Table("A", 1), StandInDb.Table("B", "x", "y"));
            SqlParameter count = new SqlParameter("@count", SqlDbType.Int) { Direction = ParameterDirection.InputOutput, Value = 0 };

            db.DataLib.ExecuteNonQuery(CommandType.StoredProcedure, "VMGoldApp.dbo.spCount", count);
            Assert.Equal(3, count.Value);
            // SqlParameterCollection refuses a parameter that still belongs to another collection,
            // so this Add succeeds only if DataLib detached the parameter from its command.
            new SqlCommand().Parameters.Add(count);

            // Plain text with EXECUTE still finds the answer stored under spTwoSets because the
            // schema prefix is dropped from the name. The unnamed sets get the DataSet defaults
            // Table and Table1.
            DataSet set = db.DataLib.ExecuteDataset(CommandType.Text, "EXECUTE VMGoldApp.dbo.spTwoSets 1,'a'");
            Assert.Equal(new[] { "Table", "Table1" }, new[] { set.Tables[0].TableName, set.Tables[1].TableName });
            Assert.Equal(2, set.Tables[1].Rows.Count);
            // No answer is loaded, so an empty table is expected rather than an error.
            Assert.Equal(0, db.DataLib.GetDataTable("VMGoldApp.dbo.spNothing").Rows.Count);
            Assert.Equal(ConnectionState.Open, db.Connection.State);
        }

        [Fact]
        public void DBParametersFindByNameAndPositionAndGiveNullForAbsentName()
        {
            DBParameters parameters = new DBParameters();
            parameters.Add("Value", "CreatePlan");
            parameters.Add("PlanID", 4);

            Assert.Equal(4, parameters["PlanID"].Value);
            Assert.Equal("CreatePlan", parameters.Item(0).Value);
            Assert.Same(parameters[1], parameters.Item("PlanID"));
            // A name that was never added gives null from both the indexer and Item.
            Assert.Null(parameters["whereCondition"]);
            Assert.Null(parameters.Item("OnBasis"));
        }

        [Fact]
        public void ProcedureMessagesCountAsErrorsAndWarningsButEmptyOnesDoNot()
        {
            ErrorCollection errors = new ErrorCollection();
            // An empty message counts as neither a warning nor an error. A real message counts as
            // both, but not as a system error.
            errors.Add("");
            Assert.Empty(errors.Filter(ErrorTypes.Warning));

            errors.Add("Payable already exists.");
            Assert.Single(errors.Filter(ErrorTypes.Warning));
            Assert.Single(errors.Filter(ErrorTypes.Error));
            Assert.Empty(errors.Filter(ErrorTypes.SystemError));
        }

        [Fact]
        public void UniqueValidationRefusesAClashWithAnotherRecord()
        {
            StandInDb db = new StandInDb();
            db.Connection.Answer("spGetUniqueRules", StandInDb.Table("TableName,KeyColumn,UniqueColumns,Message", "UXSIP", "SIPID", "FundID, FolioNo", "Plan already exists."));
            db.Connection.Answer("UXSIP", StandInDb.Table("Count", 1));

            var error = Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => new SIPMaster(db.DataLib).ValidateMasterDetail(SIPTests.PlanRow(7)));

            Assert.Equal("FundID", error.Errors[0].Field);
            Assert.Equal("Plan already exists.", error.Errors[0].Message);
            Assert.EndsWith("spGetUniqueRules 1", db.Connection.Calls[0].Text);
            var count = db.Connection.Calls[1];
            // The column list is split on the comma with spaces trimmed. Each column is compared
            // to a numbered parameter, and the record's own key is excluded with <>.
            Assert.EndsWith("UXSIP WHERE [FundID] = @value0 AND [FolioNo] = @value1 AND [SIPID] <> @key", count.Text);
            Assert.Equal(new object[] { 21, "F-9", 7 }, new[] { count["@value0"], count["@value1"], count["@key"] });
        }

        [Fact]
        public void UniqueValidationPassesANewRecordWithoutClash()
        {
            StandInDb db = new StandInDb();
            db.Connection.Answer("spGetUniqueRules", StandInDb.Table("TableName,KeyColumn,UniqueColumns,Message", "UXSIP", "SIPID", "FolioNo", "Plan already exists."));
            db.Connection.Answer("UXSIP", StandInDb.Table("Count", 0));

            // A row whose key is DBNull is a new record, so no key exclusion is added, and a count
            // of 0 passes.
            Assert.True(new SIPMaster(db.DataLib).ValidateMasterDetail(SIPTests.PlanRow(DBNull.Value)));
            Assert.DoesNotContain("@key", db.Connection.Calls[1].Text);
        }

        [Fact]
        public void CalculatorTakesTheSlabHoldingThePolicyYearOfTheRateInForce()
        {
            StandInDb db = new StandInDb();
            string columns = "ProdID,wefDate,EndDate,TermFrom,TermTo,PPTFrom,PPTTo,SumFrom,SumTo,AnnuPremFrom,AnnuPremTo,AgeFrom,AgeTo,PaymMode,TopUpRate,PoliYearFrom,PoliYearTo,CommRate";
            DateTime old = new DateTime(2020, 1, 1), current = new DateTime(2024, 1, 1), end = new DateTime(2079, 6, 6);
            // Rate rows for product 5. One old rate runs up to the day before 1 Jan 2024 and
            // covers policy years 1–99 at 9.0. Three current rows cover terms 10–20 split by
            // policy year (year 1 at 25.0, years 2–3 at 7.5) and terms 21–30 at 4.0. Null bounds
            // are expected not to exclude a policy.
            db.Connection.Answer("UXCommRateMast", StandInDb.Table(columns,
                5, old, current.AddDays(-1), 10, 20, null, null, null, null, null, null, null, null, "", 1.0, 1, 99, 9.0,
                5, current, end, 10, 20, null, null, null, null, null, null, null, null, "Y|H", 2.0, 1, 1, 25.0,
                5, current, end, 10, 20, null, null, null, null, null, null, null, null, "Y|H", 2.0, 2, 3, 7.5,
                5, current, end, 21, 30, null, null, null, null, null, null, null, null, "Y|H", 3.0, 1, 99, 4.0));
            // A 15-year, yearly-mode policy dated 1 Mar 2025 and in its second policy year.
            DataRow policy = StandInDb.Table("ProdID,CommDate,Term,PremTerm,SumAssu,AnnuPrem,PaymMode,MembBirtDate,PoliYear",
                5, new DateTime(2025, 3, 1), 15, 15, 100000m, 5000m, "Y", new DateTime(1990, 1, 1), 2).Rows[0];
            IDbTransaction trans = db.DataLib.GetConnection().BeginTransaction();
            CalculatorMI calculator = new CalculatorMI(db.DataLib);

            // Dated 2025, the current rows apply. Term 15 keeps only the 10–20 rows, and year 2
            // falls in the 2–3 slab, giving 7.5. Type T returns that row's top-up rate, 2.0.
            Assert.Equal(7.5, calculator.GetCommissionRate(policy, "P", trans));
            Assert.Equal(2.0, calculator.GetCommissionRate(policy, "T", trans));
            policy["PoliYear"] = 4;
            // Year 4 lies in no 10–20 slab, and the 21–30 row's term excludes the policy, so the
            // rate is 0.
            Assert.Equal(0, calculator.GetCommissionRate(policy, "P", trans));
            policy["CommDate"] = new DateTime(2022, 3, 1);
            // Dated 2022, only the old row is in force. Its empty pay mode is expected not to
            // exclude yearly mode, giving 9.0.
            Assert.Equal(9.0, calculator.GetCommissionRate(policy, "P", trans));
            // The rate lookup runs under the transaction passed in.
            Assert.True(db.Connection.Calls[0].InTransaction);
        }
    }
}

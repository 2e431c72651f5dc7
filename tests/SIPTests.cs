using System;
using System.Data;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF;
using Bralerio.Shared.VMGold;
using Xunit;

namespace SQLServerDAL.Tests
{
    public class SIPTests
    {
        internal static DataRow PlanRow(object sipID)
        {
            return StandInDb.Table("SIPID,MembID,PlanCreaOn,FundID,FolioNo,StarDate,Amount,Frequency,NoOfInst,EntrLoad,PaymMode,AccoID,TotaCheqSubm,Status,BusiFromType,BusiFromID,BrokFromType,BrokFromID,DistID,BranID,IsRecoOnly,NextSIPDate,TotaCheqConsu,UserID",
                sipID, 11, new DateTime(2026, 1, 5), 21, "F-9", new DateTime(2026, 2, 1), 1000m, "M", 12, 1.5m, "C", 31, 2, 1, "D", 4, "D", 4, 2, 3, 0, new DateTime(2026, 3, 1), 0, 99).Rows[0];
        }

        internal static DataSet Cheques()
        {
            // Two New cheques with CheqID 0 and one StaleData cheque with ID 55, which the test
            // expects to be deleted rather than saved.
            return StandInDb.Set(("ChequeDetail", StandInDb.Table("CheqID,CheqNo,AccoID,RowStatus",
                0, "100001", 31, (byte)RowStatus.New,
                0, "100002", 31, (byte)RowStatus.New,
                55, "099999", 31, (byte)RowStatus.StaleData)));
        }

        [Fact]
        public void SaveWritesPlanThenChequesAndDeletesStaleOneInOneTransaction()
        {
            StandInDb db = new StandInDb();
            db.Connection.Output("spValidateSIPPlanDate", "@tranDate", new DateTime(2025, 12, 1));
            // The output SIP ID 7 from spSIPSave must be passed on to the cheque saves, as
            // calls[3] checks.
            db.Connection.Output("spSIPSave", "@SIPID", 7);

            Assert.True(new SIPMaster(db.DataLib).SaveMasterDetail(PlanRow(DBNull.Value), Cheques()));

            Assert.Equal(new[] { "spValidateSIPPlanDate", "spSIPSave", "spSIPChequeDetailsSave", "spSIPChequeDetailsSave", "spSIPChequeDetailsDelete", "COMMIT" }, db.CallNames());
            var calls = db.Connection.Calls;
            Assert.False(calls[0].InTransaction);
            Assert.Equal(21, calls[0]["@fundID"]);
            Assert.Equal("F-9", calls[1]["@FolioNo"]);
            Assert.Equal(7, calls[1]["@SIPID"]);
            Assert.True(calls[2].InTransaction);
            Assert.Equal("100001", calls[2]["@ChequeNo"]);
            Assert.Equal(7, calls[3]["@SIPID"]);
            Assert.Equal("100002", calls[3]["@ChequeNo"]);
            // The delete is checked by its command text, which ends with the stale cheque's ID.
            Assert.EndsWith("spSIPChequeDetailsDelete 55", calls[4].Text);
            Assert.True(calls[4].InTransaction);
        }
    }
}

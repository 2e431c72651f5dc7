// The library's example: a SIP plan saved with two cheques through SIPMaster on a real DataLib over the
// SQL Server stand-in, then read back, printing what came back and the calls the DAL made.
using System;
using System.Data;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;
using SqlServerStandIn;

StandInConnection database = new StandInConnection();
DataLib dataLib = new DataLib(database, "VMGoldApp");
SIPMaster sipMaster = new SIPMaster(dataLib);

// What the stored procedures would do: give the new plan its id, and keep the plan and its cheques.
database.Output("spValidateSIPPlanDate", "@tranDate", new DateTime(2026, 1, 5));
database.Output("spSIPSave", "@SIPID", 7);

DataTable plans = new DataTable();
foreach (string column in "SIPID,MembID,PlanCreaOn,FundID,FolioNo,StarDate,Amount,Frequency,NoOfInst,EntrLoad,PaymMode,AccoID,TotaCheqSubm,Status,BusiFromType,BusiFromID,BrokFromType,BrokFromID,DistID,BranID,IsRecoOnly,NextSIPDate,TotaCheqConsu,UserID".Split(','))
    plans.Columns.Add(column);
DataRow plan = plans.Rows.Add(DBNull.Value, 11, "2026-01-05", 21, "F-9", "2026-02-01", 1000, "M", 12, 1.5, "C", 31, 2, 1, "D", 4, "D", 4, 2, 3, 0, "2026-03-01", 0, 99);

DataTable cheques = new DataTable("ChequeDetail");
cheques.Columns.Add("CheqID", typeof(int));
cheques.Columns.Add("CheqNo");
cheques.Columns.Add("AccoID", typeof(int));
cheques.Columns.Add("RowStatus", typeof(byte));
cheques.Rows.Add(0, "100001", 31, (byte)RowStatus.New);
cheques.Rows.Add(0, "100002", 31, (byte)RowStatus.New);
DataSet chequeData = new DataSet();
chequeData.Tables.Add(cheques);

Console.WriteLine("Saved: " + sipMaster.SaveMasterDetail(plan, chequeData));

plan["SIPID"] = 7;
database.Answer("spSIPGetRow", plans);
DataTable savedCheques = cheques.Copy();
savedCheques.Rows[0]["CheqID"] = 1;
savedCheques.Rows[1]["CheqID"] = 2;
database.Answer("spSIPChequeDetailsGetRows", savedCheques);

DataRow readPlan = sipMaster.GetMasterRow(7);
Console.WriteLine("Plan " + readPlan["SIPID"] + ": fund " + readPlan["FundID"] + ", folio " + readPlan["FolioNo"] + ", amount " + readPlan["Amount"] + " " + readPlan["Frequency"]);
foreach (DataRow cheque in sipMaster.GetDetailData(7).Tables["ChequeDetail"].Rows)
    Console.WriteLine("  cheque " + cheque["CheqID"] + ": no. " + cheque["CheqNo"] + " on account " + cheque["AccoID"]);

Console.WriteLine("Calls:");
foreach (Call call in database.Calls)
    Console.WriteLine("  " + call);

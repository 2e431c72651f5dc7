/*
 * Reads, validates, saves and deletes SIP plan master rows and their cheque detail rows through
 * stored procedures in the application database. Each procedure name is qualified with the
 * database name that DBSettings gives for the DataLib's DBInUse and with the object owner. Reads
 * build EXECUTE text with the key inlined. The validation helpers call procedures with output
 * parameters and return small arrays, which the save and delete paths check before writing
 * anything. SaveMasterDetail checks the plan date first, then writes the master row and its cheque
 * details under one transaction, using the key returned by the master save to link the detail
 * rows.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;


namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
	internal class SIP
	{
		/// <summary>
		/// Supplies every query and command here and, through DBInUse, chooses which application
		/// database name each procedure call is qualified with.
		/// </summary>
		private Bralerio.Shared.DataAccess.DataLib dataLibrary=null;

		internal SIP(Bralerio.Shared.DataAccess.DataLib dataLib)
		{
			this.dataLibrary=dataLib;
		}

		/// <summary>
		/// Returns a new DataSet holding one table named ChequeDetail, the table name
		/// SaveMasterDetail later looks up. SIPID goes through Convert.ToInt32 before being
		/// inlined, so a non-numeric value throws before any query runs.
		/// </summary>
		internal DataSet GetDetailData(object SIPID)
		{
			DataTable dtbl=null;
			DataSet dset=null;
			try
			{			
				dset=new DataSet();
				dtbl= dataLibrary.GetDataTable("EXECUTE " + Shared.VMGold.DBSettings.AppDBName(dataLibrary.DBInUse)+ "."+ Shared.VMGold.DBSettings.DBObjectOwner+".spSIPChequeDetailsGetRows "+Convert.ToInt32(SIPID));
				dtbl.TableName="ChequeDetail";
				dset.Tables.Add(dtbl);
			}
			catch(SqlException)
			{
				// Each catch rethrows with a bare throw, so the original exception and stack trace
				// reach the caller unchanged.
				throw;
			}
			catch(OleDbException)
			{
				throw;
			}
			catch
			{
				throw;
			}
			return dset;
		}

		/// <summary>
		/// Returns the first row spSIPGetRow yields for the key. When nothing comes back it returns
		/// a new detached row with that result's columns, so callers receive a row they can fill
		/// rather than null.
		/// </summary>
		internal  DataRow GetMasterRow(object SIPID)
		{
			DataTable dtbl=null;
			DataRow drow=null;
			try
			{
				dtbl= dataLibrary.GetDataTable("EXECUTE " + Shared.VMGold.DBSettings.AppDBName(dataLibrary.DBInUse)+ "."+ Shared.VMGold.DBSettings.DBObjectOwner+".spSIPGetRow "+Convert.ToInt32(SIPID));
				if(dtbl.Rows.Count>=1)
				{
					drow=dtbl.Rows[0];
				}
				else
				{
					drow=dtbl.NewRow();
				}
			}
			catch(SqlException)
			{
				throw;
			}
			catch(OleDbException)
			{
				throw;
			}
			catch
			{
				throw;
			}
			return drow;
		}

		/// <summary>
		/// Asks spValidateSIPDelete how many records still depend on the plan and returns [count,
		/// plan ID]. Despite its declared type, the argument must be a DBParameters whose first
		/// four items hold plan ID, fund ID, folio number and member ID as Int32, Int32, string and
		/// Int32. Any other object or value type fails the cast with InvalidCastException.
		/// </summary>
		private int[] CheckDeleteValidation(object SIPID)
		{
			Bralerio.Shared.DBParameters sipIDParam=null;
			Int32 SIPId;
			Int32	fundID,memberID;
			int AssociationsCount=0;
			string folioNo="";
			int[] retVal=null;
			String sSqlToExec ="";
			IDbDataParameter[] paramList=null;
			try
			{
				retVal=new int[2];
				paramList=new System.Data.IDbDataParameter[4];

				sipIDParam=(Bralerio.Shared.DBParameters)SIPID;

				SIPId=(Int32)sipIDParam[0].Value;
				fundID=(Int32)sipIDParam[1].Value;
				folioNo=(string)sipIDParam[2].Value;
				memberID=(Int32)sipIDParam[3].Value;
		
				sSqlToExec=Shared.VMGold.DBSettings.AppDBName(dataLibrary.DBInUse)+ "."+ Shared.VMGold.DBSettings.DBObjectOwner + ".spValidateSIPDelete ";
	

				paramList[0]=new System.Data.SqlClient.SqlParameter("@fundID", System.Data.SqlDbType.Int);
				paramList[0].Value=fundID;

				paramList[1]=new System.Data.SqlClient.SqlParameter("@folioNo", System.Data.SqlDbType.VarChar,16);
				paramList[1].Value=folioNo;

				paramList[2]=new System.Data.SqlClient.SqlParameter("@memberID", System.Data.SqlDbType.Int);
				paramList[2].Value=memberID;

				// @count is InputOutput and seeded with 0 so the procedure can report the
				// dependent count back through it. It is read only after ExecuteNonQuery returns.
				paramList[3]=new System.Data.SqlClient.SqlParameter("@count", System.Data.SqlDbType.TinyInt);
				paramList[3].Direction=ParameterDirection.InputOutput;
				paramList[3].Value=0;
						
				dataLibrary.ExecuteNonQuery(CommandType.StoredProcedure,sSqlToExec,paramList); 
				AssociationsCount=Convert.ToInt32(paramList[3].Value);


				retVal[0]=AssociationsCount;
				retVal[1]=SIPId;

				return retVal;
			}
			catch(SqlException)
			{
				throw;
			}
			catch(OleDbException)
			{
				throw;
			}
			catch
			{
				throw;
			}
			finally
			{
				paramList=null;
				sipIDParam=null;
			}

		}

		/// <summary>
		/// Deletes the plan only when CheckDeleteValidation reports zero dependents, and returns
		/// true in that case. Otherwise it records a severe Validation error on SIPID and throws
		/// the application Exception carrying that collection, so a blocked delete surfaces as an
		/// exception rather than false.
		/// </summary>
		internal bool DeleteMasterDetails(object SIPID)
		{
			bool result=false;
			int SIPId;
			int Count=0;
			Bralerio.AppServices.Exception.ErrorCollection errCol=null;
			int[] Obj=null;
			string sSqlToExec="";
			try
			{
				errCol=new Bralerio.AppServices.Exception.ErrorCollection();

				Obj=CheckDeleteValidation(SIPID);


				Count=Obj[0];
				SIPId=Obj[1];

				if(Count==0)
				{
					// The ID taken from the validation result, not the raw argument, is inlined
					// into the delete call.
					sSqlToExec="EXECUTE "+ Shared.VMGold.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + Shared.VMGold.DBSettings.DBObjectOwner+".spSIPDelete "+SIPId;
					dataLibrary.ExecuteNonQuery(CommandType.Text,sSqlToExec); 
					result=true;
				}
				else
				{
					errCol.Add(new Bralerio.AppServices.Exception.Error(Bralerio.AppServices.Exception.ErrorTypes.Validation,Bralerio.AppServices.Exception.SeverityTypes.Severe ,0,"SIPID" , "Can not delete this Plan.\nDependent transactions are found."));
				}

				if(errCol.Filter(Bralerio.AppServices.Exception.ErrorTypes.Validation).Count>0)
				throw new Bralerio.AppServices.Exception.Exception(errCol);
			}
			catch(SqlException)
			{
				throw;
			}
			catch(OleDbException)
			{
				throw;
			}
			catch(Bralerio.AppServices.Exception.Exception)
			{
				throw;
			}
			catch
			{
				throw;
			}
			return result;
		}
				
		/// <summary>
		/// Saves one plan and its cheque rows. The plan date check runs first and outside any
		/// transaction, so if it fails the method throws before a connection is opened, and the
		/// rollback in finally is skipped because objTransaction is still null. The master save and
		/// all detail writes share objTransaction, so an exception in a detail write sets OnErr and
		/// rolls back the master save as well.
		/// </summary>
		internal bool SaveMasterDetail(System.Data.DataRow SIPRow,DataSet  chequeDetailData)
		{
			bool result=false;
			bool OnErr=false;
			const string spName="spSIPSave";
			Int32 SIPID=0;
			int ValidationResult=0;
			DateTime cDate;
			IDbDataParameter[] paramList=null;
			IDbTransaction objTransaction=null;
			IDbConnection  objConnection=null;
			DataTable dtbl=null;
			Bralerio.AppServices.Exception.ErrorCollection errCol=null;
			object[] Obj=null;
			try
			{
				paramList = new System.Data.IDbDataParameter[24];
				errCol=new Bralerio.AppServices.Exception.ErrorCollection();

				Obj=ValidateSIPPlanDate(SIPRow);

				// A result of 1 fails the save, and the error message reports cDate as the fresh
				// purchase date the plan date must not precede.
				ValidationResult=Convert.ToInt16(Obj[0]);
				cDate=Convert.ToDateTime(Bralerio.Shared.DBLibrary.IsNull(Obj[1],typeof(DateTime)));

				// A null SIPID marks a new plan: 0 is sent to spSIPSave, and the key returned
				// through @SIPID replaces it.
				if(SIPRow["SIPID"]== DBNull.Value)
				{
					SIPID=0;	
				}
				else
				{
					SIPID=Convert.ToInt32(SIPRow["SIPID"]);
				}



				if(ValidationResult==1)
				{
					errCol.Add(new Bralerio.AppServices.Exception.Error(Bralerio.AppServices.Exception.ErrorTypes.Validation,Bralerio.AppServices.Exception.SeverityTypes.Severe ,0,"PlanDate" , "Plan Date should not be less than its Fresh Purchase Date :"+cDate.ToString("dd/MMM/yyyy")));
				}

				if(errCol.Filter(Bralerio.AppServices.Exception.ErrorTypes.Validation).Count>0)
					throw new Bralerio.AppServices.Exception.Exception(errCol);


				// Parameters are bound by name, so their position in the array does not matter.
				// Every column read from SIPRow must exist in its table, or the indexer throws
				// ArgumentException.
				paramList[0]=new System.Data.SqlClient.SqlParameter("@MemberID", System.Data.SqlDbType.Int);
				paramList[0].Value= SIPRow["MembID"];


				paramList[1]=new System.Data.SqlClient.SqlParameter("@PlanCreatedOn", System.Data.SqlDbType.SmallDateTime);
				paramList[1].Value= SIPRow["PlanCreaOn"];
			

				paramList[2]=new System.Data.SqlClient.SqlParameter("@FundID", System.Data.SqlDbType.Int);
				paramList[2].Value= SIPRow["FundID"];

			
				paramList[3]=new System.Data.SqlClient.SqlParameter("@FolioNo", System.Data.SqlDbType.VarChar,16);
				paramList[3].Value=SIPRow["FolioNo"];
			

				paramList[4]=new System.Data.SqlClient.SqlParameter("@StartDate", System.Data.SqlDbType.SmallDateTime);
				paramList[4].Value= SIPRow["StarDate"];
			

				paramList[5]=new System.Data.SqlClient.SqlParameter("@Amount", System.Data.SqlDbType.Decimal,9);
				paramList[5].Value=SIPRow["Amount"];
			

				paramList[6]=new System.Data.SqlClient.SqlParameter("@Frequency", System.Data.SqlDbType.Char);
				paramList[6].Value=SIPRow["Frequency"];
									 

				paramList[7]=new System.Data.SqlClient.SqlParameter("@NoOfInstallment", System.Data.SqlDbType.Int);
				paramList[7].Value=SIPRow["NoOfInst"];
			
			
				paramList[8]=new System.Data.SqlClient.SqlParameter("@EntryLoad", System.Data.SqlDbType.Decimal,5);
				paramList[8].Value=SIPRow["EntrLoad"];
							
				paramList[9]=new System.Data.SqlClient.SqlParameter("@PaymentMode", System.Data.SqlDbType.Char);
				paramList[9].Value=SIPRow["PaymMode"];
			

				paramList[10]=new System.Data.SqlClient.SqlParameter("@AccountID", System.Data.SqlDbType.Int);
				paramList[10].Value=SIPRow["AccoID"];
				
			
				paramList[11]=new System.Data.SqlClient.SqlParameter("@TotalChequeSubmitted", System.Data.SqlDbType.Int);
				paramList[11].Value=SIPRow["TotaCheqSubm"];

			
				paramList[12]=new System.Data.SqlClient.SqlParameter("@status", System.Data.SqlDbType.Int);
				paramList[12].Value=SIPRow["Status"];			

			
				paramList[13]=new System.Data.SqlClient.SqlParameter("@busiFromType", System.Data.SqlDbType.Char);
				paramList[13].Value=SIPRow["BusiFromType"];
			
				paramList[14]=new System.Data.SqlClient.SqlParameter("@busiFromID", System.Data.SqlDbType.Int);
				paramList[14].Value=SIPRow["BusiFromID"];


				paramList[15]=new System.Data.SqlClient.SqlParameter("@brokFromType", System.Data.SqlDbType.Char);
				paramList[15].Value=SIPRow["BrokFromType"];


				paramList[16]=new System.Data.SqlClient.SqlParameter("@brokFromID", System.Data.SqlDbType.Int);
				paramList[16].Value=SIPRow["BrokFromID"];


				paramList[17]=new System.Data.SqlClient.SqlParameter("@distID", System.Data.SqlDbType.SmallInt);
				paramList[17].Value=SIPRow["DistID"];


				paramList[18]=new System.Data.SqlClient.SqlParameter("@distBranID", System.Data.SqlDbType.SmallInt);
				paramList[18].Value=SIPRow["BranID"];


				paramList[19]=new System.Data.SqlClient.SqlParameter("@isRecoOnly", System.Data.SqlDbType.Int);
				paramList[19].Value=SIPRow["IsRecoOnly"];


				paramList[20]=new System.Data.SqlClient.SqlParameter("@NextSIPDate", System.Data.SqlDbType.SmallDateTime);
				paramList[20].Value=SIPRow["NextSIPDate"];


				paramList[21]=new System.Data.SqlClient.SqlParameter("@TotaCheqConsu", System.Data.SqlDbType.SmallInt);
				paramList[21].Value=SIPRow["TotaCheqConsu"];


				paramList[22]=new System.Data.SqlClient.SqlParameter("@userID", System.Data.SqlDbType.Int);
				paramList[22].Value=SIPRow["UserID"];
				

				paramList[23]=new System.Data.SqlClient.SqlParameter("@SIPID", System.Data.SqlDbType.Int);
				paramList[23].Direction=ParameterDirection.InputOutput;
				paramList[23].Value=SIPID;

			
				objConnection = dataLibrary.GetConnection();
				objTransaction = objConnection.BeginTransaction();				
			
				dataLibrary.ExecuteNonQuery(objTransaction,CommandType.StoredProcedure,Shared.VMGold.DBSettings.AppDBName(dataLibrary.DBInUse)+"."+Shared.VMGold.DBSettings.DBObjectOwner+"."+spName,paramList);	

				// The saved plan's key, whether new or existing, is read back here so the detail
				// rows are linked to it.
				SIPID=Convert.ToInt32(paramList[23].Value);

				// chequeDetailData must contain a table named ChequeDetail, or the Rows access
				// throws NullReferenceException and the transaction rolls back. An empty table
				// skips detail saving but still commits the master row.
				dtbl=chequeDetailData.Tables["ChequeDetail"];
				if(chequeDetailData.Tables["ChequeDetail"].Rows.Count>0)
				{
					SaveChequeDetails(SIPID,dtbl,objTransaction);
				}	

				objTransaction.Commit();
			
				result=true;
			}
			catch(Bralerio.AppServices.Exception.Exception)
			{
				OnErr=true;
				throw;
			}
			catch( SqlException)
			{
				OnErr=true;
				throw;			
			}
			catch(OleDbException)
			{
				OnErr=true;
				throw;			
			}
			catch
			{
				OnErr=true;
				throw;
			}
			finally
			{
				// Only a failure after BeginTransaction can roll back. The validation exception
				// reaches this block while objTransaction is still null.
				if(OnErr && objTransaction!=null)
				{
					objTransaction.Rollback();
				}
				paramList=null;
				Obj=null;
			}
			return result;
		}

		/// <summary>
		/// Runs spValidateSIPPlanDate for the row's fund, folio, member and plan creation date. It
		/// returns [count, transaction date] read from its two output parameters, and the caller
		/// treats a count of 1 as a failed check.
		/// </summary>
		private object[]  ValidateSIPPlanDate(System.Data.DataRow SIPRow)
		{
			string sSqlToExec="";
			int ValidationResult=0;
			DateTime transDate;
			object[] retVal=null;
			
			IDbDataParameter[] paramList = null;

			try
			{
				retVal=new object[2];
				paramList = new System.Data.IDbDataParameter[6];

				sSqlToExec=Shared.VMGold.DBSettings.AppDBName(dataLibrary.DBInUse)+ "."+ Shared.VMGold.DBSettings.DBObjectOwner+ ".spValidateSIPPlanDate ";
						

				paramList[0]=new System.Data.SqlClient.SqlParameter("@fundID", System.Data.SqlDbType.Int );		  		  
				paramList[0].Value=SIPRow["FundID"];

				paramList[1]=new System.Data.SqlClient.SqlParameter("@folioNo", System.Data.SqlDbType.VarChar,16 );
				paramList[1].Value=SIPRow["FolioNo"];

				paramList[2]=new System.Data.SqlClient.SqlParameter("@memberID", System.Data.SqlDbType.Int );
				paramList[2].Value=SIPRow["MembID"];

				paramList[3]=new System.Data.SqlClient.SqlParameter("@planCreaDate", System.Data.SqlDbType.SmallDateTime);
				paramList[3].Value=SIPRow["PlanCreaOn"];


				paramList[4]=new System.Data.SqlClient.SqlParameter("@count", System.Data.SqlDbType.TinyInt);
				paramList[4].Direction=ParameterDirection.InputOutput;
				paramList[4].Value=0;

				
				paramList[5] = new System.Data.SqlClient.SqlParameter("@tranDate", System.Data.SqlDbType.SmallDateTime);
				paramList[5].Direction=ParameterDirection.InputOutput;
				paramList[5].Value=DBNull.Value;

	
				dataLibrary.ExecuteNonQuery(CommandType.StoredProcedure,sSqlToExec,paramList); 
				ValidationResult=Convert.ToInt16(paramList[4].Value);	
				transDate=Convert.ToDateTime(Bralerio.Shared.DBLibrary.IsNull(paramList[5].Value,typeof(DateTime)));


				retVal[0]=ValidationResult;
				retVal[1]=transDate;
	
				return retVal;
			}
			catch(Bralerio.AppServices.Exception.Exception)
			{
				throw;
			}
			catch(SqlException)
			{
				throw;
			}
			catch(OleDbException)
			{
				throw;
			}
			catch
			{
				throw;
			}
			finally
			{
				paramList=null;
			}
		}

		/// <summary>
		/// Writes the cheque rows inside the caller's transaction. Rows whose RowStatus differs
		/// from StaleData go to spSIPChequeDetailsSave with the plan ID, and stale rows are deleted
		/// by CheqID. For example, a table with a non-stale row, a stale row with CheqID 0 and a
		/// stale row with CheqID 42 makes one save call and one delete call, for 42.
		/// </summary>
		private void SaveChequeDetails(int SIPID,DataTable ChequeDetailsDTbl,System.Data.IDbTransaction trans)
		{
			
			IDbDataParameter[] paramList =null;
			DataRow[] existDataRows=null;
			DataRow[] removedDataRows=null;

			try
			{
				paramList = new System.Data.IDbDataParameter[4];
				existDataRows=ChequeDetailsDTbl.Select("RowStatus <> "+Convert.ToByte(Shared.VMGold.RowStatus.StaleData));
				removedDataRows=ChequeDetailsDTbl.Select("RowStatus = "+Convert.ToByte(Shared.VMGold.RowStatus.StaleData));
		

				// The four parameter objects are created once and reused; each loop pass
				// overwrites all four values before executing.
				paramList[0]=new System.Data.SqlClient.SqlParameter("@ChequeID", System.Data.SqlDbType.Int);
				paramList[1]=new System.Data.SqlClient.SqlParameter("@ChequeNo", System.Data.SqlDbType.VarChar,6);
				paramList[2]=new System.Data.SqlClient.SqlParameter("@AccountID", System.Data.SqlDbType.Int);
				paramList[3]=new System.Data.SqlClient.SqlParameter("@SIPID", System.Data.SqlDbType.Int);

				foreach(DataRow record in existDataRows)
				{
					if(Convert.ToSByte(record["RowStatus"])!= Convert.ToByte(Shared.VMGold.RowStatus.StaleData))
					{
						paramList[0].Value=record["CheqID"];
						paramList[1].Value=record["CheqNo"];
						paramList[2].Value=record["AccoID"];
						paramList[3].Value=SIPID;
				
						dataLibrary.ExecuteNonQuery(trans,System.Data.CommandType.StoredProcedure,Shared.VMGold.DBSettings.AppDBName(dataLibrary.DBInUse)+"."+Shared.VMGold.DBSettings.DBObjectOwner+".spSIPChequeDetailsSave",paramList);	
					}
				}
				foreach(DataRow record in removedDataRows)
				{
					// A stale row with a null or zero CheqID is skipped, since it has no stored
					// cheque key to delete.
					if((record["CheqID"])!= DBNull.Value && (Convert.ToInt32(record["CheqID"])!=0))
					{
						dataLibrary.ExecuteNonQuery(trans,System.Data.CommandType.Text,Shared.VMGold.DBSettings.AppDBName(dataLibrary.DBInUse)+"."+Shared.VMGold.DBSettings.DBObjectOwner+".spSIPChequeDetailsDelete "+Convert.ToInt32(record["CheqID"])+"");	
					}
				}
			}
			catch(SqlException)
			{
				throw;
			}
			catch(OleDbException)
			{
				throw;
			}
			catch
			{
				throw;
			}
			finally
			{
				paramList=null;
				existDataRows=null;
				removedDataRows=null;
			}
		}

		/// <summary>
		/// Lists plan keys through spSIPGetKeyRow, passing the sort column as a quoted literal. A
		/// blank or whitespace-only column sends ''. Otherwise apostrophes are doubled and the name
		/// is bracketed, so Fund Name becomes '[Fund Name]'. A null orderByColumn throws
		/// NullReferenceException at Trim.
		/// </summary>
		internal DataTable GetMasterKeyData(string orderByColumn)
		{
			DataTable dtbl=null;
			string orderBy="";
			try
			{
				orderBy=(orderByColumn.Trim()=="")?"''":"'[" + orderByColumn.Replace("'","''") + "]'";
				
				dtbl= dataLibrary.GetDataTable("EXECUTE " + Shared.VMGold.DBSettings.AppDBName(dataLibrary.DBInUse)+ "."+ Shared.VMGold.DBSettings.DBObjectOwner+ ".spSIPGetKeyRow " + orderBy);
			}
			catch(SqlException)
			{
				throw;
			}
			catch(OleDbException)
			{
				throw;
			}
			catch
			{
				throw;
			}
			return dtbl;
		}

		/// <summary>
		/// Builds a comma-separated argument list for spSIPGetLookUp from the parameters in order.
		/// DateTime values become quoted dd/MMM/yyyy text in the invariant culture, strings are
		/// quoted with apostrophes doubled, and other values are appended as their ToString output.
		/// For values 5 and a'b the list is 5,'a''b'. A null Value throws at GetType.
		/// </summary>
		internal DataSet GetLookUpViewData(Bralerio.Shared.DBParameters parameters)
		{
			DataSet dset=null;
			string lookUpParams="";
			try
			{
				foreach(Bralerio.Shared.DBParameter dbParam in parameters)
				{
					Type valType=dbParam.Value.GetType();
					if((valType ==typeof(DateTime)) || (valType==typeof(string)))
					{
						lookUpParams=lookUpParams+"'"+(valType==typeof(DateTime)?((DateTime)dbParam.Value).ToString("dd/MMM/yyyy",System.Globalization.CultureInfo.InvariantCulture):dbParam.Value.ToString()).Replace("'","''")+"'";
					}
					else
					{
						lookUpParams=lookUpParams+dbParam.Value;
					}			
					lookUpParams=lookUpParams+",";
				}
				// Drops the trailing comma. With no parameters the string is empty, so Substring
				// receives length -1 and throws ArgumentOutOfRangeException.
				lookUpParams=lookUpParams.Substring(0,lookUpParams.Length-1);
			
				dset=dataLibrary.ExecuteDataset(CommandType.Text,"EXECUTE " + Shared.VMGold.DBSettings.AppDBName(dataLibrary.DBInUse)+ "."+ Shared.VMGold.DBSettings.DBObjectOwner+".spSIPGetLookUp " + lookUpParams);
				// Result sets are named by position, so the procedure must return at least five,
				// in member, fund, folio, date and AMC order.
				dset.Tables[0].TableName="MemberData";
				dset.Tables[1].TableName="FundData";
				dset.Tables[2].TableName="FolioData";
				dset.Tables[3].TableName="DateData";
				dset.Tables[4].TableName="AMCData";
			}
			catch(SqlException)
			{
				throw;
			}
			catch(OleDbException)
			{
				throw;
			}
			catch
			{
				throw;
			}
			return dset;
		}

	}
}

/*
 * Reads and writes brokerage-structure data on SQL Server. It fetches key lists, single rows and a
 * range of lookup or report datasets, and it saves or deletes a structure together with its rate,
 * fund/scheme and transaction-type rows. Every command names its procedure as
 * database.owner.procedure: the database comes from DBSettings.AppDBName for the DataLib's
 * DBInUse, and the owner from DBSettings.DBObjectOwner. GetDetailData picks a procedure from the
 * string held in the "Value" parameter. SaveMaster writes a whole structure in one transaction,
 * feeding the structure ID and each rate ID returned through InputOutput parameters into the child
 * rows.
 */
using System;
using System.Data;
using System.Data.OleDb;

using Bralerio.Shared;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.DataAccess;
using Bralerio.AppServices.Exception;


namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
	/// <summary>
	/// Keeps no state apart from the DataLib it is given. Each read builds its own EXECUTE text.
	/// SaveMaster and DeleteMaster each open their own transaction, while
	/// SaveUpfrontReceivableDetail runs inside a transaction its caller passes in.
	/// </summary>
	class UpfrontReceivable
	{
		/// <summary>
		/// Ordinal positions named after the fields of an upfront receivable record. ERROR_MESSAGE
		/// is also used in SaveMaster as an index into the last parameter array it built.
		/// </summary>
		private const int UPFRONT_RECEIVABLE_ID = 0;
		private const int FUND_ID				= 1;
		private const int OFFERER				= 2;
		private const int OFFERER_ID			= 3;
		private const int WITH_EFFECT_FROM		= 4;
		private const int CALCULATED_ON			= 5;
		private const int MODIFY_BY             = 6;
		private const int ERROR_MESSAGE			= 7;
	
		/// <summary>
		/// Supplies connections, transactions and command execution for every method, and its
		/// DBInUse chooses the database name put in front of each procedure.
		/// </summary>
		private	DataLib		dataLibrary = null;
		internal UpfrontReceivable(DataLib dataLib)
		{
			this.dataLibrary = dataLib;
		}

		/// <summary>
		/// Returns the key rows from spUpfrontReceivableGetKeyRows, ordered by the column the
		/// caller names.
		/// </summary>
		internal DataTable GetMasterKeyData(string orderByColumn)
		{
			string orderBy ;
			DataTable dtbl = null;
			try
			{
				// Wraps a non-blank column name in brackets and then in a quoted literal, doubling
				// any single quotes first. For example, Name becomes '[Name]' and O'Neil becomes
				// '[O''Neil]'. A blank or whitespace-only name becomes '' so the procedure
				// receives an empty sort column.
				orderBy		= "'" + ((orderByColumn.Trim() != "")? "[" + orderByColumn.Replace("'", "''") + "]" :"") + "'";
				dtbl = dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner +".spUpfrontReceivableGetKeyRows " + orderBy);
			}
				
			catch (System.Data.SqlClient.SqlException sqlError)
			{
				// Every catch in this method rethrows the exception unchanged, keeping its
				// original stack trace.
				throw;
			}
			catch (OleDbException oleDbError)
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
		/// Returns the first row spUpfrontReceivableGetRow yields for the given ID. If there is
		/// none, it returns a new detached row that has the result's columns and default values, so
		/// callers always get a row and never null.
		/// </summary>
		internal DataRow GetMasterRow(object upfrontReceivableID)
		{
			DataTable dtbl = null;
			DataRow dataRow = null;
			try
			{
				// Convert.ToInt32 turns a null object into 0, so a null ID asks for row 0. A value
				// that cannot be converted throws before any query runs.
				dtbl = dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner +".spUpfrontReceivableGetRow " + Convert.ToInt32(upfrontReceivableID));
				// A NewRow is not added to the table, so filling it in changes nothing until a
				// caller adds it somewhere.
				dataRow	= (dtbl.Rows.Count >= 1? dtbl.Rows[0] : dtbl.NewRow());
			}
			catch (System.Data.SqlClient.SqlException sqlError)
			{
				throw;
			}
			catch (OleDbException oleDbError)
			{
				throw;
			}
			catch
			{
				throw;
			}
			return dataRow;
		}

		/// <summary>
		/// Dispatches on the text of the "Value" parameter to one of several procedures and returns
		/// the DataSet that procedure produces. If the text matches none of the branches,
		/// dsetDetail stays null and null is returned.
		/// </summary>
		internal DataSet GetDetailData(object dbParams)
		{
            DataSet dsetDetail = null;
            // This cast throws InvalidCastException if the caller passes anything other than a
            // DBParameters.
            DBParameters dbParameters = (DBParameters)dbParams;

            try
            {
                if (dbParameters.Item("Value").Value.ToString() == "GetStructData") 
                {
                    // Loads a single structure with its child tables for editing. Naming the five
                    // result sets lets callers, and SaveMaster's Tables[0] to Tables[4], address
                    // them by position and by name.
                    dsetDetail = dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetBrokerageStrucDetails " + Convert.ToInt32(dbParameters.Item("structID").Value));
                    // The procedure must return at least five result sets. Otherwise Tables[4]
                    // throws IndexOutOfRangeException after the first names have been set.
                    dsetDetail.Tables[0].TableName = "UMBrokStruMast";
                    dsetDetail.Tables[1].TableName = "UMBrokStruRateMast";
                    dsetDetail.Tables[2].TableName = "UMBrokRateScheMapp";
                    dsetDetail.Tables[3].TableName = "UMBrokStruTranTypeMapp";
                    dsetDetail.Tables[4].TableName = "UMBrokStruARNMapp";
                }
                else if (dbParameters.Item("Value").Value.ToString() == "GetBrokStructListView") 
                {
                    int currentPage, pageSize, isPaging;
                    string orderBy, whereCondition;
                    // Convert.ToInt16 throws OverflowException above 32767, so page numbers and
                    // sizes must fit in a short even though they are stored in ints.
                    currentPage = Convert.ToInt16(dbParameters.Item("currentPage").Value);
                    pageSize = Convert.ToInt16(dbParameters.Item("pageSize").Value);
                    isPaging = Convert.ToInt16(dbParameters.Item("isPaging").Value);
                    // OrderBy is placed inside a quoted literal, so its single quotes are doubled.
                    // WhereCondition instead travels as the bound @WhereCondition parameter and
                    // needs no escaping.
                    orderBy = Convert.ToString(dbParameters.Item("OrderBy").Value).Replace("'", "''");
                    // An empty WhereCondition is sent as an empty string, so the procedure
                    // receives '' rather than a null.
                    if (!String.IsNullOrEmpty(dbParameters.Item("WhereCondition").Value.ToString())) 
                    {
                        whereCondition = Convert.ToString(dbParameters.Item("WhereCondition").Value);
                    }
                    else 
                    {
                        whereCondition = "";
                    }
                    // As an example, currentPage 2, pageSize 50, isPaging 1 and OrderBy Name
                    // produce "EXECUTE db.owner.spGetBrokStrucListView
                    // 2,50,1,'Name',@WhereCondition" with the condition bound separately.
                    dsetDetail = dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetBrokStrucListView " + currentPage + "," + pageSize + "," + isPaging + ",'" + orderBy + "',@WhereCondition", new System.Data.SqlClient.SqlParameter("@WhereCondition", whereCondition));

                }
                else if (dbParameters.Item("Value").Value.ToString() == "GetSubBrokToSendStruct") 
                {
                    // Same paging, ordering and where-condition handling as the list-view branch
                    // above, sent to spGetSubBrokToSendStruct instead.
                    int currentPage, pageSize, isPaging;
                    string orderBy, whereCondition;
			
                    currentPage = Convert.ToInt16(dbParameters.Item("currentPage").Value);
                    pageSize	= Convert.ToInt16(dbParameters.Item("pageSize").Value);
                    isPaging	= Convert.ToInt16(dbParameters.Item("isPaging").Value);
                    orderBy		= Convert.ToString(dbParameters.Item("OrderBy").Value).Replace("'", "''");
                    if (!String.IsNullOrEmpty(dbParameters.Item("WhereCondition").Value.ToString())) 
                    {
                        whereCondition = Convert.ToString(dbParameters.Item("WhereCondition").Value);
                    }
                    else 
                    {
                        whereCondition = "";
                    }
                    dsetDetail = dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetSubBrokToSendStruct " + currentPage + "," + pageSize + "," + isPaging + ",'" + orderBy + "',@WhereCondition", new System.Data.SqlClient.SqlParameter("@WhereCondition", whereCondition));
                }
                else if (dbParameters.Item("Value").Value.ToString() == "GetSubBrokDeta") 
                {
                    string whereCondition, PeriFrom;
			
                    // Dates are sent as quoted text in dd/MMM/yyyy form: a two-digit day, the
                    // month abbreviation and a four-digit year. The month abbreviation follows the
                    // current culture's DateTimeFormat.
                    PeriFrom = Convert.ToDateTime(dbParameters.Item("PeriFrom").Value).ToString("dd/MMM/yyyy");
                    if(!String.IsNullOrEmpty(dbParameters.Item("WhereCondition").Value.ToString())) 
                    {
                        whereCondition = Convert.ToString(dbParameters.Item("WhereCondition").Value);
                    }
                    else 
                    {
                        whereCondition = "";
                    }
                    // Here the bound @WhereCondition comes first and the quoted period start
                    // second, which is the reverse of the paging branches.
                    dsetDetail = dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetSubBrokDeta @WhereCondition,'" + PeriFrom + "'", new System.Data.SqlClient.SqlParameter("@WhereCondition", whereCondition));
                }
                else if (dbParameters.Item("Value").Value.ToString() == "GetStrucDetaForRateCard")
                {
                    // Takes the structure ID as an int, so a non-numeric structID throws before
                    // the query runs.
                    dsetDetail = dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetStrucDetaForRateCard " + Convert.ToInt32(dbParameters.Item("structID").Value) + "");
                }
                else if (dbParameters.Item("Value").Value.ToString() == "GetPayaRate")
                {

                    string PeriFrom, PeriTo,RateFor;
                    int AMCID, Category, SaleChanID;
                    int FundOrClassID, FundCate;
                    // Both ends of the period are formatted as dd/MMM/yyyy text before being
                    // quoted into the command.
                    PeriFrom = Convert.ToDateTime(dbParameters.Item("PeriFrom").Value).ToString("dd/MMM/yyyy");
                    PeriTo = Convert.ToDateTime(dbParameters.Item("PeriTo").Value).ToString("dd/MMM/yyyy");

                    AMCID = Convert.ToInt16(dbParameters.Item("AMCID").Value);
                    Category = Convert.ToInt16(dbParameters.Item("Category").Value);
                    FundCate = Convert.ToInt16(dbParameters.Item("FundCate").Value);
                    // SaleChanID is converted with ToInt32, whereas the other numeric inputs in
                    // this branch are limited to the Int16 range.
                    SaleChanID = Convert.ToInt32(dbParameters.Item("SaleChanID").Value);
                    // RateFor is the only text argument in this branch, so it alone has its single
                    // quotes doubled.
                    RateFor = Convert.ToString(dbParameters.Item("RateFor").Value).Replace("'", "''");
                    FundOrClassID = Convert.ToInt16(dbParameters.Item("FundOrClassID").Value);

                    // Arguments go in the order periodFrom, periodTo, AMCID, Category, FundCate,
                    // SaleChanID, RateFor, FundOrClassID; the dates and RateFor are quoted, the
                    // rest are bare numbers.
                    dsetDetail = dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetPayaRate " + "'" + PeriFrom + "'" + ",'" + PeriTo + "'," + AMCID + "," + Category + "," + FundCate + "," + SaleChanID + ",'" + RateFor + "'," + FundOrClassID + "");

                }
                else if (dbParameters.Item("Value").Value.ToString() ==  "ValidateData")
                {
                    string TransFrom, TransTo;
                    int IsFundID, AMCID, StruBy, IsAdditional;
                    string DistID, FundID, TranType;
                    decimal TranAmouFrom, TranAmouTo;
			
                    TransFrom = Convert.ToDateTime(dbParameters.Item("TransFrom").Value).ToString("dd/MMM/yyyy");
                    TransTo = Convert.ToDateTime(dbParameters.Item("TransTo").Value).ToString("dd/MMM/yyyy");
                    AMCID = Convert.ToInt16(dbParameters.Item("AMCID").Value);
                    // DistID and FundID are sent as quoted text, so their single quotes are
                    // doubled. This lets them carry lists or other non-numeric values.
                    DistID = dbParameters.Item("DistID").Value.ToString().Replace("'", "''");
                    FundID = dbParameters.Item("FundID").Value.ToString().Replace("'", "''");
                    IsFundID = Convert.ToInt16(dbParameters.Item("IsFundID").Value);
                    StruBy = Convert.ToInt16(dbParameters.Item("StruBy").Value);
                    IsAdditional = Convert.ToInt16(dbParameters.Item("IsAdditional").Value);
                    TranAmouFrom = Convert.ToDecimal(dbParameters.Item("TranAmouFrom").Value);
                    TranAmouTo = Convert.ToDecimal(dbParameters.Item("TranAmouTo").Value);
                    TranType = Convert.ToString(dbParameters.Item("TranType").Value);

                    // The eight arguments are the transaction period, AMCID, DistID, FundID,
                    // IsFundID, StruBy and IsAdditional, in that order.
                    dsetDetail = dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spValidateBrokerageStruc " + "'" + TransFrom + "'" + ",'" + TransTo + "'," + AMCID + ",'" + DistID + "','" + FundID + "'," + IsFundID + "," + StruBy + "," + IsAdditional + "");

                }
                else if (dbParameters.Item("Value").Value.ToString() == "GetBrokUpfrontRecoReport") 
                {
                    string TransFrom, TransTo, whereCondition;
                    int currentPage, pageSize;
                    string orderBy;
			
                    // The transaction period leads the argument list for this report, ahead of the
                    // paging values.
                    TransFrom = Convert.ToDateTime(dbParameters.Item("TransFrom").Value).ToString("dd/MMM/yyyy");
                    TransTo = Convert.ToDateTime(dbParameters.Item("TransTo").Value).ToString("dd/MMM/yyyy");
                    currentPage = Convert.ToInt16(dbParameters.Item("currentPage").Value);
                    pageSize = Convert.ToInt16(dbParameters.Item("pageSize").Value);
                    orderBy = Convert.ToString(dbParameters.Item("OrderBy").Value).Replace("'", "''");
                    if (!String.IsNullOrEmpty(dbParameters.Item("WhereCondition").Value.ToString())) 
                    {
                        whereCondition = Convert.ToString(dbParameters.Item("WhereCondition").Value);
                    }
                    else 
                    {
                        whereCondition = "";
                    }
                    // The report yields two result sets, the page of rows and a record count. Both
                    // are renamed so callers can reach them by name.
                    dsetDetail = dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetBrokUpfrontRecoReport  '" + TransFrom + "','" + TransTo + "'," + currentPage + "," + pageSize + ",'" + orderBy + "',@WhereCondition", new System.Data.SqlClient.SqlParameter("@WhereCondition", whereCondition));
                    dsetDetail.Tables[0].TableName = "dtUpfrontOutstandingData";
                    dsetDetail.Tables[1].TableName = "dtRecordCount";
                }
                else if (dbParameters.Item("Value").Value.ToString() == "GetBrokTrailRecoReport") 
                {
                    string TransFrom, TransTo, whereCondition;
                    int currentPage, pageSize;
                    string orderBy;
                    // Defaults to 0 and is only read from the parameters when Item("OnBasis")
                    // returns non-null, so callers may leave it out.
                    int OnBasis = 0;

                    TransFrom = Convert.ToDateTime(dbParameters.Item("TransFrom").Value).ToString("dd/MMM/yyyy");
                    TransTo = Convert.ToDateTime(dbParameters.Item("TransTo").Value).ToString("dd/MMM/yyyy");
                    currentPage = Convert.ToInt16(dbParameters.Item("currentPage").Value);
                    // pageSize is converted with ToInt32 here, unlike currentPage and the other
                    // report branch, so larger page sizes are accepted.
                    pageSize = Convert.ToInt32(dbParameters.Item("pageSize").Value);
                    orderBy = Convert.ToString(dbParameters.Item("OrderBy").Value).Replace("'", "''");
                    if (!String.IsNullOrEmpty(dbParameters.Item("WhereCondition").Value.ToString()))
                    {
                        whereCondition = Convert.ToString(dbParameters.Item("WhereCondition").Value);
                    }
                    else
                    {
                        whereCondition = "";
                    }

                    if(dbParameters.Item("OnBasis") != null)
                             OnBasis = Convert.ToInt16(dbParameters.Item("OnBasis").Value);


                    // OnBasis is appended after the bound @WhereCondition as the seventh argument.
                    // Tables are renamed to dtTrailOutstandingData and dtRecordCount.
                    dsetDetail = dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetBrokTrailRecoReport   '" + TransFrom + "','" + TransTo + "'," + currentPage + "," + pageSize + ",'" + orderBy + "',@WhereCondition" + "," + OnBasis + "", new System.Data.SqlClient.SqlParameter("@WhereCondition", whereCondition));
                    dsetDetail.Tables[0].TableName = "dtTrailOutstandingData";
                    dsetDetail.Tables[1].TableName = "dtRecordCount";
                }

                else if (dbParameters.Item("Value").Value.ToString() == "GetBrokUpfrOutstandingPeriod") 
                {
                    // Takes no arguments; the trailing space leaves the command text valid as it
                    // stands.
                    dsetDetail = dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spBrokUpfrOutstandingPeriod ");

                }

                else if (dbParameters.Item("Value").Value.ToString() == "GetBrokTraiOutstandingPeriod") 
                {
                    // Same optional OnBasis handling as the trail report, defaulting to 0 when the
                    // parameter is absent.
                    int OnBasis = 0;

                    if(dbParameters.Item("OnBasis") != null)
                            OnBasis = Convert.ToInt16(dbParameters.Item("OnBasis").Value);

                    dsetDetail = dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spBrokTraiOutstandingPeriod " + OnBasis.ToString() );

                }


				
			
                // Returns null when "Value" matched no branch.
                return dsetDetail;
            }

            catch (System.Data.SqlClient.SqlException sqlError)
            {
                throw;
            }
            catch (OleDbException oleDbError)
            {
                throw;
            }
            catch
            {
                throw;
            }
		}

		/// <summary>
		/// Saves one brokerage structure from BrokerageStructDetails in a single transaction.
		/// Tables[0] row 0 holds the master, Tables[1] the rates, Tables[2] the fund/scheme
		/// mappings keyed by BrokRateID, Tables[3] the transaction types, and an optional Tables[5]
		/// holds fund/scheme links to delete. Returns true once committed. It returns false after a
		/// rollback when the last command reported zero rows, and rethrows any exception after
		/// rolling back.
		/// </summary>
		internal bool SaveMaster(DataRow upfrontReceivableRow, DataSet BrokerageStructDetails)
		{
			bool bStatus = false;
			bool Flag = false;
			string cmdText 		= "";
			string sErrorMessage	= "";
			IDbDataParameter [] dbParameter	= null;
			IDbTransaction  trans = null;
			IDbConnection 	conn  = null;
			ErrorCollection cltErrors = null;
			bool bTranFlag = false;
			Int32 IntBrokStrucID = 0, IntBrokRateID = 0;
			
			try
			{
                //First delete record from database, in the transaction of the save

                conn = dataLibrary.GetConnection();
                // BeginTransaction needs the connection returned by GetConnection to be open.
                // Every later command in this method is bound to this one transaction.
                trans = conn.BeginTransaction();

                // A stored ID of "0" marks a new structure. Any other text, including the empty
                // string a DBNull gives, first deletes the existing structure's details within the
                // same transaction, so the rows below replace them rather than add to them.
                if (BrokerageStructDetails.Tables[0].Rows[0]["BrokStrucID"].ToString() != "0")
                {
                    dataLibrary.ExecuteNonQuery(trans, CommandType.Text, "EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spDeleteBrokerageStrucDetails @BrokStrucID", new System.Data.SqlClient.SqlParameter("@BrokStrucID", BrokerageStructDetails.Tables[0].Rows[0]["BrokStrucID"]));
                }


				cmdText = DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner +".spBrokerageStructSave";

				dbParameter	= new IDbDataParameter [11];
				dbParameter[0] = new System.Data.SqlClient.SqlParameter("@ARN",				SqlDbType.Int);
				dbParameter[1] = new System.Data.SqlClient.SqlParameter("@StruBy",			SqlDbType.Int);
				dbParameter[2] = new System.Data.SqlClient.SqlParameter("@AMCID",			SqlDbType.Int);
				dbParameter[3] = new System.Data.SqlClient.SqlParameter("@PeriFrom",		SqlDbType.DateTime);
				dbParameter[4] = new System.Data.SqlClient.SqlParameter("@PeriTo",			SqlDbType.DateTime);
				dbParameter[5] = new System.Data.SqlClient.SqlParameter("@TranAmouFrom",	SqlDbType.Decimal);
				dbParameter[6] = new System.Data.SqlClient.SqlParameter("@TranAmouTo",		SqlDbType.Decimal);
				dbParameter[7] = new System.Data.SqlClient.SqlParameter("@BrokStrucID",		SqlDbType.Int);
                // InputOutput lets the procedure receive the current ID and write back the ID it
                // saved under. For example, a new structure passes 0 and may get back 42, and 42
                // then becomes the parent ID for every rate and transaction-type row.
                dbParameter[7].Direction = System.Data.ParameterDirection.InputOutput;
				dbParameter[8] = new System.Data.SqlClient.SqlParameter("@IsAdditional",	SqlDbType.Int);
				dbParameter[9] = new System.Data.SqlClient.SqlParameter("@ShortRemark",	SqlDbType.VarChar);
				dbParameter[10] = new System.Data.SqlClient.SqlParameter("@Notes",	SqlDbType.VarChar);

				// The master's @ARN parameter is filled from the DistID column.
				dbParameter[0].Value = BrokerageStructDetails.Tables[0].Rows[0]["DistID"];
				dbParameter[1].Value = BrokerageStructDetails.Tables[0].Rows[0]["StruBy"];
				dbParameter[2].Value = BrokerageStructDetails.Tables[0].Rows[0]["AMCID"];
				dbParameter[3].Value = BrokerageStructDetails.Tables[0].Rows[0]["PeriFrom"];
				dbParameter[4].Value = BrokerageStructDetails.Tables[0].Rows[0]["PeriTo"];
				dbParameter[5].Value = BrokerageStructDetails.Tables[0].Rows[0]["TranAmouFrom"];
				dbParameter[6].Value = BrokerageStructDetails.Tables[0].Rows[0]["TranAmouTo"];
				dbParameter[7].Value = BrokerageStructDetails.Tables[0].Rows[0]["BrokStrucID"];
				dbParameter[8].Value = BrokerageStructDetails.Tables[0].Rows[0]["IsAdditional"];
                dbParameter[9].Value = BrokerageStructDetails.Tables[0].Rows[0]["ShortRemark"];
                dbParameter[10].Value = BrokerageStructDetails.Tables[0].Rows[0]["Notes"];

                // Convert.ToBoolean on the returned count is true for any non-zero value. Flag is
                // overwritten by each later command, so only the last one decides commit or
                // rollback.
                Flag = Convert.ToBoolean(dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, cmdText, dbParameter));
                IntBrokStrucID = Convert.ToInt32(dbParameter[7].Value);

                // Each rate row is saved first so its database ID can be attached to the
                // fund/scheme rows belonging to it.
                for (int i = 0; i < BrokerageStructDetails.Tables[1].Rows.Count; i++)
                {

                    cmdText = DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spBrokerageRateSave";
                    dbParameter = new IDbDataParameter[10];
                    dbParameter[0] = new System.Data.SqlClient.SqlParameter("@BrokRateID", SqlDbType.Int);
                    // As with the structure ID, the rate ID goes in and the saved ID comes back,
                    // read at the assignment to IntBrokRateID.
                    dbParameter[0].Direction = System.Data.ParameterDirection.InputOutput;
                    dbParameter[1] = new System.Data.SqlClient.SqlParameter("@BrokStrucID", SqlDbType.Int);
                    dbParameter[2] = new System.Data.SqlClient.SqlParameter("@RateApplTo", SqlDbType.Char);
                    dbParameter[3] = new System.Data.SqlClient.SqlParameter("@Clawback", SqlDbType.Int);
                    dbParameter[4] = new System.Data.SqlClient.SqlParameter("@UpfrRate", SqlDbType.Decimal);
                    dbParameter[5] = new System.Data.SqlClient.SqlParameter("@TraiYear1", SqlDbType.Decimal);
                    dbParameter[6] = new System.Data.SqlClient.SqlParameter("@TraiYear2", SqlDbType.Decimal);
                    dbParameter[7] = new System.Data.SqlClient.SqlParameter("@TraiYear3", SqlDbType.Decimal);
                    dbParameter[8] = new System.Data.SqlClient.SqlParameter("@TraiYear4", SqlDbType.Decimal);
                    dbParameter[9] = new System.Data.SqlClient.SqlParameter("@B15Ince", SqlDbType.Decimal);

                    dbParameter[0].Value = BrokerageStructDetails.Tables[1].Rows[i]["BrokRateID"];
                    // Uses the structure ID returned by the master save, not the value in the row,
                    // so new structures link correctly.
                    dbParameter[1].Value = IntBrokStrucID;
                    dbParameter[2].Value = BrokerageStructDetails.Tables[1].Rows[i]["RateApplTo"];
                    dbParameter[3].Value = BrokerageStructDetails.Tables[1].Rows[i]["Clawback"];
                    dbParameter[4].Value = BrokerageStructDetails.Tables[1].Rows[i]["UpfrRate"];
                    dbParameter[5].Value = BrokerageStructDetails.Tables[1].Rows[i]["TraiYear1"];
                    dbParameter[6].Value = BrokerageStructDetails.Tables[1].Rows[i]["TraiYear2"];
                    dbParameter[7].Value = BrokerageStructDetails.Tables[1].Rows[i]["TraiYear3"];
                    dbParameter[8].Value = BrokerageStructDetails.Tables[1].Rows[i]["TraiYear4"];
                    dbParameter[9].Value = BrokerageStructDetails.Tables[1].Rows[i]["B15Ince"];

                    conn = dataLibrary.GetConnection();

                    Flag = Convert.ToBoolean(dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, cmdText, dbParameter));

                    IntBrokRateID = Convert.ToInt32(dbParameter[0].Value);

                    DataRow[] foundUpFund = null;
                    
                    cmdText = DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spBrokerageFundSchemeSave";

                    // Matches mapping rows on the BrokRateID the rate row held in the DataSet
                    // before saving. For example, a new rate carrying 0 picks up every mapping row
                    // with BrokRateID 0, and all of them are saved under the ID returned for that
                    // rate.
                    foundUpFund = BrokerageStructDetails.Tables[2].Select("BrokRateID='" + BrokerageStructDetails.Tables[1].Rows[i]["BrokRateID"].ToString() + "'");

                    // Each matching mapping row is saved with the rate's returned ID; a rate with
                    // no matches saves no mappings.
                    for (int j = 0; j < foundUpFund.Length; j++)
                    {

                        dbParameter = new IDbDataParameter[3];
                        dbParameter[0] = new System.Data.SqlClient.SqlParameter("@BrokRateID", SqlDbType.Int);
                        dbParameter[1] = new System.Data.SqlClient.SqlParameter("@FundID", SqlDbType.Int);
                        dbParameter[2] = new System.Data.SqlClient.SqlParameter("@FundClasID", SqlDbType.Int);

                        dbParameter[0].Value = IntBrokRateID;
                        dbParameter[1].Value = foundUpFund[j]["FundID"];
                        dbParameter[2].Value = foundUpFund[j]["FundClasID"];

                        conn = dataLibrary.GetConnection();

                        Flag = Convert.ToBoolean(dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, cmdText, dbParameter));

                    }
                                        
                }
				
				// The procedure name is set once before the loop because it does not change
				// between transaction-type rows.
				cmdText = DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner +".spBrokerageTranTypeSave";

                for (int j = 0; j < BrokerageStructDetails.Tables[3].Rows.Count; j++)
                {
                    dbParameter = new IDbDataParameter[2];
                    dbParameter[0] = new System.Data.SqlClient.SqlParameter("@BrokStrucID", SqlDbType.Int);
                    dbParameter[1] = new System.Data.SqlClient.SqlParameter("@TranType", SqlDbType.Int);

                    dbParameter[0].Value = IntBrokStrucID;
                    // Each TranTypeID row is linked to the saved structure ID, not to any ID
                    // stored in Tables[3].
                    dbParameter[1].Value = BrokerageStructDetails.Tables[3].Rows[j]["TranTypeID"];

                    conn = dataLibrary.GetConnection();

                    Flag = Convert.ToBoolean(dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, cmdText, dbParameter));
                    
                }

                // The deletion pass runs only when the DataSet has exactly six tables; otherwise
                // no fund/scheme links are removed.
                if (BrokerageStructDetails.Tables.Count == 6)
                {
                    cmdText = DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spDeleteBrokerageFundScheme";

                    for (int j = 0; j < BrokerageStructDetails.Tables[5].Rows.Count; j++)
                    {
                        dbParameter = new IDbDataParameter[4];
                        dbParameter[0] = new System.Data.SqlClient.SqlParameter("@BrokStrucID", SqlDbType.Int);
                        dbParameter[1] = new System.Data.SqlClient.SqlParameter("@FundID", SqlDbType.Int);
                        dbParameter[2] = new System.Data.SqlClient.SqlParameter("@FundClasID", SqlDbType.Int);
                        dbParameter[3] = new System.Data.SqlClient.SqlParameter("@BrokRateID", SqlDbType.Int);

                        dbParameter[0].Value = BrokerageStructDetails.Tables[5].Rows[j]["StructID"];

                        // An AppliesTo of "Scheme" sends fundId as @FundID with @FundClasID 0. Any
                        // other value sends it as @FundClasID with @FundID 0.
                        if (BrokerageStructDetails.Tables[5].Rows[j]["AppliesTo"].ToString() == "Scheme")
                        {
                            dbParameter[1].Value = BrokerageStructDetails.Tables[5].Rows[j]["fundId"];
                            dbParameter[2].Value = 0;
                        }
                        else
                        {
                            dbParameter[1].Value = 0;
                            dbParameter[2].Value = BrokerageStructDetails.Tables[5].Rows[j]["fundId"];
                        }

                        dbParameter[3].Value = BrokerageStructDetails.Tables[5].Rows[j]["BrokRateID"];

                        conn = dataLibrary.GetConnection();

                        Flag = Convert.ToBoolean(dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, cmdText, dbParameter));
                    }
                }

                if (!Flag)
                {
                    // Reads index 7 of whichever parameter array was built last, if that array is
                    // long enough, and falls back to an empty message otherwise.
                    sErrorMessage = dbParameter.Length > ERROR_MESSAGE ? Convert.ToString(dbParameter[ERROR_MESSAGE].Value) : "";
                    cltErrors = new ErrorCollection();
                    cltErrors.Add(sErrorMessage);
                    // Rolling back here leaves bTranFlag false, so the finally block does not roll
                    // back a second time.
                    trans.Rollback();
                }
                else
                {
                    trans.Commit();
                    bStatus = true;
                }
			}
	
			catch (Bralerio.AppServices.Exception.Exception applicationException)
			{
				// Marks the transaction for rollback in finally before rethrowing. The same
				// pattern repeats for each exception type below.
				bTranFlag = true;
				throw;
			}
			catch (System.Data.SqlClient.SqlException sqlError)
			{
				bTranFlag = true;
				throw;
			}
			catch (OleDbException oleDbError)
			{
				bTranFlag = true;
				throw;
			}
			catch
			{
				bTranFlag = true;
				throw;
			}
			finally
			{
				// trans is still null if the failure came from GetConnection or BeginTransaction,
				// and in that case there is nothing to roll back.
				if (bTranFlag && trans != null)
					trans.Rollback();
				dbParameter = null;
			}
			return bStatus;			
		}
		/// <summary>
		/// Writes the detail rows for one upfront receivable inside the caller's transaction. It
		/// neither commits nor rolls back, so the caller owns the outcome and must pass an open
		/// transaction.
		/// </summary>
		private void SaveUpfrontReceivableDetail(int upfrontReceivableID, bool isAddMode, DataTable upfrontReceivableDetail, 
			IDbTransaction trans)
		{
			string cmdText = "";
			IDbDataParameter [] dbParameter	= null;
			try
			{
				dbParameter	= new IDbDataParameter [5];
				
				//If the upfrontReceivableID already exists in database, means this is a Modify Mode-thus delete prior to save again
				//otherwise just insert new record
				if (!isAddMode) //only in ModifyMode - isAddMode = false
				{
					// The call is built without EXECUTE, which T-SQL accepts because the procedure
					// call is the first statement of the batch.
					cmdText = DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spUpfrontReceivableDetailDelete " + upfrontReceivableID;
					dataLibrary.ExecuteNonQuery(trans, CommandType.Text, cmdText);
				}

				//Add the details
				cmdText = DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner +".spUpfrontReceivableDetailSave";
				// The same five parameter objects are reused for every row, with their values
				// overwritten before each call.
				dbParameter[0] = new System.Data.SqlClient.SqlParameter("@UpfrBrokReceID",	SqlDbType.Int);
				dbParameter[1] = new System.Data.SqlClient.SqlParameter("@TranTypeID",		SqlDbType.TinyInt);
				dbParameter[2] = new System.Data.SqlClient.SqlParameter("@StarApplAmou",	SqlDbType.Decimal);
				dbParameter[3] = new System.Data.SqlClient.SqlParameter("@EndApplAmou",	SqlDbType.Decimal);
				dbParameter[4] = new System.Data.SqlClient.SqlParameter("@BrokRate",	SqlDbType.Decimal);
				foreach(DataRow theRow in upfrontReceivableDetail.Rows)
				{
						// Every detail row is tied to the same receivable ID passed in. An empty
						// table inserts nothing, though in modify mode the earlier delete has
						// still run.
						dbParameter[0].Value = upfrontReceivableID;
						dbParameter[1].Value = theRow["TranTypeID"];
						dbParameter[2].Value = theRow["StarApplAmou"];
						dbParameter[3].Value = theRow["EndApplAmou"];
						dbParameter[4].Value = theRow["BrokRate"];

						dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, cmdText, dbParameter);
				}
			}
			catch (System.Data.SqlClient.SqlException sqlError)
			{
				throw;
			}
			catch (OleDbException oleDbError)
			{
				throw;
			}
			catch
			{
				throw;
			}
			finally
			{
				dbParameter = null;
			}
		}
		
		
		/// <summary>
		/// Deletes a brokerage structure's details through spDeleteBrokerageStrucDetails in its own
		/// transaction. It returns true after commit and otherwise throws after rolling back, so it
		/// never returns false.
		/// </summary>
		internal bool DeleteMaster(object structID)
		{
			IDbTransaction trans = null;
			IDbConnection conn		= null;
			string cmdText			= ""; 
			IDbDataParameter [] dbParameter	= null;
			bool bStatus			= false;
			bool bTranFlag			= false;
			try
			{
				cmdText = "EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner+ ".spDeleteBrokerageStrucDetails @BrokStrucID";
				dbParameter	= new IDbDataParameter [1];
				// A null structID is sent as DBNull.Value so the procedure receives SQL NULL
				// rather than the call failing to set the parameter.
				dbParameter[0] = new System.Data.SqlClient.SqlParameter("@BrokStrucID", (structID == null ? DBNull.Value : structID));

				conn = dataLibrary.GetConnection();
				trans = conn.BeginTransaction();

				// The text command refers to @BrokStrucID, which is bound from the parameter array
				// rather than concatenated into the text.
				dataLibrary.ExecuteNonQuery(trans, CommandType.Text, cmdText, dbParameter);
				
				trans.Commit();
				bStatus = true;
			}

			catch (System.Data.SqlClient.SqlException sqlError)
			{
				bTranFlag = true;
				throw;
			}
			catch (OleDbException oleDbError)
			{
				bTranFlag = true;
				throw;
			}
			catch
			{
				bTranFlag = true;
				throw;
			}
			finally
			{
				// Rollback runs only after an exception, and only once a transaction has been
				// started.
				if (bTranFlag && trans != null)
				{
					trans.Rollback();
				}
			}
			return bStatus;
		}
	}
}

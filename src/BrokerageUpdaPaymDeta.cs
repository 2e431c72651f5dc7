/*
 * Runs the database calls behind payment details. They cover a key listing, a rate lookup for a
 * sales channel and period, a detail query by plan, a save whose behaviour depends on the detail
 * table's name, and a delete by plan. Each method names its procedure from
 * DBSettings.AppDBName(dataLibrary.DBInUse) and DBSettings.DBObjectOwner on the DataLib given at
 * construction. The two write methods each open their own connection and transaction. Read methods
 * take their inputs from a DBParameters object passed as Object.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using Bralerio.AppServices.Exception;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;


namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{    
    class BrokerageUpdaPaymDeta
    {
		#region Fields 
        private const int UPFRONT_RECEIVABLE_ID = 0;
        private const int FUND_ID = 1;
        private const int OFFERER = 2;
        private const int OFFERER_ID = 3;
        private const int WITH_EFFECT_FROM = 4;
        private const int CALCULATED_ON = 5;
        private const int MODIFY_BY = 6;
        /// <summary>
        /// SaveMaster reads the error text from this position of its last parameter array, but only
        /// when the array is long enough.
        /// </summary>
        private const int ERROR_MESSAGE = 7;
		#endregion  //Fields 

        private DataLib dataLibrary = null;

        internal BrokerageUpdaPaymDeta(DataLib dataLib)
        {
            dataLibrary = dataLib;
        }

        internal DataTable GetMasterKeyData(string orderByColumn)
         {
             DataTable table = null;
             string sortColumn = "";    
            
             try
            {                  
                // A non-empty name becomes a bracketed identifier inside a string literal, with ]
                // and ' doubled: a]b gives '[a]]b]', and a blank name gives ''. A null name throws
                // NullReferenceException at Trim.
                sortColumn = "'" + (orderByColumn.Trim() != "" ? "[" + orderByColumn.Replace("]", "]]").Replace("'", "''") + "]" : "" ) + "'";

                table = dataLibrary.GetDataTable("EXECUTE "+ DBSettings.AppDBName(dataLibrary.DBInUse )+"."+ DBSettings.DBObjectOwner +".spUpfrontReceivableGetKeyRows " + sortColumn);
                
            }
            catch (SqlException )
            {
                throw;
            }
            catch(OleDbException )
            {
                throw;
            }
            catch
            {
                throw;
            }

            return table;
         }

        /// <summary>
        /// Needs SalesChanID, TranPeriodFrom and TranPeriodTo. They are converted before the try
        /// block, so a bad value fails before any database call.
        /// </summary>
        internal DataRow GetMasterRow(Object dbParams)
        {
            DataTable table = null;
            DataRow row = null;

            DBParameters dbParameters = (DBParameters)dbParams;
            int iSalesChanID=Convert.ToInt32(dbParameters["SalesChanID"].Value) ;
            String  sFromDate= Convert.ToDateTime(dbParameters["TranPeriodFrom"].Value).ToString("dd/MMM/yyyy");
            String sTodate = Convert.ToDateTime(dbParameters["TranPeriodTo"].Value).ToString("dd/MMM/yyyy");

            try
            {
                table=dataLibrary.GetDataTable("EXECUTE "+ DBSettings.AppDBName(dataLibrary.DBInUse)+"."+ DBSettings.DBObjectOwner+ ".spGetSalesBrokRate "  + iSalesChanID + ",'" + sFromDate + "','"  + sTodate +"'");


                // Only the first row is returned. An empty result yields a detached row from
                // NewRow that has the table's columns and default values, so callers get a row of
                // the right shape instead of null.
                row=table.Rows.Count >= 1 ?  table.Rows[0] : table.NewRow();
               
            }
            catch (SqlException )
            {
                throw;
            }
            catch(OleDbException )
            {
                throw;
            }
            catch
            {
                throw;
            }
            
            return row;
        }

        /// <summary>
        /// Needs PlanID and IsImport. WhereClause is optional and is used only when present and
        /// non-empty, otherwise an empty string is sent.
        /// </summary>
        internal DataSet GetDetailData(Object dbParams)
        {
            DataSet dsPaymDeta = null;
            try
            {
                DBParameters dbParameters = (DBParameters)dbParams;
                int planId = Convert.ToInt32(dbParameters["PlanID"].Value);
                string strWhereClause = "";
                if (dbParameters["WhereClause"] != null)
                {
                    if (!string.IsNullOrEmpty(Convert.ToString(dbParameters["WhereClause"].Value)))
                    {
                        strWhereClause = Convert.ToString(dbParameters["WhereClause"].Value);
                    }

                }
                int  ImportFlag = Convert.ToInt16(dbParameters["IsImport"].Value);
                // The where text is quoted with embedded quotes doubled, so it reaches
                // spUpdaPaymDeta as one string argument. IsImport goes through Convert.ToInt16,
                // which throws for values outside short range.
                dsPaymDeta = dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spUpdaPaymDeta " 
                              + planId + ", '" + strWhereClause.Replace("'", "''") + "'," + ImportFlag );

            }
            catch (SqlException )
            {
                throw;
            }
            catch(OleDbException )
            {
                throw;
            }
            catch
            {
                throw;
            }
            
            return dsPaymDeta;
        }

        /// <summary>
        /// The name of dsBrokUpdaPaymDeta.Tables[0] picks the mode: dtSave updates payment
        /// references row by row, and dtImport inserts imported rows. Any other name, or an empty
        /// table, opens no transaction, and the method returns false.
        /// </summary>
        internal Boolean SaveMaster(DataRow brokPlanRow, DataSet dsBrokUpdaPaymDeta)
        {
            Boolean success = false;
            Boolean returnVal = false;
            string storedProcedureName = "";
            string errMessage = "";
            IDbDataParameter[] dbParameter = null;
            IDbTransaction dbTransaction = null;
            IDbConnection dbConnection = null;
            ErrorCollection errs = null;
            bool bRollback = false;

            try
            {
                
                if (dsBrokUpdaPaymDeta.Tables[0].Rows.Count > 0)
                {
                    if (dsBrokUpdaPaymDeta.Tables[0].TableName == "dtSave")
                    {
                        
                        storedProcedureName = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spUpdaPaymDetaSave";
                        dbConnection = dataLibrary.GetConnection();
                        dbTransaction = dbConnection.BeginTransaction();

                        for (int i = 0; i < dsBrokUpdaPaymDeta.Tables[0].Rows.Count; i++)
                        {
                            dbParameter = new IDbDataParameter[4];

                            dbParameter[0] = new SqlParameter("@PlanID", SqlDbType.Int);
                            dbParameter[1] = new SqlParameter("@SaleChanID", SqlDbType.Int);
                            dbParameter[2] = new SqlParameter("@PaymRefNo", SqlDbType.VarChar);
                            dbParameter[3] = new SqlParameter("@DateOfPaym", SqlDbType.DateTime);

                            dbParameter[0].Value = dsBrokUpdaPaymDeta.Tables[0].Rows[i]["BrokPaymPlanID"];
                            dbParameter[1].Value = dsBrokUpdaPaymDeta.Tables[0].Rows[i]["SaleChanID"];
                            dbParameter[2].Value = dsBrokUpdaPaymDeta.Tables[0].Rows[i]["PaymRefNo"];
                            // The payment date comes from the DateOfPaym column's DefaultValue,
                            // not from the row, so every row in one call gets the same date.
                            dbParameter[3].Value = Convert.ToDateTime(dsBrokUpdaPaymDeta.Tables[0].Columns["DateOfPaym"].DefaultValue.ToString());
                            
                            // A zero result converts to false. The first such row stops the loop
                            // and leads to a rollback of every earlier row in this call.
                            success = Convert.ToBoolean(dataLibrary.ExecuteNonQuery(dbTransaction, CommandType.StoredProcedure, storedProcedureName, dbParameter));
                            if (!success)
                                break;
                        }
                    }
                    else if (dsBrokUpdaPaymDeta.Tables[0].TableName == "dtImport")
                    {
                        
                        storedProcedureName = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spUpdaPaymDetaInsert";
                        dbConnection = dataLibrary.GetConnection();
                        dbTransaction = dbConnection.BeginTransaction();

                        for (int i = 0; i < dsBrokUpdaPaymDeta.Tables[0].Rows.Count; i++)
                        {
                            dbParameter = new IDbDataParameter[5];

                            dbParameter[0] = new SqlParameter("@PlanID", SqlDbType.Int);
                            dbParameter[1] = new SqlParameter("@BeneficiaryName", SqlDbType.VarChar);
                            dbParameter[2] = new SqlParameter("@AccountNumber", SqlDbType.VarChar);
                            dbParameter[3] = new SqlParameter("@TotalAmount", SqlDbType.Decimal);
                            dbParameter[4] = new SqlParameter("@UTRNo", SqlDbType.VarChar);

                            // PlanID also comes from a column DefaultValue and is shared by every
                            // imported row.
                            dbParameter[0].Value = dsBrokUpdaPaymDeta.Tables[0].Columns["PlanID"].DefaultValue;
                            dbParameter[1].Value = dsBrokUpdaPaymDeta.Tables[0].Rows[i]["BeneficiaryName"];
                            dbParameter[2].Value = dsBrokUpdaPaymDeta.Tables[0].Rows[i]["AccountNumber"];
                            dbParameter[3].Value = dsBrokUpdaPaymDeta.Tables[0].Rows[i]["TotalAmount"];
                            dbParameter[4].Value = dsBrokUpdaPaymDeta.Tables[0].Rows[i]["UTRNo"];

                            success = Convert.ToBoolean(dataLibrary.ExecuteNonQuery(dbTransaction, CommandType.StoredProcedure, storedProcedureName, dbParameter));
                            if (!success)
                                break;
                        }
                    }
                }

                if (success == false)
                {
                    // The message is read only when the parameter array has more than seven
                    // entries; otherwise it is empty.
                    errMessage = dbParameter != null && dbParameter.Length > ERROR_MESSAGE ? Convert.ToString(dbParameter[ERROR_MESSAGE].Value) : "";
                    errs = new ErrorCollection();
                    errs.Add(errMessage);
                    // dbTransaction is null when no mode ran, and the rollback is then skipped.
                    if (dbTransaction != null)
                        dbTransaction.Rollback();
                }
                else
                {
                    // Reached only when success is true, which needs a mode to have run and opened
                    // dbTransaction.
                    dbTransaction.Commit();
                    returnVal = true;
                }
            }
            catch (Bralerio.AppServices.Exception.Exception)
            {
                // The catches only set bRollback and rethrow; the rollback itself happens in
                // finally.
                bRollback = true;
                throw;
            }
            catch (SqlException )
            {
                bRollback = true;
                throw;
            }
            catch(OleDbException )
            {
                bRollback = true;
                throw;
            }
            catch
            {
                bRollback = true;
                throw;
            }
            finally
            {
                if(bRollback && dbTransaction != null)
                    dbTransaction.Rollback();

                dbParameter = null;

            }
            return returnVal;
        }


        /// <summary>
        /// PlanID may be any object whose string form parses as a long. If parsing fails, planId
        /// stays 0 and 0 is still sent.
        /// </summary>
        internal Boolean DeleteMaster(Object PlanID)
        {
            IDbTransaction dbTransaction = null;
            string storedProcedureName = "";
            Boolean returnVal = false;
            Boolean blnTransSave = false;
            IDbConnection dbConnection = null;
            long planId = 0;


            try
            {
                long.TryParse(Convert.ToString(PlanID), out planId);
                // Because planId is a long, the command text gets only digits and an optional
                // minus sign from it.
                storedProcedureName = "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spDeleteBrokeragePlanDetails " + planId;

                dbConnection = dataLibrary.GetConnection();
                dbTransaction = dbConnection.BeginTransaction();

                dataLibrary.ExecuteNonQuery(dbTransaction, CommandType.Text, storedProcedureName);

                dbTransaction.Commit();

                returnVal = true;

            }
            catch (SqlException)
            {
                blnTransSave = true;
                throw;
            }            
            catch(OleDbException)
            {
                blnTransSave = true;
                throw;
            }
            catch
            {
                blnTransSave = true;
                throw;
            }
            finally
            {
                // Rollback runs only after an exception. A successful Commit leaves the flag
                // false.
                if ((blnTransSave) && (dbTransaction != null))
                {
                    dbTransaction.Rollback();
                }

            }
            
            return returnVal;

  
        }
    }
}

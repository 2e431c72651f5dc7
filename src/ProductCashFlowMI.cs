/*
 * Reads and writes product cash-flow rules held in two parallel sets of stored procedures, a
 * default set and a user set, chosen per call by a source code of "D" or "U". Callers pass a
 * composite key "ruleId|source" to the read and delete methods, which split it and route to the
 * matching procedure. SaveMasterDetail opens a transaction, may first clear the user rules for the
 * rule when the whole detail table is new default data, then hands the table to
 * SaveProductCashFlowRuleDetails, which inserts, updates or deletes each row within that
 * transaction before commit. Every method relies on the DataLib passed to the internal
 * constructor.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// Module      : Master
    /// Page/Class  : Master-Detail Product's CashFlow Rule Data Access Layer
    /// </summary>
    class ProductCashFlowMI
    {
        /// <summary>
        /// Set only by the internal constructor; every method dereferences it, so an instance built
        /// with the public constructor throws NullReferenceException on first use.
        /// </summary>
        DataLib dataLibrary = null;

        public ProductCashFlowMI() { }

        internal ProductCashFlowMI(DataLib datalib)
        {
            this.dataLibrary = datalib;
        }

        #region Get Methods

        /// <summary>
        /// Returns the key rows of all cash-flow rules, sorted by the procedure according to the
        /// given column name.
        /// </summary>
        internal DataTable GetMasterKeyData(string orderByColumn)
        {
            DataTable masterKeyData = null;

            // A non-blank column name is wrapped in single quotes with embedded quotes doubled and
            // passed as a string argument; a blank or whitespace name falls back to the unquoted
            // CashFlowKey. A null name throws on Trim.
            string strOrderBy = orderByColumn.Trim() != string.Empty ? "'" + orderByColumn.Replace("'", "''") + "'" : "CashFlowKey";

            try
            {
               // The procedure name is qualified with the database and owner from DBSettings, so
               // the same call targets whichever database DBInUse selects.
               masterKeyData = dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spCashFlowRuleGetKeyRows "
                                                                   + strOrderBy
                                          );
            }
            catch { throw; }

            return masterKeyData;
        }

        /// <summary>
        /// Get a perticular row from CashFlowMaster table
        /// </summary>
        /// <param name="primaryKey">primary key of the identity column for the corresponding row</param>
        /// <returns>CashFlow master row found</returns>
        internal DataRow GetMasterRow(object primaryKey)
        {
            DataTable cashFlowRuleTable = null;
            DataRow masterRow = null;
            string ruleId = "0";
            string activeSource = "0";
                
            // The key is expected as "ruleId|source", e.g. "42|U" gives ruleId "42" and
            // activeSource "U"; a key without a pipe throws IndexOutOfRangeException on
            // GetValue(1). DBNull leaves both at "0", which routes to the default procedure with
            // rule id 0.
            if (primaryKey != DBNull.Value)
            {
                ruleId = primaryKey.ToString().Split('|').GetValue(0).ToString();
                activeSource = primaryKey.ToString().Split('|').GetValue(1).ToString();
            }
                
            try
            {
                // Only "U" selects the user procedure; "D", "0" or any other source reads the
                // default rule.
                if (activeSource == "U")
                {
                    // When no row matches, a detached NewRow with the result's schema is returned
                    // instead of null, so callers get a row whose columns exist.
                    cashFlowRuleTable = dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spCashFlowRuleUserGetRow "
                                                                      + "'" + ruleId.Replace("'", "''") + "'"
                                               );

                    // Get Master Row
                    masterRow = cashFlowRuleTable.Rows.Count >= 1 ? cashFlowRuleTable.Rows[0] : cashFlowRuleTable.NewRow();
                }
                else
                {
                    cashFlowRuleTable = dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spCashFlowRuleGetRow "
                                                                          + "'" + ruleId.Replace("'", "''") + "'"
                                               );

                    // Get Master Row
                    masterRow = cashFlowRuleTable.Rows.Count >= 1 ? cashFlowRuleTable.Rows[0] : cashFlowRuleTable.NewRow();
                }
               
                
            }
            catch { throw; }

            return masterRow;
        }

        /// <summary>
        /// Get all detail-rows corresponding to the selected CashFlow master row from CashFlowMaster table
        /// </summary>
        /// <param name="primaryKey">primary key of the master-table row set business information into dataset</param>
        /// <returns>detail-data found</returns>
        internal DataSet GetDetailData(object primaryKey)
        {
            DataTable cashFlowDetailTable = null;
            DataSet cashFlowData = new DataSet();
            string ruleId = "0";
            string activeSource = "0";

            // Same key parsing and routing as GetMasterRow: "U" reads user detail rows, anything
            // else reads default rows.
            if (primaryKey != DBNull.Value)
            {
                ruleId = primaryKey.ToString().Split('|').GetValue(0).ToString();
                activeSource = primaryKey.ToString().Split('|').GetValue(1).ToString();
            }

            try
            {
                if (activeSource == "U")
                {
                    cashFlowDetailTable = dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spCashFlowRulesUserRows "
                                                                          + "'" + ruleId.Replace("'", "''") + "'"
                                                  );

                    // The table is renamed so SaveMasterDetail can find it later through
                    // Tables["productCashFlowTable"]; the name must stay in step with that lookup.
                    cashFlowDetailTable.TableName = "productCashFlowTable";
                    cashFlowData.Tables.Add(cashFlowDetailTable);
                }
                else
                {
                    cashFlowDetailTable = dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spCashFlowRulesRows "
                                                                          + "'" + ruleId.Replace("'", "''") + "'"
                                                  );

                    cashFlowDetailTable.TableName = "productCashFlowTable";
                    cashFlowData.Tables.Add(cashFlowDetailTable);
                }                
                
            }
            catch { throw; }

            return cashFlowData;
        }
        #endregion

        #region Save Methods

        /// <summary>
        /// Saves the detail table of one rule in a single transaction. Returns true after commit;
        /// on any failure it rolls back and rethrows, so false is never returned to the caller.
        /// </summary>
        internal bool SaveMasterDetail(DataRow productCashFlowRow, DataSet productCashFlowData)
        {
            bool saveFlag = false;
            int ruleID = 0;
            IDbTransaction trans = null;
            IDbConnection conn = null;

            try
            {
                conn = dataLibrary.GetConnection();
                trans = conn.BeginTransaction();

                // The rule id comes from the master row's PKCol column, not from the composite
                // key; a DBNull or non-numeric value throws here, before anything is written, and
                // the catch rolls back the empty transaction.
                ruleID = Convert.ToInt32(productCashFlowRow["PKCol"]);
                

                // When every detail row is new and the active source is default, remove the user rules first
                DataTable productCashFlowTable = productCashFlowData.Tables["productCashFlowTable"];
                // RowStatus is compared as its byte value inside a DataTable.Select filter.
                DataRow[] newRows = productCashFlowTable.Select("RowStatus = " + Convert.ToByte(RowStatus.New));

                string activeSource;
                // Runs only when the table is non-empty and every row is New, e.g. 3 rows all New;
                // a table with one Modified row, or with no rows, skips the user-rule delete. The
                // source is read from the first row only.
                if (newRows.Length != 0 && newRows.Length == productCashFlowTable.Rows.Count)
                {
                    activeSource = Convert.ToString(productCashFlowTable.Rows[0]["Source"]);
                    if (activeSource == "D")
                    {
                        // Because this delete runs in the same transaction, a later failing row
                        // save rolls it back as well, and the user rules are kept.
                        dataLibrary.ExecuteNonQuery(trans,CommandType.Text,
                                                     "EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spCashFlowRulesUserDelete "
                                                       + ruleID
                                            );
                    }
                }
                


                // Save product cashflow rule detail
                this.SaveProductCashFlowRuleDetails(ruleID, productCashFlowTable, trans);


                // Commit comes only after every detail row has been written, so the delete and the
                // saves succeed or fail together.
                trans.Commit();
                saveFlag = true;
            }
            catch
            {
                if (trans != null) { trans.Rollback(); }
                throw;
            }
            finally
            {
                // The transaction is disposed on both the success and the failure path.
                if (trans != null) { trans.Dispose(); }
            }

            return saveFlag;
        }

        

        #endregion

        #region Save Dependent Methods

        /// <summary>
        /// Writes each non-blank row of the detail table through the caller's transaction; it never
        /// commits or rolls back itself, leaving that to SaveMasterDetail.
        /// </summary>
        private void SaveProductCashFlowRuleDetails(int ruleID, DataTable productCashFlowData, IDbTransaction trans)
        {
            string spName = "";
            DataRow[] saveRows;
            IDbDataParameter[] parameters;
            try
            {
                saveRows = productCashFlowData.Select("RowStatus <> " + Convert.ToByte(RowStatus.Blank));
                // The twenty parameters are built once and their values overwritten for each row,
                // so the same array is passed to every save call; their order matches the indexes
                // assigned below.
                parameters = new IDbDataParameter[20];

                parameters[0] = new SqlParameter("@ProdID", SqlDbType.Int);
                parameters[1] = new SqlParameter("@CashFlowFreq",SqlDbType.TinyInt);
                parameters[2] = new SqlParameter("@AmouReceFromYear",SqlDbType.TinyInt);
                parameters[3] = new SqlParameter("@AmouReceFromYearOf", SqlDbType.TinyInt);
                parameters[4] = new SqlParameter("@AmouReceUptoYear", SqlDbType.TinyInt);
                parameters[5] = new SqlParameter("@AmouReceUptoYearOf", SqlDbType.TinyInt);
                parameters[6] = new SqlParameter("@Intervals",SqlDbType.TinyInt);
                parameters[7] = new SqlParameter("@AmtExpePer",SqlDbType.Float);
                parameters[8] = new SqlParameter("@AmtExpePerof",SqlDbType.Int);
                parameters[9] = new SqlParameter("@IsComp",SqlDbType.Bit);
                parameters[10] = new SqlParameter("@CashFlowType",SqlDbType.Char,1);
                parameters[11] = new SqlParameter("@FromTerm",SqlDbType.TinyInt);
                parameters[12] = new SqlParameter("@ToTerm",SqlDbType.TinyInt);
                parameters[13] = new SqlParameter("@CashFlowDesc",SqlDbType.VarChar,25);
                parameters[14] = new SqlParameter("@Remarks",SqlDbType.VarChar,255);
                parameters[15] = new SqlParameter("@ModiBy",SqlDbType.Int);
                parameters[16] = new SqlParameter("@Source",SqlDbType.VarChar);
                parameters[17] = new SqlParameter("@IsDefa",SqlDbType.Bit);
                parameters[18] = new SqlParameter("@CashFlowKey",SqlDbType.Int);
                parameters[19] = new SqlParameter("@CashFlowRuleId",SqlDbType.Int);

                foreach (DataRow changedRow in saveRows)
                {
	                // Insert or Update
                    if (Convert.ToSByte(changedRow["RowStatus"]) != Convert.ToByte(RowStatus.Deleted))
	                {
                         
                        // The row's own source column picks the default or user save procedure, so
                        // one table can mix both kinds.
                        if (changedRow["Source"].ToString() == "D")
                            spName = DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spCashFlowRuleSave";
                        else if (changedRow["Source"].ToString() == "U")
                            spName = DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spCashFlowRuleUserSave";

                        parameters[0].Value = changedRow["ProdId"];
                        parameters[1].Value = changedRow["CashFlowFreq"];
                        parameters[2].Value = changedRow["AmouReceFromYear"];
                        parameters[3].Value = changedRow["AmouReceFromYearOf"];
                        // This value alone is converted to byte before assignment, so the column
                        // must hold a number from 0 to 255.
                        parameters[4].Value = Convert.ToByte(changedRow["AmouReceUptoYear"]);
                        parameters[5].Value = changedRow["AmouReceUptoYearOf"];
                        parameters[6].Value = changedRow["Intervals"];
                        parameters[7].Value = changedRow["AmtExpePer"];
                        parameters[8].Value = changedRow["AmtExpePerof"];
                        parameters[9].Value = changedRow["IsComp"];
                        parameters[10].Value = changedRow["CashFlowType"];
                        parameters[11].Value = changedRow["FromTerm"];
                        parameters[12].Value = changedRow["ToTerm"];
                        parameters[13].Value = changedRow["CashFlowDesc"];
                        parameters[14].Value = changedRow["Remarks"];
                        parameters[15].Value = changedRow["ModiBy"];
                        parameters[16].Value = changedRow["Source"];
                        parameters[17].Value = changedRow["IsDefa"];
                        parameters[18].Value = changedRow["CashFlowKey"];
                        // Every row is tied to the master rule id passed in, rather than to any
                        // rule id stored in the row itself.
                        parameters[19].Value = ruleID;

                        dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, spName, parameters);
	                }
                    // Mark Delete to delete corresponding all cashflow resetkey details of the corresponding product 
	                else
	                {
                        // Deleted rows with no key or a key of 0 are skipped, so nothing is sent
                        // to the database for them; otherwise the source again picks the default
                        // or user delete procedure.
                        if (changedRow["CashFlowKey"] != DBNull.Value && Convert.ToInt32(changedRow["CashFlowKey"])!= 0 )
                        {
                            if (changedRow["Source"].ToString() == "D")
                                dataLibrary.ExecuteNonQuery(trans, CommandType.Text,
                              "EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spCashFlowDeleteMI "
                                       + Convert.ToInt32(changedRow["CashFlowKey"])
                              );
                            else if (changedRow["Source"].ToString() == "U")
                                dataLibrary.ExecuteNonQuery(trans, CommandType.Text,
                              "EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spCashFlowUserDelete "
                                       + Convert.ToInt32(changedRow["CashFlowKey"])
                              );
                        }
	                }
                }
            }
            catch { throw; }
        }
        #endregion

        #region Delete Methods

        /// <summary>
        /// Deletes a rule outside any transaction, choosing the procedure from the "ruleId|source"
        /// key. Returns true only for source "D" or "U"; any other source deletes nothing and
        /// returns false. A key without a pipe or a non-numeric rule id throws.
        /// </summary>
        internal bool DeleteMasterDetail(object primaryKey)
        {
            bool deleteFlag = false;
            
            string ruleId = primaryKey.ToString().Split('|').GetValue(0).ToString();
            string activeSource = primaryKey.ToString().Split('|').GetValue(1).ToString();  

            try
            {
                if (activeSource == "D")
                {
                    dataLibrary.ExecuteNonQuery(CommandType.Text,
                         "EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spCashFlowRulesDelete "
                           + Convert.ToInt32(ruleId)
                         );

                    deleteFlag = true;
                }
                else if (activeSource == "U")
                {
                    dataLibrary.ExecuteNonQuery(CommandType.Text,
                         "EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spCashFlowRulesUserDelete "
                           + Convert.ToInt32(ruleId)
                         );

                    deleteFlag = true;
                }
                
            }
            catch { throw; }

            return deleteFlag;
        }
        #endregion
    }
}

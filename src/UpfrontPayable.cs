/*
 * Reads and writes upfront brokerage payable records through stored procedures in the application
 * database named by DBSettings. Each record is a master row plus a table of amount-range brokerage
 * rate rows. Reads return a DataTable, a single DataRow or a DataSet whose detail table is named
 * UpfrontPayableDetail. SaveMasterDetail sends the master through thirteen parameters indexed by
 * the constants below, then calls SaveDetail on the same transaction, so master and details commit
 * or roll back together. GetLookUpViewData returns null and ValidateMasterDetail returns false for
 * any input, without touching the database.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Bralerio.Shared;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.VMGold.MF;
using Bralerio.AppServices.Exception;
using Bralerio.Shared.DataAccess;



namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    class UpfrontPayable
    {
        #region Constants
        /// <summary>
        /// These are positions in the thirteen-entry parameter array built by SaveMasterDetail. The
        /// UPFRONT_PAYABLE_ID and ERROR_MESSAGE slots are read back after the call, so every index
        /// must stay unique and below 13.
        /// </summary>
        private const int UPFRONT_PAYABLE_ID = 0;
        private const int AMC_ID = 1;
        private const int APPLY_ON = 2;
        private const int FUND_ID = 3;
        private const int FUNDSUBCATE_ID = 4;
        private const int SALECHANNEL_GROUP_ID = 5;
        private const int EFFECTIVE_FROM = 6;
        private const int CALC_ON = 7;
        private const int MODIFY_BY = 8;
        private const int ERROR_MESSAGE = 9;
        private const int BROK_TYPE = 10;
        private const int BROK_ON = 11;
        private const int USE_CRITERIA = 12;
        #endregion
        #region Class Level Variables
        private DataLib dataLibrary = null;
        #endregion

        #region Constructors

        internal UpfrontPayable(DataLib dataLib)
        {
            this.dataLibrary = dataLib;
        }
        #endregion

        internal DataSet GetLookUpViewData(Bralerio.Shared.DBParameters parameters)
        {
            return null;
        }

        internal bool ValidateMasterDetail(DataRow masterDetail)
        {
            return false;
        }

        internal DataSet GetDetailData(object upfrBrokPayaID)
        {
            DataTable dataTable = null;
            DataSet dataSet = null;

            try
            {
                dataSet = new DataSet();
                // Sent without EXECUTE, which SQL Server accepts for a procedure name that starts
                // a batch. The table name must match the one SaveMasterDetail looks up.
                dataTable = dataLibrary.GetDataTable(DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spUpfrontPayableDetailGetRow " + Convert.ToInt32(upfrBrokPayaID));
                dataTable.TableName = "UpfrontPayableDetail";
                dataSet.Tables.Add(dataTable);
                return dataSet;
            }
            catch (SqlException e)
            {
                throw;
            }
            catch (System.Data.OleDb.OleDbException e)
            {
                throw;
            }
            catch
            {
                throw;
            }
        }
        internal DataRow GetMasterRow(object upfrBrokPayaID)
        {
            DataTable dataTable = null;

            try
            {
                // A DBNull id is sent as 0 here instead of making Convert.ToInt32 throw; a null id
                // also converts to 0.
                dataTable = dataLibrary.GetDataTable(DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spUpfrontPayableGetRow " + Convert.ToInt32(upfrBrokPayaID == DBNull.Value ? 0 : upfrBrokPayaID));

                // With no matching row, a detached new row with the table's columns is returned,
                // so a new entry still has the schema.
                return dataTable.Rows.Count > 0 ? dataTable.Rows[0] : dataTable.NewRow();
            }
            catch (SqlException e)
            {
                throw;
            }
            catch (System.Data.OleDb.OleDbException e)
            {
                throw;
            }
            catch
            {
                throw;
            }

        }

        internal bool SaveMasterDetail(DataRow upfrontPayableRow, DataSet upfrontPayableData)
        {
            IDbDataParameter[] parameters = null;
            IDbConnection conn = null;
            IDbTransaction trans = null;
            DataTable upfrontPayableDataTable = null;
            ErrorCollection er = new ErrorCollection();
            string messageText = "";
            bool returnValue = false;
            int upfrontPayableID;
            int applyOn = 0;
            string procName = "";
            bool isAddMode = false;
            bool inTrans = false;
            try
            {
                procName = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spUpfrontPayableSave ";
                // Add mode means a missing or zero id. SaveDetail uses this flag to skip deleting
                // details that cannot exist yet.
                isAddMode = upfrontPayableRow["UpfrBrokPayaID"] == DBNull.Value || Convert.ToInt32(upfrontPayableRow["UpfrBrokPayaID"]) == 0;
                upfrontPayableID = Convert.ToInt32(DBLibrary.IsNull(upfrontPayableRow["UpfrBrokPayaID"], typeof(int)));
                // Convert.ToInt16 throws on DBNull, so APPLYON must be set before saving.
                applyOn = Convert.ToInt16(upfrontPayableRow["APPLYON"]);

                parameters = new SqlParameter[13];
                parameters[UPFRONT_PAYABLE_ID] = new SqlParameter("@upfrBrokPayaID", SqlDbType.Int);
                // The current id (0 for a new record) goes in, and the procedure's id is read back
                // after the call to key the detail rows.
                parameters[UPFRONT_PAYABLE_ID].Direction = ParameterDirection.InputOutput;
                parameters[UPFRONT_PAYABLE_ID].Value = upfrontPayableID;
                parameters[AMC_ID] = new SqlParameter("@amcID", SqlDbType.Int);
                parameters[AMC_ID].Value = upfrontPayableRow["AMCID"];
                parameters[APPLY_ON] = new SqlParameter("@applyOn", SqlDbType.Int);
                parameters[APPLY_ON].Value = applyOn;
                parameters[FUND_ID] = new SqlParameter("@fundID", SqlDbType.Int);
                // APPLYON chooses which scope is sent. A value of 0 sends the fund id with a null
                // sub-category, 1 sends the sub-category with a null fund, and any other value
                // sends both as DBNull. Example: APPLYON 1 with FUNDID 12 and FUNDSUBCATEID 4
                // sends @fundID NULL and @fundSubCateID 4.
                parameters[FUND_ID].Value = applyOn == 0 ? upfrontPayableRow["FUNDID"] : DBNull.Value;
                parameters[FUNDSUBCATE_ID] = new SqlParameter("@fundSubCateID", SqlDbType.Int);
                parameters[FUNDSUBCATE_ID].Value = applyOn == 1 ? upfrontPayableRow["FUNDSUBCATEID"] : DBNull.Value;
                parameters[SALECHANNEL_GROUP_ID] = new SqlParameter("@saleChanGrouID", SqlDbType.SmallInt);
                parameters[SALECHANNEL_GROUP_ID].Value = upfrontPayableRow["SaleChanGrouID"];
                parameters[EFFECTIVE_FROM] = new SqlParameter("@effFrom", SqlDbType.SmallDateTime);
                parameters[EFFECTIVE_FROM].Value = upfrontPayableRow["WithEffeFrom"];
                parameters[CALC_ON] = new SqlParameter("@calcOn", SqlDbType.SmallInt);
                parameters[CALC_ON].Value = upfrontPayableRow["CalcOn"];
                parameters[MODIFY_BY] = new SqlParameter("@modiBy", SqlDbType.Int);
                parameters[MODIFY_BY].Value = upfrontPayableRow["ModiBy"];
                // Output for a validation message of up to 170 characters, starting as DBNull.
                parameters[ERROR_MESSAGE] = new SqlParameter("@message", SqlDbType.VarChar, 170);
                parameters[ERROR_MESSAGE].Direction = ParameterDirection.InputOutput;
                parameters[ERROR_MESSAGE].Value = DBNull.Value;

                parameters[BROK_TYPE] = new SqlParameter("@brokType", SqlDbType.SmallInt);
                parameters[BROK_TYPE].Value = upfrontPayableRow["BrokType"];

                parameters[BROK_ON] = new SqlParameter("@brokOn", SqlDbType.SmallInt);
                parameters[BROK_ON].Value = upfrontPayableRow["BrokOn"];

                parameters[USE_CRITERIA] = new SqlParameter("@useCrit", SqlDbType.SmallInt);
                parameters[USE_CRITERIA].Value = upfrontPayableRow["UseCrit"];


                conn = dataLibrary.GetConnection();
                // One transaction covers the master save and every detail command issued by
                // SaveDetail.
                trans = conn.BeginTransaction();

                // The helper's result is turned into a flag; a non-zero or true result means the
                // message parameter is read.
                returnValue = Convert.ToBoolean(dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, procName, parameters));

                // When the flag is set, a fresh collection replaces the one created above and
                // receives the procedure's message text.
                if (returnValue)
                {
                    messageText = Convert.ToString(parameters[ERROR_MESSAGE].Value);
                    er = new Bralerio.AppServices.Exception.ErrorCollection();
                    er.Add(messageText);
                }

                // Any entry the collection classes as a Warning aborts the save by throwing; the
                // catch below marks the transaction for rollback.
                if (er.Filter(Bralerio.AppServices.Exception.ErrorTypes.Warning).Count > 0)
                {
                    throw new Bralerio.AppServices.Exception.Exception(er);
                }

                // Read only after the procedure ran, so it holds the procedure's id for the
                // record, whether new or existing.
                upfrontPayableID = Convert.ToInt32(parameters[UPFRONT_PAYABLE_ID].Value);
                upfrontPayableDataTable = upfrontPayableData.Tables["UpfrontPayableDetail"];
                SaveDetail(upfrontPayableID, isAddMode, upfrontPayableDataTable, trans);

                trans.Commit();

                // Returns true only after the commit; failures reach the caller as exceptions,
                // never as false.
                return true;
            }
            catch (Bralerio.AppServices.Exception.Exception e)
            {
                // Every catch sets this flag so the finally block rolls back the open transaction
                // before the exception propagates.
                inTrans = true;
                throw;
            }
            catch (SqlException e)
            {
                inTrans = true;
                throw;
            }
            catch (System.Data.OleDb.OleDbException e)
            {
                inTrans = true;
                throw;
            }
            catch
            {
                inTrans = true;
                throw;
            }
            finally
            {
                if (inTrans && trans != null)
                {
                    trans.Rollback();
                }
                parameters = null;
                upfrontPayableDataTable = null;
            }

        }

        /// <summary>
        /// Writes the detail rows for one master record inside the caller's transaction. For an
        /// existing record the stored details are deleted first, so the table's rows replace them
        /// rather than add to them.
        /// </summary>
        private void SaveDetail(int upfrontPayableID, bool isAddMode, DataTable upfrontPayableDetailTable, IDbTransaction trans)
        {
            IDbDataParameter[] parameters = null;
            string procName = "";
            try
            {
                parameters = new SqlParameter[5];

                if (!isAddMode)
                {
                    procName = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spUpfrontPayableDetailDelete " + upfrontPayableID;
                    dataLibrary.ExecuteNonQuery(trans, CommandType.Text, procName);
                }


                parameters[0] = new SqlParameter("@UpfrBrokPayaID", SqlDbType.Int);
                parameters[1] = new SqlParameter("@TranTypeID", SqlDbType.TinyInt);
                parameters[2] = new SqlParameter("@StarApplAmou", SqlDbType.Decimal);
                parameters[3] = new SqlParameter("@EndApplAmou", SqlDbType.Decimal);
                parameters[4] = new SqlParameter("@BrokRate", SqlDbType.Decimal);

                procName = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spUpfrontPayableDetailSave ";

                // Every row is read whatever its RowState; a row marked Deleted throws on field
                // access, which propagates and rolls back the caller's transaction. The five
                // parameter objects are reused, and only their values change per row.
                foreach (DataRow dataRow in upfrontPayableDetailTable.Rows)
                {
                    parameters[0].Value = upfrontPayableID;
                    parameters[1].Value = dataRow["TranTypeID"];
                    parameters[2].Value = dataRow["StarApplAmou"];
                    parameters[3].Value = dataRow["EndApplAmou"];
                    parameters[4].Value = dataRow["BrokRate"];

                    dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, procName, parameters);
                }
            }
            catch (SqlException e)
            {
                throw;
            }
            catch (System.Data.OleDb.OleDbException e)
            {
                throw;
            }
            catch
            {
                throw;
            }
            finally
            {
                parameters = null;
            }
        }

        public DataTable GetMasterKeyData(string sortColumn)
        {
            DataTable dataTable = null;
            try
            {
                // Blank input sends no sort argument at all. Otherwise the name is bracketed and
                // quoted, with embedded quotes doubled: "Amount" becomes '[Amount]'. Trim is used
                // only for the blank test, and a null argument throws there.
                sortColumn = sortColumn.Trim().Length == 0 ? "" : "'[" + sortColumn.Replace("'", "''") + "]'";
                dataTable = dataLibrary.GetDataTable(DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spUpfrontPayableGetKeyRows " + sortColumn);
                return dataTable;
            }
            catch (SqlException e)
            {
                throw;
            }
            catch (System.Data.OleDb.OleDbException e)
            {
                throw;
            }
            catch
            {
                throw;
            }
        }

        public bool DeleteMasterDetail(object upfrBrokPayaID)
        {
            IDbConnection conn = null;
            IDbTransaction trans = null;
            string procName = "";
            bool inTrans = false;
            try
            {
                // The id is converted before the connection opens, so a non-numeric id throws
                // before any transaction starts.
                procName = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spUpfrontPayableDelete " + Convert.ToInt32(upfrBrokPayaID);
                conn = dataLibrary.GetConnection();
                trans = conn.BeginTransaction();
                // "Execute " is prefixed at the call here rather than when procName is built.
                dataLibrary.ExecuteNonQuery(trans, CommandType.Text, "Execute " + procName);
                trans.Commit();
                return true;
            }
            catch (SqlException e)
            {
                inTrans = true;
                throw;
            }
            catch (System.Data.OleDb.OleDbException e)
            {
                inTrans = true;
                throw;
            }
            catch
            {
                inTrans = true;
                throw;
            }
            finally
            {
                if (inTrans && trans != null)
                {
                    trans.Rollback();
                }
            }

        }
    }
}

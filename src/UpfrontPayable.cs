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
            DataTable DataTable = null;
            DataSet DataSet = null;

            try
            {
                DataSet = new DataSet();
                DataTable = dataLibrary.GetDataTable(DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spUpfrontPayableDetailGetRow " + Convert.ToInt32(upfrBrokPayaID));
                DataTable.TableName = "UpfrontPayableDetail";
                DataSet.Tables.Add(DataTable);
                return DataSet;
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
            DataTable DataTable = null;

            try
            {
                DataTable = dataLibrary.GetDataTable(DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spUpfrontPayableGetRow " + Convert.ToInt32(upfrBrokPayaID == DBNull.Value ? 0 : upfrBrokPayaID));

                return DataTable.Rows.Count > 0 ? DataTable.Rows[0] : DataTable.NewRow();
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
                isAddMode = upfrontPayableRow["UpfrBrokPayaID"] == DBNull.Value || Convert.ToInt32(upfrontPayableRow["UpfrBrokPayaID"]) == 0;
                upfrontPayableID = Convert.ToInt32(DBLibrary.IsNull(upfrontPayableRow["UpfrBrokPayaID"], typeof(int)));
                applyOn = Convert.ToInt16(upfrontPayableRow["APPLYON"]);

                parameters = new SqlParameter[13];
                parameters[0] = new SqlParameter("@upfrBrokPayaID", SqlDbType.Int);
                parameters[0].Direction = ParameterDirection.InputOutput;
                parameters[0].Value = upfrontPayableID;
                parameters[1] = new SqlParameter("@amcID", SqlDbType.Int);
                parameters[1].Value = upfrontPayableRow["AMCID"];
                parameters[2] = new SqlParameter("@applyOn", SqlDbType.Int);
                parameters[2].Value = applyOn;
                parameters[3] = new SqlParameter("@fundID", SqlDbType.Int);
                parameters[3].Value = applyOn == 0 ? upfrontPayableRow["FUNDID"] : DBNull.Value;
                parameters[4] = new SqlParameter("@fundSubCateID", SqlDbType.Int);
                parameters[4].Value = applyOn == 1 ? upfrontPayableRow["FUNDSUBCATEID"] : DBNull.Value;
                parameters[5] = new SqlParameter("@saleChanGrouID", SqlDbType.SmallInt);
                parameters[5].Value = upfrontPayableRow["SaleChanGrouID"];
                parameters[6] = new SqlParameter("@effFrom", SqlDbType.SmallDateTime);
                parameters[6].Value = upfrontPayableRow["WithEffeFrom"];
                parameters[7] = new SqlParameter("@calcOn", SqlDbType.SmallInt);
                parameters[7].Value = upfrontPayableRow["CalcOn"];
                parameters[8] = new SqlParameter("@modiBy", SqlDbType.Int);
                parameters[8].Value = upfrontPayableRow["ModiBy"];
                parameters[9] = new SqlParameter("@message", SqlDbType.VarChar, 170);
                parameters[9].Direction = ParameterDirection.InputOutput;
                parameters[9].Value = DBNull.Value;

                parameters[BROK_TYPE] = new SqlParameter("@brokType", SqlDbType.SmallInt);
                parameters[BROK_TYPE].Value = upfrontPayableRow["BrokType"];

                parameters[BROK_ON] = new SqlParameter("@brokOn", SqlDbType.SmallInt);
                parameters[BROK_ON].Value = upfrontPayableRow["BrokOn"];

                parameters[USE_CRITERIA] = new SqlParameter("@useCrit", SqlDbType.SmallInt);
                parameters[USE_CRITERIA].Value = upfrontPayableRow["UseCrit"];


                conn = dataLibrary.GetConnection();
                trans = conn.BeginTransaction();

                returnValue = Convert.ToBoolean(dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, procName, parameters));

                if (returnValue)
                {
                    messageText = Convert.ToString(parameters[9].Value);
                    er = new Bralerio.AppServices.Exception.ErrorCollection();
                    er.Add(messageText);
                }

                if (er.Filter(Bralerio.AppServices.Exception.ErrorTypes.Warning).Count > 0)
                {
                    throw new Bralerio.AppServices.Exception.Exception(er);
                }

                upfrontPayableID = Convert.ToInt32(parameters[0].Value);
                upfrontPayableDataTable = upfrontPayableData.Tables["UpfrontPayableDetail"];
                SaveDetail(upfrontPayableID, isAddMode, upfrontPayableDataTable, trans);

                trans.Commit();

                return true;
            }
            catch (Bralerio.AppServices.Exception.Exception e)
            {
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

                foreach (DataRow DataRow in upfrontPayableDetailTable.Rows)
                {
                    parameters[0].Value = upfrontPayableID;
                    parameters[1].Value = DataRow["TranTypeID"];
                    parameters[2].Value = DataRow["StarApplAmou"];
                    parameters[3].Value = DataRow["EndApplAmou"];
                    parameters[4].Value = DataRow["BrokRate"];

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
                procName = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spUpfrontPayableDelete " + Convert.ToInt32(upfrBrokPayaID);
                conn = dataLibrary.GetConnection();
                trans = conn.BeginTransaction();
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

/*
 * Provides master/detail data access for insurer branches and their contacts.
 * InsurerBranchMasterMI is the public entry point for the two interfaces; its four working members
 * each build a fresh InsurerBranchMI over the shared DataLib and forward the call. InsurerBranchMI
 * reads a branch row and its contact table through stored procedures, deletes a branch, and saves
 * a branch with its contacts in one transaction. The save checks the default-branch rule first,
 * writes the branch to obtain its ID, then removes and re-inserts every contact under that ID.
 */
using System;
using System.Data;

using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF;
namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    public class InsurerBranchMasterMI : IDEMasterDetailDALExtended, IDEMasterDetailDAL
    {
        private DataLib dataLibrary = null;

        public InsurerBranchMasterMI(DataLib dataLib)
        {
            this.dataLibrary = dataLib;
        }
        public System.Data.DataSet GetLookUpViewData(DBParameters parameters)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public bool DeleteMasterDetail(object primaryKey)
        {
            // A new InsurerBranchMI is built for each call. It holds only the DataLib reference,
            // so no state carries from one call to the next.
            InsurerBranchMI objInsuBranMI = new InsurerBranchMI(dataLibrary);
            return objInsuBranMI.DeleteMasterDetail(primaryKey);
        }

        public System.Data.DataSet GetDetailData(object primaryKey)
        {
            InsurerBranchMI objInsuBranMI = new InsurerBranchMI(dataLibrary);
            return objInsuBranMI.GetDetailData(primaryKey);
        }

        public System.Data.DataTable GetMasterKeyData(string sortColumn)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public System.Data.DataRow GetMasterRow(object primaryKey)
        {
            InsurerBranchMI objInsuBranMI = new InsurerBranchMI(dataLibrary);
            return objInsuBranMI.GetMasterRow(primaryKey);

        }

        public bool SaveMasterDetail(DataRow masterRow, DataSet detailData)
        {
            InsurerBranchMI objInsuBranMI = new InsurerBranchMI(dataLibrary);
            return objInsuBranMI.SaveMasterDetail(masterRow, detailData);
        }

        #region NotImplemented
        public bool CheckDuplicate(int inveID, string refeNumb)
        {
            throw new NotImplementedException();
        }
        #endregion
        public bool ValidateMasterDetail(DataRow masterDetail)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }
    }

    internal class InsurerBranchMI
    {
        private DataLib dataLibrary = null;

        internal InsurerBranchMI(DataLib datalib)
        {
            this.dataLibrary = datalib;
        }

        /// <summary>
        /// Runs spInsuBranDelete without a transaction argument and returns true, or lets the
        /// exception propagate. It never returns false.
        /// </summary>
        internal bool DeleteMasterDetail(object branID)
        {
            bool bRetVal = false;

            try
            {
                dataLibrary.ExecuteNonQuery(CommandType.Text,
                    "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                    + ".spInsuBranDelete " + Convert.ToInt32(branID));
                bRetVal = true;
            }
            catch
            {
                throw;
            }

            return bRetVal;
        }

        internal DataRow GetMasterRow(object branID)
        {

            DataTable table = null;
            DataRow retRow = null;

            try
            {
                table = this.dataLibrary.GetDataTable("EXECUTE "
                    + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                    + ".spInsuBranchGet " + Convert.ToInt32(branID));
                // An empty result yields a detached new row carrying the result's columns, so
                // callers always get a row back, filled with column defaults.
                if (table.Rows.Count >= 1)
                {
                    retRow = table.Rows[0];
                }
                else
                {
                    retRow = table.NewRow();
                }
            }
            catch
            {
                throw;
            }
            return retRow;
        }

        internal DataSet GetDetailData(object branID)
        {

            DataTable table = null;
            DataSet retRows = new DataSet();

            try
            {

                table = this.dataLibrary.GetDataTable("EXECUTE "
                    + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                    + ".spInsuBranchContactGet " + Convert.ToInt32(branID));

                // SaveMasterDetail looks the contacts up by this exact table name.
                table.TableName = "branchContactTable";
                retRows.Tables.Add(table);

            }
            catch
            {
                throw;
            }
            return retRows;
        }

        /// <summary>
        /// Returns false only when the default check refuses the save. Success returns true, and
        /// any error rolls back and rethrows.
        /// </summary>
        internal bool SaveMasterDetail(DataRow branchRow, DataSet insurerBranchContactData)
        {
            bool retVal = false;
            int branID = 0;
            IDbTransaction trans = null;
            IDbConnection conn = null;
            string sqlcmd = "";

            bool defaultStatus = false;
            try
            {
                int insuID = 0;

                conn = dataLibrary.GetConnection();
                // The transaction is opened before the row is read. A bad InsuID, IsDefault or
                // BranID value therefore throws inside it, and the catch rolls it back.
                trans = conn.BeginTransaction();

                insuID = Convert.ToInt32(branchRow["InsuID"]);

                defaultStatus = Convert.ToBoolean(branchRow["IsDefault"]);

                // A DBNull BranID becomes 0 here for the default check only. SaveBranch sends the
                // row's own BranID value, DBNull included.
                branID = Convert.ToInt32(branchRow["BranID"] == DBNull.Value ? 0 : branchRow["BranID"]);

                if (defaultStatus)
                {
                    // Only a branch being marked default is checked. If the check reports a
                    // conflict, the transaction is rolled back before anything is written and
                    // false is returned; the finally still disposes it.
                    if (!isDefaultCheck(trans, insuID, branID))
                    {
                        retVal = false;
                        trans.Rollback();
                        return retVal;
                    }
                }

                // branID is replaced with the ID the save procedure returns, which for a new
                // branch is its new key. The contact delete and inserts below use that value.
                branID = SaveBranch(branchRow, trans);

                DataTable insurerBranchContactTable = insurerBranchContactData.Tables["branchContactTable"];

                sqlcmd = "EXECUTE "
                    + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                    + ".spInsuBranContDelete " + branID;
                // Every stored contact for the branch is deleted, then each row of the contact
                // table is inserted again, whatever its RowState.
                dataLibrary.ExecuteNonQuery(trans, CommandType.Text, sqlcmd);

                foreach (DataRow eachContactRow in insurerBranchContactTable.Rows)
                {
                    SaveInsurerBranchContact(eachContactRow, branID, trans);
                }

                trans.Commit();
                retVal = true;
            }
            catch
            {
                if (trans != null)
                {
                    trans.Rollback();
                }
                throw;
            }
            finally
            {
                if (trans != null)
                {
                    trans.Dispose();
                }
            }

            return retVal;
        }
        private bool isDefaultCheck(IDbTransaction trans, int insuID, int BranchID)
        {
            string strProc = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spInsuBranCheckIsDefault";
            int warning = 0;

            IDbDataParameter[] sqlParams = new IDbDataParameter[2];
            DataSet dsIsDefault = null;

            try
            {
                sqlParams[0] = new System.Data.SqlClient.SqlParameter("@InsuID", SqlDbType.TinyInt);
                sqlParams[0].Value = insuID;

                sqlParams[1] = new System.Data.SqlClient.SqlParameter("@BranID", SqlDbType.SmallInt);
                sqlParams[1].Value = BranchID;

                dsIsDefault = dataLibrary.ExecuteDataset(trans, CommandType.StoredProcedure, strProc, sqlParams);

                // The first row's IsDefault value is read as text and parsed; an empty result or a
                // non-numeric value throws. Below 1 lets the save go ahead: 0 returns true, while
                // 1 or more returns false.
                warning = Convert.ToInt32(dsIsDefault.Tables[0].Rows[0]["IsDefault"].ToString());

                if (warning < 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                sqlParams = null;
                dsIsDefault = null;
            }
        }
        private int SaveBranch(DataRow eachRow, IDbTransaction trans)
        {
            string strProc = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spInsuBranSave";
            int returnBranchID = 0;


            IDbDataParameter[] sqlParams = new IDbDataParameter[14];
            try
            {
                sqlParams[0] = new System.Data.SqlClient.SqlParameter("@InsuID", SqlDbType.TinyInt);
                sqlParams[0].Value = eachRow["InsuID"];


                sqlParams[1] = new System.Data.SqlClient.SqlParameter("@BranName", SqlDbType.VarChar, 20);
                sqlParams[1].Value = eachRow["BranName"];

                sqlParams[2] = new System.Data.SqlClient.SqlParameter("@BranFullName", SqlDbType.VarChar, 50);
                sqlParams[2].Value = eachRow["BranFullName"];

                sqlParams[3] = new System.Data.SqlClient.SqlParameter("@Address1", SqlDbType.VarChar, 25);
                sqlParams[3].Value = eachRow["Address1"];

                sqlParams[4] = new System.Data.SqlClient.SqlParameter("@Address2", SqlDbType.VarChar, 25);
                sqlParams[4].Value = eachRow["Address2"];

                sqlParams[5] = new System.Data.SqlClient.SqlParameter("@Address3", SqlDbType.VarChar, 25);
                sqlParams[5].Value = eachRow["Address3"];

                sqlParams[6] = new System.Data.SqlClient.SqlParameter("@Address4", SqlDbType.VarChar, 25);
                sqlParams[6].Value = eachRow["Address4"];

                sqlParams[7] = new System.Data.SqlClient.SqlParameter("@City", SqlDbType.VarChar, 25);
                sqlParams[7].Value = eachRow["City"];

                sqlParams[8] = new System.Data.SqlClient.SqlParameter("@PinCode", SqlDbType.VarChar, 6);
                sqlParams[8].Value = eachRow["PinCode"];

                sqlParams[9] = new System.Data.SqlClient.SqlParameter("@TeleNums", SqlDbType.VarChar, 100);
                sqlParams[9].Value = eachRow["TeleNums"];

                sqlParams[10] = new System.Data.SqlClient.SqlParameter("@EMailID", SqlDbType.VarChar, 75);
                sqlParams[10].Value = eachRow["EMailID"];

                sqlParams[11] = new System.Data.SqlClient.SqlParameter("@IsDefault", SqlDbType.Bit);
                sqlParams[11].Value = eachRow["IsDefault"];

                sqlParams[12] = new System.Data.SqlClient.SqlParameter("@ModiBy", SqlDbType.Int);
                sqlParams[12].Value = eachRow["modiBy"];

                sqlParams[13] = new System.Data.SqlClient.SqlParameter("@BranID", SqlDbType.SmallInt);
                sqlParams[13].Value = eachRow["BranID"];
                sqlParams[13].Direction = ParameterDirection.InputOutput;


                dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, strProc, sqlParams);
                // Convert.ToInt32 throws here if the procedure leaves @BranID as DBNull.
                returnBranchID = Convert.ToInt32(sqlParams[13].Value);
            }

            catch
            {
                throw;
            }
            finally
            {
                sqlParams = null;
            }
            return returnBranchID;
        }

        /// <summary>
        /// Inserts one contact under branchID within the caller's transaction. Columns are read by
        /// the names written here, so the email comes from EmaiID and the key from contID.
        /// </summary>
        private void SaveInsurerBranchContact(DataRow eachContactRow, int branchID, IDbTransaction trans)
        {
            string qStr = "";

            IDbDataParameter[] sqlParams = new IDbDataParameter[7];

            try
            {
                qStr = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spInsuBranContSave";

                sqlParams[0] = new System.Data.SqlClient.SqlParameter("@BranID", SqlDbType.Int);
                sqlParams[0].Value = branchID;


                // ContName is sent as Char, a fixed-length type, unlike the VarChar fields around
                // it.
                sqlParams[1] = new System.Data.SqlClient.SqlParameter("@ContName", SqlDbType.Char, 25);
                sqlParams[1].Value = eachContactRow["ContName"];

                sqlParams[2] = new System.Data.SqlClient.SqlParameter("@Designation", SqlDbType.VarChar, 25);
                sqlParams[2].Value = eachContactRow["Designation"];

                sqlParams[3] = new System.Data.SqlClient.SqlParameter("@TeleNums", SqlDbType.VarChar, 100);
                sqlParams[3].Value = eachContactRow["TeleNums"];

                sqlParams[4] = new System.Data.SqlClient.SqlParameter("@EMailID", SqlDbType.VarChar, 100);
                sqlParams[4].Value = eachContactRow["EmaiID"];

                sqlParams[5] = new System.Data.SqlClient.SqlParameter("@IsDefault", SqlDbType.Bit);
                sqlParams[5].Value = eachContactRow["IsDefault"];

                sqlParams[6] = new System.Data.SqlClient.SqlParameter("@ContID", SqlDbType.Int);
                sqlParams[6].Value = eachContactRow["contID"];

                dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, qStr, sqlParams);

            }
            catch
            {
                throw;
            }
            finally
            {
                sqlParams = null;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using Bralerio.Shared;
using Bralerio.Shared.Report;
using Bralerio.Shared.VMGold;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// The class PrincipalBrokerBranchContact which reads and saves a principal broker branch and its contacts.
    /// </summary>
    internal class PrincipalBrokerBranchContact
    {
        /// <summary>
        /// Key column of the branch.
        /// </summary>
        private const string KeyColumn = "BranID";

        /// <summary>
        /// Key column of a contact row.
        /// </summary>
        private const string DetailKeyColumn = "ContID";

        /// <summary>
        /// Name of the contact table.
        /// </summary>
        private const string DetailTable = "branchContactTable";

        /// <summary>
        /// Object for DataLib.
        /// </summary>
        private Bralerio.Shared.DataAccess.DataLib dataLibrary = null;

        ///<summary>
        /// PrincipalBrokerBranchContact constructor to allow setting the
        /// applications DataLib component to using.
        ///</summary>
        ///<param name="dataLib">The DataLib component to use.</param>
        internal PrincipalBrokerBranchContact(Bralerio.Shared.DataAccess.DataLib dataLib)
        {
            this.dataLibrary = dataLib;
        }

        /// <summary>
        /// Deletes the branch and its contacts.
        /// </summary>
        /// <param name="branID">branch primary key</param>
        /// <returns>True if deleted</returns>
        internal bool DeleteMasterDetail(object branID)
        {
            try
            {
                dataLibrary.ExecuteNonQuery(CommandType.Text, "EXECUTE " + ProcedurePrefix() + "spPrincipalBrokerBranchContactDelete " + Convert.ToInt32(branID));
                return true;
            }
            catch (SqlException) { throw; }
            catch (OleDbException) { throw; }
            catch { throw; }
        }

        /// <summary>
        /// Provides the contacts of the branch the parameters name.
        /// </summary>
        /// <param name="processParameters">Parameters of the procedure, by name</param>
        /// <returns>Returns dataset that contains the contact table</returns>
        internal DataSet GetDetailData(ProcessParameters processParameters)
        {
            DataSet dataSet = null;
            try
            {
                dataSet = dataLibrary.ExecuteDataset(CommandType.StoredProcedure, ProcedurePrefix() + "spPrincipalBrokerBranchContactDetailGetRows", GetProcessParameters(processParameters));
                dataSet.Tables[0].TableName = DetailTable;
                return dataSet;
            }
            catch (SqlException) { throw; }
            catch (OleDbException) { throw; }
            catch { throw; }
        }

        /// <summary>
        /// Provides the branch row the parameters name, a new row when there is none.
        /// </summary>
        /// <param name="processParameters">Parameters of the procedure, by name</param>
        /// <returns>Returns the master row</returns>
        internal DataRow GetMasterRow(ProcessParameters processParameters)
        {
            DataSet dataSet = null;
            DataTable dataTable = null;
            try
            {
                dataSet = dataLibrary.ExecuteDataset(CommandType.StoredProcedure, ProcedurePrefix() + "spPrincipalBrokerBranchContactGetRow", GetProcessParameters(processParameters));
                dataTable = dataSet.Tables[0];
                return dataTable.Rows.Count >= 1 ? dataTable.Rows[0] : dataTable.NewRow();
            }
            catch (SqlException) { throw; }
            catch (OleDbException) { throw; }
            catch { throw; }
            finally
            {
                dataSet = null;
                dataTable = null;
            }
        }

        /// <summary>
        /// Saves the branch row and then its contact rows in one transaction.
        /// </summary>
        /// <param name="branchRow">Master row to save</param>
        /// <param name="contactData">Contact data to save</param>
        /// <returns>True if successful save</returns>
        internal bool SaveMasterDetail(DataRow branchRow, DataSet contactData)
        {
            bool onError = false;
            int branID = 0;
            byte status = 0;
            IDbDataParameter[] paramList = null;
            IDbTransaction transaction = null;
            try
            {
                branID = Convert.ToInt32(DBLibrary.IsNull(branchRow[KeyColumn], typeof(int)));
                paramList = GetRowParameters(branchRow, branID, ParameterDirection.InputOutput);

                transaction = dataLibrary.GetConnection().BeginTransaction();
                dataLibrary.ExecuteNonQuery(transaction, CommandType.StoredProcedure, ProcedurePrefix() + "spPrincipalBrokerBranchContactSave", paramList);
                branID = Convert.ToInt32(paramList[paramList.Length - 1].Value);

                foreach (DataRow record in contactData.Tables[DetailTable].Rows)
                {
                    status = Convert.ToByte(record["RowStatus"]);
                    if (status != (byte)RowStatus.StaleData && status != (byte)RowStatus.Deleted)
                    {
                        dataLibrary.ExecuteNonQuery(transaction, CommandType.StoredProcedure, ProcedurePrefix() + "spPrincipalBrokerBranchContactDetailSave", GetRowParameters(record, branID, ParameterDirection.Input));
                    }
                    else if (record[DetailKeyColumn] != DBNull.Value && Convert.ToInt32(record[DetailKeyColumn]) != 0)
                    {
                        dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, "EXECUTE " + ProcedurePrefix() + "spPrincipalBrokerBranchContactDetailDelete " + Convert.ToInt32(record[DetailKeyColumn]));
                    }
                }

                transaction.Commit();
                return true;
            }
            catch (SqlException) { onError = true; throw; }
            catch (OleDbException) { onError = true; throw; }
            catch { onError = true; throw; }
            finally
            {
                if (onError && transaction != null)
                {
                    transaction.Rollback();
                }
                paramList = null;
            }
        }

        /// <summary>
        /// Database and owner that the procedure names start with.
        /// </summary>
        private string ProcedurePrefix()
        {
            return DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".";
        }

        /// <summary>
        /// One parameter for each of the process parameters, named as it is.
        /// </summary>
        /// <param name="processParameters">Parameters of the procedure</param>
        private IDbDataParameter[] GetProcessParameters(ProcessParameters processParameters)
        {
            List<IDbDataParameter> paramList = new List<IDbDataParameter>();
            foreach (DBParameter dbParam in processParameters)
            {
                paramList.Add(new SqlParameter(dbParam.Name.StartsWith("@") ? dbParam.Name : "@" + dbParam.Name, dbParam.Value ?? DBNull.Value));
            }
            return paramList.ToArray();
        }

        /// <summary>
        /// One parameter for each column of the row, named as the column (RowStatus and the key left out),
        /// and last the branch key.
        /// </summary>
        /// <param name="row">Row whose columns are sent</param>
        /// <param name="branID">Branch key to send</param>
        /// <param name="keyDirection">Direction of the key parameter</param>
        private IDbDataParameter[] GetRowParameters(DataRow row, int branID, ParameterDirection keyDirection)
        {
            List<IDbDataParameter> paramList = new List<IDbDataParameter>();
            SqlParameter keyParam = null;
            foreach (DataColumn column in row.Table.Columns)
            {
                if (!string.Equals(column.ColumnName, "RowStatus", StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(column.ColumnName, KeyColumn, StringComparison.OrdinalIgnoreCase))
                {
                    paramList.Add(new SqlParameter("@" + column.ColumnName, row[column]));
                }
            }
            keyParam = new SqlParameter("@" + KeyColumn, SqlDbType.Int);
            keyParam.Direction = keyDirection;
            keyParam.Value = branID;
            paramList.Add(keyParam);
            return paramList.ToArray();
        }
    }
}

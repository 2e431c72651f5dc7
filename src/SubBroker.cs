using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using Bralerio.Shared;
using Bralerio.Shared.VMGold;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// The class SubBroker which reads and saves the sub broker master and its detail rows.
    /// </summary>
    internal class SubBroker
    {
        /// <summary>
        /// Key column of the sub broker (its sales channel).
        /// </summary>
        private const string KeyColumn = "SaleChanID";

        /// <summary>
        /// Key column of a detail row.
        /// </summary>
        private const string DetailKeyColumn = "SubBrokDetaID";

        /// <summary>
        /// Name of the detail table.
        /// </summary>
        private const string DetailTable = "SubBrokerDetail";

        /// <summary>
        /// Object for DataLib.
        /// </summary>
        private Bralerio.Shared.DataAccess.DataLib dataLibrary = null;

        ///<summary>
        /// SubBroker constructor to allow setting the
        /// applications DataLib component to using.
        ///</summary>
        ///<param name="dataLib">The DataLib component to use.</param>
        internal SubBroker(Bralerio.Shared.DataAccess.DataLib dataLib)
        {
            this.dataLibrary = dataLib;
        }

        /// <summary>
        /// Provides the key rows of all sub brokers.
        /// </summary>
        /// <param name="orderByColumn">order by column</param>
        /// <returns>Returns the key rows</returns>
        internal DataTable GetMasterKeyData(string orderByColumn)
        {
            string sortBy = "";
            try
            {
                sortBy = "'" + (orderByColumn.Trim() != "" ? "[" + orderByColumn.Replace("'", "''") + "]" : "") + "'";
                return dataLibrary.GetDataTable("EXECUTE " + ProcedurePrefix() + "spSubBrokerGetKeyRows " + sortBy);
            }
            catch (SqlException) { throw; }
            catch (OleDbException) { throw; }
            catch { throw; }
        }

        /// <summary>
        /// Provides master row for the given primary key, a new row when there is none.
        /// </summary>
        /// <param name="subBrokerID">sub broker primary key</param>
        /// <returns>Returns the master row</returns>
        internal DataRow GetMasterRow(object subBrokerID)
        {
            DataTable dataTable = null;
            try
            {
                dataTable = dataLibrary.GetDataTable("EXECUTE " + ProcedurePrefix() + "spSubBrokerGetRow " + Convert.ToInt32(subBrokerID));
                return dataTable.Rows.Count >= 1 ? dataTable.Rows[0] : dataTable.NewRow();
            }
            catch (SqlException) { throw; }
            catch (OleDbException) { throw; }
            catch { throw; }
            finally
            {
                dataTable = null;
            }
        }

        /// <summary>
        /// Provides detail data of the given sub broker.
        /// </summary>
        /// <param name="subBrokerID">sub broker primary key</param>
        /// <returns>Returns dataset that contains the detail table</returns>
        internal DataSet GetDetailData(object subBrokerID)
        {
            DataSet dataSet = null;
            try
            {
                dataSet = new DataSet();
                dataSet.Tables.Add(dataLibrary.GetDataTable("EXECUTE " + ProcedurePrefix() + "spSubBrokerDetailGetRows " + Convert.ToInt32(subBrokerID), DetailTable));
                return dataSet;
            }
            catch (SqlException) { throw; }
            catch (OleDbException) { throw; }
            catch { throw; }
        }

        /// <summary>
        /// Saves the master row and then its detail rows in one transaction.
        /// </summary>
        /// <param name="subBrokerRow">Master row to save</param>
        /// <param name="subBrokerDetailData">Detail data to save</param>
        /// <returns>True if successful save</returns>
        internal bool SaveMasterDetail(DataRow subBrokerRow, DataSet subBrokerDetailData)
        {
            bool onError = false;
            int subBrokerID = 0;
            byte status = 0;
            IDbDataParameter[] paramList = null;
            IDbTransaction transaction = null;
            try
            {
                subBrokerID = Convert.ToInt32(DBLibrary.IsNull(subBrokerRow[KeyColumn], typeof(int)));
                paramList = GetRowParameters(subBrokerRow, subBrokerID, ParameterDirection.InputOutput);

                transaction = dataLibrary.GetConnection().BeginTransaction();
                dataLibrary.ExecuteNonQuery(transaction, CommandType.StoredProcedure, ProcedurePrefix() + "spSubBrokerSave", paramList);
                subBrokerID = Convert.ToInt32(paramList[paramList.Length - 1].Value);

                foreach (DataRow record in subBrokerDetailData.Tables[DetailTable].Rows)
                {
                    status = Convert.ToByte(record["RowStatus"]);
                    if (status != (byte)RowStatus.StaleData && status != (byte)RowStatus.Deleted)
                    {
                        dataLibrary.ExecuteNonQuery(transaction, CommandType.StoredProcedure, ProcedurePrefix() + "spSubBrokerDetailSave", GetRowParameters(record, subBrokerID, ParameterDirection.Input));
                    }
                    else if (record[DetailKeyColumn] != DBNull.Value && Convert.ToInt32(record[DetailKeyColumn]) != 0)
                    {
                        dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, "EXECUTE " + ProcedurePrefix() + "spSubBrokerDetailDelete " + Convert.ToInt32(record[DetailKeyColumn]));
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
        /// Deletes the sub broker and its detail rows.
        /// </summary>
        /// <param name="subBrokerID">sub broker primary key</param>
        /// <returns>True if deleted</returns>
        internal bool DeleteMasterDetail(object subBrokerID)
        {
            try
            {
                dataLibrary.ExecuteNonQuery(CommandType.Text, "EXECUTE " + ProcedurePrefix() + "spSubBrokerDelete " + Convert.ToInt32(subBrokerID));
                return true;
            }
            catch (SqlException) { throw; }
            catch (OleDbException) { throw; }
            catch { throw; }
        }

        /// <summary>
        /// Database and owner that the procedure names start with.
        /// </summary>
        private string ProcedurePrefix()
        {
            return DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".";
        }

        /// <summary>
        /// One parameter for each column of the row, named as the column (RowStatus and the key left out),
        /// and last the sub broker key.
        /// </summary>
        /// <param name="row">Row whose columns are sent</param>
        /// <param name="subBrokerID">Sub broker key to send</param>
        /// <param name="keyDirection">Direction of the key parameter</param>
        private IDbDataParameter[] GetRowParameters(DataRow row, int subBrokerID, ParameterDirection keyDirection)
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
            keyParam.Value = subBrokerID;
            paramList.Add(keyParam);
            return paramList.ToArray();
        }
    }
}

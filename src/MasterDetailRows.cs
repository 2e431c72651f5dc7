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
    /// Saves and deletes a master row whose columns are the caller's, with its detail rows, through the
    /// procedures sp{name}Save, sp{name}DetailSave, sp{name}DetailDelete and sp{name}Delete.
    /// </summary>
    internal class MasterDetailRows
    {
        /// <summary>
        /// Object for DataLib.
        /// </summary>
        protected Bralerio.Shared.DataAccess.DataLib dataLibrary = null;

        /// <summary>
        /// Name of the detail table.
        /// </summary>
        protected string detailTable;

        private string name, keyColumn, detailKeyColumn;

        internal MasterDetailRows(Bralerio.Shared.DataAccess.DataLib dataLib, string name, string keyColumn, string detailTable, string detailKeyColumn)
        {
            this.dataLibrary = dataLib;
            this.name = name;
            this.keyColumn = keyColumn;
            this.detailTable = detailTable;
            this.detailKeyColumn = detailKeyColumn;
        }

        /// <summary>
        /// Saves the master row and then its detail rows in one transaction.
        /// </summary>
        /// <param name="masterRow">Master row to save</param>
        /// <param name="detailData">Detail data to save</param>
        /// <returns>True if successful save</returns>
        internal bool SaveMasterDetail(DataRow masterRow, DataSet detailData)
        {
            bool onError = false;
            int keyValue = 0;
            byte status = 0;
            IDbDataParameter[] paramList = null;
            IDbTransaction transaction = null;
            try
            {
                keyValue = Convert.ToInt32(DBLibrary.IsNull(masterRow[keyColumn], typeof(int)));
                paramList = GetRowParameters(masterRow, keyValue, ParameterDirection.InputOutput);

                transaction = dataLibrary.GetConnection().BeginTransaction();
                dataLibrary.ExecuteNonQuery(transaction, CommandType.StoredProcedure, ProcedurePrefix() + "sp" + name + "Save", paramList);
                keyValue = Convert.ToInt32(paramList[paramList.Length - 1].Value);

                foreach (DataRow record in detailData.Tables[detailTable].Rows)
                {
                    status = Convert.ToByte(record["RowStatus"]);
                    if (status != (byte)RowStatus.StaleData && status != (byte)RowStatus.Deleted)
                    {
                        dataLibrary.ExecuteNonQuery(transaction, CommandType.StoredProcedure, ProcedurePrefix() + "sp" + name + "DetailSave", GetRowParameters(record, keyValue, ParameterDirection.Input));
                    }
                    else if (record[detailKeyColumn] != DBNull.Value && Convert.ToInt32(record[detailKeyColumn]) != 0)
                    {
                        dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, "EXECUTE " + ProcedurePrefix() + "sp" + name + "DetailDelete " + Convert.ToInt32(record[detailKeyColumn]));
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
        /// Deletes the master row and its detail rows.
        /// </summary>
        /// <param name="keyValue">primary key of the master row</param>
        /// <returns>True if deleted</returns>
        internal bool DeleteMasterDetail(object keyValue)
        {
            try
            {
                dataLibrary.ExecuteNonQuery(CommandType.Text, "EXECUTE " + ProcedurePrefix() + "sp" + name + "Delete " + Convert.ToInt32(keyValue));
                return true;
            }
            catch (SqlException) { throw; }
            catch (OleDbException) { throw; }
            catch { throw; }
        }

        /// <summary>
        /// Database and owner that the procedure names start with.
        /// </summary>
        protected string ProcedurePrefix()
        {
            return DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".";
        }

        /// <summary>
        /// One parameter for each column of the row, named as the column (RowStatus and the key left out),
        /// and last the key of the master row.
        /// </summary>
        /// <param name="row">Row whose columns are sent</param>
        /// <param name="keyValue">Key of the master row to send</param>
        /// <param name="keyDirection">Direction of the key parameter</param>
        private IDbDataParameter[] GetRowParameters(DataRow row, int keyValue, ParameterDirection keyDirection)
        {
            List<IDbDataParameter> paramList = new List<IDbDataParameter>();
            SqlParameter keyParam = null;
            foreach (DataColumn column in row.Table.Columns)
            {
                if (!string.Equals(column.ColumnName, "RowStatus", StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(column.ColumnName, keyColumn, StringComparison.OrdinalIgnoreCase))
                {
                    paramList.Add(new SqlParameter("@" + column.ColumnName, row[column]));
                }
            }
            keyParam = new SqlParameter("@" + keyColumn, SqlDbType.Int);
            keyParam.Direction = keyDirection;
            keyParam.Value = keyValue;
            paramList.Add(keyParam);
            return paramList.ToArray();
        }
    }
}

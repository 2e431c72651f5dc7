using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// The class SubBroker which reads and saves the sub broker master and its detail rows.
    /// </summary>
    internal class SubBroker : MasterDetailRows
    {
        ///<summary>
        /// SubBroker constructor to allow setting the
        /// applications DataLib component to using.
        ///</summary>
        ///<param name="dataLib">The DataLib component to use.</param>
        internal SubBroker(Bralerio.Shared.DataAccess.DataLib dataLib)
            : base(dataLib, "SubBroker", "SaleChanID", "SubBrokerDetail", "SubBrokDetaID")
        {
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
                dataSet.Tables.Add(dataLibrary.GetDataTable("EXECUTE " + ProcedurePrefix() + "spSubBrokerDetailGetRows " + Convert.ToInt32(subBrokerID), detailTable));
                return dataSet;
            }
            catch (SqlException) { throw; }
            catch (OleDbException) { throw; }
            catch { throw; }
        }
    }
}

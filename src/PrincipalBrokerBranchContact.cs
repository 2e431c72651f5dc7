using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using Bralerio.Shared;
using Bralerio.Shared.Report;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// The class PrincipalBrokerBranchContact which reads and saves a principal broker branch and its contacts.
    /// </summary>
    internal class PrincipalBrokerBranchContact : MasterDetailRows
    {
        ///<summary>
        /// PrincipalBrokerBranchContact constructor to allow setting the
        /// applications DataLib component to using.
        ///</summary>
        ///<param name="dataLib">The DataLib component to use.</param>
        internal PrincipalBrokerBranchContact(Bralerio.Shared.DataAccess.DataLib dataLib)
            : base(dataLib, "PrincipalBrokerBranchContact", "BranID", "branchContactTable", "ContID")
        {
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
                dataSet.Tables[0].TableName = detailTable;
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
    }
}

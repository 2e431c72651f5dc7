/*
 * Reads from the system database the unique rules kept for a page id. For each rule it counts the
 * other records of the rule's table that share the master row's values in the unique columns,
 * leaving out the row itself by its key. Every rule is checked before anything is thrown, so one
 * exception carries all clashes.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Text;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.VMGold.MF;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// Checks a master row against the unique rules that the system database keeps for its page.
    /// </summary>
    internal class MasterDetailValidate
    {
        private DataLib dataLibrary = null;

        internal MasterDetailValidate(DataLib dataLib)
        {
            this.dataLibrary = dataLib;
        }

        /// <summary>
        /// Converts the MF page enum to its number, so SIP gives 1.
        /// </summary>
        internal bool CheckUniqueValidation(DataRow masterRow, MFDEMasterDetail pageID)
        {
            return CheckUniqueValidation(masterRow, Convert.ToInt32(pageID));
        }

        /// <summary>
        /// Counts, for each unique rule of the page (TableName, KeyColumn, UniqueColumns separated by commas, Message),
        /// the other records that hold the row's values; throws the clashes as validation errors.
        /// </summary>
        /// <returns>True when no rule clashes</returns>
        protected bool CheckUniqueValidation(DataRow masterRow, int pageID)
        {
            DataTable rules = null;
            StringBuilder sqlCount = null;
            IDbDataParameter[] paramList = null;
            string[] columns = null;
            Bralerio.AppServices.Exception.ErrorCollection errCol = null;
            try
            {
                errCol = new Bralerio.AppServices.Exception.ErrorCollection();
                rules = dataLibrary.GetDataTable("EXECUTE " + DBSettings.SysDBName + "." + DBSettings.DBObjectOwner + ".spGetUniqueRules " + pageID);

                foreach (DataRow rule in rules.Rows)
                {
                    // "FundID, FolioNo" trims to FundID and FolioNo and builds "[FundID] = @value0
                    // AND [FolioNo] = @value1"; each named column must exist in the master row.
                    columns = rule["UniqueColumns"].ToString().Split(',');
                    // The extra slot is for @key; it stays null for a row with no key, and DataLib
                    // skips null parameters.
                    paramList = new IDbDataParameter[columns.Length + 1];
                    sqlCount = new StringBuilder("SELECT COUNT(*) FROM " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + "." + rule["TableName"] + " WHERE ");
                    for (int index = 0; index < columns.Length; index++)
                    {
                        columns[index] = columns[index].Trim();
                        sqlCount.Append((index > 0 ? " AND " : "") + "[" + columns[index] + "] = @value" + index);
                        paramList[index] = new SqlParameter("@value" + index, masterRow[columns[index]]);
                    }
                    // A row with a key is an existing record and must not count itself; with
                    // DBNull, every matching record counts.
                    if (masterRow[rule["KeyColumn"].ToString()] != DBNull.Value)
                    {
                        sqlCount.Append(" AND [" + rule["KeyColumn"] + "] <> @key");
                        paramList[columns.Length] = new SqlParameter("@key", masterRow[rule["KeyColumn"].ToString()]);
                    }

                    if (Convert.ToInt32(dataLibrary.ExecuteScalar(CommandType.Text, sqlCount.ToString(), paramList)) > 0)
                    {
                        // The clash is reported on the first unique column, with the rule's
                        // message.
                        errCol.Add(new Bralerio.AppServices.Exception.Error(Bralerio.AppServices.Exception.ErrorTypes.Validation, Bralerio.AppServices.Exception.SeverityTypes.Severe, 0, columns[0], rule["Message"].ToString()));
                    }
                }

                // Every error added here is Validation, so any clash throws, wrapped with the
                // whole collection in the namespace's Exception.
                if (errCol.Filter(Bralerio.AppServices.Exception.ErrorTypes.Validation).Count > 0)
                    throw new Bralerio.AppServices.Exception.Exception(errCol);

                return true;
            }
            catch (SqlException)
            {
                // Each catch rethrows with the stack intact.
                throw;
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }
            finally
            {
                rules = null;
                sqlCount = null;
                paramList = null;
                errCol = null;
            }
        }
    }
}

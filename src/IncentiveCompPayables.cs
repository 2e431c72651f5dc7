/*
 * Reads and writes an incentive payable scheme: a master row plus four detail tables for
 * participating funds, fund sub-categories, reward rows and sales channels. Every call builds a
 * stored-procedure name from the configured database name and object owner, then hands it to the
 * shared DataLib. GetMasterRow and GetDetailData produce the row and DataSet that SaveMasterDetail
 * later consumes, so the table names set in GetDetailData must match the names the save looks up.
 * SaveMasterDetail writes the master inside one transaction and takes back the scheme ID the
 * procedure returns. It then passes that ID and the same transaction to
 * SaveIncentiveCompPayablesDetail, which deletes and re-inserts each detail group.
 */
using System;
using System.Data;

using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;

using Bralerio.AppServices.Exception;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// Built only from inside the assembly. Every method goes through the DataLib given to the
    /// constructor, so all calls share its DBInUse database selection.
    /// </summary>
    public class IncentiveCompPayables
    {
        private DataLib dataLibrary = null;

        /// <summary>
        /// The library is stored as given. A null dataLib is not rejected here and only fails when
        /// the first query dereferences it.
        /// </summary>
        internal IncentiveCompPayables(DataLib dataLib)
        {
            dataLibrary = dataLib;
        }


        /// <summary>
        /// Returns whatever table spIncentiveCompPayablesGetKeyRows produces. The sort column is
        /// sent as a quoted string literal inside the EXECUTE text, not as a typed parameter.
        /// </summary>
        internal System.Data.DataTable GetMasterKeyData(string orderByColumn)
        {
            DataTable table = null;
            string orderColumn = "";
            //execute store procedure                 
            try
            {
                //Prepare order by column parameter
                orderColumn = "'" + (orderByColumn.Trim() != "" ? "[" + orderByColumn.Replace("]", "]]") + "]" : "").Replace("'", "''")
                    + "'";
                table = this.dataLibrary.GetDataTable("EXECUTE " 
                    + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                    + ".spIncentiveCompPayablesGetKeyRows "
                    + orderColumn);
                return table;
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                // Each catch rethrows with a bare throw, so the caller gets the original exception
                // and stack trace. Nothing is wrapped or swallowed here.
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

        /// <summary>
        /// The key goes through Convert.ToInt32 before it is spliced into the EXECUTE text, so only
        /// a number reaches the SQL. A null key becomes 0, while DBNull or non-numeric text throws.
        /// </summary>
        internal System.Data.DataRow GetMasterRow(object incentiveCompPayaID)
        {
            DataTable table = null;
            DataRow tableRow = null;

            //execute store procedure
            try
            {
          
                table = this.dataLibrary.GetDataTable("EXECUTE "
                    + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                    + ".spIncentiveCompPayablesGetRow "
                    + Convert.ToInt32(incentiveCompPayaID));
                // When no scheme matches, NewRow creates a row from the result table's schema but
                // does not add it. Callers therefore always get a row with the procedure's
                // columns, holding column defaults (DBNull unless a default is set), with RowState
                // Detached.
                if (table.Rows.Count > 0)
                {
                    tableRow = table.Rows[0];
                }
                else
                {
                    tableRow = table.NewRow();
                }               
                return tableRow;
            }
            catch (System.Data.SqlClient.SqlException e)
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

        // This method retrieves the incentive detail tables
        internal DataSet GetDetailData(object incentiveCompPayaID)
        {
            System.Data.DataTable participateFundTable = null;
            System.Data.DataTable subCategoryTable = null;
            System.Data.DataTable rewardTable = null;
            System.Data.DataTable saleChannelTable = null;
            System.Data.DataSet incentiveCompPayablesDetailSet = null;

            //get detail rows and load them to data-table objects
            try
            {
                incentiveCompPayablesDetailSet = new DataSet();
                // Four separate procedure calls fill the tables. The first and third both use
                // spIncentiveCompPayablesDetail1Get with a trailing flag: 1 returns the
                // participating-fund rows and 0 the sub-category rows.
                participateFundTable = this.dataLibrary.GetDataTable("EXECUTE "
                    + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                    + ".spIncentiveCompPayablesDetail1Get "
                    + Convert.ToInt32(incentiveCompPayaID) + ", "
                    + 1);
                rewardTable = this.dataLibrary.GetDataTable("EXECUTE "
                    + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                    + ".spIncentiveCompPayablesDetail2Get "
                    + Convert.ToInt32(incentiveCompPayaID));
                subCategoryTable = this.dataLibrary.GetDataTable("EXECUTE "
                    + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                    + ".spIncentiveCompPayablesDetail1Get "
                    + Convert.ToInt32(incentiveCompPayaID) + ", "
                    + 0);
                saleChannelTable = this.dataLibrary.GetDataTable("EXECUTE "
                    + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                    + ".spIncentiveCompPayablesDetail3Get "
                    + Convert.ToInt32(incentiveCompPayaID));
                // These names are the keys SaveMasterDetail uses to find the tables again.
                // Renaming one here means changing the matching Tables[...] lookup in the save.
                participateFundTable.TableName = "participateFundTable";
                rewardTable.TableName = "rewardTable";
                subCategoryTable.TableName = "SubCategoryTable";
                saleChannelTable.TableName = "SalesChannelTable";
                // The tables are added in fund, reward, sub-category, channel order, so access by
                // index sees that order; lookup by name does not depend on it.
                incentiveCompPayablesDetailSet.Tables.Add(participateFundTable);
                incentiveCompPayablesDetailSet.Tables.Add(rewardTable);
                incentiveCompPayablesDetailSet.Tables.Add(subCategoryTable);
                incentiveCompPayablesDetailSet.Tables.Add(saleChannelTable);
                return incentiveCompPayablesDetailSet;
            }
            catch (System.Data.SqlClient.SqlException e)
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

        // The method saves the master and detail data on insert / update
        internal bool SaveMasterDetail(DataRow incentiveCompPayablesRow,
            DataSet incentiveCompPayablesDetailSet)
        {
            //var
            int participateLvl = 0;
            int availableTo = 0;
            int incentiveCompPayaID = 0;
            bool retValue = false;
            bool exceptionRaised = false;
            string qStr = "";
            string successMessage = "";
            string errMessage = "";
            
            //Define transaction & dependent objects
            IDbTransaction trans = null;
            IDbConnection conn = null;
            IDbDataParameter[] sqlParams = null;
            Bralerio.AppServices.Exception.ErrorCollection errList = null;
      

            //get the table reference from the dataset
            System.Data.DataTable participateFundTable = null;
            DataTable rewardTable = null;
            DataTable subCategoryTable = null;
            DataTable saleChannelTable = null;
            
            // Parameters are built inside try. A DBNull in PartLeve or AvaiTo, or a value outside
            // Int16 range, throws before any transaction exists; trans is still null then, so the
            // finally skips rollback.
            try
            {
                //create parameter
                sqlParams = new IDbDataParameter[16];
                errList = new ErrorCollection();

                // PartLeve is narrowed through Convert.ToInt16, so a value above 32767 throws
                // OverflowException. The int kept here also decides which detail table
                // SaveIncentiveCompPayablesDetail reads.
                participateLvl = Convert.ToInt16(incentiveCompPayablesRow["PartLeve"]);
                // A DBNull key marks a new scheme and is sent as 0. The procedure returns the
                // stored ID through the same InputOutput parameter, which is read back after the
                // call.
                if (incentiveCompPayablesRow["IncePayaID"] == DBNull.Value)
                {
                    incentiveCompPayaID = 0;
                }
                else
                {
                    incentiveCompPayaID = Convert.ToInt32(incentiveCompPayablesRow["IncePayaID"]);
                }
                sqlParams[0] = new System.Data.SqlClient.SqlParameter("@IncePayaID", SqlDbType.SmallInt);
                sqlParams[0].Direction = ParameterDirection.InputOutput;
                sqlParams[0].Value = incentiveCompPayaID;

                sqlParams[1] = new System.Data.SqlClient.SqlParameter("@ScheTitl", SqlDbType.VarChar, 100);
                sqlParams[1].Value = incentiveCompPayablesRow["ScheTitl"];

                sqlParams[2] = new System.Data.SqlClient.SqlParameter("@ShorName", SqlDbType.VarChar, 25);
                sqlParams[2].Value = incentiveCompPayablesRow["ShorName"];

                sqlParams[3] = new System.Data.SqlClient.SqlParameter("@StarDate", SqlDbType.SmallDateTime);
                sqlParams[3].Value = incentiveCompPayablesRow["StarDate"];

                sqlParams[4] = new System.Data.SqlClient.SqlParameter("@EndDate", SqlDbType.SmallDateTime);
                sqlParams[4].Value = incentiveCompPayablesRow["EndDate"];

                sqlParams[5] = new System.Data.SqlClient.SqlParameter("@Basis", SqlDbType.TinyInt);
                sqlParams[5].Value = incentiveCompPayablesRow["Basis"];

                sqlParams[6] = new System.Data.SqlClient.SqlParameter("@PartLeve", SqlDbType.TinyInt);
                sqlParams[6].Value = participateLvl;

                sqlParams[7] = new System.Data.SqlClient.SqlParameter("@RewaInceType", SqlDbType.TinyInt);
                sqlParams[7].Value = incentiveCompPayablesRow["RewaInceType"];

                sqlParams[8] = new System.Data.SqlClient.SqlParameter("@RewaInceUnit", SqlDbType.TinyInt);
                sqlParams[8].Value = incentiveCompPayablesRow["RewaInceUnit"];

                sqlParams[9] = new System.Data.SqlClient.SqlParameter("@MiniApplSize", SqlDbType.Int);
                sqlParams[9].Value = incentiveCompPayablesRow["MiniApplSize"];

                sqlParams[10] = new System.Data.SqlClient.SqlParameter("@MiniMobiAmou", SqlDbType.Int);
                sqlParams[10].Value = incentiveCompPayablesRow["MiniMobiAmou"];

                sqlParams[11] = new System.Data.SqlClient.SqlParameter("@CalcOn", SqlDbType.TinyInt);
                sqlParams[11].Value = incentiveCompPayablesRow["CalcOn"];

                sqlParams[12] = new System.Data.SqlClient.SqlParameter("@ModiBy", SqlDbType.Int);
                sqlParams[12].Value = incentiveCompPayablesRow["ModiBy"];

                // @message and @messageScheTitle start as DBNull and are filled by the procedure.
                // Convert.ToString turns a DBNull left unchanged into an empty string, which the
                // checks below treat as no message.
                sqlParams[13] = new System.Data.SqlClient.SqlParameter("@message", SqlDbType.VarChar, 100);
                sqlParams[13].Direction = ParameterDirection.InputOutput;
                sqlParams[13].Value = DBNull.Value;

                sqlParams[14] = new System.Data.SqlClient.SqlParameter("@messageScheTitle", SqlDbType.VarChar, 100);
                sqlParams[14].Direction = ParameterDirection.InputOutput;
                sqlParams[14].Value = DBNull.Value;

                sqlParams[15] = new System.Data.SqlClient.SqlParameter("@AvaiTo", SqlDbType.Int);
                // AvaiTo is narrowed to Int16 like PartLeve but sent as Int. The value 1 later
                // switches on the sales-channel inserts in the detail save.
                availableTo = Convert.ToInt16(incentiveCompPayablesRow["AvaiTo"]);
                sqlParams[15].Value = availableTo;

               
                //begin transaction
                conn = dataLibrary.GetConnection();
                // The transaction opened here covers the master save and every detail delete and
                // insert. It is committed only after the detail save returns.
                trans = conn.BeginTransaction();

                qStr = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                 + ".spIncentiveCompPayablesSave ";

                dataLibrary.ExecuteNonQuery
                    (trans, CommandType.StoredProcedure, qStr, sqlParams);

                successMessage = Convert.ToString(sqlParams[13].Value);
                errMessage = Convert.ToString(sqlParams[14].Value);
                // Both messages go into errList. Only entries that Filter(ErrorTypes.Error)
                // returns stop the save; other entries do not block it.
                if (successMessage != "")
                {
                    errList.Add(successMessage);                    
                }
                if (errMessage != "")
                {
                    errList.Add(errMessage);
                }
                if (errList.Filter(ErrorTypes.Error).Count > 0)
                {
                    // Throwing here sets exceptionRaised through the matching catch, so the
                    // finally rolls back the master row the procedure has already written.
                    throw new Bralerio.AppServices.Exception.Exception(errList);
                }
                //SAVE DETAIL STARTS  HERE
                participateFundTable = incentiveCompPayablesDetailSet.Tables["participateFundTable"];
                rewardTable = incentiveCompPayablesDetailSet.Tables["rewardTable"];
                subCategoryTable = incentiveCompPayablesDetailSet.Tables["SubCategoryTable"];
                saleChannelTable = incentiveCompPayablesDetailSet.Tables["SalesChannelTable"];
                
                // For a new scheme this is the ID assigned by spIncentiveCompPayablesSave. A row
                // sent with 0 comes back with its new key, and every detail row is written under
                // that key.
                incentiveCompPayaID = Convert.ToInt32(sqlParams[0].Value);

                this.SaveIncentiveCompPayablesDetail(incentiveCompPayaID, participateLvl,
                    participateFundTable, rewardTable, subCategoryTable, availableTo, saleChannelTable, trans);

                //commit transaction
                trans.Commit();
                // The method returns true once Commit succeeds. Every failure path rethrows, so
                // callers never receive false.
                retValue = true;
            }
            catch (System.Data.SqlClient.SqlException)
            {
                exceptionRaised = true;
                throw;
            }
            catch (System.Data.OleDb.OleDbException)
            {
                exceptionRaised = true;
                throw;
            }
            catch (Bralerio.AppServices.Exception.Exception appException)
            {
                exceptionRaised = true;
                throw;
            }
            catch
            {
                exceptionRaised = true;
                throw;
            }
            finally
            {                
                //rollback it appropriate
                if ((exceptionRaised == true) && (trans != null))
                {
                    // Every catch sets exceptionRaised. Any failure after BeginTransaction,
                    // including the application exception from the message check, therefore rolls
                    // back both master and detail writes; Dispose follows in both outcomes.
                    trans.Rollback();
                }
                if (trans != null)
                {
                    trans.Dispose();
                }
                //close references
                sqlParams = null;
                errList = null;
                participateFundTable = null;
                rewardTable = null;
                subCategoryTable = null;
                saleChannelTable = null;
            }
            return retValue;
        }

        // This method deletes the selected incentive payable scheme
        internal bool DeleteMaster(object inceCompPayaID)
        {
            // Runs spIncentiveCompPayablesDelete in its own transaction, commits and returns true.
            // On any exception it rolls back and rethrows. The key passes through Convert.ToInt32,
            // so a null key sends 0.
            IDbTransaction trans = null;
            IDbConnection conn = null;
            string qstr = "";

            bool retValue = false;
            bool exceptionRaised = false;

            try
            {
                qstr = "EXECUTE "
                    + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                    + ".spIncentiveCompPayablesDelete "
                    + Convert.ToInt32(inceCompPayaID);

                conn = dataLibrary.GetConnection();
                trans = conn.BeginTransaction();

                dataLibrary.ExecuteNonQuery(trans, CommandType.Text, qstr);

                trans.Commit();
                retValue = true;
            }
            catch (System.Data.SqlClient.SqlException)
            {
                exceptionRaised = true;
                throw;
            }
            catch (System.Data.OleDb.OleDbException)
            {
                exceptionRaised = true;
                throw;
            }
            catch
            {
                exceptionRaised = true;
                throw;
            }
            finally
            {
                //rollback if appropriate
                if ((exceptionRaised == true) && (trans != null))
                {
                    trans.Rollback();
                }
                if (trans != null)
                {
                    trans.Dispose();
                }
            }
            return retValue;
        }


        // This method saves the IncentiveCompPayables detail rows (deletes if necessary)
        private void SaveIncentiveCompPayablesDetail(int inceCompePayaID,
            int participateLvl, DataTable participateFundData,
            DataTable rewardData, DataTable subCateData,
            int availableTo, DataTable saleChannelData, IDbTransaction trans)
        {
            // Var
            string qStr = "";
            IDbDataParameter[] participateFundParam = null;
            IDbDataParameter[] rewardParam = null;
            IDbDataParameter[] saleChannelParam = null;
            DataRow[] refineData = null;
            DataRow[] refineData1 = null;
           
            //delete and re-save all detail rows of the scheme
            try
            {
                //create parameter
                participateFundParam = new IDbDataParameter[3];
                rewardParam = new IDbDataParameter[5];
                saleChannelParam = new IDbDataParameter[2];


                // This delete runs before the source table is checked. When no row qualifies, the
                // scheme is left with no fund or sub-category rows at all.
                qStr = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                    + ".spIncentiveCompPayablesDetail1Delete " + inceCompePayaID;
                dataLibrary.ExecuteNonQuery(trans, CommandType.Text, qStr);

                participateFundParam[0] = new System.Data.SqlClient.SqlParameter("@IncePayaID", SqlDbType.Int);

                participateFundParam[1] = new System.Data.SqlClient.SqlParameter("@FundID", SqlDbType.Int);

                participateFundParam[2] = new System.Data.SqlClient.SqlParameter("@FundSubCateID", SqlDbType.Int);

                // Level 0 takes checked rows from the fund table; any other level takes them from
                // the sub-category table. A null fund table at level 0 leaves refineData null and
                // skips the inserts, while a null sub-category table at another level throws.
                if (participateLvl == 0)
                {
                    if (participateFundData != null)
                        refineData = participateFundData.Select("IsCheck = 1");
                }
                else
                {
                    refineData = subCateData.Select("IsCheck = 1");
                }    

                if (refineData != null)
                {
                    foreach (DataRow parfund in refineData)
                    {
                        participateFundParam[0].Value = inceCompePayaID;
                        // The parameter objects are reused across rows and only their values
                        // change. Level 0 sends FundID with a null sub-category, and level 1 sends
                        // FundSubCateID with a null fund. A level such as 2 reads the sub-category
                        // table but sends both as DBNull.
                        participateFundParam[1].Value = (participateLvl == 0) ? parfund["FundID"] : System.DBNull.Value;
                        participateFundParam[2].Value = (participateLvl == 1) ? parfund["FundSubCateID"] : System.DBNull.Value;
                        qStr = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                        + ".spIncentiveCompPayablesDetail1Save ";
                        this.dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, qStr, participateFundParam);
                    }
                }

                qStr = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                  + ".spIncentiveCompPayablesDetail2Delete " + inceCompePayaID;
                dataLibrary.ExecuteNonQuery(trans, CommandType.Text, qStr);

                rewardParam[0] = new System.Data.SqlClient.SqlParameter("@IncePayaID", SqlDbType.Int);

                rewardParam[1] = new System.Data.SqlClient.SqlParameter("@InceFrom", SqlDbType.Int);

                rewardParam[2] = new System.Data.SqlClient.SqlParameter("@InceTo", SqlDbType.Int);

                rewardParam[3] = new System.Data.SqlClient.SqlParameter("@Incentive", SqlDbType.Decimal);

                rewardParam[4] = new System.Data.SqlClient.SqlParameter("@RewaDesc", SqlDbType.VarChar, 100);

                //Saving reward rows that are not deleted
                foreach (DataRow rw in rewardData.Rows)
                {
                    // Rows marked Deleted are skipped because reading their fields throws
                    // DeletedRowInaccessibleException. Added, Modified and Unchanged rows are all
                    // inserted, since every stored reward row was just removed.
                    if ((rw.RowState != DataRowState.Deleted))
                    {
                        rewardParam[0].Value = inceCompePayaID;
                        rewardParam[1].Value = rw["InceFrom"];
                        rewardParam[2].Value = rw["InceTo"];
                        rewardParam[3].Value = rw["Incentive"];
                        rewardParam[4].Value = rw["RewaDesc"];
                        qStr = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                            + ".spIncentiveCompPayablesDetail2Save ";

                        this.dataLibrary.ExecuteNonQuery
                          (trans, CommandType.StoredProcedure, qStr, rewardParam);
                    }
                }

                qStr = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                   + ".spIncentiveCompPayablesDetail3Delete " + inceCompePayaID;
                dataLibrary.ExecuteNonQuery(trans, CommandType.Text, qStr); 

                // The channel delete above always runs, but rows are re-inserted only when
                // availableTo is 1. For any other value the scheme ends with no channel rows.
                if (availableTo == 1)
                {
                    saleChannelParam[0] = new System.Data.SqlClient.SqlParameter("@IncePayaID", SqlDbType.Int);
                    saleChannelParam[1] = new System.Data.SqlClient.SqlParameter("@SaleChanGrouID", SqlDbType.Int);

                    // The filter reads a column literally named Select. Each selected row's
                    // LookUpID is converted to int and saved as @SaleChanGrouID.
                    refineData1 = saleChannelData.Select("Select = 1");
                    if (refineData1.Length != 0)
                    {
                        foreach (DataRow saleChannel in refineData1)
                        {
                            saleChannelParam[0].Value = inceCompePayaID;
                            saleChannelParam[1].Value = Convert.ToInt32(saleChannel["LookUpID"]);
                            qStr = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                            + ".spIncentiveCompPayablesDetail3Save ";
                            this.dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, qStr, saleChannelParam);
                        }
                    }
                }
            }
            catch (System.Data.SqlClient.SqlException sqlExcep)
            {
                throw;
            }
            catch (System.Data.OleDb.OleDbException oledbExcep)
            {
                throw;
            }
            catch
            {
                throw;
            }
            finally
            {
                //close references
                participateFundParam = null;
                rewardParam = null;
                saleChannelParam = null;
                refineData = null;
                // Setting saleChannelData to null only clears this method's copy of the reference;
                // the caller's DataSet keeps the table.
                saleChannelData = null;
            }
        }
    }
}

using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using Bralerio.Shared.VMGold;
using Bralerio.AppServices.Exception;


namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// Master Detail Incentive Competitions Class
    /// </summary>
    public class IncentiveCompetitions
    {
        #region Class Level Variable Declaration
        private Bralerio.Shared.DataAccess.DataLib dataLibrary = null;
        #endregion

        #region Class Level Constructors
        /// <summary>
        /// This is the only constructor, so every instance gets its DataLib from a caller inside
        /// the assembly.
        /// </summary>
        internal IncentiveCompetitions(Bralerio.Shared.DataAccess.DataLib dataLib)
        {
            this.dataLibrary = dataLib;
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Get the key rows of all incentive competitions
        /// </summary>
        /// <param name="orderByColumn">Specify Order By Column</param>
        /// <returns>Id's and Names as Data Table</returns>
        internal DataTable GetMasterKeyData(string orderByColumn)
        {
            DataTable masterKeyTable = null;
            string sortColumn = "";
            try
            {
                // The column is bracketed and passed as one quoted string argument with single
                // quotes doubled. "Name" becomes '[Name]' and a blank value becomes ''. A null
                // orderByColumn throws at Trim.
                sortColumn = "'" + (orderByColumn.Trim() != "" ? "[" + orderByColumn.Replace("'", "''") + "]" : "") + "'";
                masterKeyTable = dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spIncentiveCompetitionsGetKeyRows " + sortColumn);
            }
            catch (SqlException)
            {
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
            return masterKeyTable;
        }

        /// <summary>
        /// Get Data for Master from the server
        /// </summary>
        /// <param name="incentiveCompetitionsID">Master ID</param>
        /// <returns>return Master Data</returns>
        internal DataRow GetMasterRow(object incentiveCompetitionsID)
        {
            DataTable incentiveCompetitonsMaster = null;
            DataRow incentiveCompetitonsMasterRow = null;
            try
            {
                // The id is converted to an integer before it goes into the command text, and a
                // null id becomes 0.
                incentiveCompetitonsMaster = dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spIncentiveCompetitionsGetRow " + Convert.ToInt32(incentiveCompetitionsID));
                if (incentiveCompetitonsMaster.Rows.Count >= 1)
                {
                    incentiveCompetitonsMasterRow = incentiveCompetitonsMaster.Rows[0];
                }
                else
                {
                    // No match gives a detached empty row with the procedure's columns, used as
                    // the start of a new competition.
                    incentiveCompetitonsMasterRow = incentiveCompetitonsMaster.NewRow();
                }
              
            }
            catch (SqlException)
            {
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
            return incentiveCompetitonsMasterRow;
        }

        /// <summary>
        /// Get Data for Detail from the server
        /// </summary>
        /// <param name="incentiveCompetitionsID">Master ID</param>
        /// <returns>Detail Data</returns>
        internal DataSet GetDetailData(object incentiveCompetitionsID)
        {
            DataTable incentiveCompetitonsDetailParticipateFund = null;
            DataTable incentiveCompetitonsDetailReward = null;
            DataSet incentiveCompetitionsDetailSet = null;
            try
            {
                incentiveCompetitionsDetailSet = new DataSet();

                incentiveCompetitonsDetailParticipateFund = dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spIncentiveCompetitionsDetail1Get " + Convert.ToInt32(incentiveCompetitionsID));
                incentiveCompetitonsDetailReward = dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spIncentiveCompetitionsDetail2Get " + Convert.ToInt32(incentiveCompetitionsID));

                // SaveMasterDetail finds the two tables again by these names, so they must change
                // together.
                incentiveCompetitonsDetailParticipateFund.TableName = "participateFundTable";
                incentiveCompetitonsDetailReward.TableName = "rewardTable";

	            incentiveCompetitionsDetailSet.Tables.Add(incentiveCompetitonsDetailParticipateFund);
	            incentiveCompetitionsDetailSet.Tables.Add(incentiveCompetitonsDetailReward);

	        }
            catch (SqlException)
            {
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
            return incentiveCompetitionsDetailSet;
        }

        /// <summary>
        /// Save changes to the server
        /// </summary>
        /// <param name="incentiveCompetitionsRow">Master row of the incentive competition</param>
        /// <param name="IncentiveCompetitionsDetailData">Participating funds and rewards</param>
        internal bool SaveMasterDetail(DataRow incentiveCompetitionsRow, DataSet IncentiveCompetitionsDetailData)
        {
            bool returnResult = false;
            bool exceptionOccurs = false;
            int incentiveCompetitionsID = 0;
            string storedProcedure = "";
            string messsage = "";
            string messageScheTitle = "";
            IDbTransaction transaction = null;
            IDbConnection connection = null;
            SqlParameter[] spParameters = null;
            Bralerio.AppServices.Exception.ErrorCollection errors = null;

            DataTable tableParticipateFund = null;
            DataTable tableReward = null;

            try
            {
                spParameters = new SqlParameter[16];
                errors = new ErrorCollection();
               
                // A row without an id sends 0. @InceID is SmallInt, so the id must lie in
                // -32768..32767, while the detail procedures take it as Int.
                if (incentiveCompetitionsRow["InceID"]== System.DBNull.Value)
                {
                    incentiveCompetitionsID =0;
                }else{
                    incentiveCompetitionsID = Convert.ToInt32(incentiveCompetitionsRow["InceID"]);
                }

                spParameters[0] = new SqlParameter("@InceID", SqlDbType.SmallInt);
                spParameters[0].Direction=ParameterDirection.InputOutput;
                spParameters[0].Value = incentiveCompetitionsID;
                spParameters[1] = new SqlParameter("@ScheTitl", SqlDbType.VarChar,100);
                spParameters[1].Value = incentiveCompetitionsRow["ScheTitl"];
                spParameters[2] = new SqlParameter("@ShorName", SqlDbType.VarChar,25);
                spParameters[2].Value = incentiveCompetitionsRow["ShorName"];
                spParameters[3] = new SqlParameter("@StarDate", SqlDbType.SmallDateTime);
                spParameters[3].Value = incentiveCompetitionsRow["StarDate"];
                spParameters[4] = new SqlParameter("@EndDate", SqlDbType.SmallDateTime);
                spParameters[4].Value = incentiveCompetitionsRow["EndDate"];
                spParameters[5] = new SqlParameter("@Basis", SqlDbType.TinyInt);
                spParameters[5].Value = incentiveCompetitionsRow["Basis"];
                spParameters[6] = new SqlParameter("@AvaiFrom", SqlDbType.TinyInt);
                spParameters[6].Value = incentiveCompetitionsRow["AvaiFrom"];
                spParameters[7] = new SqlParameter("@AvaiFromID", SqlDbType.Int);
                spParameters[7].Value = incentiveCompetitionsRow["AvaiFromID"];
                spParameters[8] = new SqlParameter("@RewaInceType", SqlDbType.TinyInt);
                spParameters[8].Value = incentiveCompetitionsRow["RewaInceType"];
                spParameters[9] = new SqlParameter("@RewaInceUnit", SqlDbType.TinyInt);
                spParameters[9].Value = incentiveCompetitionsRow["RewaInceUnit"];
                spParameters[10] = new SqlParameter("@MiniApplSize", SqlDbType.Int);
                spParameters[10].Value = incentiveCompetitionsRow["MiniApplSize"];
                spParameters[11] = new SqlParameter("@MiniMobiAmou", SqlDbType.Int);
                spParameters[11].Value = incentiveCompetitionsRow["MiniMobiAmou"];
                spParameters[12] = new SqlParameter("@CalcOn", SqlDbType.TinyInt);
                spParameters[12].Value = incentiveCompetitionsRow["CalcOn"];
                spParameters[13] = new SqlParameter("@ModiBy", SqlDbType.Int);
                spParameters[13].Value = incentiveCompetitionsRow["ModiBy"];
                spParameters[14] = new SqlParameter("@message", SqlDbType.VarChar,100);
                // Both message parameters go in as NULL and come back with any text the procedure
                // sets. Non-empty text is turned into an error entry below.
                spParameters[14].Direction = ParameterDirection.InputOutput;
                spParameters[14].Value = DBNull.Value;
                spParameters[15] = new SqlParameter("@messageScheTitle", SqlDbType.VarChar,100);
                spParameters[15].Direction = ParameterDirection.InputOutput;
                spParameters[15].Value = DBNull.Value;

                //1. Satrt Database Transaction
                connection = dataLibrary.GetConnection();
                transaction = connection.BeginTransaction();

                //2. Save Data in the database
                storedProcedure = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spIncentiveCompetitionsSave ";
                dataLibrary.ExecuteNonQuery(transaction, CommandType.StoredProcedure, storedProcedure, spParameters);

                //3. Retrive the error status
                messsage = Convert.ToString(spParameters[14].Value);
                messageScheTitle = Convert.ToString(spParameters[15].Value);

                if (messsage != "") errors.Add(messsage);
                if (messageScheTitle != "") errors.Add(messageScheTitle);
                // Only entries filtered as ErrorTypes.Error stop the save. The throw lands in the
                // catch below, which rolls back the master save already made on this transaction.
                if (errors.Filter(ErrorTypes.Error).Count > 0)
                {
                    throw new Bralerio.AppServices.Exception.Exception(errors);
                }

                //4. Save the detail information
                tableParticipateFund = IncentiveCompetitionsDetailData.Tables["participateFundTable"];
                tableReward = IncentiveCompetitionsDetailData.Tables["rewardTable"];

                // This is read after the procedure ran, so the detail rows use the id it left in
                // @InceID rather than the one sent.
                incentiveCompetitionsID = Convert.ToInt32(spParameters[0].Value);

                // The details run on the same transaction, so a failure there also undoes the
                // master save.
                SaveIncentiveCompetitionsDetail(incentiveCompetitionsID, tableParticipateFund, tableReward, transaction);


                transaction.Commit();
                returnResult = true;
            }
            catch (Bralerio.AppServices.Exception.Exception)
            {
                exceptionOccurs = true;
                throw;
            }
            catch (SqlException)
            {
                exceptionOccurs = true;
                throw;
            }
            catch (OleDbException)
            {
                exceptionOccurs = true;
                throw;
            }
            catch
            {
                exceptionOccurs = true;
                throw;
            }
            finally
            {
                if (exceptionOccurs && transaction != null) transaction.Rollback();
                spParameters = null;

                tableParticipateFund = null;
                tableReward = null;
            }
            return returnResult;
        }


        /// <summary>
        /// Delete a master row
        /// </summary>
        /// <param name="incentiveCompetitionsID"></param>
        /// <returns>Deleted result</returns>
        internal bool DeleteMaster(object incentiveCompetitionsID)
        {
            string sqlDelete = "";
            IDbTransaction transaction = null;
            IDbConnection connection = null;
            Boolean exceptionOccurs = false;
            bool returnResult = false;
            try
            {

                sqlDelete = "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spIncentiveCompetitionsDelete " + Convert.ToInt32(incentiveCompetitionsID);
                
                connection = dataLibrary.GetConnection();
                transaction = connection.BeginTransaction();

                dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, sqlDelete);

                transaction.Commit();

                returnResult = true;
            }
            catch (SqlException)
            {
                exceptionOccurs = true;
                throw;
            }
            catch (OleDbException)
            {
                exceptionOccurs = true;
                throw;
            }
            catch
            {
                exceptionOccurs = true;
                throw;
            }
            finally
            {
                if (exceptionOccurs && transaction != null) transaction.Rollback();
                // Dispose runs after either commit or rollback.
                if (transaction != null) transaction.Dispose();
            }

            return returnResult;
        }

        #endregion

        #region Internal private Methods 
        /// <summary>
        /// The Save Detail data
        /// </summary>
        /// <param name="incentiveCompetitionsID"></param>
        /// <param name="participateFundData"></param>
        /// <param name="rewardData"></param>
        /// <param name="trans"></param>
        private void SaveIncentiveCompetitionsDetail(int incentiveCompetitionsID, DataTable participateFundData, DataTable rewardData, IDbTransaction trans)
        {
            string storedProcedure = "";

            SqlParameter[] spParameters_ParticipateFund = null;
            SqlParameter[] spParameters_Reward = null;

            DataRow[] rowsParticipateFund = null;


            try
            {
                spParameters_ParticipateFund = new SqlParameter[2]; //1. For Participate Fund 
                spParameters_Reward = new SqlParameter[5]; //2. For Reward 

                /**Detail1*/
                //1. Delete the Detail1
                storedProcedure = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spIncentiveCompetitionsDetail1Delete " + incentiveCompetitionsID;
                dataLibrary.ExecuteNonQuery(trans, CommandType.Text, storedProcedure);
                //Detail1SP
                spParameters_ParticipateFund[0] = new SqlParameter("@InceID", SqlDbType.Int);
                spParameters_ParticipateFund[1] = new SqlParameter("@FundID", SqlDbType.Int);

                // Only funds with IsCheck = 1 are saved. Select also leaves out rows marked
                // Deleted.
                rowsParticipateFund = participateFundData.Select("IsCheck = 1");
                foreach (DataRow eachRowParticipateFund in rowsParticipateFund)
                {
                    spParameters_ParticipateFund[0].Value = incentiveCompetitionsID;
                    spParameters_ParticipateFund[1].Value = Convert.ToInt32(eachRowParticipateFund["FundID"]);
                    storedProcedure = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spIncentiveCompetitionsDetail1Save ";
                    dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, storedProcedure, spParameters_ParticipateFund);
                }


                /**Detail2*/
                //1. Delete the Detail2
                storedProcedure = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spIncentiveCompetitionsDetail2Delete " + incentiveCompetitionsID;
                dataLibrary.ExecuteNonQuery(trans, CommandType.Text, storedProcedure);
                //Detail2SP
                spParameters_Reward[0] = new SqlParameter("@InceID", SqlDbType.Int);
                spParameters_Reward[1] = new SqlParameter("@InceFrom", SqlDbType.Int);
                spParameters_Reward[2] = new SqlParameter("@InceTo", SqlDbType.Int);
                spParameters_Reward[3] = new SqlParameter("@Incentive", SqlDbType.Decimal);
                spParameters_Reward[4] = new SqlParameter("@RewaDesc", SqlDbType.VarChar,100);
                foreach (DataRow eachRowReward in rewardData.Rows)
                {
                    // Rows still contains rows marked Deleted. Reading their fields would throw,
                    // so they are skipped.
                    if (eachRowReward.RowState == DataRowState.Deleted)
                    {
                        continue;
                    }
                    // One parameter array is reused, and only the values change for each row.
                    spParameters_Reward[0].Value = incentiveCompetitionsID;
                    spParameters_Reward[1].Value = eachRowReward["InceFrom"];
                    spParameters_Reward[2].Value = eachRowReward["InceTo"];
                    spParameters_Reward[3].Value = eachRowReward["Incentive"];
                    spParameters_Reward[4].Value = eachRowReward["RewaDesc"];
                    storedProcedure = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spIncentiveCompetitionsDetail2Save ";
                    dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, storedProcedure, spParameters_Reward);
                }
            }
            catch (SqlException)
            {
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
                spParameters_ParticipateFund = null;
                spParameters_Reward = null;
                rowsParticipateFund = null;
            }
        }
        #endregion //Internal private Methods
    }
}

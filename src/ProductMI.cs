/*
 * Reads and writes insurance product setups through stored procedures, using the shared data
 * library passed to the constructor. GetMasterKeyData, GetMasterRow and GetDetailData load a
 * product list, a single product row and a DataSet of six named detail tables. SaveMasterDetail
 * takes that row and DataSet back and writes them in one transaction. The product row is saved
 * first, and its returned ID then keys the feature, extra parameter, premium limit, rider, fund,
 * group, additional info and brochure writes. DeleteMasterDetail removes a product and several of
 * its setups in a second transaction. The detail table names set on load are the same keys the
 * save path looks up, so the two must stay in step.
 */
using System;
using System.Data;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using Bralerio.Shared.VMGold;


namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{

    /// <summary>
    /// Defines the methods that are used to perform 'Product' data operations.
    /// </summary>
    internal class ProductMI
    {
        /// <summary>
        /// Set only by the internal constructor. An instance made with the parameterless
        /// constructor keeps it null, so every data method on that instance throws
        /// NullReferenceException at its first use of dataLibrary.
        /// </summary>
        private Bralerio.Shared.DataAccess.DataLib dataLibrary;
        /// <summary>
        /// Compared with the DataType column in SaveAdditionalInfo. A row whose type equals YesNo
        /// or TrueFalse is saved with a null MaxValue.
        /// </summary>
        private const byte YesNo = 3;
        private const byte TrueFalse = 4;

        #region Constructors

        /// <summary>
        /// Leaves dataLibrary unset, so no data method works on an instance built this way.
        /// </summary>
        public ProductMI(){}

        /// <summary>
        /// The given library supplies the connection, transactions, command execution and the
        /// DBInUse value that picks the database name for every procedure call.
        /// </summary>
        internal ProductMI(Bralerio.Shared.DataAccess.DataLib datalib)
        {
            this.dataLibrary = datalib;
        }

        #endregion Constructors

        #region GetData

        /// <summary>
        /// Runs spProductGetKeyRows with one sort argument. A non-blank column name is wrapped in
        /// single quotes with embedded quotes doubled, so "Prod'Name" becomes 'Prod''Name'. A blank
        /// or all-space name falls back to the bare word ProdID. Only the blank test trims, so "
        /// ProdName " is sent with its spaces inside the quotes. A null argument throws at Trim.
        /// </summary>
        internal DataTable GetMasterKeyData(string orderByColumn)
        {
            DataTable myTable = null;
            string strOrderBy = (orderByColumn.Trim() != "") ? "'" + orderByColumn.Replace("'", "''") + "'" : "ProdID";

            try
            {
                // Every call in this class qualifies the procedure as database.owner.procedure,
                // with the database name chosen by the library's DBInUse, so the same code can
                // target whichever database the library is using.
                myTable = dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spProductGetKeyRows " + strOrderBy);
            }
            catch { throw; }
            return myTable;
        }

        /// <summary>
        /// Convert.ToInt32 throws on a value that is not numeric and turns a null object into 0, so
        /// the caller should pass a real product ID.
        /// </summary>
        internal DataRow GetMasterRow(object prodID)
        {
            DataTable myTable = null;
            DataRow myRow = null;

            try
            {
                myTable = dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spProductGetRow "
                    + Convert.ToInt32(prodID));
                // When no product matches, NewRow returns a detached, empty row that has the
                // result's columns, so callers always get a row with the expected schema, never
                // null.
                myRow = (myTable.Rows.Count >= 1) ? myTable.Rows[0] : myTable.NewRow();
            }
            catch { throw; }
            return myRow;
        }

        /// <summary>
        /// Runs six procedures, each filtered by the same product ID, and gathers their results
        /// into one DataSet. All six run before anything is added, so a failing call leaves no
        /// partial DataSet for the caller.
        /// </summary>
        internal DataSet GetDetailData(object prodID)
        {
            DataTable myTable1 = null;
            DataTable myTable2 = null;
            DataTable myTable3 = null;
            DataTable myTable4 = null;
            DataTable myTable5 = null;
            DataTable myTable6 = null;
            DataSet productDS = new DataSet();

            try
            {
                myTable1 = dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                    + ".spProductPremLimiGet " + Convert.ToInt32(prodID));
                myTable2 = dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                    + ".spProductRideMappGet " + Convert.ToInt32(prodID));
                myTable3 = dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                    + ".spProductFundMappGet " + Convert.ToInt32(prodID));
                myTable4 = dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                    + ".spProductBroucherGet " + Convert.ToInt32(prodID));
                myTable5 = dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                    + ".spProductAdditionalInfoGet " + Convert.ToInt32(prodID));
                myTable6 = dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                    + ".spProductGroupNameMappGet " + Convert.ToInt32(prodID));

                // These names are the keys SaveMasterDetail uses to find each table again.
                // Renaming one here without changing it there makes that lookup return null and
                // the save fail.
                myTable1.TableName = "ModePremium";
                myTable2.TableName = "Riders";
                myTable3.TableName = "Funds";
                myTable4.TableName = "Broucher";
                myTable5.TableName = "AdditionalInfo";
                myTable6.TableName = "ProductGroup";

                productDS.Tables.Add(myTable1);
                productDS.Tables.Add(myTable2);
                productDS.Tables.Add(myTable3);
                productDS.Tables.Add(myTable4);
                productDS.Tables.Add(myTable5);
                productDS.Tables.Add(myTable6);
            }
            catch { throw; }
            return productDS;
        }

        #endregion GetData

        #region Save Methods

        /// <summary>
        /// Saves the product row first because its returned ID keys every later write. Every step
        /// shares one transaction, which commits only after all have succeeded; any exception rolls
        /// it back and is rethrown. The method therefore returns true whenever it returns at all
        /// and never returns false.
        /// </summary>
        internal bool SaveMasterDetail(DataRow productRow, DataSet productData)
        {
            bool bSaved = false;
            int productID = 0;
            IDbTransaction trans = null;
            IDbConnection connection = null;
            try
            {
                connection = dataLibrary.GetConnection();
                trans = connection.BeginTransaction();
                // Uses the ID written back by spProductSave rather than the row's own ProdID, so a
                // new product's children are stored under the newly assigned ID.
                productID = SaveProduct(productRow, trans);
                SaveProductFeature(productID, productRow, trans);
                SaveProductExtraParameter(productID, productRow, trans);
                // Each table must be present under the name GetDetailData gives it. A missing one
                // yields null, the helper throws, and the whole save rolls back.
                SaveProductPremiumLimit(productID, productData.Tables["ModePremium"], trans);
                SaveProductRiderMapp(productID, productData.Tables["Riders"], trans);
                SaveProductFundMapp(productID, productData.Tables["Funds"], trans);
                SaveProductGroupNameMapp(productID, productData.Tables["ProductGroup"], trans);
                SaveAdditionalInfo(productID, productData.Tables["AdditionalInfo"], trans);
                // The brochure step runs only when the Broucher table has a row, so an empty table
                // leaves any stored brochure as it is. It runs last, so its file copy starts only
                // after every earlier database write has succeeded; the file system change is not
                // part of the transaction.
                if (productData.Tables["Broucher"].Rows.Count > 0)
                    SaveProductBroucher(productID, productData.Tables["Broucher"], trans);

                trans.Commit();
                bSaved = true;
            }
            catch
            {
                // trans is still null if GetConnection or BeginTransaction threw, and then there
                // is nothing to roll back.
                if (trans != null)
                {
                    trans.Rollback();
                }
                throw;
            }
            finally
            {
                if (trans != null)
                    trans.Dispose();
            }
            return bSaved;
        }

        private int SaveProduct(DataRow productRow, IDbTransaction trans)
        {
            int productId = 0;
            string productSaveSP = "";

            try
            {
                productSaveSP = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spProductSave";
                // The size 29 matches indexes 0 to 28. Adding a parameter means growing the array
                // as well as filling the new slot.
                IDbDataParameter[] parSave = new IDbDataParameter[29];
                
                parSave[0] = new SqlParameter("@InsuID", SqlDbType.Int);
                parSave[0].Value = productRow["InsuID"];

                parSave[1] = new SqlParameter("@ProdCode", SqlDbType.VarChar, 15);
                parSave[1].Value = productRow["ProdCode"];

                parSave[2] = new SqlParameter("@ProdName", SqlDbType.VarChar, 50);
                parSave[2].Value = productRow["ProdName"];

                parSave[3] = new SqlParameter("@ProdShorName", SqlDbType.VarChar, 20);
                parSave[3].Value = productRow["ProdShorName"];

                parSave[4] = new SqlParameter("@ProdGrouName", SqlDbType.VarChar, 50);
                parSave[4].Value = productRow["ProdGrouName"];

                parSave[5] = new SqlParameter("@ProdTypeCode", SqlDbType.Char, 1);
                parSave[5].Value = productRow["ProdTypeCode"];

                parSave[6] = new SqlParameter("@MiniSum", SqlDbType.Real);
                parSave[6].Value = productRow["MiniSum"];

                parSave[7] = new SqlParameter("@MaxiSum", SqlDbType.Real);
                parSave[7].Value = productRow["MaxiSum"];

                parSave[8] = new SqlParameter("@MiniTerm", SqlDbType.TinyInt);
                parSave[8].Value = productRow["MiniTerm"];

                parSave[9] = new SqlParameter("@MaxiTerm", SqlDbType.TinyInt);
                parSave[9].Value = productRow["MaxiTerm"];

                parSave[10] = new SqlParameter("@MiniAge", SqlDbType.TinyInt);
                parSave[10].Value = productRow["MiniAge"];

                parSave[11] = new SqlParameter("@MaxiAge", SqlDbType.TinyInt);
                parSave[11].Value = productRow["MaxiAge"];

                parSave[12] = new SqlParameter("@PremCeasAge", SqlDbType.TinyInt);
                parSave[12].Value = productRow["PremCeasAge"];

                parSave[13] = new SqlParameter("@MiniMatuAge", SqlDbType.TinyInt);
                parSave[13].Value = productRow["MiniMatuAge"];

                parSave[14] = new SqlParameter("@MaxiMatuAge", SqlDbType.TinyInt);
                parSave[14].Value = productRow["MaxiMatuAge"];

                parSave[15] = new SqlParameter("@ModeAllo", SqlDbType.VarChar, 10);
                parSave[15].Value = productRow["ModeAllo"];

                parSave[16] = new SqlParameter("@ALB", SqlDbType.Bit);
                parSave[16].Value = productRow["ALB"];

                parSave[17] = new SqlParameter("@JoinLifeAvai", SqlDbType.Bit);
                parSave[17].Value = productRow["JoinLifeAvai"];

                parSave[18] = new SqlParameter("@UnitLink", SqlDbType.Bit);
                parSave[18].Value = productRow["UnitLink"];

                parSave[19] = new SqlParameter("@TermPTSame", SqlDbType.Bit);
                parSave[19].Value = productRow["TermPTSame"];

                parSave[20] = new SqlParameter("@InForce", SqlDbType.Bit);
                parSave[20].Value = productRow["InForce"];

                parSave[21] = new SqlParameter("@EffeDate", SqlDbType.DateTime);
                parSave[21].Value = productRow["EffeDate"];

                parSave[22] = new SqlParameter("@PlanDesc", SqlDbType.Text);
                parSave[22].Value = productRow["PlanDesc"];

                parSave[23] = new SqlParameter("@UndeNote", SqlDbType.Text);
                parSave[23].Value = productRow["UndeNote"];

                parSave[24] = new SqlParameter("@BrocFileName", SqlDbType.VarChar, 50);
                parSave[24].Value = productRow["BrocFileName"];

                parSave[25] = new SqlParameter("@InceDate", SqlDbType.SmallDateTime);
                parSave[25].Value = productRow["InceDate"];

                parSave[26] = new SqlParameter("@ModiBy", SqlDbType.Int);
                parSave[26].Value = productRow["ModiBy"];
                
                parSave[27] = new SqlParameter("@Edited", SqlDbType.Bit);
                parSave[27].Value = productRow["Edited"];
                
                // InputOutput carries the row's current ID in and the procedure's ID out. That
                // output value is the one read back after the call.
                parSave[28] = new SqlParameter("@ProdID", SqlDbType.Int);
                parSave[28].Direction = ParameterDirection.InputOutput;
                parSave[28].Value = productRow["ProdID"];

                dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, productSaveSP, parSave);

                productId = Convert.ToInt32(parSave[28].Value);
            }
            catch
            {
                throw;
            }
            return productId;
        }

        /// <summary>
        /// Writes the product's text features to spProductFeatureSave. The ID comes from the
        /// productId argument, not from the row, so a product saved for the first time gets its
        /// features under the new ID. The row must contain every column named here.
        /// </summary>
        private void SaveProductFeature(int productId, DataRow productRow, IDbTransaction trans)
        {
            string productFeatureSaveSP = "";

            try
            {
                productFeatureSaveSP = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spProductFeatureSave";
                // 14 slots, for indexes 0 to 13.
                IDbDataParameter[] parSave = new IDbDataParameter[14];

                parSave[0] = new SqlParameter("@DeatBene", SqlDbType.Text);
                parSave[0].Value = productRow["DeatBene"];

                parSave[1] = new SqlParameter("@MatuBene", SqlDbType.Text);
                parSave[1].Value = productRow["MatuBene"];

                parSave[2] = new SqlParameter("@BonusGA", SqlDbType.VarChar, 255);
                parSave[2].Value = productRow["BonusGA"];

                parSave[3] = new SqlParameter("@Surrender", SqlDbType.Text);
                parSave[3].Value = productRow["Surrender"];

                parSave[4] = new SqlParameter("@PartWith", SqlDbType.Text);
                parSave[4].Value = productRow["PartWith"];

                parSave[5] = new SqlParameter("@TaxBene", SqlDbType.VarChar, 255);
                parSave[5].Value = productRow["TaxBene"];

                parSave[6] = new SqlParameter("@Loan", SqlDbType.VarChar, 255);
                parSave[6].Value = productRow["Loan"];

                parSave[7] = new SqlParameter("@LapsRule", SqlDbType.Text);
                parSave[7].Value = productRow["LapsRule"];

                parSave[8] = new SqlParameter("@GracPeri", SqlDbType.VarChar, 255);
                parSave[8].Value = productRow["GracPeri"];

                parSave[9] = new SqlParameter("@Exclusion", SqlDbType.Text);
                parSave[9].Value = productRow["Exclusion"];

                parSave[10] = new SqlParameter("@Others", SqlDbType.Text);
                parSave[10].Value = productRow["Others"];

                parSave[11] = new SqlParameter("@PartWithAfte", SqlDbType.Int);
                parSave[11].Value = productRow["PartWithAfte"];

                parSave[12] = new SqlParameter("@PartWithFree", SqlDbType.Int);
                parSave[12].Value = productRow["PartWithFree"];

                parSave[13] = new SqlParameter("@ProdID", SqlDbType.Int);
                parSave[13].Value = productId;

                dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, productFeatureSaveSP, parSave);

            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Writes the extra product parameters to spProductExtraParameterSave, keyed by the ID that
        /// SaveProduct returned. The array holds 10 parameters, indexes 0 to 9.
        /// </summary>
        private void SaveProductExtraParameter(int productId, DataRow productRow, IDbTransaction trans)
        {
            string productExtraParameterSaveSP = "";

            try
            {
                productExtraParameterSaveSP = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spProductExtraParameterSave";
                IDbDataParameter[] parSave = new IDbDataParameter[10];

                parSave[0] = new SqlParameter("@USP", SqlDbType.VarChar, 500);
                parSave[0].Value = productRow["USP"];

                parSave[1] = new SqlParameter("@PPT", SqlDbType.VarChar, 50);
                parSave[1].Value = productRow["PPT"];

                parSave[2] = new SqlParameter("@TopUpPrem", SqlDbType.Decimal);
                parSave[2].Value = productRow["TopUpPrem"];

                parSave[3] = new SqlParameter("@ChanSumAssu", SqlDbType.VarChar, 200);
                parSave[3].Value = productRow["ChanSumAssu"];

                parSave[4] = new SqlParameter("@ChanPrem", SqlDbType.VarChar, 200);
                parSave[4].Value = productRow["ChanPrem"];

                parSave[5] = new SqlParameter("@PortFoliName", SqlDbType.VarChar, 100);
                parSave[5].Value = productRow["PortFoliName"];

                parSave[6] = new SqlParameter("@PortFoliDeta", SqlDbType.VarChar, 200);
                parSave[6].Value = productRow["PortFoliDeta"];

                parSave[7] = new SqlParameter("@SwitFree", SqlDbType.SmallInt);
                parSave[7].Value = productRow["SwitFree"];

                parSave[8] = new SqlParameter("@SwitDeta", SqlDbType.VarChar, 300);
                parSave[8].Value = productRow["SwitDeta"];

                parSave[9] = new SqlParameter("@ProdID", SqlDbType.Int);
                parSave[9].Value = productId;

                dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, productExtraParameterSaveSP, parSave);

            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Replaces the premium limits in two steps: it deletes every stored limit for the product,
        /// then inserts one row per DataTable row. For ID 42 the delete text is
        /// "db.owner.spProductPremLimiDelete 42", which SQL Server runs as a procedure call because
        /// it is the first statement of the batch. An empty table leaves the product with no
        /// limits.
        /// </summary>
        private void SaveProductPremiumLimit(int productID, DataTable dtPremLimit, IDbTransaction trans)
        {
            string sql = "";
            IDbDataParameter[] parSave = null;

            try
            {
                // Dalete Existent Setup'
                sql = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spProductPremLimiDelete " + productID;
                dataLibrary.ExecuteNonQuery(trans, CommandType.Text, sql);

                // Add New Setup
                sql = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spProductPremLimiSave";
                // The array is shared across iterations, but each row fills it with new parameter
                // objects before the call.
                parSave = new IDbDataParameter[4];
                foreach(DataRow row in dtPremLimit.Rows)
                {
                    parSave[0] = new SqlParameter("@ProdID", SqlDbType.Int);
                    parSave[0].Value = productID;

                    parSave[1] = new SqlParameter("@Mode", SqlDbType.Char, 1);
                    parSave[1].Value = row["Mode"];

                    parSave[2] = new SqlParameter("@MiniPrem", SqlDbType.Real);
                    parSave[2].Value = row["MiniPrem"];
                    
                    parSave[3] = new SqlParameter("@MaxiPrem", SqlDbType.Real);
                    parSave[3].Value = row["MaxiPrem"];

                    dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, sql, parSave);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Uses the same delete-then-insert replacement for rider mappings. Each row supplies the
        /// rider ID, start and end dates and the InBuilt flag, and the product ID comes from the
        /// argument.
        /// </summary>
        private void SaveProductRiderMapp(int productID, DataTable dtRider, IDbTransaction trans)
        {
            string sql = "";
            IDbDataParameter[] parSave = null;

            try
            {
                // Dalete Existent Setup'
                sql = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spProductRiderMappDelete " + productID;
                dataLibrary.ExecuteNonQuery(trans, CommandType.Text, sql);

                // Add New Setup
                sql = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spProductRideMappSave";
                parSave = new IDbDataParameter[5];
                foreach(DataRow row in dtRider.Rows)
                {
                    parSave[0] = new SqlParameter("@ProdID", SqlDbType.Int);
                    parSave[0].Value = productID;

                    parSave[1] = new SqlParameter("@RideID", SqlDbType.Int);
                    parSave[1].Value = row["RideID"];

                    parSave[2] = new SqlParameter("@StartDate", SqlDbType.DateTime);
                    parSave[2].Value = row["StartDate"];
                    
                    parSave[3] = new SqlParameter("@EndDate", SqlDbType.DateTime);
                    parSave[3].Value = row["EndDate"];

                    parSave[4] = new SqlParameter("@InBuilt", SqlDbType.Bit);
                    parSave[4].Value = row["InBuilt"];

                    dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, sql, parSave);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Uses the same delete-then-insert replacement for fund mappings. The dates are sent as
        /// SmallDateTime here, while the rider dates are sent as DateTime.
        /// </summary>
        private void SaveProductFundMapp(int productID, DataTable dtFund, IDbTransaction trans)
        {
            string sql = "";
            IDbDataParameter[] parSave = null;

            try
            {
                // Dalete Existent Setup'
                sql = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spProductFundMappDelete " + productID;
                dataLibrary.ExecuteNonQuery(trans, CommandType.Text, sql);

                // Add New Setup
                sql = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spProductFundMappSave";
                parSave = new IDbDataParameter[4];
                foreach(DataRow row in dtFund.Rows)
                {
                    parSave[0] = new SqlParameter("@ProdID", SqlDbType.Int);
                    parSave[0].Value = productID;

                    parSave[1] = new SqlParameter("@FundID", SqlDbType.Int);
                    parSave[1].Value = row["FundID"];

                    parSave[2] = new SqlParameter("@StartDate", SqlDbType.SmallDateTime);
                    parSave[2].Value = row["StartDate"];
                    
                    parSave[3] = new SqlParameter("@EndDate", SqlDbType.SmallDateTime);
                    parSave[3].Value = row["EndDate"];

                    dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, sql, parSave);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Uses the same delete-then-insert replacement for product group mappings, with one
        /// ProdGrouID per row.
        /// </summary>
        private void SaveProductGroupNameMapp(int productID, DataTable dtProductGroup, IDbTransaction trans)
        {
            string sql = "";
            IDbDataParameter[] parSave = null;

            try
            {
                // Dalete Existent Setup'
                sql = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spProductGroupNameMappDelete " + productID;
                dataLibrary.ExecuteNonQuery(trans, CommandType.Text, sql);

                // Add New Setup
                sql = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spProductGroupNameMappSave";
                parSave = new IDbDataParameter[2];
                foreach (DataRow row in dtProductGroup.Rows)
                {
                    parSave[0] = new SqlParameter("@ProdID", SqlDbType.Int);
                    parSave[0].Value = productID;

                    parSave[1] = new SqlParameter("@ProdGrouID", SqlDbType.Int);
                    parSave[1].Value = row["ProdGrouID"];

                    dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, sql, parSave);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Only the first row of dtBroucher is used. Its name and date are saved with the product
        /// ID, and then the file at its FilePath is moved into the brochure folder under the name
        /// in BrocName. SaveMasterDetail calls this only when the table has at least one row, so
        /// Rows[0] exists.
        /// </summary>
        private void SaveProductBroucher(int productID, DataTable dtBroucher, IDbTransaction trans)
        {
            string sql = "";
            string appFolder = "";
            string BrouchreFolder = "";
            string BrouchreFilePath = "";
            IDbDataParameter[] parSave = null;

            try
            {
                DataRow row = dtBroucher.Rows[0];
                // Upload
                sql = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spProductBroucherSave";
                parSave = new IDbDataParameter[3];

                parSave[0] = new SqlParameter("@BrocName", SqlDbType.VarChar, 100);
                parSave[0].Value = row["BrocName"];

                parSave[1] = new SqlParameter("@BrocDate", SqlDbType.DateTime);
                parSave[1].Value = row["BrocDate"];

                parSave[2] = new SqlParameter("@ProdID", SqlDbType.Int);
                parSave[2].Value = productID;

                dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, sql, parSave);

                // The AppSettings indexer returns null for a missing key, so ToString throws if
                // ApplicationFolder, ServerFolder or ProductBrouchrePath is not configured.
                appFolder = ConfigurationManager.AppSettings["ApplicationFolder"].ToString();
                // A trailing backslash is added so the folder can be joined to the next path part.
                // A blank value is left empty.
                if (appFolder.Trim() != "" && !appFolder.EndsWith(@"\"))
                    appFolder += @"\";

                BrouchreFolder = ConfigurationManager.AppSettings["ServerFolder"].ToString();
                if (BrouchreFolder.Trim() != "" && !BrouchreFolder.EndsWith(@"\"))
                    BrouchreFolder += @"\";

                // ServerFolder takes priority when it is set. With ApplicationFolder "C:\App", a
                // blank ServerFolder and ProductBrouchrePath "Docs", the target is "C:\App\Docs\".
                // With ServerFolder "D:\Share" it becomes "D:\Share\Docs\".
                if (BrouchreFolder.Trim() == "")
                {
                    BrouchreFilePath = appFolder + ConfigurationManager.AppSettings["ProductBrouchrePath"].ToString();
                }
                else
                {
                    BrouchreFilePath = BrouchreFolder + ConfigurationManager.AppSettings["ProductBrouchrePath"].ToString();
                }

                if (BrouchreFilePath.Trim() != "" && !BrouchreFilePath.EndsWith(@"\"))
                    BrouchreFilePath += @"\";

                // An empty FilePath means no new file was supplied, so only the database row is
                // saved. Otherwise the copy overwrites any existing file with the same name, and
                // the source is deleted only after the copy succeeds.
                if (row["FilePath"].ToString() != "")
                {
                    File.Copy(row["FilePath"].ToString(), BrouchreFilePath + row["BrocName"].ToString(), true);
                    File.Delete(row["FilePath"].ToString());
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Applies the additional info rows that carry a change marker. Rows whose RowStatus equals
        /// RowStatus.None are filtered out first. Deleted rows are removed by their AddiInfoID, and
        /// every other selected row is sent to spProductAdditionalInfoSave. The five parameter
        /// objects are created once, and their values are overwritten for each row.
        /// </summary>
        private void SaveAdditionalInfo(object ProductID, DataTable dtAdditionalInfo, IDbTransaction trans)
        {
            string sql = string.Empty;
            string delSql = string.Empty;
            IDbDataParameter[] parSave = null;
            DataRow[] details = null;

            try
            {
                sql = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spProductAdditionalInfoSave";
                // The enum value is converted to its number, so the filter reads "RowStatus <> n"
                // in DataTable expression syntax.
                details = dtAdditionalInfo.Select("RowStatus <> " + Convert.ToByte(RowStatus.None));
                parSave = new IDbDataParameter[5];

                parSave[0] = new SqlParameter("@ProductID", SqlDbType.Int);
                parSave[1] = new SqlParameter("@ColumnName", SqlDbType.VarChar, 20);
                parSave[2] = new SqlParameter("@DataType", SqlDbType.TinyInt);
                parSave[3] = new SqlParameter("@MaxValue", SqlDbType.VarChar, 10);
                parSave[4] = new SqlParameter("@AddiInfoID", SqlDbType.Int);

                foreach (DataRow row in details)
                {
                    if (Convert.ToSByte(row["RowStatus"]) != Convert.ToByte(RowStatus.Deleted))
                    {
                        parSave[0].Value = ProductID;
                        parSave[1].Value = row["ColuName"];
                        parSave[2].Value = row["DataType"];

                        // Example: a row with DataType 3 (YesNo) or 4 (TrueFalse) is saved with
                        // MaxValue set to DBNull, whatever its MaxValu column holds. Any other
                        // type sends MaxValu as it is.
                        if (Convert.ToByte(parSave[2].Value) == YesNo || Convert.ToByte(parSave[2].Value) == TrueFalse)
                        {
                            parSave[3].Value = DBNull.Value;
                        }
                        else
                        {
                            parSave[3].Value = row["MaxValu"];
                        }

                        parSave[4].Value = row["AddiInfoID"];


                        dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, sql, parSave);
                    }
                    else
                    {
                        // A deleted row with a null or zero AddiInfoID was never stored, so no
                        // delete is issued for it.
                        if (row["AddiInfoID"] != DBNull.Value && Convert.ToInt32(row["AddiInfoID"]) != 0)
                        {
                            
                            delSql = "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spProductAdditionalInfoDelete " + Convert.ToInt32(row["AddiInfoID"]);
                            dataLibrary.ExecuteNonQuery(trans, CommandType.Text, delSql);
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                parSave = null;
            }
        }

        #endregion Save Methods

        #region Delete

        /// <summary>
        /// Deletes the premium limits, rider and fund mappings, features and extra parameters in
        /// one transaction, and then deletes the product row. Any failure rolls everything back and
        /// is rethrown, so the method returns true whenever it returns.
        /// </summary>
        internal bool DeleteMasterDetail(object prodID)
        {
            bool blnSuccess = false;
            string strSql = "";
            IDbTransaction trans = null;
            IDbConnection connection = null;

            try
            {
                connection = dataLibrary.GetConnection();
                trans = connection.BeginTransaction();

                strSql = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spProductPremLimiDelete " + Convert.ToInt32(prodID);
                dataLibrary.ExecuteNonQuery(trans, CommandType.Text, strSql);

                strSql = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spProductRiderMappDelete " + Convert.ToInt32(prodID);
                dataLibrary.ExecuteNonQuery(trans, CommandType.Text, strSql);

                strSql = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spProductFundMappDelete " + Convert.ToInt32(prodID);
                dataLibrary.ExecuteNonQuery(trans, CommandType.Text, strSql);

                strSql = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spProductFeatDelete " + Convert.ToInt32(prodID);
                dataLibrary.ExecuteNonQuery(trans, CommandType.Text, strSql);

                strSql = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spProductExtraParameterDelete " + Convert.ToInt32(prodID);
                dataLibrary.ExecuteNonQuery(trans, CommandType.Text, strSql);

                // The product row itself is removed last, after the dependent setups listed above.
                strSql = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spProductDelete " + Convert.ToInt32(prodID);
                dataLibrary.ExecuteNonQuery(trans, CommandType.Text, strSql);

                trans.Commit();
                blnSuccess = true;
            }
            catch
            {
                // As in SaveMasterDetail, trans is null when getting the connection or starting
                // the transaction failed, and the exception is rethrown unchanged.
                if (trans != null)
                {
                    trans.Rollback();
                }
                throw;
            }
            finally
            {
                if (trans != null)
                    trans.Dispose();
            }
            return blnSuccess;
        }

        #endregion Delete
    }
}

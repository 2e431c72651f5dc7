/*
 * Reads, saves and deletes a member's medical history record by building EXECUTE strings or
 * parameter arrays for stored procedures and running them through the DataLib given to the
 * constructor. A save first deletes any existing row with the record's ID and then writes the
 * whole row again through spMediHistSave. Both steps run on one transaction, so they take effect
 * together or not at all. A delete by key runs on its own, outside any transaction. Every method
 * rethrows failures unchanged.
 */
using System;

using System.Data;
using System.Data.SqlClient;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;



namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    public class MedicalHistoryMI
    {
        #region Privates
        /// <summary>
        /// Used by every method both to name the database and to run commands; only the
        /// one-argument constructor sets it.
        /// </summary>
        DataLib dataLib;
        #endregion
        #region Constructor
        public MedicalHistoryMI()
        {
        }
        public MedicalHistoryMI(DataLib dataLibrary)
        {
            dataLib = dataLibrary;
        }
        #endregion
        #region Internals
        /// <summary>
        /// The key's string form is converted to an int, so 42 or "42" deletes history 42. A null
        /// key skips the delete and still returns true. A non-numeric key makes Convert.ToInt32
        /// throw FormatException, which is rethrown.
        /// </summary>
        internal bool DeleteMasterDetail(object keyParams)
        {
            bool status = false;
            int mediHistID = 0;
            try
            {
                if (keyParams != null)
                {
                    mediHistID = Convert.ToInt32(keyParams.ToString());
                    DeleteMedicalHistory(mediHistID);

                }
                status = true;
                return status;
            }
            catch
            {
                throw;
            }
        }
        internal DataTable GetMasterKeyData(string orderByColumn)
        {
            try
            {
                DataTable dt = null ;
                // A non-empty column name is quoted and any single quote in it is doubled, so
                // O'Name is sent as 'O''Name'. A blank or whitespace-only name falls back to
                // MediHistID, unquoted. A null orderByColumn throws on Trim.
                string orderBy = orderByColumn.Trim() != "" ? "'" + orderByColumn.Replace("'", "''") + "'" : "MediHistID";
                // The procedure is addressed as database.owner.name, and the database is picked
                // from the one DataLib has in use.
                dt = dataLib.GetDataTable("EXECUTE " + DBSettings.AppDBName(dataLib.DBInUse) + "." + DBSettings.DBObjectOwner 
                    + ".spMediHistGetKeyRows " + orderBy);
                return dt;
            }
            catch
            {
                throw;
            }
        }

        internal DataRow GetMasterRow(object keyParams)
        {
            DataTable dt = null;
            DataRow drData = null;
            int mediHistID = 0;

            try
            {
                // A null key leaves the ID at 0, so the procedure is still called, with 0.
                if (keyParams != null)
                {
                    mediHistID = Convert.ToInt32(keyParams.ToString());

                }
                dt = dataLib.GetDataTable("EXECUTE " + DBSettings.AppDBName(dataLib.DBInUse) + "." + DBSettings.DBObjectOwner 
                    + ".spMediHistGetRow " + mediHistID.ToString());
                // When no row matches, a new empty row with the table's columns is returned
                // instead of null; it is not added to the table.
                drData = ((dt.Rows.Count > 0) ? dt.Rows[0] : dt.NewRow());

                return drData;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Medical history has no detail rows here, so this always returns null.
        /// </summary>
        internal DataSet GetDetailData(object keyParams)
        {
            return null;
        }


        /// <summary>
        /// medicalHistData is not used; only the single row is saved, by delete and re-insert.
        /// Returns true on commit; any failure rolls back and rethrows.
        /// </summary>
        internal bool SaveMasterDetail(DataRow medicalHistRow, DataSet medicalHistData)
        {
            bool status = false;
            IDbTransaction trans = null;
            IDbConnection dbCon = null;
            int memberMedicalHistID = 0;
            string sql = "";

            try
            {
                dbCon = dataLib.GetConnection();
                // The delete and the save share this transaction, so if the save fails the
                // rollback also undoes the delete and the old record stays.
                trans = dbCon.BeginTransaction();
                // A new record whose ID is DBNull skips the delete and is only inserted.
                if (medicalHistRow["MediHistID"] != DBNull.Value)
                {
                    memberMedicalHistID = Convert.ToInt32(medicalHistRow["mediHistID"]);
                    sql = "EXECUTE " + DBSettings.AppDBName(dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spMediHistDelete " + memberMedicalHistID.ToString();
                    dataLib.ExecuteNonQuery(trans, CommandType.Text, sql);

                }
                SaveMemberMedicalHistory(medicalHistRow, trans);
                trans.Commit();
                status = true;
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
                    trans.Dispose();
            }
            return status;
        }

        /// <summary>
        /// Maps the row's columns one to one onto the 20 parameters of spMediHistSave. Every value
        /// except MembId is passed as it is, so DBNull reaches the procedure as a database null.
        /// </summary>
        private void SaveMemberMedicalHistory(DataRow medicalHistRow, IDbTransaction trans)
        {
            try
            {
                string proc = DBSettings.AppDBName(dataLib.DBInUse) + "." + DBSettings.DBObjectOwner + ".spMediHistSave";
                IDbDataParameter[] param = new IDbDataParameter[20];
                param[0] = new SqlParameter("@IdenMark", SqlDbType.VarChar, 80);
                param[0].Value = medicalHistRow["IdenMark"];
                param[1] = new SqlParameter("@MajoIlln", SqlDbType.VarChar, 80);
                param[1].Value = medicalHistRow["MajoIlln"];
                param[2] = new SqlParameter("@Operation", SqlDbType.VarChar, 80);
                param[2].Value = medicalHistRow["Operation"];
                param[3] = new SqlParameter("@SpecRepo", SqlDbType.VarChar, 80);
                param[3].Value = medicalHistRow["SpecRepo"];
                param[4] = new SqlParameter("@Spectacles", SqlDbType.VarChar, 20);
                param[4].Value = medicalHistRow["Spectacles"];
                param[5] = new SqlParameter("@Dental", SqlDbType.VarChar, 20);
                param[5].Value = medicalHistRow["Dental"];
                param[6] = new SqlParameter("@Height", SqlDbType.VarChar, 6);
                param[6].Value = medicalHistRow["Height"];
                param[7] = new SqlParameter("@Weight", SqlDbType.VarChar, 6);
                param[7].Value = medicalHistRow["Weight"];
                param[8] = new SqlParameter("@Chest", SqlDbType.VarChar, 7);
                param[8].Value = medicalHistRow["Chest"];
                param[9] = new SqlParameter("@Abdomen", SqlDbType.VarChar, 3);
                param[9].Value = medicalHistRow["Abdomen"];
                param[10] = new SqlParameter("@Pulse", SqlDbType.VarChar,3);
                param[10].Value = medicalHistRow["Pulse"];
                param[11] = new SqlParameter("@BlooPres", SqlDbType.VarChar, 7);
                param[11].Value = medicalHistRow["BlooPres"];
                param[12] = new SqlParameter("@BlooGrou", SqlDbType.VarChar, 3);
                param[12].Value = medicalHistRow["BlooGrou"];
                param[13] = new SqlParameter("@MensDate", SqlDbType.SmallDateTime);
                param[13].Value = medicalHistRow["MensDate"];
                param[14] = new SqlParameter("@DeliDate", SqlDbType.SmallDateTime);
                param[14].Value = medicalHistRow["DeliDate"];
                param[15] = new SqlParameter("@Doctor", SqlDbType.VarChar, 30);
                param[15].Value = medicalHistRow["Doctor"];
                param[16] = new SqlParameter("@ExamDate", SqlDbType.SmallDateTime);
                param[16].Value = medicalHistRow["ExamDate"];
                param[17] = new SqlParameter("@MembID", SqlDbType.Int);
                // MembId is converted to int, so a DBNull in that column throws
                // InvalidCastException instead of being sent as null.
                param[17].Value = Convert.ToInt32(medicalHistRow["MembId"]);
                param[18] = new SqlParameter("@MediHistDate", SqlDbType.SmallDateTime);
                // The @MediHistDate parameter is filled from the HistDate column.
                param[18].Value = medicalHistRow["HistDate"];
                param[19] = new SqlParameter("@ModiBy", SqlDbType.Int);
                param[19].Value = medicalHistRow["ModiBy"];
              
                // Runs on the caller's transaction, so it commits or rolls back together with the
                // delete that came before it.
                dataLib.ExecuteNonQuery(trans, CommandType.StoredProcedure, proc, param);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Runs with no transaction, so the delete is final at once and is not tied to any other
        /// work.
        /// </summary>
        private void DeleteMedicalHistory(int mediHistID)
        {
            try
            {
                string sql = "EXECUTE " + DBSettings.AppDBName(dataLib.DBInUse) + "." + DBSettings.DBObjectOwner 
                    + ".spMediHistDelete " + mediHistID.ToString();
                dataLib.ExecuteNonQuery(CommandType.Text, sql);
            }
            catch
            {
                throw;
            }
        }

        #endregion
    }
}

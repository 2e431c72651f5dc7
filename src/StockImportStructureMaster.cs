/*
 * Reads and saves stock import structures through stored procedures in the application database.
 * Each structure is a master row plus field-mapping detail rows. The public
 * StockImportStructureMaster implements the master-detail interface and, for each call, creates a
 * new internal StockImportStructure over its own DataLib and forwards the call to it. Reads build
 * EXECUTE text with their argument placed inline. Save and delete run every command on one
 * transaction, commit only after the last step succeeds, and roll back in finally otherwise. A
 * save of an existing structure first clears its mappings, then writes the master to get its ID,
 * then writes details through the stock or FDRD procedure chosen by StructID.
 */
using System;
using System.Data;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using Bralerio.AppServices.Exception;
using Bralerio.Shared.VMGold.MF;
using SqlDbType = System.Data.SqlDbType;
using Bralerio.Shared.VMGold;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
	internal class StockImportStructure
	{
		/// <summary>
		/// Supplied by the constructor; every query, connection and command in this class goes
		/// through it.
		/// </summary>
		DataLib dataLibrary = null;
		
		internal StockImportStructure(DataLib dataLib) 
		{
			this.dataLibrary = dataLib;
		}

		internal DataTable GetMasterKeyData(string orderByColumn)
		{
			DataTable dT = null;
			string orderBy = "";
			try
			{
				// A column name is bracketed with any ] doubled, any single quote doubled, and the
				// whole is quoted as one string argument, so "Name" is sent as '[Name]'. A blank
				// or whitespace-only column sends '' instead. A null orderByColumn throws at Trim
				// before any database call.
				orderBy = "'" + (orderByColumn.Trim() != "" ? "[" + orderByColumn.Replace("]", "]]").Replace("'", "''") + "]" : "") + "'";
				
				dT = this.dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spStockImportStructureGetKeyRows " + orderBy); 	
			}
			catch (System.Data.SqlClient.SqlException)
			{
				// Each catch here and below only rethrows, keeping the original exception and
				// stack trace for the caller.
				throw;
			}
			catch (System.Data.OleDb.OleDbException)
			{
				throw;
			}
			catch
			{
				throw;
			}
			return dT;
		}

		internal DataRow GetMasterRow(object stockImportID)
		{
			DataTable dataTable = null;
			DataRow masterRow = null;
			try
			{
				// Convert.ToInt32 turns a null key into 0 and throws FormatException for
				// non-numeric text before the query runs; the int is appended unquoted.
				dataTable = this.dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spStockImportStructureGetRow " 
					+ Convert.ToInt32(stockImportID));
				
				// When no row matches, a new row with the result's columns is returned instead of
				// null; it is not added to the table.
				masterRow = dataTable.Rows.Count >= 1 ? dataTable.Rows[0] : dataTable.NewRow();
			}
			catch (System.Data.SqlClient.SqlException)
			{
				throw;
			}
			catch (System.Data.OleDb.OleDbException)
			{
				throw;
			}
			catch
			{
				throw;
			}
			return masterRow;
		}

		internal DataSet GetDetailData(object stockImportID)
		{
			DataTable stockImportStructureDetailTable = null;
			DataSet stockImportDetailDataSet = null;
			try
			{
				stockImportDetailDataSet = new DataSet();

				stockImportStructureDetailTable = this.dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + 
					"." + DBSettings.DBObjectOwner + ".spStockImportStructureDetailsGet " + Convert.ToInt32(stockImportID));
				
				// SaveMasterDetail looks the details up by this table name, so a DataSet returned
				// from here can be edited and passed back for saving.
				stockImportStructureDetailTable.TableName = "StockImportStructureDetailTable";

				stockImportDetailDataSet.Tables.Add(stockImportStructureDetailTable);
			}
			catch (System.Data.SqlClient.SqlException)
			{
				throw;
			}
			catch (System.Data.OleDb.OleDbException)
			{
				throw;
			}
			catch
			{
				throw;
			}
			return stockImportDetailDataSet;

		}


		/// <summary>
		/// Returns true only after the commit; every failure rolls back and rethrows, so false is
		/// never returned to a caller.
		/// </summary>
		internal bool SaveMasterDetail(DataRow stockImportRow, DataSet stockImportStructureData)
		{
			bool saved = false;
			int importStructureID = 0;

			string strSQL = "";
			IDbDataParameter[] paramArr = null;
			IDbTransaction trans = null;
			IDbConnection conn = null;
			bool transactionErrored = false;

			DataTable stockImportStructureDetail = null;

			try
			{
				paramArr = new IDbDataParameter[3];

				strSQL = DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + 
					".spStockImportStructureMasterSave ";

				conn = this.dataLibrary.GetConnection();

				// Every command below is given this transaction, so the mapping delete, master
				// save and detail saves succeed or fail together.
				trans = conn.BeginTransaction();

				// A null ImpoStruID marks a new structure and sends ID 0. Otherwise the
				// structure's existing mappings are deleted first, so the detail rows saved below
				// replace them instead of adding to them.
				if(stockImportRow["ImpoStruID"] == System.DBNull.Value)
				{
					importStructureID = 0;
				}
				else
				{
					importStructureID = Convert.ToInt32(stockImportRow["ImpoStruID"]);

					this.DeleteData(trans, importStructureID);
				}

				paramArr[0] = new System.Data.SqlClient.SqlParameter("@structureTitle", SqlDbType.VarChar, 50);
				paramArr[0].Value = stockImportRow["StruName"];

				paramArr[1] = new System.Data.SqlClient.SqlParameter("@impoStruID", SqlDbType.Int);
				paramArr[1].Value = importStructureID;
				// InputOutput lets the procedure return the structure's ID. For a new structure 0
				// goes in and the new ID comes back.
				paramArr[1].Direction = ParameterDirection.InputOutput;

				paramArr[2] = new System.Data.SqlClient.SqlParameter("@ExchType", SqlDbType.VarChar, 25);
				paramArr[2].Value = stockImportRow["ExchType"];
				this.dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, strSQL, paramArr);

				// Read after the call; this is the ID every detail row is saved under.
				importStructureID = Convert.ToInt32(paramArr[1].Value);

				// When the DataSet has no table with this name, the value is null and the detail
				// save below throws, which rolls everything back.
				stockImportStructureDetail = stockImportStructureData.Tables["StockImportStructureDetailTable"];

				// StructID is compared as text. "1" selects the stock detail procedure and "2" the
				// FDRD one. Any other value, including DBNull, saves only the master and still
				// commits, with any earlier mappings already removed.
				if(stockImportRow["StructID"].ToString() == "1")
				{
					this.SaveStockDetailData(importStructureID, stockImportStructureDetail, trans);
				}
				else if(stockImportRow["StructID"].ToString() == "2")
				{
					this.SaveFDRDDetailData(importStructureID, stockImportStructureDetail, trans);
				}

				trans.Commit();
				
				saved = true;

			}
			catch (System.Data.SqlClient.SqlException)
			{
				// The flag is set before rethrowing so that finally rolls back. finally runs after
				// the rethrow, while the exception propagates.
				transactionErrored = true;
				throw;
			}
			catch (System.Data.OleDb.OleDbException)
			{
				transactionErrored = true;
				throw;
			}
			catch
			{
				transactionErrored = true;
				throw;
			}
			finally
			{
				// trans is null when the failure happened before BeginTransaction, so nothing is
				// rolled back then. If Rollback itself throws, its exception replaces the original
				// one.
				if(transactionErrored == true && trans != null)
				{
					trans.Rollback();
				}
				paramArr = null;
				stockImportStructureDetail = null;
			}

			return saved;

		}

		/// <summary>
		/// Runs on the caller's transaction and leaves commit or rollback to the caller. The int ID
		/// is inlined into EXECUTE text run as CommandType.Text.
		/// </summary>
		private void DeleteData(IDbTransaction idbTransaction, int importStructureID)
		{
			string sprocName = "";
			try
			{
				sprocName = "EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + 
					".spStockImportStructureMappingsDelete " + importStructureID;
				this.dataLibrary.ExecuteNonQuery(idbTransaction, System.Data.CommandType.Text, sprocName);

			}
			catch (System.Data.SqlClient.SqlException)
			{
				throw;
			}
			catch (System.Data.OleDb.OleDbException)
			{
				throw;
			}
			catch
			{
				throw;
			}
		}

		private void SaveStockDetailData(int importStructureID, DataTable stockImportStructureDetail, IDbTransaction trans)
		{
			try
			{
				// The filter skips rows whose StruFiel is empty. Each remaining row is saved with
				// one procedure call, in the order Select returns them.
				foreach(DataRow eachDetailRow in stockImportStructureDetail.Select("StruFiel <> ''"))
				{
					this.SaveStockDetail(importStructureID, eachDetailRow, trans);
				}
			}
			catch (System.Data.SqlClient.SqlException)
			{
				throw;
			}
			catch (System.Data.OleDb.OleDbException)
			{
				throw;
			}
			catch
			{
				throw;
			}
			
		}

		private void SaveFDRDDetailData(int importStructureID, DataTable stockImportStructureDetail, IDbTransaction trans)
		{
			try
			{
				// Same filter and loop as the stock version; only the per-row save procedure
				// differs.
				foreach(DataRow eachDetailRow in stockImportStructureDetail.Select("StruFiel <> ''"))
				{
					this.SaveFDRDDetail(importStructureID, eachDetailRow, trans);
				}
			}
			catch (System.Data.SqlClient.SqlException)
			{
				throw;
			}
			catch (System.Data.OleDb.OleDbException)
			{
				throw;
			}
			catch
			{
				throw;
			}
			
		}

		private void SaveStockDetail(int importStructureID, DataRow eachDetailRow, IDbTransaction trans)
		{
			string strSQL = "";
			IDbDataParameter[] paramArr = null;
			int detailID = 0;

			try
			{
				strSQL = DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + 
					".spStockImportStructureDetailSave";

				paramArr = new IDbDataParameter[4];

				paramArr[0] = new System.Data.SqlClient.SqlParameter("@impoStruID", SqlDbType.Int);
				paramArr[1] = new System.Data.SqlClient.SqlParameter("@dwtFielID", SqlDbType.Int);
				paramArr[2] = new System.Data.SqlClient.SqlParameter("@struFiel", SqlDbType.VarChar, 25);
				paramArr[3] = new System.Data.SqlClient.SqlParameter("@impoStruDetaID", SqlDbType.Int);
				paramArr[3].Direction = ParameterDirection.InputOutput;

				paramArr[0].Value = importStructureID;
				paramArr[1].Value = eachDetailRow["DWTFielID"];
				paramArr[2].Value = eachDetailRow["StruFiel"];
				paramArr[3].Value = detailID;

				this.dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, strSQL, paramArr);
			}
			catch (System.Data.SqlClient.SqlException)
			{
				throw;
			}
			catch (System.Data.OleDb.OleDbException)
			{
				throw;
			}
			catch
			{
				throw;
			}
			finally
			{
				paramArr = null;
			}
		}

		/// <summary>
		/// Same parameters and flow as SaveStockDetail, but calls spFDRDImportStructureDetailSave.
		/// </summary>
		private void SaveFDRDDetail(int importStructureID, DataRow eachDetailRow, IDbTransaction trans)
		{
			string strSQL = "";
			IDbDataParameter[] paramArr = null;
			int detailID = 0;

			try
			{
				strSQL = DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + 
					".spFDRDImportStructureDetailSave";

				paramArr = new IDbDataParameter[4];

				paramArr[0] = new System.Data.SqlClient.SqlParameter("@impoStruID", SqlDbType.Int);
				paramArr[1] = new System.Data.SqlClient.SqlParameter("@dwtFielID", SqlDbType.Int);
				paramArr[2] = new System.Data.SqlClient.SqlParameter("@struFiel", SqlDbType.VarChar, 25);
				paramArr[3] = new System.Data.SqlClient.SqlParameter("@impoStruDetaID", SqlDbType.Int);
				paramArr[3].Direction = ParameterDirection.InputOutput;

				paramArr[0].Value = importStructureID;
				paramArr[1].Value = eachDetailRow["DWTFielID"];
				paramArr[2].Value = eachDetailRow["StruFiel"];
				paramArr[3].Value = detailID;

				this.dataLibrary.ExecuteNonQuery(trans, CommandType.StoredProcedure, strSQL, paramArr);
			}
			catch (System.Data.SqlClient.SqlException)
			{
				throw;
			}
			catch (System.Data.OleDb.OleDbException)
			{
				throw;
			}
			catch
			{
				throw;
			}
			finally
			{
				paramArr = null;
			}
		}

		internal bool DeleteMasterDetail(object stockImportID)
		{
			bool deleted = false;
			
			string sprocName = "";

			IDbTransaction trans = null;

			IDbConnection conn = null;
			bool transactionErrored = false;

			try
			{
				// The converted int is boxed back into the object, so the concatenation below
				// prints a plain integer. A non-numeric key throws before any connection is
				// requested.
				stockImportID = Convert.ToInt32(stockImportID);

				conn = this.dataLibrary.GetConnection();

				trans = conn.BeginTransaction();

				sprocName = "EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + 
					".spStockImportStructureDetailDelete " + stockImportID;

				this.dataLibrary.ExecuteNonQuery(trans, CommandType.Text, sprocName);

				// Only one statement runs, but it still commits or rolls back through the same
				// flag-and-finally pattern as the save.
				trans.Commit();

				deleted = true;
			}
			catch (System.Data.SqlClient.SqlException)
			{
				transactionErrored = true;
				throw;
			}
			catch (System.Data.OleDb.OleDbException)
			{
				transactionErrored = true;
				throw;
			}
			catch
			{
				transactionErrored = true;
				throw;
			}
			finally
			{
				if(transactionErrored == true && trans != null)
				{
					trans.Rollback();
				}
			}

			return deleted;

		}


	}

	public partial class StockImportStructureMaster : IDEMasterDetailDALExtended 
	{
		DataLib dataLibrary = null;
		public StockImportStructureMaster(DataLib dataLib)
		{
			this.dataLibrary = dataLib;
		}
		/// <summary>
		/// Returns null for any parameters.
		/// </summary>
		public DataSet GetLookUpViewData(DBParameters parameters)
		{
			return null;
		}

		public bool ValidateMasterDetail(DataRow StockImportRow)
		{
			MasterDetailValidate beMD = null;	
		
			try
			{
				beMD = new MasterDetailValidate(dataLibrary);//Create MasterDetail validation class object
				
				// Uniqueness is decided by MasterDetailValidate for the StockImportStructure
				// entry, and its result is returned unchanged.
				return beMD.CheckUniqueValidation(StockImportRow, MFDEMasterDetail.StockImportStructure);//stock import structure = 26
				
			}
			catch
			{
				throw;
			}
			finally
			{
				beMD = null;//Remove MasterDetail validation class object
			}

		}

		public DataSet GetDetailData (object stockImportID)
		{
			StockImportStructure stockImportStructureDataAccessObject = null;

			try
			{
				stockImportStructureDataAccessObject = new StockImportStructure(this.dataLibrary);
				return stockImportStructureDataAccessObject.GetDetailData(stockImportID);
			}
			catch
			{
				throw;
			}
			finally
			{
				stockImportStructureDataAccessObject = null;
			}
		}

		public DataRow GetMasterRow (object stockImportID)
		{
			StockImportStructure stockImportStructureDataAccessObject = null;

			try
			{
				stockImportStructureDataAccessObject = new StockImportStructure(this.dataLibrary);
				return stockImportStructureDataAccessObject.GetMasterRow(stockImportID);
			}
			catch
			{
				throw;
			}
			finally
			{
				stockImportStructureDataAccessObject = null;
			}
		}

		/// <summary>
		/// detailData must hold the table named StockImportStructureDetailTable, as GetDetailData
		/// returns it.
		/// </summary>
		public bool SaveMasterDetail(DataRow masterRow, DataSet detailData)
		{
			StockImportStructure stockImportStructureDataAccessObject = null;

			try
			{
				stockImportStructureDataAccessObject = new StockImportStructure(this.dataLibrary);//Create

				return stockImportStructureDataAccessObject.SaveMasterDetail(masterRow, detailData);//Save Structure Import

			}
			catch
			{
				throw;
			}
			finally
			{
				stockImportStructureDataAccessObject = null;//Remove
			}
		}

		public DataTable GetMasterKeyData(string sortColumn)
		{
			StockImportStructure stockImportStructureDataAccessObject = null;

			try
			{
				stockImportStructureDataAccessObject = new StockImportStructure(this.dataLibrary);//Create
				return stockImportStructureDataAccessObject.GetMasterKeyData(sortColumn);
			}
			catch
			{
				throw;
			}
			finally
			{
				stockImportStructureDataAccessObject = null;//Remove
			}
		}

		public bool DeleteMasterDetail(object primaryKey)
		{	
			StockImportStructure stockImportStructureDataAccessObject = null;

			try
			{
				stockImportStructureDataAccessObject = new StockImportStructure(this.dataLibrary);
				// The key is passed through as an object; the int conversion happens in the
				// internal class.
				return stockImportStructureDataAccessObject.DeleteMasterDetail(primaryKey);
			}
			catch
			{
				throw;
			}
			finally
			{
				stockImportStructureDataAccessObject = null;
			}
			
		}

	}
}

/*
 * Adapts the master-detail data-access interfaces to an UpfrontReceivable object. Each operation
 * builds a fresh UpfrontReceivable over the same DataLib, forwards its arguments and returns that
 * object's result unchanged. No UpfrontReceivable outlives a call, so the DataLib passed to the
 * constructor is the only state shared between calls. Errors from the delegated call are rethrown
 * as they are.
 */
using System.Data;

using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
	public class UpfrontReceivableMaster : IDEMasterDetailDALExtended, IDEMasterDetailDAL
	{
		/// <summary>
		/// Set once by the constructor and handed to every UpfrontReceivable this class creates; it
		/// is not checked for null.
		/// </summary>
		private	DataLib dataLibrary	= null;
	
		public UpfrontReceivableMaster(DataLib dataLib)
		{
			this.dataLibrary = dataLib;
		}
        
        /// <summary>
        /// Reports every row as valid without reading it.
        /// </summary>
        public bool ValidateMasterDetail(DataRow masterDetail)
		{
			return true;
		}
		public DataSet GetDetailData(object upfrontReceivableID)
		{
			UpfrontReceivable upfrontReceivable = null;
			try
			{
				upfrontReceivable = new UpfrontReceivable(this.dataLibrary);
				return upfrontReceivable.GetDetailData(upfrontReceivableID);
			}
			catch
			{
				// A bare throw keeps the original stack trace of the delegated call.
				throw;
			}
			finally
			{
				upfrontReceivable = null;
			}
		}

		public DataRow GetMasterRow(object upfrontReceivableID)
		{
			UpfrontReceivable upfrontReceivable = null;
			try
			{
				upfrontReceivable = new UpfrontReceivable(this.dataLibrary);
				return upfrontReceivable.GetMasterRow(upfrontReceivableID);
			}
			catch
			{
				throw;
			}
			finally
			{
				upfrontReceivable = null;
			}
		}

        /// <summary>
        /// The master row and its detail data set are handed to SaveMaster together in one call.
        /// </summary>
        public bool SaveMasterDetail(DataRow upfrontReceivableRow, DataSet upfrontReceivableData)
		{
			UpfrontReceivable upfrontReceivable = null;
			try
			{
				upfrontReceivable = new UpfrontReceivable(this.dataLibrary);
				return upfrontReceivable.SaveMaster(upfrontReceivableRow, upfrontReceivableData);
			}
			catch
			{
				throw;
			}
			finally
			{
				upfrontReceivable = null;
			}
		}
		public DataTable GetMasterKeyData(string sortColumn)
		{
			UpfrontReceivable upfrontReceivable = null;
			try
			{
				upfrontReceivable = new UpfrontReceivable(this.dataLibrary);
				return upfrontReceivable.GetMasterKeyData(sortColumn);
			}
			catch
			{
				throw;
			}
			finally
			{
				upfrontReceivable = null;
			}
		}
		public bool DeleteMasterDetail(object upfrontReceivableID)
		{
			UpfrontReceivable upfrontReceivable = null;
			try
			{
				upfrontReceivable = new UpfrontReceivable(this.dataLibrary);
				return upfrontReceivable.DeleteMaster(upfrontReceivableID);
			}
			catch
			{
				throw;
			}
			finally
			{
				upfrontReceivable = null;
			}
		}
		public DataSet GetLookUpViewData(DBParameters parameters)
		{
			return null;
		}
	}
}

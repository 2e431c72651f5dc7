/*
 * Exposes SIP plan data access through IDEMasterDetailDALExtended by delegating to the internal
 * SIP class. Each call builds a new SIP over the same DataLib, forwards its arguments and returns
 * the result unchanged, so every method works against the database that DataLib selects.
 * Uniqueness checks go instead to MasterDetailValidate with the SIP entry of MFDEMasterDetail.
 * Exceptions, including validation errors from save and delete, are rethrown as they arrive.
 */
using System.Data;
using Bralerio.Shared.DataAccess;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
	public class SIPMaster:IDEMasterDetailDALExtended
	{
		private DataLib dataLibrary=null;

		public SIPMaster(DataLib dataLib)
		{
			this.dataLibrary=dataLib;
		}
	
		public System.Data.DataSet GetDetailData(object SIPID)
		{
			Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF.SIP objSIP=null;
			DataSet dset=null; 
			try
			{
				objSIP =new Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF.SIP(dataLibrary);
				dset=objSIP.GetDetailData(SIPID);
				return dset;
			}
			catch
			{
				throw;
			}
			finally
			{
				objSIP =null;
			}
		}


		
		/// <summary>
		/// Returns what CheckUniqueValidation reports for sipRow under the SIP master-detail kind.
		/// It runs separately from SaveMasterDetail, which does not call it.
		/// </summary>
		public bool ValidateMasterDetail(DataRow sipRow)
		{
			MasterDetailValidate objMDVal=null;
			try
			{
				objMDVal=new MasterDetailValidate(dataLibrary);
				return objMDVal.CheckUniqueValidation(sipRow,Bralerio.Shared.VMGold.MF.MFDEMasterDetail.SIP);
			}
			catch
			{
				throw;
			}
			finally
			{
				objMDVal=null;
			}
		}

		public DataRow GetMasterRow(object SIPID)
		{
			Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF.SIP objSIP=null;
			DataRow drow=null; 
			try
			{
				objSIP =new Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF.SIP(dataLibrary);
				drow=objSIP.GetMasterRow(SIPID);
				return drow;
			}
			catch
			{
				throw;
			}
			finally
			{
				objSIP =null;
			}
		}

		public bool SaveMasterDetail(System.Data.DataRow SIPRow, DataSet ChequeDetailData)
		{
			Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF.SIP objSIP=null;

			try
			{
				objSIP =new Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF.SIP(dataLibrary);

				return objSIP.SaveMasterDetail(SIPRow,ChequeDetailData);
			}
			catch
			{
				throw;
			}
			finally
			{
				objSIP =null;
			}
		}

		public DataTable GetMasterKeyData(string sortColumn)
		{
			Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF.SIP objSIP=null;
			DataTable dTable=null; 
			try
			{
				objSIP =new Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF.SIP(dataLibrary);
				dTable=objSIP.GetMasterKeyData(sortColumn);
				return dTable;
			}
			catch
			{
				throw;
			}
			finally
			{
				objSIP =null;
			}
		}

		/// <summary>
		/// SIPID is forwarded as is, and SIP.DeleteMasterDetails casts it to DBParameters. Callers
		/// must therefore pass that type, holding plan ID, fund ID, folio number and member ID.
		/// </summary>
		public bool DeleteMasterDetail(object SIPID)
		{
			Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF.SIP objSIP=null; 
			try
			{
				objSIP =new Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF.SIP(dataLibrary);

				return objSIP.DeleteMasterDetails(SIPID);
			}
			catch
			{
				throw;
			}
			finally
			{
				objSIP =null;
			}
		}

		public DataSet GetLookUpViewData(Bralerio.Shared.DBParameters parameters)
		{
			Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF.SIP objSIP=null;
			DataSet dset=null; 
			try
			{
				objSIP =new Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF.SIP(dataLibrary);
				dset=objSIP.GetLookUpViewData(parameters);
				return dset;
			}
			catch
			{
				throw;
			}
			finally
			{
				objSIP =null;
			}
		}
	}
}

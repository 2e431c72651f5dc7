/*
 * Data-access class for brokerage rectification that fulfils the master-detail interface by
 * handing detail reads and saves to a BrokerageRectification helper built on the shared DataLib.
 * Each of those two calls creates a new helper, so nothing but the DataLib is kept between calls.
 * Five of the other members throw NotSupportedException, and the lookup view returns null.
 */
#region Using Directives
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;

using Bralerio.AppServices.Exception;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;
#endregion // Using Directives

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// This datalayer concerns with Brokerage Rectification entity, It manages Master table attributes  
    /// </summary>
	public class BrokerageRectificationMaster:IDEMasterDetailDALExtended
    {
        #region Fields 
      
        #endregion  //Fields 

        #region Constructor
        /// <summary>
        /// Set once by the constructor and passed unchanged to every helper this class creates.
        /// </summary>
        private DataLib dataLibrary = null;

        public BrokerageRectificationMaster(DataLib dataLib)
        {
            dataLibrary = dataLib;
        }
        
		#region Implementation of IDEMasterDetailDALExtended

		public System.Data.DataSet GetLookUpViewData( DBParameters parameters )
		{
			// Callers receive null instead of a DataSet, so they must check the result before
			// using it.
			return null;
		}
		#endregion


        #endregion  //Constructor

        #region Methods
        #region Implementation of IDEMasterDetailDALExtended

        public bool CheckDuplicate(int inveID, string refeNumb)
        {
            // No duplicate lookup is made; every call throws, whatever the IDs passed.
            throw new NotSupportedException();
        }
        #endregion

        #region Implementation of IDEMasterDetailDAL

        public bool DeleteMasterDetail(Object primaryKey)
        {
            throw new NotSupportedException();
        }

        public DataSet GetDetailData(Object dbParams)
        {
            BrokerageRectification brokRect = null;

            try
            {
                // A new helper is made on each call from the same DataLib, so calls share no
                // helper state.
                brokRect = new BrokerageRectification(dataLibrary);
                return brokRect.GetDetailData(dbParams);
            }
            catch
            {
                // The bare throw rethrows with the original stack trace, so the try block only
                // adds the finally step.
                throw;
            }
            finally
            {
                brokRect = null;
            }
        }

        public DataTable GetMasterKeyData(String sortColumn)
        {
            throw new NotSupportedException();
        }

        public DataRow GetMasterRow(Object primaryKey)
        {
            throw new NotSupportedException();
        }

        public bool SaveMasterDetail(DataRow BrokRectificationRow, DataSet BrokRectificationData)
        {
            BrokerageRectification brokRect = null;

            try
            {
                brokRect = new BrokerageRectification(dataLibrary);
                // The master row and its detail DataSet go through as given, and the helper's
                // result is returned.
                return brokRect.SaveMasterDetail(BrokRectificationRow, BrokRectificationData);
            }
            catch
            {
                throw;
            }
            finally
            {
                brokRect = null;
            }
        }

        public bool ValidateMasterDetail(DataRow masterDetail)
        {
            throw new NotSupportedException();
        }

        #endregion      
        
             
        #endregion  // Methods

	}
}

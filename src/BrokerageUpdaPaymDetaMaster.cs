/*
 * Exposes the payment-detail operations through the public IDEMasterDetailDALExtended contract.
 * Each read, save and delete member creates a fresh BrokerageUpdaPaymDeta on the same DataLib and
 * returns its result, so the argument shapes that class expects apply here too. Validation is
 * handed to MasterDetailValidate. The lookup member returns null and the duplicate check is not
 * supported.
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
using Bralerio.Shared.VMGold.MF;
#endregion // Using Directives

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// This datalayer concerns with Brokerage Payment Details entity, It manages Master table attributes  
    /// </summary>
	public class BrokerageUpdaPaymDetaMaster : IDEMasterDetailDALExtended
    {

        #region Constructor
        private DataLib dataLibrary = null;


        public BrokerageUpdaPaymDetaMaster(DataLib dataLib)
        {
            dataLibrary = dataLib;
        }        
        #endregion  //Constructor

        #region Methods
        #region Implementation of IDEMasterDetailDALExtended

        /// <summary>
        /// No lookup data is provided; callers get null.
        /// </summary>
        public System.Data.DataSet GetLookUpViewData(DBParameters parameters)
        {
            return null;
        }
        public Boolean ValidateMasterDetail(DataRow BrokerageUpdaPaymDetaRow)
        {
          MasterDetailValidate  oMDValidate=null;

            try
            {
                oMDValidate = new MasterDetailValidate(dataLibrary);
                
                // Checks the row for uniqueness using the MFDEMasterDetail.BrokPaymtMaster
                // setting.
                return oMDValidate.CheckUniqueValidation(BrokerageUpdaPaymDetaRow, MFDEMasterDetail.BrokPaymtMaster);
            }
            catch
            {
                throw;
            }
            finally
            {
                oMDValidate = null;
            }
        }
        #endregion

        #region Implementation of IDEMasterDetailDALExtended


        /// <summary>
        /// Throws NotSupportedException for any input.
        /// </summary>
        public bool CheckDuplicate(int inveID, string refeNumb)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Implementation of IDEMasterDetailDAL

        /// <summary>
        /// Despite the parameter name, the callee casts this argument to DBParameters and reads
        /// PlanID, WhereClause and IsImport from it.
        /// </summary>
        public DataSet GetDetailData(Object paymentPlanID)
        {
            BrokerageUpdaPaymDeta brokerageUpdaPaymDeta = null;
            DataSet dsPaymDeta = null;
            try
            {
                brokerageUpdaPaymDeta = new BrokerageUpdaPaymDeta(dataLibrary);

                dsPaymDeta = brokerageUpdaPaymDeta.GetDetailData(paymentPlanID);
                return dsPaymDeta;
            }
            catch
            {
                throw;
            }
            finally
            {
                brokerageUpdaPaymDeta = null;
            }
        }

        /// <summary>
        /// Needs a DBParameters with SalesChanID, TranPeriodFrom and TranPeriodTo. An empty result
        /// gives a new row rather than null.
        /// </summary>
        public DataRow GetMasterRow(Object paymentPlanID)
        {
            BrokerageUpdaPaymDeta brokerageUpdaPaymDeta = null;

            try
            {
                brokerageUpdaPaymDeta = new BrokerageUpdaPaymDeta(dataLibrary);

                return brokerageUpdaPaymDeta.GetMasterRow(paymentPlanID);
            }
            catch
            {
                throw;
            }
            finally
            {
                brokerageUpdaPaymDeta = null;
            }
        }

        /// <summary>
        /// The DataSet's first table name selects save or import. Any other name, or an empty
        /// table, returns false without writing.
        /// </summary>
        public Boolean SaveMasterDetail(DataRow BrokerageUpdaPaymDetaRow, DataSet BrokerageUpdaPaymDetaData)
        {
            BrokerageUpdaPaymDeta brokerageUpdaPaymDeta = null;

            try
            {
                brokerageUpdaPaymDeta = new BrokerageUpdaPaymDeta(dataLibrary);

                return brokerageUpdaPaymDeta.SaveMaster(BrokerageUpdaPaymDetaRow, BrokerageUpdaPaymDetaData);

            }
            catch
            {
                throw;
            }
            finally
            {
                brokerageUpdaPaymDeta = null;
            }
        }

        /// <summary>
        /// sortColumn must not be null. An empty string sends '' as the sort argument.
        /// </summary>
        public DataTable GetMasterKeyData(String sortColumn)
        {
            BrokerageUpdaPaymDeta brokerageUpdaPaymDeta = null;

            try
            {
                brokerageUpdaPaymDeta = new BrokerageUpdaPaymDeta(dataLibrary);

                return brokerageUpdaPaymDeta.GetMasterKeyData(sortColumn);
            }
            catch
            {
                throw;
            }
            finally
            {
                brokerageUpdaPaymDeta = null;
            }
        }

        /// <summary>
        /// Any object whose string form parses as a long works. Anything else sends plan 0 to the
        /// delete procedure.
        /// </summary>
        public Boolean DeleteMasterDetail(Object paymentPlanID)
        {
            BrokerageUpdaPaymDeta brokerageUpdaPaymDeta = null;

            try
            {
                brokerageUpdaPaymDeta = new BrokerageUpdaPaymDeta(dataLibrary);

                return brokerageUpdaPaymDeta.DeleteMaster(paymentPlanID);

            }
            catch
            {
                throw;
            }
            finally
            {
                brokerageUpdaPaymDeta = null;
            }
            
        }
        #endregion      
        
             
        #endregion  // Methods

	}
}

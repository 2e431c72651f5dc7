/*
 * Serves as the data-access entry point for brokerage payment plans, exposing the generic
 * master-detail operations by handing each call to a new BrokeragePaymentPlan or
 * MasterDetailValidate object. Every helper is built on the same DataLib passed into the
 * constructor, so all operations share its connection settings. No state is kept between calls
 * apart from that DataLib reference. Each method's catch rethrows with a bare throw, and its
 * finally only clears the local reference.
 */
#region Namespace

using System;
using System.Data;
using System.Data.SqlClient;
using Bralerio.Shared;
using Bralerio.Shared.VMGold.MF;
using Bralerio.Shared.VMGold;
using Bralerio.AppServices.Exception;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.Shared.DataAccess;
using System.Data.OleDb;


#endregion

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    public class BrokeragePaymentPlanMaster : IDEMasterDetailDALExtended, IDEMasterDetailDAL
    {
        /// <summary>
        /// Set once by the constructor and handed to every helper; the constructor does not check
        /// it, so a null here reaches each helper unchanged.
        /// </summary>
        DataLib dataLibrary = null;
        public BrokeragePaymentPlanMaster(Bralerio.Shared.DataAccess.DataLib dataLib)
        {
            dataLibrary = dataLib;

        }

        #region IDEMasterDetailDALExtended Members
        /// <summary>
        /// Returns null for any parameters, so callers of this interface member get no lookup data
        /// from this class.
        /// </summary>
        public DataSet GetLookUpViewData(DBParameters parameters)
        {
            return null;
        }

        #endregion

        #region IDEMasterDetailDal

        #region IDEMasterDetailDal Members

        public bool ValidateMasterDetail(DataRow BrokeragePaymentPlanRow)
        {
            MasterDetailValidate validator = null;
            try
            {
                validator = new MasterDetailValidate(dataLibrary);
                // Checks uniqueness using the BrokeragePaymentPlan rules of MasterDetailValidate,
                // and returns its result unchanged.
                return validator.CheckUniqueValidation(BrokeragePaymentPlanRow, MFDEMasterDetail.BrokeragePaymentPlan);
            }
            catch
            {
                // A bare throw rethrows the caught exception and keeps its original stack trace,
                // unlike throw ex.
                throw;
            }
            finally
            {
                validator = null;
            }
        }

        public DataSet GetDetailData(Object paymentPlanID)
        {
            BrokeragePaymentPlan brokPlan = null;
            DataSet dsBrokPlan = null;

            try
            {
                brokPlan = new BrokeragePaymentPlan(dataLibrary);
                // The plan ID is passed through as an object, so its type is checked only by
                // BrokeragePaymentPlan.
                dsBrokPlan = brokPlan.GetDetailData(paymentPlanID);
                return dsBrokPlan;
            }
            catch
            {
                throw;
            }
            finally
            {
                brokPlan = null;
            }
        }
     
        public DataRow GetMasterRow(Object paymentPlanID)
        {
            BrokeragePaymentPlan brokPlan = null;
            try
            {
                brokPlan = new BrokeragePaymentPlan(dataLibrary);
                return brokPlan.GetMasterRow(paymentPlanID);
            }
            catch
            {
                throw;
            }
            finally
            {
                brokPlan = null;
            }
        }

        /// <summary>
        /// Saves the master row and its detail DataSet in a single SaveMaster call, so both parts
        /// must be supplied together.
        /// </summary>
        public bool SaveMasterDetail(DataRow BrokeragePaymentPlanRow, DataSet BrokeragePaymentPlanData)
        {
            BrokeragePaymentPlan brokPlan = null;
            try
            {
                brokPlan = new BrokeragePaymentPlan(dataLibrary);
                return brokPlan.SaveMaster(BrokeragePaymentPlanRow, BrokeragePaymentPlanData);
            }
            catch
            {
                throw;
            }
            finally
            {
                brokPlan = null;
            }
        }
     
        public DataTable GetMasterKeyData(String sortColumn)
        {
            BrokeragePaymentPlan brokPlan = null;
            try
            {
                brokPlan = new BrokeragePaymentPlan(dataLibrary);
                return brokPlan.GetMasterKeyData(sortColumn);
            }
            catch
            {
                throw;
            }
            finally
            {
                brokPlan = null;
            }
        }

        /// <summary>
        /// Deletes by plan ID and returns the result of DeleteMaster.
        /// </summary>
        public bool DeleteMasterDetail(Object paymentPlanID)
        {
            BrokeragePaymentPlan brokPlan = null;
            try
            {
                brokPlan = new BrokeragePaymentPlan(dataLibrary);
                return brokPlan.DeleteMaster(paymentPlanID);
            }
            catch
            {
                throw;
            }
            finally
            {
                brokPlan = null;
            }
        }


        #endregion

        #endregion
    }
}

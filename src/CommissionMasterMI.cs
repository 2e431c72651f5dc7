/*
 * Gives commission master-detail records the IDEMasterDetailDALExtended operations by handing each
 * call to a new helper object built around the DataLib given at construction. Uniqueness
 * validation goes to MasterDetailValidateMI, tagged with the CommissionMaster kind. Reading,
 * listing, saving and deleting go to CommissionMI, whose results come back unchanged. The
 * lookup-view request gets no helper and yields null.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared;
using Bralerio.Shared.VMGold.MF;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    public class CommissionMasterMI : IDEMasterDetailDALExtended
    {
        /// <summary>
        /// Every forwarding method hands this same DataLib instance to the helper it creates.
        /// </summary>
        DataLib dataLibrary = null;

        public CommissionMasterMI()
        { }

        public CommissionMasterMI(DataLib dataLib)
        {
            dataLibrary = dataLib;
        }

        public Boolean ValidateMasterDetail(DataRow masterDetail)
        {
            try
            {
                MasterDetailValidateMI masterDetailValidateLib = new MasterDetailValidateMI(dataLibrary);
                // The uniqueness check is scoped to the CommissionMaster kind, so rows are
                // compared only against commission masters.
                return masterDetailValidateLib.CheckUniqueValidation(masterDetail, MIDEMasterDetail.CommissionMaster);
            }
            catch
            {
                // A bare throw rethrows the helper's exception with its original stack trace, so
                // callers see the failure as raised.
                throw;
            }
        }

        public DataRow GetMasterRow(Object commissionID)
        {
            try
            {
                // A fresh CommissionMI is built on each call, so no helper state carries over from
                // one call to the next.
                CommissionMI commissionMI = new CommissionMI(dataLibrary);
                return commissionMI.GetMasterRow(commissionID);
            }
            catch
            {
                throw;
            }
        }

        public Boolean SaveMasterDetail(DataRow CommissionRow, DataSet commissionData)
        {
            try
            {
                CommissionMI commissionMI = new CommissionMI(dataLibrary);
                return commissionMI.SaveMasterDetail(CommissionRow, commissionData);
            }
            catch
            {
                throw;
            }
        }

        public DataTable GetMasterKeyData(string sortColumn)
        {
            try
            {
                CommissionMI commissionMI = new CommissionMI(dataLibrary);
                return commissionMI.GetMasterKeyData(sortColumn);
            }
            catch
            {
                throw;
            }
        }
        public DataSet GetDetailData(object commissionID)
        {
            try
            {
                CommissionMI commissionMI = new CommissionMI(dataLibrary);
                return commissionMI.GetDetailData(commissionID);
            }
            catch
            {
                throw;
            }
        }
        public Boolean DeleteMasterDetail(Object commissionID)
        {
            try
            {
                CommissionMI commissionMI = new CommissionMI(dataLibrary);
                return commissionMI.DeleteMasterDetail(commissionID);
            }
            catch
            {
                throw;
            }
        }

        public DataSet GetLookUpViewData(DBParameters parameters)
        {
            // No lookup view is provided here, so callers receive null whatever parameters they
            // pass.
            return null;
        }
    }
}

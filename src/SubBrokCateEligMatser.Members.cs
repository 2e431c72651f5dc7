/*
 * Fills in the interface members that this part of the class does not otherwise implement.
 * Validation always passes and the lookup view gives null, while reading, saving, listing keys or
 * deleting a master throws NotSupportedException.
 */
using System;
using System.Data;
using Bralerio.Shared;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// The members of IDEMasterDetailDALExtended that the sub broker category eligibility page does not use.
    /// </summary>
    public partial class SubBrokCateEligMatser
    {
        public bool ValidateMasterDetail(DataRow masterDetail)
        {
            return true;
        }

        public DataRow GetMasterRow(object primaryKey)
        {
            // Throws rather than returning a new row, so no master can be loaded through this
            // class.
            throw new NotSupportedException();
        }

        public bool SaveMasterDetail(DataRow masterRow, DataSet detailData)
        {
            throw new NotSupportedException();
        }

        public DataTable GetMasterKeyData(string sortColumn)
        {
            throw new NotSupportedException();
        }

        public bool DeleteMasterDetail(object primaryKey)
        {
            throw new NotSupportedException();
        }

        public DataSet GetLookUpViewData(DBParameters parameters)
        {
            return null;
        }
    }
}

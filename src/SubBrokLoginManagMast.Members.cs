using System;
using System.Data;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// The members of IDEMasterDetailDALExtended that the sub broker login management page does not use.
    /// </summary>
    public partial class SubBrokLoginManagMast
    {
        public bool ValidateMasterDetail(DataRow masterDetail)
        {
            return true;
        }

        public DataRow GetMasterRow(object primaryKey)
        {
            throw new NotSupportedException();
        }

        public DataTable GetMasterKeyData(string sortColumn)
        {
            throw new NotSupportedException();
        }
    }
}

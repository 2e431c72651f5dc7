/*
 * Adds to the master-detail contract a lookup query taking named parameters.
 */
using System.Data;
using Bralerio.Shared;

namespace Bralerio.AppServices.DataAccess.IDAL.VMGold
{
    public interface IDEMasterDetailDALExtended : IDEMasterDetailDAL
    {
        DataSet GetLookUpViewData(DBParameters parameters);
    }
}

using System.Data;

namespace Bralerio.AppServices.DataAccess.IDAL.VMGold
{
    /// <summary>
    /// One data entry page's record: a master row with its detail tables.
    /// </summary>
    public interface IDEMasterDetailDAL
    {
        bool ValidateMasterDetail(DataRow masterRow);

        DataRow GetMasterRow(object keyValue);

        DataSet GetDetailData(object keyValue);

        bool SaveMasterDetail(DataRow masterRow, DataSet detailData);

        DataTable GetMasterKeyData(string sortColumn);

        bool DeleteMasterDetail(object keyValue);
    }
}

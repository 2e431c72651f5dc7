/*
 * Loads sub-broker category eligibility data into a DataSet through stored procedures, chosen by
 * the text of a date-like argument. The public SubBrokCateEligMatser implements the master-detail
 * interface and forwards GetDetailData to a new internal SubBrokCateElig built on its DataLib. A
 * value containing "~" asks for previous-processing data. A plain date asks for records from that
 * date to the end of its month.
 */
using System;
using System.Data;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using SqlDbType = System.Data.SqlDbType;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.VMGold.MF;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// Designated class to SubBrokCateEligSetup
    /// </summary>
    internal class SubBrokCateElig
    {
        DataLib dataLibrary = null;

        internal SubBrokCateElig(DataLib dataLib)
        {
            this.dataLibrary = dataLib;
        }

        internal System.Data.DataSet GetDetailData(object WefDate)
        {
            DataTable dataTable = null;
            DataSet SubBrokCateElgDetailDataSet = null;
            try
            {
                SubBrokCateElgDetailDataSet = new DataSet();
                DateTime dtFirstDate;
                DateTime dtLastDate;

                // With "x~PrevDate", spGetSubBrokPrevProcDate runs with no argument. With "x~"
                // followed by any other text, x is quoted, with single quotes doubled, and passed
                // to spSubBrokCateEligPrevProcReco. Parts after the second are ignored.
                string[] currentDate = WefDate.ToString().Split('~');
                if (currentDate.Length > 1)
                {
                    if (currentDate[1].ToString() == "PrevDate")
                    {
                        dataTable = this.dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetSubBrokPrevProcDate ");

                    }
                    else
                    {
                        dataTable = this.dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spSubBrokCateEligPrevProcReco '" +currentDate[0].ToString().Replace("'", "''") +"'");
                    }

                }
                else
                {
                    // The range starts at the given day, not at the first of the month. The last
                    // day is built as year/month/DaysInMonth text and parsed back, so any day in a
                    // 30-day month ends the range at day 30.
                    dtFirstDate = Convert.ToDateTime(WefDate);
                    dtLastDate = Convert.ToDateTime(dtFirstDate.Year.ToString() + "/" + dtFirstDate.Month.ToString() + "/" + DateTime.DaysInMonth(dtFirstDate.Year, dtFirstDate.Month).ToString());

                    // Both dates are sent quoted as dd-MMM-yyyy; MMM takes month names from the
                    // current culture.
                    dataTable = this.dataLibrary.GetDataTable("EXECUTE " + DBSettings.AppDBName(this.dataLibrary.DBInUse) +
						"." + DBSettings.DBObjectOwner + ".spSubBrokCateEligGetRow '" + Convert.ToDateTime(dtFirstDate).ToString("dd-MMM-yyyy") +
                        "' , '" + Convert.ToDateTime(dtLastDate).ToString("dd-MMM-yyyy") + "'");

                    // Only this branch names the table; the "~" branches keep whatever name
                    // GetDataTable gave.
                    dataTable.TableName = "SubBrokCateEligTable";
                }
                SubBrokCateElgDetailDataSet.Tables.Add(dataTable);
               
            }
            catch (System.Data.SqlClient.SqlException)
            {
                throw;
            }
            catch (System.Data.OleDb.OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }
            return SubBrokCateElgDetailDataSet;

        }
    }

    /// <summary>
    /// Data Class to SubBrokCateEligSetup
    /// </summary>
    public partial class SubBrokCateEligMatser : IDEMasterDetailDALExtended
    {
        DataLib dataLibrary = null;
        public SubBrokCateEligMatser(DataLib dataLib)
        {
            this.dataLibrary = dataLib;
        }

        #region IDEMasterDetailDAL Members

        public DataSet GetDetailData(object wefDate)
        {
            SubBrokCateElig subBrokCateEligDataAccessObject = null;

            try
            {
                subBrokCateEligDataAccessObject = new SubBrokCateElig(dataLibrary);
                return subBrokCateEligDataAccessObject.GetDetailData(wefDate);
            }
            catch
            {
                throw;
            }
            finally
            {
                subBrokCateEligDataAccessObject = null;
            }
        }

        #endregion
    }
}

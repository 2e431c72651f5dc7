/*
 * Fetches brokerage payable statement and summary data for reports from stored procedures in the
 * application database. The optional CallFrom item of the DBParameters decides the path. Each of
 * six known values picks a procedure that takes a cycle date, period bounds and a where text as
 * VarChar, and that procedure's DataSet is returned as it comes. Any other value, including a
 * missing one, runs spGetBrokPabyStatementDeta with formatted period dates, a type ID and a
 * filter; only its first table is returned, renamed BrokeragePayableDetail. Failures are rethrown
 * unchanged.
 */
#region Using
using System;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using System.Data;
using Bralerio.Shared;
using Bralerio.Shared.VMGold;
using System.Data.SqlClient;
using System.Data.OleDb;
using Bralerio.Shared.DataAccess;
#endregion



namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// Internal worker that holds only the DataLib passed in; all its data comes from the
    /// DBParameters given to each call.
    /// </summary>
    internal class BrokeragePayableStatement
    {
        #region Local Declaration
        DataLib dataLibrary = null;
        #endregion

        #region constructor
        internal BrokeragePayableStatement(DataLib dataLib)
        {

            dataLibrary = dataLib;

        }
        #endregion

        /// <summary>
        /// Casts dbParams to DBParameters, so any other type throws InvalidCastException.
        /// </summary>
        internal DataSet GetDetailData(object dbParams)
        {
            // Local variables
            DataTable tbl = null;
            DataSet detailData = null;
            string TranPeriodFrom = string.Empty, TranPeriodTo = string.Empty, FilterCondi = string.Empty, strSQLCommand = string.Empty, CallFrom = string.Empty;
            int BrokTypeID = 0;
            DataSet l_objDataSetReturn = null;            
            IDbDataParameter[] l_objDBParams = null;

            try
            {
                l_objDBParams = new IDbDataParameter[4];
                DBParameters objParams = (DBParameters)dbParams;
                detailData = new DataSet();

                // Any exception while reading CallFrom is swallowed and CallFrom stays empty,
                // which sends the request to the statement-detail branch below.
                try
                {
                    CallFrom = objParams.Item("CallFrom").Value.ToString();
                }
                catch
                { }

                // The six names here are exactly the six handled below, so strSQLCommand is always
                // set before the call in this branch.
                if (CallFrom == "BrokSummaryAMC" || CallFrom == "UpfrStat" || CallFrom == "TraiStat" || CallFrom == "BrokSummaryCategory" || CallFrom =="BrokerageSummaryExcel" || CallFrom == "GetUpfrBrokStatReport")
                {
                    if (CallFrom == "BrokSummaryAMC")
                    {
                        strSQLCommand = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetBrokeragePayableSummary ";
                    }
                    else if (CallFrom == "UpfrStat")
                    {
                        strSQLCommand = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetUpfrBrokStat ";
                    }
                    else if (CallFrom == "TraiStat")
                    {
                        strSQLCommand = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetTraiBrokStat ";
                    }
                    else if (CallFrom == "BrokSummaryCategory")
                    {
                        strSQLCommand = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetBrokerageSummaryCateWise ";
                    }
                    else if (CallFrom == "BrokerageSummaryExcel")
                    {
                        strSQLCommand = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetBrokeragePayableSummaryExcel ";
                    }
                    else if (CallFrom == "GetUpfrBrokStatReport")
                    {
                        strSQLCommand = DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetUpfrBrokStatReport ";
                    }

                    // Four text parameters are filled from items of the same names, so these
                    // procedures receive dates as strings.
                    l_objDBParams[0] = new SqlParameter("@CyclDate", System.Data.SqlDbType.VarChar);
                    l_objDBParams[1] = new SqlParameter("@PeriFrom", System.Data.SqlDbType.VarChar);
                    l_objDBParams[2] = new SqlParameter("@PeriTo", System.Data.SqlDbType.VarChar);
                    l_objDBParams[3] = new SqlParameter("@Where", System.Data.SqlDbType.VarChar);

                    //add values
                    l_objDBParams[0].Value = Convert.ToString(objParams.Item("CyclDate").Value);
                    // Convert.ToString turns a null or DBNull Value into an empty string, so an
                    // absent value is sent as "" rather than NULL.
                    l_objDBParams[1].Value = Convert.ToString(objParams.Item("PeriFrom").Value);
                    l_objDBParams[2].Value = Convert.ToString(objParams.Item("PeriTo").Value);
                    l_objDBParams[3].Value = Convert.ToString(objParams.Item("Where").Value);

                    //Retrieve the data in dataset.
                    l_objDataSetReturn = dataLibrary.ExecuteDataset(CommandType.StoredProcedure, strSQLCommand, l_objDBParams);
                    // Every table from the procedure is returned with the name DataLib gave it.
                    detailData = l_objDataSetReturn;

                }
                else
                {
                    // Both bounds are converted to DateTime and sent as "dd/MMM/yyyy" text. The
                    // month abbreviation follows the current culture, and a value that cannot be
                    // read as a date throws.
                    TranPeriodFrom = Convert.ToDateTime(objParams.Item("TranPeriodFrom").Value).ToString("dd/MMM/yyyy");
                    TranPeriodTo = Convert.ToDateTime(objParams.Item("TranPeriodTo").Value).ToString("dd/MMM/yyyy");
                    // A missing or non-numeric type ID throws here, before any query runs.
                    BrokTypeID = Convert.ToInt32(objParams.Item("BrokTypeID").Value);
                    FilterCondi = Convert.ToString(objParams.Item("FilterCondi").Value);

                    l_objDataSetReturn = dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner + ".spGetBrokPabyStatementDeta @TranPeriodFrom, @TranPeriodTo, @BrokTypeID, @FilterCondi", new IDbDataParameter[] {
                        new SqlParameter("@TranPeriodFrom", SqlDbType.VarChar) { Value = TranPeriodFrom },
                        new SqlParameter("@TranPeriodTo", SqlDbType.VarChar) { Value = TranPeriodTo },
                        new SqlParameter("@BrokTypeID", SqlDbType.Int) { Value = BrokTypeID },
                        new SqlParameter("@FilterCondi", SqlDbType.VarChar) { Value = FilterCondi } });
                    // A DataTable can belong to only one DataSet, so the table is removed from the
                    // returned set before it is added to detailData; any further result tables are
                    // left behind.
                    tbl = l_objDataSetReturn.Tables[0];
                    l_objDataSetReturn.Tables.Remove(tbl);
                    // Callers find the table by this name.
                    tbl.TableName = "BrokeragePayableDetail";
                    detailData.Tables.Add(tbl);
                }

                return detailData;
            }
            catch (SqlException)
            {
                // Database and other errors are rethrown unchanged; nothing is handled in this
                // class.
                throw;
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }
        }




    }
}

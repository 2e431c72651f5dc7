/*
 * Runs a paged query for outstanding brokerage. GetDetailData unpacks a DBParameters bag, formats
 * the period dates as text and passes every value positionally to one stored procedure through the
 * DataLib given to the constructor, then returns the DataSet that procedure produces.
 */
using System;
using Bralerio.Shared.DataAccess;
using System.Data.SqlClient;
using System.Data;
using Bralerio.Shared;
using Bralerio.AppServices.DataAccess.IDAL.VMGold;
using Bralerio.Shared.VMGold;
using System.Data.OleDb;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    internal class BrokerageOutstanding
    {

        /// <summary>
        /// Set once by the constructor and used for every query, with no null check.
        /// </summary>
        DataLib dataLibrary = null;

        internal BrokerageOutstanding(DataLib dataLib)
        {
            dataLibrary = dataLib;
        }

        internal DataSet GetDetailData(object dbParams)
        {
            DataSet ds = null;
           
            string FromDate, ToDate;
            int AMCID = 0;
            int DistID = 0;
            int RegiID = 0;
            int pageSize = 0;
            int currentPage = 0;
            int IsExcel = 0;
            string GroupBy = string.Empty;

            try
            {

                DBParameters dbpParams = (DBParameters)dbParams;
                // Each date becomes a two-digit day, the current culture's abbreviated month name
                // and a four-digit year, and is embedded in quotes in the command text.
                FromDate = Convert.ToDateTime(dbpParams.Item("TranPeriodFrom").Value).ToString("dd/MMM/yyyy");
                ToDate = Convert.ToDateTime(dbpParams.Item("TranPeriodTo").Value).ToString("dd/MMM/yyyy");
                DistID = Convert.ToInt32(dbpParams.Item("DistID").Value);
                AMCID = Convert.ToInt32(dbpParams.Item("AMCID").Value);
                RegiID = Convert.ToInt32(dbpParams.Item("RegiID").Value);
                pageSize = Convert.ToInt32(dbpParams.Item("pageSize").Value);
                currentPage = Convert.ToInt32(dbpParams.Item("currentPage").Value);
                IsExcel = Convert.ToInt32(dbpParams.Item("IsExcel").Value);
                
                // GroupBy is never read from the parameters, so the procedure always gets an empty
                // quoted string in third place. The argument order is pageSize, currentPage,
                // GroupBy, RegiID, AMCID, DistID, FromDate, ToDate, IsExcel.
                ds = dataLibrary.ExecuteDataset(CommandType.Text, "EXECUTE " + DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DBSettings.DBObjectOwner
                    + ".spGetBrokOutstandingData " + pageSize + "," + currentPage + ",'" + GroupBy + "'" + "," + RegiID + "," + AMCID + ","
                    + DistID + ",'" + FromDate + "','" + ToDate + "'," + IsExcel);
                return ds;
            }
            catch (SqlException sqlExp)
            {
                // Each catch rethrows with a bare throw, so SQL Server and OLE DB errors reach the
                // caller with their original stack trace.
                throw;
            }
            catch (OleDbException dbExp)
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

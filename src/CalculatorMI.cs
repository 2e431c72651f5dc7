/*
 * Finds the commission percent for an insurance policy premium. One query reads the product's rate
 * masters in force on the commencement date, with their policy-year details. Each row is then
 * checked in code through InBand against the policy's bands, payment mode and policy year, and the
 * passing row with the latest wefDate gives the rate. The read runs inside the caller's
 * transaction when one is given.
 */
using System;
using System.Data;
using System.Globalization;
using Dt = Bralerio.Shared.DataAccess;
using DC = Bralerio.Shared.VMGold;


namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    internal class CalculatorMI
    {
        private Dt.DataLib dataLibrary = null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="datalib"></param>
        internal CalculatorMI(Dt.DataLib datalib)
        {
            //store data library handle
            this.dataLibrary = datalib;
        }

        /// <summary>
        /// Method to get the commission rate (percent) that applies to a policy premium
        /// </summary>
        /// <param name="policyRow">Policy row as read by CommissionMI.GetRateApplicablePolicies</param>
        /// <param name="tranType">Transaction type - "T" for top up premium</param>
        /// <param name="trans">Transaction Object</param>
        /// <returns>The commission rate; 0 when no rate applies</returns>
        internal double GetCommissionRate(DataRow policyRow, string tranType, IDbTransaction trans)
        {
            DataTable dtRates = null;
            DataRow rateRow = null;
            DateTime rateWefDate = DateTime.MinValue;
            DateTime commDate = Convert.ToDateTime(policyRow["CommDate"]);
            // Same open end date as the query's IsNull default, so a rate with no EndDate passes
            // the date check in code as it does in SQL.
            DateTime noEndDate = new DateTime(2079, 6, 6);
            // Only "T", trimmed and with null taken as empty, asks for the top-up rate; other
            // types need a CommRate and a matching policy year.
            bool isTopUp = (tranType ?? "").Trim() == "T";
            string owner = DC.DBSettings.AppDBName(dataLibrary.DBInUse) + "." + DC.DBSettings.DBObjectOwner;
            // Invariant culture keeps the month abbreviation fixed, as '05/Jan/' for the fifth of
            // January, whatever the thread culture.
            string sqlDate = "'" + commDate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "'";

            try
            {
                // The LEFT JOIN gives one row per policy-year band, or one row with null detail
                // columns for a master with none.
                dtRates = dataLibrary.GetDataTable(trans, "SELECT M.CommID,M.ProdID,M.wefDate,M.EndDate,M.TermFrom,M.TermTo,M.PPTFrom,M.PPTTo," +
                    "M.SumFrom,M.SumTo,M.AnnuPremFrom,M.AnnuPremTo,M.AgeFrom,M.AgeTo,M.PaymMode,M.TopUpRate,D.PoliYearFrom,D.PoliYearTo,D.CommRate" +
                    " FROM " + owner + ".UXCommRateMast M LEFT JOIN " + owner + ".UXCommRateDeta D ON D.CommID=M.CommID" +
                    " WHERE M.ProdID=" + Convert.ToDecimal(policyRow["ProdID"]).ToString(CultureInfo.InvariantCulture) +
                    " AND M.wefDate <= " + sqlDate + " AND IsNull(M.EndDate,'06/Jun/2079') >= " + sqlDate +
                    " ORDER BY M.wefDate DESC");

                foreach (DataRow row in dtRates.Rows)
                {
                    DateTime wefDate = row["wefDate"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(row["wefDate"]);
                    DateTime endDate = row["EndDate"] == DBNull.Value ? noEndDate : Convert.ToDateTime(row["EndDate"]);
                    // Pipes let Contains match whole codes: "M|Q" becomes "|M|Q|", and a policy
                    // mode "Q" matches "|Q|"; an empty column gives "||" and allows any mode.
                    string paymModes = "|" + row["PaymMode"].ToString().Replace(" ", "") + "|";
                    object paymMode = policyRow["PaymMode"];
                    object birtDate = policyRow["MembBirtDate"];

                    // Age is the difference of the years alone, so a birth late in one year and a
                    // commencement early 46 years later give 46; an unknown birth date, mode or
                    // band value is not checked.
                    if ((row["ProdID"] != DBNull.Value && Convert.ToDecimal(row["ProdID"]) != Convert.ToDecimal(policyRow["ProdID"]))
                        || wefDate > commDate || endDate < commDate
                        || !InBand(row, "TermFrom", "TermTo", policyRow["Term"])
                        || !InBand(row, "PPTFrom", "PPTTo", policyRow["PremTerm"])
                        || !InBand(row, "SumFrom", "SumTo", policyRow["SumAssu"])
                        || !InBand(row, "AnnuPremFrom", "AnnuPremTo", policyRow["AnnuPrem"])
                        //Same as DateDiff(Year,BirtDate,CommDate)
                        || !InBand(row, "AgeFrom", "AgeTo", birtDate == DBNull.Value ? birtDate : commDate.Year - Convert.ToDateTime(birtDate).Year)
                        || (paymModes != "||" && paymMode != DBNull.Value && !paymModes.Contains("|" + paymMode.ToString().Trim() + "|"))
                        || (!isTopUp && (row["CommRate"] == DBNull.Value || !InBand(row, "PoliYearFrom", "PoliYearTo", policyRow["PoliYear"]))))
                        continue;

                    //The latest wefDate wins
                    if (rateRow == null || wefDate > rateWefDate)
                    {
                        // Strict > keeps the first of equal dates, in the order the query returned
                        // them.
                        rateRow = row;
                        rateWefDate = wefDate;
                    }
                }

                // Returns 0 when no row passed; a top-up with no TopUpRate also gives 0, and
                // CommRate cannot be null here because rows without it were skipped.
                if (rateRow == null)
                    return 0;
                if (isTopUp)
                    return rateRow["TopUpRate"] == DBNull.Value ? 0 : Convert.ToDouble(rateRow["TopUpRate"]);
                return Convert.ToDouble(rateRow["CommRate"]);
            }
            catch
            {
                throw;
            }
            finally
            {
                dtRates = null;
                rateRow = null;
            }
        }

        /// <summary>
        /// Method to check a policy value against a From..To band of a rate row, as GetRateApplicablePolicies does
        /// (From applies when set; To applies when set and above zero; an unknown policy value is not checked)
        /// </summary>
        private static bool InBand(DataRow rateRow, string fromColumn, string toColumn, object value)
        {
            // For example, with AgeFrom 18 and AgeTo 0, To is ignored because it is not above
            // zero, so age 70 passes and 17 fails.
            if (value == DBNull.Value)
                return true;
            double number = Convert.ToDouble(value);
            object from = rateRow[fromColumn], to = rateRow[toColumn];
            return (from == DBNull.Value || number >= Convert.ToDouble(from))
                && (to == DBNull.Value || Convert.ToDouble(to) <= 0 || number <= Convert.ToDouble(to));
        }
    }
}

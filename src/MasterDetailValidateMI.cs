/*
 * Lets insurance pages, whose MIDEMasterDetail ids start at 101 and stay clear of the MF ids,
 * reach the same unique-rule check by converting their enum to its number.
 */
using System;
using System.Data;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold.MF;

namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MF
{
    /// <summary>
    /// The unique check of MasterDetailValidate for the insurance pages.
    /// </summary>
    internal class MasterDetailValidateMI : MasterDetailValidate
    {
        internal MasterDetailValidateMI(DataLib dataLib)
            : base(dataLib)
        {
        }

        internal bool CheckUniqueValidation(DataRow masterRow, MIDEMasterDetail pageID)
        {
            return CheckUniqueValidation(masterRow, Convert.ToInt32(pageID));
        }
    }
}

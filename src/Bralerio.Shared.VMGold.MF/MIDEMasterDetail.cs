namespace Bralerio.Shared.VMGold.MF
{
    /// <summary>
    /// Page ids of the insurance data entry pages, apart from the mutual-fund ones.
    /// </summary>
    public enum MIDEMasterDetail
    {
        CommissionMaster = 101,
        FamilyHistory = 102,
        ImportTransactionFileStructureMaster = 103,
        Product = 104
    }
}

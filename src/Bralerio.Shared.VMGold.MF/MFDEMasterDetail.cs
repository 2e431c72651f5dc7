namespace Bralerio.Shared.VMGold.MF
{
    /// <summary>
    /// Page ids of the mutual-fund data entry pages.
    /// </summary>
    public enum MFDEMasterDetail
    {
        SIP = 1,
        FundMaster = 2,
        SubBroker = 3,
        PrincipalBranchContact = 4,
        BrokeragePaymentPlan = 5,
        BrokPaymtMaster = 6,
        UPFRONT_PAYABLE = 7,
        StockImportStructure = 26
    }
}

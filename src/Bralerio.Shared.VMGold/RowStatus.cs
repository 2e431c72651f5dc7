namespace Bralerio.Shared.VMGold
{
    /// <summary>
    /// State of a detail row, kept in its RowStatus column.
    /// </summary>
    public enum RowStatus
    {
        None = 0,
        Original = 1,
        New = 2,
        Deleted = 3,
        StaleData = 4,
        Blank = 5
    }
}

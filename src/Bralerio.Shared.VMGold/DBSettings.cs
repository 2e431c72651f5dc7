namespace Bralerio.Shared.VMGold
{
    /// <summary>
    /// Names of the VMGold databases and of their objects' owner.
    /// </summary>
    public class DBSettings
    {
        public const string DBObjectOwner = "dbo";

        public const string SysDBName = "VMGoldSys";

        public static string AppDBName(string dbInUse)
        {
            return dbInUse;
        }

        public static string CommonDBName(string dbInUse)
        {
            return dbInUse;
        }
    }
}

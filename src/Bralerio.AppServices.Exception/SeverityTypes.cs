/*
 * Severity of an Error; unique-rule clashes are marked Severe.
 */
namespace Bralerio.AppServices.Exception
{
    public enum SeverityTypes
    {
        Error = 0,
        Severe = 1
    }
}

namespace Bralerio.AppServices.Exception
{
    /// <summary>
    /// Kinds of error, from the mildest to the gravest.
    /// </summary>
    public enum ErrorTypes
    {
        Warning = 0,
        Validation = 1,
        Error = 2,
        SystemError = 3
    }
}

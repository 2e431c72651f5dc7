namespace Bralerio.Shared.Report
{
    /// <summary>
    /// The parameters of a process, found by position or by name as DBParameters.
    /// </summary>
    public class ProcessParameters : DBParameters
    {
    }
}

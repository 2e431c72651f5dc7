/*
 * Holds one error found while checking or saving a record; its values are fixed at construction
 * and read only through properties.
 */
namespace Bralerio.AppServices.Exception
{
    /// <summary>
    /// One error found by the DAL, on a field of the record.
    /// </summary>
    public class Error
    {
        private ErrorTypes errorType;
        private SeverityTypes severity;
        private int number;
        private string field;
        private string message;

        /// <summary>
        /// MasterDetailValidate passes Validation, Severe, 0 and the first unique column;
        /// ErrorCollection.Add(string) passes Error, Error, 0 and an empty field.
        /// </summary>
        public Error(ErrorTypes errorType, SeverityTypes severity, int number, string field, string message)
        {
            this.errorType = errorType;
            this.severity = severity;
            this.number = number;
            this.field = field;
            this.message = message;
        }

        /// <summary>
        /// Filter compares this by its enum order, keeping this type and graver ones.
        /// </summary>
        public ErrorTypes ErrorType
        {
            get { return errorType; }
        }

        public SeverityTypes Severity
        {
            get { return severity; }
        }

        public int Number
        {
            get { return number; }
        }

        public string Field
        {
            get { return this.field; }
        }

        public string Message
        {
            get { return message; }
        }
    }
}

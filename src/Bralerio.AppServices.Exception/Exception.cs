namespace Bralerio.AppServices.Exception
{
    /// <summary>
    /// Carries the errors that refuse an operation to the business layer.
    /// </summary>
    public class Exception : System.Exception
    {
        private ErrorCollection errors;

        /// <summary>
        /// The message is the first error's; a null collection throws NullReferenceException before
        /// the base constructor runs.
        /// </summary>
        public Exception(ErrorCollection errors)
            : base(errors.Count > 0 ? errors[0].Message : "")
        {
            this.errors = errors;
        }

        public ErrorCollection Errors
        {
            get { return errors; }
        }
    }
}
